/*
 * Declares attributes that a plugin class carries for its name, version, author, ID, icon,
 * configuration and compatible mapping types. Extension methods on Type read the PluginInfo
 * attribute back. Each reader takes the first PluginInfo on the type and returns one field,
 * throwing MissingMetadata when the type has none; because AllowMultiple is true, any further
 * PluginInfo attributes are ignored by these readers. Both GetMappingPage overloads ignore their
 * arguments and return a new MappingList page on every call.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;

namespace ODIF
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public class PluginInfo : Attribute
    {
        public string PluginName;
        public string PluginSafeName;
        public string PluginDescription;
        public string PluginVersion;
        public string PluginAuthorName;
        public string PluginAuthorEmail;
        public string PluginAuthorURL;
        public int PluginID;
        /// <summary>
        /// Pack URI to a bundled icon, kept when a plugin's attribute does not set its own.
        /// </summary>
        public string PluginIconPath = "pack://application:,,,/ODIF;component/Resources/Missing.ico";
    }

    /// <summary>
    /// Without an AttributeUsage, this and CompatibleTypes can target any element, once each, and
    /// are inherited by derived classes.
    /// </summary>
    public class PluginConfig : Attribute
    {
        public bool UserCanAddDevices;
        public bool IsDeviceVirtual;
        public int MaximumAllowedDevices;

    }

    public class CompatibleTypes : Attribute
    {
        public mappingIOTypes InputTypes;
        public mappingIOTypes OutputTypes;
    }

    public class MissingMetadata : SystemException
    {

    }

    public static class PluginExtensions
    {
        public static string PluginName(this Type Plugin)
        {
            if (Plugin.GetCustomAttributes().Where(t => t is PluginInfo).Count() > 0)
            {
                // A PluginInfo that omits PluginName yields null here rather than an exception.
                return (Plugin.GetCustomAttributes().Where(t => t is PluginInfo).First() as PluginInfo).PluginName;
            }
            else
            {
                throw new MissingMetadata();
            }
        }

        public static string PluginSafeName(this Type Plugin)
        {
            if (Plugin.GetCustomAttributes().Where(t => t is PluginInfo).Count() > 0)
            {
                // Derived from PluginName, not from the PluginSafeName field, by deleting every
                // run of characters other than ASCII letters and digits: "My Plugin-2!" becomes
                // "MyPlugin2"; a null PluginName makes Regex.Replace throw ArgumentNullException.
                return System.Text.RegularExpressions.Regex.Replace((Plugin.GetCustomAttributes().Where(t => t is PluginInfo).First() as PluginInfo).PluginName, @"[^0-9a-zA-Z]+", "");
            }
            else
            {
                throw new MissingMetadata();
            }
        }

        public static string PluginDescription(this Type Plugin)
        {
            if (Plugin.GetCustomAttributes().Where(t => t is PluginInfo).Count() > 0)
            {
                return (Plugin.GetCustomAttributes().Where(t => t is PluginInfo).First() as PluginInfo).PluginDescription;
            }
            else
            {
                throw new MissingMetadata();
            }
        }

        public static Version PluginVersion(this Type Plugin)
        {
            if (Plugin.GetCustomAttributes().Where(t => t is PluginInfo).Count() > 0)
            {
                // new Version parses strings like "1.2.3"; a null, empty or malformed
                // PluginVersion makes it throw instead of MissingMetadata.
                return new Version((Plugin.GetCustomAttributes().Where(t => t is PluginInfo).First() as PluginInfo).PluginVersion);
            }
            else
            {
                throw new MissingMetadata();
            }
        }

        public static string PluginAuthorName(this Type Plugin)
        {
            if (Plugin.GetCustomAttributes().Where(t => t is PluginInfo).Count() > 0)
            {
                return (Plugin.GetCustomAttributes().Where(t => t is PluginInfo).First() as PluginInfo).PluginAuthorName;
            }
            else
            {
                throw new MissingMetadata();
            }
        }

        public static string PluginAuthorEmail(this Type Plugin)
        {
            if (Plugin.GetCustomAttributes().Where(t => t is PluginInfo).Count() > 0)
            {
                return (Plugin.GetCustomAttributes().Where(t => t is PluginInfo).First() as PluginInfo).PluginAuthorEmail;
            }
            else
            {
                throw new MissingMetadata();
            }
        }

        public static string PluginAuthorURL(this Type Plugin)
        {
            if (Plugin.GetCustomAttributes().Where(t => t is PluginInfo).Count() > 0)
            {
                return (Plugin.GetCustomAttributes().Where(t => t is PluginInfo).First() as PluginInfo).PluginAuthorURL;
            }
            else
            {
                throw new MissingMetadata();
            }
        }

        public static int PluginID(this Type Plugin)
        {
            if (Plugin.GetCustomAttributes().Where(t => t is PluginInfo).Count() > 0)
            {
                // Returns 0 when the attribute leaves PluginID unset, since an int field defaults
                // to zero.
                return (Plugin.GetCustomAttributes().Where(t => t is PluginInfo).First() as PluginInfo).PluginID;
            }
            else
            {
                throw new MissingMetadata();
            }
        }

       public static Page GetMappingPage(this DevicePlugin Plugin, DeviceChannel ChannelToMap)
        {
            return new ODIF.Pages.MappingList() ;
        }

        public static Page GetMappingPage(this DevicePlugin Plugin)
        {
            return new ODIF.Pages.MappingList();
        }
    }
}
