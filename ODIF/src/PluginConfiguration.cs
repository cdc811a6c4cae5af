/*
 * Answers three configuration questions about a plugin class by looking up the PluginConfig
 * attribute on the stored Type through reflection. The lookup runs again on every property read,
 * with nothing cached. When the attribute is absent, each property returns a fixed default
 * instead.
 */
namespace ODIF
{
    using System;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Reads the configuration attribute of a plugin class.
    /// </summary>
    public class PluginConfiguration
    {
        /// <summary>
        /// Kept exactly as passed in; a null Type makes every property read throw from
        /// Attribute.GetCustomAttributes.
        /// </summary>
        private Type _PluginClassType = null;

        public PluginConfiguration(Type PluginClassType)
        {
            _PluginClassType = PluginClassType;
        }

        /// <summary>
        /// Is the user allowed to add devices to the plugin
        /// </summary>
        public bool UserCanAddDevices
        {
            get
            {
                // The attributes are fetched twice, once for the test and once to take First; if
                // more than one PluginConfig is returned, the first one decides.
                if (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginConfig).Count() > 0)
                {
                    return (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginConfig).First() as PluginConfig).UserCanAddDevices;
                }


                return false;
            }
        }

        /// <summary>
        /// Are the plugins devices virtual
        /// </summary>
        public bool IsDeviceVirtual
        {
            get
            {
                if (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginConfig).Count() > 0)
                {
                    return (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginConfig).First() as PluginConfig).IsDeviceVirtual;
                }

                // Defaults differ by property: without the attribute the devices count as virtual,
                // while adding devices is refused and the maximum is 0.
                return true;
            }
        }

        public int MaximumAllowedDevices
        {
            get
            {
                if (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginConfig).Count() > 0)
                {
                    return (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginConfig).First() as PluginConfig).MaximumAllowedDevices;
                }

                return 0;
            }
        }
    }
}
