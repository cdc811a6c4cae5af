/*
 * Holds the application's shared state: plugin containers, mappings, setting groups, menus, hash
 * lookups and the list of input devices from active plugins. The constructor registers a few
 * localized loading messages, starts three WMI watchers that forward device changes to Global's
 * events, and builds the settings tree before loading saved values into it. LoadPlugins first runs
 * pending installers, then loads every plugin DLL under the plugins directory, restores each
 * plugin's saved Active flag and device count, activates the flagged ones, builds the hash table
 * and raises the plugins-loaded event. StopPlugins reverses this: it stops the watchers and the
 * mapping thread, saves each plugin's state, then disposes the plugins. The input device list is
 * replaced whenever Global reports a device list change, a plugin initialization or a plugin
 * disposal.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Resources;
using System.Windows;
using ODIF.Localization;
using ODIF.Extensions;
using System.Runtime.ConstrainedExecution;
using System.Reflection;
using System.Threading;
using System.Diagnostics;

namespace ODIF
{
    /// <summary>
    /// Derives from MarshalByRefObject, so a caller in another application domain works on this
    /// instance through a proxy rather than on a serialized copy.
    /// </summary>
    class GlobalStore : MarshalByRefObject
    {
        /// <summary>
        /// StopPlugins aborts this thread if it is set and still alive, then clears the reference.
        /// </summary>
        private Thread mappingActionThread;

        /// <summary>
        /// An observable (and synchronizing) collection of plugins
        /// This is used to load/access/unload the plugins available to the application
        /// </summary>
        public AsyncObservableCollection<PluginContainer>
            Plugins = new AsyncObservableCollection<PluginContainer>();

        /// <summary>
        /// A collection of the devices from all active input device plugins
        /// A new instance is created each time the device list changes or a plugin is initialized or disposed.
        /// </summary>
        internal AsyncObservableCollection<Device> inputDevices;

        /// <summary>
        /// An observable (and synchronizing) collection of mappings to run
        /// </summary>
        public AsyncObservableCollection<InitialMappingConnector> Mappings
            = new AsyncObservableCollection<InitialMappingConnector>();

        public ICollection<IMPlugin> ActivePlugins { get; set; }

        public ICollection<Type> InstalledPlugins { get; set; }

        /// <summary>
        /// The constructor replaces this initializer with a new empty dictionary, so anything
        /// stored before construction finishes is dropped.
        /// </summary>
        public Dictionary<string, dynamic> Hashes = new Dictionary<string, dynamic>();

        public AsyncObservableCollection<ApplicationMenuItem> MainMenu { get; set; }

        public AsyncObservableCollection<ApplicationMenuItem> Toolbar { get; set; }

        /// <summary>
        /// Set to an empty dictionary in the constructor; only code in this assembly can replace
        /// it.
        /// </summary>
        public Dictionary<object, string> InverseHashes { get; internal set; }

        public Dictionary<object, dynamic> ParentStore = new Dictionary<object, dynamic>();
        /// <summary>
        /// The base setting group that contains all common application settings, some of which can be edited by plugins
        /// </summary>
        public SettingGroup Settings = new SettingGroup("Application Settings", "Common application settings.");

        /// <summary>
        /// Holds one subgroup per loaded plugin, named after the plugin and holding "Active" and
        /// "Devices Count". LoadPlugins loads its saved values and StopPlugins writes and saves
        /// them.
        /// </summary>
        internal SettingGroup installedPlugins = new SettingGroup("Installed Plugins", "");
        internal bool IsShuttingDown { get; set; }

        /// <summary>
        /// The three watchers are started in the constructor. StopPlugins stops, disposes and nulls
        /// each one, so a second call skips them.
        /// </summary>
        public ManagementEventWatcher HardwareWatcher { get; set; }
        public ManagementEventWatcher DeviceArrivedWatcher { get; set; }
        public ManagementEventWatcher DeviceRemovedWatcher { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalStore"/> class.
        /// Basic initialization
        /// </summary>
        public GlobalStore()
        {
            IsShuttingDown = false;
            // Routes exceptions that nothing catches in the current application domain to the
            // shared error handler.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ErrorHandling.UnhandledExceptionEventHandler);
            // Each loading phrase is registered for en-US with only its key, and for de-DE and
            // ru-RU with a translation. The key is the English text that callers pass in.
            LocalizedStrings.Add("en-US", "Loading Plugin");
            LocalizedStrings.Add("de-DE", "Loading Plugin", "Wird Geladen");
            LocalizedStrings.Add("ru-RU", "Loading Plugin", "загрузка");

            LocalizedStrings.Add("en-US", "successfully loaded");
            LocalizedStrings.Add("de-DE", "successfully loaded", "erfolgreich geladen");
            LocalizedStrings.Add("ru-RU", "successfully loaded", "загружен успешно");

            LocalizedStrings.Add("en-US", "failed to load");
            LocalizedStrings.Add("de-DE", "failed to load", "konnte nicht geladen werden");
            LocalizedStrings.Add("ru-RU", "failed to load", "Не удалось загрузить");
            // Plugins has had nothing added to it yet, so this starts as an empty collection. The
            // handlers subscribed below replace it once plugins exist.
            inputDevices = new AsyncObservableCollection<Device>(
                Plugins
                .Where(p => p.PluginType == PluginTypes.InputDevice)
                .Where(p => p.isActive)
                .SelectMany(d => (d.Instance as DevicePlugin).Devices));
            // All three events go to the same rebuild, so the list follows plugin activation and
            // disposal as well as device changes reported by plugins.
            Global.InputDeviceListChanged += RebuildConnectedInputDeviceList;
            Global.PluginInitilized += RebuildConnectedInputDeviceList;
            Global.PluginDisposed += RebuildConnectedInputDeviceList;
            HardwareWatcher = new ManagementEventWatcher();
            // In Win32_DeviceChangeEvent, types 2 and 3 are device arrival and device removal.
            // Other configuration changes are filtered out by WMI before they reach the handler.
            WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 OR EventType = 3");
            HardwareWatcher.EventArrived += new EventArrivedEventHandler(Global.callHardwareChangeDetected);
            HardwareWatcher.Query = query;
            HardwareWatcher.Start();

            DeviceArrivedWatcher = new ManagementEventWatcher();
            DeviceArrivedWatcher.EventArrived += new EventArrivedEventHandler(Global.callDeviceAdded);
            // WITHIN 2 has WMI poll every two seconds for newly created Win32_PnPEntity instances,
            // so arrivals are reported with up to that delay.
            DeviceArrivedWatcher.Query = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");
            DeviceArrivedWatcher.Start();

            DeviceRemovedWatcher = new ManagementEventWatcher();
            DeviceRemovedWatcher.EventArrived += new EventArrivedEventHandler(Global.callDeviceRemoved);
            DeviceRemovedWatcher.Query = new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");
            DeviceRemovedWatcher.Start();

            InstalledPlugins = new List<Type>();
            Hashes = new Dictionary<string, dynamic>();
            InverseHashes = new Dictionary<object, string>();
            this.ParentStore = new Dictionary<object, dynamic>();

            // buildApplicationSettings runs last because it loads saved settings and switches the
            // thread culture.
            buildMainMenu();
            buildToolbar();
            buildApplicationSettings();
        }

        /// <summary>
        /// Replaces inputDevices with a fresh collection of the devices of every active
        /// input-device plugin instead of changing the existing one. Code that kept the previous
        /// reference still sees the old contents.
        /// </summary>
        private void RebuildConnectedInputDeviceList(object sender, EventArgs e)
        {
                inputDevices = new AsyncObservableCollection<Device>(
                Plugins
                .Where(p => p.PluginType == PluginTypes.InputDevice)
                .Where(p => p.isActive)
                .SelectMany(d => (d.Instance as DevicePlugin).Devices));

        }
        /// <summary>
        /// Only forwards to Global.callHardwareChangeDetected, the handler the constructor attaches
        /// directly to HardwareWatcher.
        /// </summary>
        private void HardwareDeviceChange(object sender, EventArrivedEventArgs e)
        {
            Global.callHardwareChangeDetected(sender, e);
        }

        /// <summary>
        /// Builds the fixed tree: hidden account settings, then general (startup, UI, localization,
        /// performance), theme, update and advanced groups. Every setting must be added before
        /// Settings.loadSettings, so saved values have a setting to land on. Other code looks
        /// settings up by these group and setting names, so renaming one breaks those lookups.
        /// </summary>
        private void buildApplicationSettings()
        {
            SettingGroup accountSettings = new SettingGroup("Account settings", "");
            // The account group is marked not visible but is still loaded with the rest.
            accountSettings.visible = false;
            this.Settings.groups.Add(accountSettings);
            Setting accountUsername = new Setting("Username", "", SettingControl.TextField, SettingType.Text, null, true, true);
            accountSettings.settings.Add(accountUsername);
            Setting accountPassword = new Setting("Password", "", SettingControl.TextField, SettingType.Text, null, true, true);
            accountSettings.settings.Add(accountPassword);
            Setting accountHash = new Setting("Hash", "", SettingControl.TextField, SettingType.Text, null, true, true);
            accountSettings.settings.Add(accountHash);
            SettingGroup main = new SettingGroup("General settings", "");
            this.Settings.groups.Add(main);
            SettingGroup themeSettings = new SettingGroup("Theme settings", "");
            this.Settings.groups.Add(themeSettings);
            SettingGroup updateSettings = new SettingGroup("Update settings", "");
            this.Settings.groups.Add(updateSettings);
            SettingGroup advancedSettings = new SettingGroup("Advanced settings", "");
            this.Settings.groups.Add(advancedSettings);
            Setting formatSettingsFiles = new Setting("Format settings files for readibility", "Uses indents and linebreaks to make the settings files more human readable at the expense of larger file sizes.", SettingControl.Checkbox, SettingType.Bool, false, true, true);
            formatSettingsFiles.descriptionVisibility = DescriptionVisibility.SubText;
            advancedSettings.settings.Add(formatSettingsFiles);
            Setting serverAddress = new Setting("Server address", "Where the program asks for plugins, updates, login and announcements; empty for the fixed hosts.", SettingControl.TextField, SettingType.Text, "", true, true);
            advancedSettings.settings.Add(serverAddress);
            SettingGroup startupSettings = new SettingGroup("Startup settings", "");
            main.groups.Add(startupSettings);
            SettingGroup uiSettings = new SettingGroup("UI settings", "");
            main.groups.Add(uiSettings);
            Setting minimizeButtonAction = new Setting("Minimize button action", "", SettingControl.Dropdown, SettingType.Text, "Close UI", true, true);
            // Both button actions offer the same four options. The minimize default is "Close UI"
            // and the close default is "Shutdown IM with prompt".
            minimizeButtonAction.configuration.Add("options", new List<String> { "Minimize to taskbar", "Close UI", "Shutdown IM with prompt", "Shutdown IM without prompt" });
            uiSettings.settings.Add(minimizeButtonAction);
            Setting closeButtonAction = new Setting("Close button action", "", SettingControl.Dropdown, SettingType.Text, "Shutdown IM with prompt", true, true);
            closeButtonAction.configuration.Add("options", new List<String> { "Minimize to taskbar", "Close UI", "Shutdown IM with prompt", "Shutdown IM without prompt" });
            uiSettings.settings.Add(closeButtonAction);
            Setting showTrayIcon = new Setting("Show system tray icon", "Requires restart.", SettingControl.Checkbox, SettingType.Bool, true, true, true);
            uiSettings.settings.Add(showTrayIcon);
            SettingGroup localizationSettings = new SettingGroup("Localization settings", "");
            main.groups.Add(localizationSettings);
            Setting language = new Setting("Override default language", "", SettingControl.Dropdown, SettingType.Text, CultureInfo.CurrentUICulture.ToString(), true, true);
            // The dropdown lists the name of every culture .NET knows. The default is the current
            // UI culture, for example "de-DE".
            language.configuration.Add("options", CultureInfo.GetCultures(CultureTypes.AllCultures).ToList().ConvertAll(c => c.ToString()));
            localizationSettings.settings.Add(language);
            Setting startWithWindows = new Setting("Start IM with Windows", "", SettingControl.Checkbox, SettingType.Bool, false, true, true);
            startupSettings.settings.Add(startWithWindows);
            Setting startInBackground = new Setting("Start IM in background", "This prevents the IM UI from showing", SettingControl.Checkbox, SettingType.Bool, false, true, true);
            startupSettings.settings.Add(startInBackground);
            Setting newPluginsDefaultActive = new Setting("New plugins are enabled by default", "", SettingControl.Checkbox, SettingType.Bool, false, true, true);
            startupSettings.settings.Add(newPluginsDefaultActive);
            SettingGroup performanceSettings = new SettingGroup("Performance settings", "");
            main.groups.Add(performanceSettings);
            // Overwrites the defaults above with stored values, so language.settingValue below
            // reflects the user's choice rather than the default.
            Settings.loadSettings();

            // Applies the chosen culture to the constructing thread only. CurrentCulture drives
            // number and date formatting and CurrentUICulture drives resource lookup. If the
            // stored name is not a known culture, the CultureInfo constructor throws.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(language.settingValue);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(language.settingValue);

            // This handler is attached after loading, so restoring the saved value does not touch
            // the registry. Each later change rewrites or removes the entry under the HKCU Run
            // key, which Windows launches at user logon.
            startWithWindows.PropertyChanged += (s, e) =>
            {
                RegistryKey rkApp = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                if (startWithWindows.settingValue)
                {
                    // CodeBase is a file URI. LocalPath turns it into a file system path, and the
                    // quotes keep paths with spaces as one command.
                    string applicationLocation = new Uri(Assembly.GetEntryAssembly().GetName().CodeBase).LocalPath;
                    rkApp.SetValue("DorbeZa", "\"" + applicationLocation + "\"");
                }
                else
                {
                    // Passing false makes DeleteValue do nothing instead of throwing when the
                    // value is already absent.
                    rkApp.DeleteValue("DorbeZa", false);
                }
                rkApp.Close();
            };
        }

        private void buildMainMenu()
        {
            MainMenu = new AsyncObservableCollection<ApplicationMenuItem>();
        }

        private void buildToolbar()
        {
            Toolbar = new AsyncObservableCollection<ApplicationMenuItem>();
        }


        /// <summary>
        /// Reads the assembly identity from the file and loads it by that name. Any exception, for
        /// example for a DLL that is not a .NET assembly, is discarded, so LoadPlugins moves on to
        /// the next file.
        /// </summary>
        public void LoadPluginFromPath(String path)
        {

            try
            {
                Assembly pluginAssembly = Assembly.Load(AssemblyName.GetAssemblyName(path));
                LoadPluginFromAssembly(pluginAssembly);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs PluginInstaller.exe silently, one after another, on each *.pending file in the
        /// downloads folder, and creates that folder when it is missing. It blocks until every
        /// installer exits.
        /// </summary>
        public void InstallPendingUpdates()
        {
            if (!Directory.Exists(Path.Combine(Global.DataDirectory, "downloads")))
            {
                Directory.CreateDirectory(Path.Combine(Global.DataDirectory, "downloads"));
            }
            var downloads = Directory.GetFiles(Path.Combine(Global.DataDirectory, "downloads"), "*.pending", SearchOption.TopDirectoryOnly);
            foreach (var download in downloads)
            {
                var p = Process.Start(new ProcessStartInfo
                {
                    FileName = "PluginInstaller.exe",
                    Arguments = $"/Open \"{download}\" /Silent",
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                });
                // The wait is needed before ExitCode can be read; it also keeps installs from
                // running in parallel.
                p.WaitForExit();
                // On success the ".pending" suffix is removed, replacing any older file of that
                // name. For example, "x.zip.pending" becomes "x.zip". A failed install keeps its
                // .pending file, so the next LoadPlugins tries it again.
                if (p.ExitCode == 0)
                {
                    if (File.Exists(download.Replace(".pending", "")))
                    {
                        File.Delete(download.Replace(".pending", ""));
                    }
                    File.Move(download, download.Replace(".pending", ""));
                }
                else
                {
                    ErrorHandling.LogError(this, new Exception("Failed to install " + download + " Reason code: " + p.ExitCode));
                }
                p.Dispose();
            }
        }

        /// <summary>
        /// Wraps each concrete type implementing IMPlugin in a PluginContainer and registers it. If
        /// GetTypes or any step throws, the error is logged and the remaining types of that
        /// assembly are skipped.
        /// </summary>
        public void LoadPluginFromAssembly(Assembly assembly)
        {
            Type pluginType = typeof(IMPlugin);
            try
            {
                if (assembly != null)
                {
                    foreach (Type type in assembly.GetTypes())
                    {
                        if (type.IsInterface || type.IsAbstract)
                        {
                            continue;
                        }
                        else
                        {
                            // GetInterface compares by full name, so a type matches through any
                            // interface named like IMPlugin, not only through this exact type.
                            if (type.GetInterface(pluginType.FullName) != null)
                            {
                                if (type != typeof(IMPlugin))
                                {
                                    PluginContainer container = new PluginContainer(type);

                                    container.Assembily = assembly;
                                    // CodeBase is a URI, so percent-escapes such as %20 are
                                    // decoded before the plugin's directory is stored.
                                    var uri = new UriBuilder(assembly.CodeBase);
                                    var path = Uri.UnescapeDataString(uri.Path);
                                    container.PluginPath = Path.GetDirectoryName(path);
                                    Plugins.Add(container);
                                    // The setting group is keyed by PluginName, which LoadPlugins
                                    // and StopPlugins later use to read and write this plugin's
                                    // values.
                                    SettingGroup pluginGroup = new SettingGroup(container.PluginName, "");
                                    installedPlugins.groups.Add(pluginGroup);
                                    // A new plugin's Active flag defaults to the global "New
                                    // plugins are enabled by default" setting. Later,
                                    // installedPlugins.loadSettings overwrites it with any value
                                    // saved from an earlier run.
                                    pluginGroup.settings.Add(new Setting("Active", "", SettingControl.Checkbox, SettingType.Bool, Global.Settings.getSetting("General settings", "Startup settings", "New plugins are enabled by default")));
                                    pluginGroup.settings.Add(new Setting("Devices Count", "", SettingControl.TextField, SettingType.Integer, 0, true, true));
                                    // The container is registered under the full type name and
                                    // under the first namespace segment. For example, type
                                    // Foo.Bar.Baz is registered as "Foo.Bar.Baz" and as "Foo".
                                    Global.ParentStore.AddUnique(type.ToString(), container);
                                    Global.ParentStore.AddUnique(type.ToString().Split('.')[0], container);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHandling.LogError(this, e);
            }
        }

        /// <summary>
        /// With loadOnly true, plugins are found, registered and hashed but none is activated, and
        /// the "none activated" notice is skipped.
        /// </summary>
        public void LoadPlugins(Boolean loadOnly=false)
        {
            InstallPendingUpdates();
            String pluginPath = Global.PluginsDirectory;
            if (Directory.Exists(pluginPath))
            {
                String[] pluginFiles = Directory.GetFiles(pluginPath,"*.dll", SearchOption.AllDirectories);
                foreach (String pluginFile in pluginFiles)
                {
                    // Any file named ODIF.dll is skipped wherever it sits in the tree.
                    if (Path.GetFileName(pluginFile)=="ODIF.dll")
                    {
                        continue;
                    }
                    LoadPluginFromPath(pluginFile);
                }
                // Runs only after every assembly is loaded, so each plugin's group exists and
                // receives its saved Active and Devices Count values.
                installedPlugins.loadSettings();
                foreach (PluginContainer p in Plugins)
                {
                    Console.WriteLine(LocalizedStrings.Retreive("Found Plugin") + " " + p.PluginName + "...");
                    if (installedPlugins.getSetting(p.PluginName, "Active") && !loadOnly)
                    {
                        try
                        {
                            Console.WriteLine("     Loading " + p.PluginName);
                            Console.WriteLine("     (" + p.PluginVersion + ") : " + p.PluginAuthorName);
                            // The saved device count is handed to the plugin before activate, so
                            // it can recreate that many dynamic devices.
                            p.DynamicDevicesCount = installedPlugins.getSetting(p.PluginName, "Devices Count");
                            p.activate();
                            Console.WriteLine("     Loaded ");
                        }
                        catch (Exception e)
                        {
                            // A failed activation is logged and the loop carries on with the next
                            // plugin.
                            ErrorHandling.LogError(this, e);
                        }
                    }
                }
                // The hash table is built after activation, so it can include what active plugins
                // contribute. Only then are listeners told that loading is done.
                Hash.BuildHash();
                Global.callPluginsLoaded(this, EventArgs.Empty);
                if (Plugins.Count == 0)
                {
                    ErrorHandling.LogInfo(this, new Info("It appears you have not yet installed any plugins. DorbeZa 2 is plugin driven and without them doesnt do anything. Begin by clicking the [Plugins] option then use the [Plugin Browser] to find and download plugins."));
                }
                if (Plugins.Count() > 0 && !loadOnly)
                {
                    if (Plugins.Where(p => p.isActive).Count() == 0)
                    {
                        ErrorHandling.LogInfo(this, new Info("You have plugins installed, but none are activated. To activate a plugin click the [Plugins] option."));
                        return;
                    }
                }
            }
            else
            {
                // When the plugins directory is missing, it is created and nothing is loaded. No
                // hash is built and no plugins-loaded event is raised in this case.
                Directory.CreateDirectory(pluginPath);
            }
        }

        /// <summary>
        /// Disposes the plugin before removing it, both under a lock on Global.Plugins. This
        /// excludes only other code that locks the same collection.
        /// </summary>
        public void UnloadPlugin(PluginContainer plugin)
        {
            lock (Global.Plugins)
            {
                plugin.dispose();
                Global.Plugins.Remove(plugin);
            }
        }

        /// <summary>
        /// Call once at shutdown. Watchers and the mapping thread stop first, so no device events
        /// or mapping work reach plugins while they are being disposed.
        /// </summary>
        public void StopPlugins()
        {
            if(HardwareWatcher!= null)
            {
                HardwareWatcher.Stop();
                HardwareWatcher.Dispose();
                HardwareWatcher = null;
            }
            if (DeviceArrivedWatcher != null)
            {
                DeviceArrivedWatcher.Stop();
                DeviceArrivedWatcher.Dispose();
                DeviceArrivedWatcher = null;
            }
            if (DeviceRemovedWatcher != null)
            {
                DeviceRemovedWatcher.Stop();
                DeviceRemovedWatcher.Dispose();
                DeviceRemovedWatcher = null;
            }
            if (mappingActionThread != null && mappingActionThread.IsAlive)
            {
                // Thread.Abort raises a ThreadAbortException inside the mapping thread rather than
                // waiting for it to finish.
                mappingActionThread.Abort();
                mappingActionThread = null;
            }
            foreach (PluginContainer p in Plugins)
            {
                // State is read before dispose, while isActive and the device list still describe
                // the running plugin.
                installedPlugins.setSetting(p.isActive, p.PluginName, "Active");
                // The device count is stored only for instances that implement DynamicDeviceList.
                // LoadPlugins passes it back through DynamicDevicesCount on the next start.
                if (p.Instance is DynamicDeviceList)
                {
                    installedPlugins.setSetting((p.Instance as DevicePlugin).Devices.Count(), p.PluginName, "Devices Count");
                }
                p.dispose();
            }
            // Saved once after every plugin is recorded, then listeners are told the plugins are
            // unloaded.
            installedPlugins.saveSettings();
            Global.callPluginsUnloaded(this, EventArgs.Empty);

        }

    }
}
