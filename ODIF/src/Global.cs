using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows.Controls;
using Newtonsoft.Json;
using ODIF.Extensions;

namespace ODIF
{
    /// <summary>
    /// Static facade for plugins; most members forward to the single internal GlobalStore.
    /// </summary>
    public static class Global
    {

        /*********************************************************************************
         * Plugin Global Wrapper
         *********************************************************************************/
        #region Filesystem
        public static string ApplicationDirectory {
            get
            {
                // This follows the process working directory, which is not necessarily the
                // executable's folder.
                return Directory.GetCurrentDirectory();
            }
        }

        public static string DataDirectory
        {
            get
            {
                // Per-user roaming application data folder, for example
                // "...\AppData\Roaming\DorbeZa2" on a typical Windows profile.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorbeZa2");
            }
        }

        public static string PluginsDirectory
        {
            get
            {
                return Path.Combine(DataDirectory, "plugins");
            }
        }

        /// <summary>
        /// Reference to the GlobalStore.Plugins observablecollection of plugin containers.
        /// </summary>
        public static AsyncObservableCollection<PluginContainer> Plugins { get => Store.Plugins; }

        /// <summary>
        /// Reference to the GlobalStore.Mappings observablecollection of initial input mappings.
        /// Mappings in this collection are only the first assigments as the channels and devices they reference may not exist.
        /// </summary>
        public static AsyncObservableCollection<InitialMappingConnector> Mappings { get => Store.Mappings; }

        /// <summary>
        /// Reference to the GlobalStore.IsShuttingDown boolean for communicating closing state to plugins.
        /// </summary>
        public static bool IsShuttingDown { get => Store.IsShuttingDown; }

        /// <summary>
        /// Reference to the GlobalStore.inputDevices observableCollection containing all connected hardware.
        /// </summary>
        public static AsyncObservableCollection<Device> ConnectedDevices { get => Store.inputDevices; }

        /// <summary>
        /// Shuts down the application actively by setting a state for communication with plugins, calling the callFrameworkClosing event,
        /// shutting plugins down, and removing all plugins from the collection, clearing the device hash and parent store, and saving settings.
        /// </summary>
        public static void Shutdown()
        {
            // The flag is set first so plugins reacting to FrameworkClosing or being stopped can
            // see the application is closing.
            Store.IsShuttingDown = true;
            // FrameworkClosing is invoked directly with the store as sender, bypassing
            // callFrameworkClosing.
            FrameworkClosing?.Invoke(Store, EventArgs.Empty);
            StopPlugins();
            // A copy is iterated because removing from the live collection during enumeration
            // would throw.
            foreach (PluginContainer p in Plugins.ToList())
            {
                Plugins.Remove(p);
            }
            // Hash tables and parents are cleared only after plugins stop, so stopping plugins can
            // still resolve their objects.
            Hashes.Clear();
            InverseHashes.Clear();
            ParentStore.Clear();
            // Settings are saved last, after every plugin has been removed.
            Settings.saveSettings();
        }

        /// <summary>
        /// Reference to the GlobalStore.Settings SettingGroup object.
        /// </summary>
        public static SettingGroup Settings { get => Store.Settings; }

        /// <summary>
        /// The address for a request the program makes itself: with "Advanced settings" >
        /// "Server address" set, the same path and query on that server instead of the fixed host.
        /// </summary>
        public static string ServerUrl(string url)
        {
            string server = Settings.getSetting("Advanced settings", "Server address");
            return string.IsNullOrWhiteSpace(server) ? url : server.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        /// <summary>
        /// Reference to the GlobalStore.Hashes R/O Dictionary of all hashable devices available.
        /// </summary>
        public static Dictionary<string, dynamic> Hashes { get => Store.Hashes; }

        /// <summary>
        /// Reference to the GlobalStore.InverseHashes Dictionary mapping hashed objects to their hashes.
        /// </summary>
        public static Dictionary<object, string> InverseHashes { get => Store.InverseHashes; }

        /// <summary>
        /// Reference to the GlobalStore.ParentStore Dictionary mapping objects to their parents.
        /// </summary>
        public static Dictionary<object, dynamic> ParentStore { get => Store.ParentStore; }


        #endregion

        /*********************************************************************************
         * Plugin Execution
         *********************************************************************************/
        /// <summary>
        /// Begin loading process for plugins by requesting the GlobalStore.LoadPlugins() method.
        /// </summary>
        public static void LoadPlugins(bool loadOnly = false)
        {
            Store.LoadPlugins(loadOnly);
        }

        /// <summary>
        /// Stops the plugins actively by requesting the GlobalStore.StopPlugins() method.
        /// </summary>
        public static void StopPlugins()
        {
            Store.StopPlugins();
        }

        /// <summary>
        /// Preloads a plugin installation from a package file
        /// </summary>
        /// <param name="file"></param>
        public static void LoadPluginFromPath(string file)
        {
            Store.LoadPluginFromPath(file);
        }

        /// <summary>
        /// Calls the SaveSettings() method to persist the embedded Settings Setting Group extension
        /// </summary>
        public static void SaveSettings()
        {
            Settings.saveSettings();
        }

        /// <summary>
        /// Calls the LoadSettings() method to load data, in to the embedded Settings SettingGroup extension
        /// </summary>
        public static void LoadSettings()
        {
            Settings.loadSettings();
        }

        /// <summary>
        /// Reference to the GlobalStore.MainMenu object. Used by menu ui loader to insert a main menu.
        /// </summary>
        public static AsyncObservableCollection<ApplicationMenuItem> MainMenu { get => Store.MainMenu; }

        /// <summary>
        /// Reference to the GlobalStore.Toolbar object. Used by menu ui loader to insert toolbar items.
        /// </summary>
        public static AsyncObservableCollection<ApplicationMenuItem> Toolbar { get => Store.Toolbar; }


        /// <summary>
        /// Created when the Global type initializes; every forwarding property above reads this one
        /// instance.
        /// </summary>
        internal static GlobalStore Store = new GlobalStore();





        /***************************************************
         * Global events
         * **************************************************/

        public static event EventArrivedEventHandler HardwareChangeDetected;
        public static event EventArrivedEventHandler DeviceAdded;
        public static event EventArrivedEventHandler DeviceRemoved;
        public static event EventHandler DeviceStateChanged;
        public static event EventHandler PluginsUnloaded;
        public static event EventHandler PluginsLoaded;
        public static event EventHandler FrameworkClosing;
        public static event EventHandler<NotifyCollectionChangedEventArgs> OutputDeviceListChanged;
        public static event EventHandler<NotifyCollectionChangedEventArgs> InputDeviceListChanged;
        public static event EventHandler PluginActivated;
        public static event EventHandler PluginDeactivated;
        public static event EventHandler PluginInitilized;
        public static event EventHandler PluginDisposed;
        public static event EventHandler UpdateAvailable;


        public static event EventHandler<UIEventArgs> ApplicationUILoaded;

        public static void callApplicationUILoaded(object sender, UIEventArgs e)
        {
            ApplicationUILoaded?.Invoke(sender, e);
        }
        internal static void callUpdateAvailable(object sender, EventArgs e)
        {
            // The sender must be a PluginContainer; any other sender makes p null and the log line
            // throws.
            PluginContainer p = sender as PluginContainer;
            ErrorHandling.LogInfo(sender, new Info("Update available for " + p.PluginName + ". Current: " + p.PluginVersion + " Available: " + p.PluginServerInfo.release));
            if (UpdateAvailable != null)
            {
                UpdateAvailable(sender, e);
            }
        }
        internal static void CallOutputDeviceListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added items are listed; for a removal NewItems is null and an empty list is
            // logged.
            ErrorHandling.LogTrace(sender, new Trace("Output device(s) added: " + String.Join(", ", e.NewItems?.Cast<object>() ?? Enumerable.Empty<object>())));
            if (OutputDeviceListChanged != null)
            {
                OutputDeviceListChanged(sender, e);
            }
        }
        internal static void CallInputDeviceListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ErrorHandling.LogTrace(sender, new Trace("Input device(s) added: " + String.Join(", ", e.NewItems?.Cast<object>() ?? Enumerable.Empty<object>())));
            if (InputDeviceListChanged != null)
            {
                InputDeviceListChanged(sender, e);
            }
        }

        internal static void callPluginsLoaded(object sender, EventArgs e)
        {
            ErrorHandling.LogTrace(sender, new Trace("Plugins Loaded"));
            if (PluginsLoaded != null)
            {
                PluginsLoaded(sender, e);
            }
        }
        internal static void callPluginsUnloaded(object sender, EventArgs e)
        {
            ErrorHandling.LogTrace(sender, new Trace("Plugins Unloaded"));
            if (PluginsUnloaded != null)
            {
                PluginsUnloaded(sender, e);
            }
        }
        internal static void CallPluginInitilized(object sender, EventArgs e)
        {
            ErrorHandling.LogTrace(sender, new Trace(sender + " Initilized"));
            if (PluginInitilized != null)
            {
                PluginInitilized(sender, e);
            }
        }

        internal static void CallPluginDisposed(object sender, EventArgs e)
        {
            ErrorHandling.LogTrace(sender, new Trace(sender + " Disposed"));
            if (PluginDisposed != null)
            {
                PluginDisposed(sender, e);
            }
        }
        internal static void callPluginActivated(object sender, EventArgs e)
        {
            ErrorHandling.LogTrace(sender, new Trace(sender + " Activated"));
            if (PluginActivated != null)
            {
                PluginActivated(sender, e);
            }
        }
        internal static void callPluginDeactivated(object sender, EventArgs e)
        {
            ErrorHandling.LogTrace(sender, new Trace(sender + " Deactivated"));
            if (PluginDeactivated != null)
            {
                PluginDeactivated(sender, e);
            }
        }
        /// <summary>
        /// Unlike the other raisers, this one writes no trace entry.
        /// </summary>
        internal static void callFrameworkClosing(object sender, EventArgs e)
        {
            if (FrameworkClosing != null)
            {
                FrameworkClosing(sender, e);
            }
        }
        internal static void callHardwareChangeDetected(object sender, EventArrivedEventArgs e)
        {
            ErrorHandling.LogTrace(sender, new Trace("Hardware change detected: " + e.ToString()));
            if (HardwareChangeDetected != null)
            {
                HardwareChangeDetected(sender, e);
            }
        }
        internal static void callDeviceAdded(object sender, EventArrivedEventArgs e)
        {
            ErrorHandling.LogTrace(sender, new Trace("Hardware added: " + e.ToString()));
            if (DeviceAdded != null)
            {
                DeviceAdded(sender, e);
            }
        }
        internal static void callDeviceRemoved(object sender, EventArrivedEventArgs e)
        {
            ErrorHandling.LogTrace(sender, new Trace("Hardware removed: " + e.ToString()));
            if (DeviceRemoved != null)
            {
                DeviceRemoved(sender, e);
            }
        }
        public static void callDeviceStateChanged(object sender, EventArgs e)
        {
            // A non-null delegate always has at least one target, so the count test adds nothing
            // beyond the null check.
            if(DeviceStateChanged != null && DeviceStateChanged.GetInvocationList().Count() > 0)
            {
                DeviceStateChanged(sender, e);
            }
        }

        public static event EventHandler<PageNavigationEventArgs> PageNavigation;
        public static void NavigateMainPage(Page page)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot cause a null invocation.
            EventHandler<PageNavigationEventArgs> onPageRequest = PageNavigation;
            if (onPageRequest != null)
            {
                // Raised with a null sender; handlers receive the page only through the arguments.
                onPageRequest(null, new PageNavigationEventArgs(page));
            }
        }

        public static event EventHandler<EditSettingsEventArgs> EditSettingsCalled;

        public static void EditSettings( SettingGroup mySettingGroup, bool saveButton = false, bool autoSave = false )
        {
            EventHandler<EditSettingsEventArgs> onEditSettingsCalled = EditSettingsCalled;
            if (onEditSettingsCalled != null)
            {
                onEditSettingsCalled(null, new EditSettingsEventArgs(mySettingGroup, saveButton, autoSave));
            }
        }

        public static event EventHandler<EditSettingsEventArgs> PopupSettingsOverlayCalled;
        public static void PopupSettingsOverlay(SettingGroup mySettingGroup)
        {
            // This raises PopupSettingsOverlayCalled, or EditSettingsCalled while nothing handles
            // the overlay, and always shows a save button without autosave.
            EventHandler<EditSettingsEventArgs> popupSettingsOverlayCalled = PopupSettingsOverlayCalled ?? EditSettingsCalled;
            if (popupSettingsOverlayCalled != null)
            {
                popupSettingsOverlayCalled(null, new EditSettingsEventArgs(mySettingGroup, true, false));
            }
        }
    }

    public class UIEventArgs : EventArgs
    {
        public IntPtr hwnd {get;set;}
        public String WindowName { get; set; }
    }
    public class PageNavigationEventArgs : EventArgs
    {
        public PageNavigationEventArgs(Page myPage)
        {
            this.page = myPage;
        }
        public Page page { get; set; }
    }
    public class EditSettingsEventArgs : EventArgs
    {
        public EditSettingsEventArgs(SettingGroup mySettingGroup, bool saveButton = false, bool autoSave = false)
        {
            this.settingGroup = mySettingGroup;
            this.SaveButton = saveButton;
            this.AutoSave = autoSave;
        }
        public SettingGroup settingGroup { get; set; }
        public bool SaveButton { get; set;}
        public bool AutoSave { get; set; }
    }
}
