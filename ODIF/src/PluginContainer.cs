namespace ODIF
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Newtonsoft.Json;

    using ODIF.Extensions;

    /// <summary>
    /// Plugin container class, used to wrap and extract information of a plugin.
    /// Once disposed it is removed from ODIF.Global.Hashes, ODIF.Global.InverseHashes and ODIF.Global.ParentStore.
    /// </summary>
    [JsonConverter(typeof(SelectedPluginConverter))]
    public class PluginContainer : MarshalByRefObject, INotifyPropertyChanged
    {
        #region Class Events

        /// <summary>
        /// Occurs once an plugin has been activated (this is NOT the same as initilizing)
        /// </summary>
        public event EventHandler PluginActivated;

        /// <summary>
        /// Occurs once the plugin has been deactivated
        /// </summary>
        public event EventHandler PluginDeactivated;

        /// <summary>
        /// Occurs once an plugin has been initilized.
        /// </summary>
        public event EventHandler PluginInitilized;

        /// <summary>
        /// Occurs once an plugin has been disposed.
        /// </summary>
        public event EventHandler PluginDisposed;
        
        /// <summary>
        /// Occurs once plugin server information have been received
        /// </summary>
        public event EventHandler PluginServerInfoReceived;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Class Events

        #region Class Members

        private Type _PluginClassType;
        private IMPlugin _Instance;
        private PluginTypes _PluginType;
        private DLFile _PluginServerInfo;
        private PluginConfiguration _PluginConfiguration;
        private int _PluginServerID = 0;
        private bool _isActive = false;

        #endregion Class Members

        #region Getters & Setters

        /// <summary>
        /// Type information of the plugins class
        /// </summary>
        public Type PluginClassType
        {
            get
            {
                return _PluginClassType;
            }
        }

        /// <summary>
        /// The file ID of the plugin on the plugin server.
        /// </summary>
        public int PluginServerID
        {
            get
            {
                return _PluginServerID;
            }
        }

        /// <summary>
        /// Plugins meta information from the PluginInfo attribute
        /// </summary>
        public PluginInfo PluginMetaInfo { get; internal set; } = null;

        /// <summary>
        /// Returns the icon of this plugin
        /// </summary>
        public ImageSource PluginIcon
        {
            get
            {
                // If the icon path is missing, blank or cannot be loaded (for example a malformed
                // URI), the bundled missing-icon resource is returned rather than an exception.
                if (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).Count() > 0)
                {
                    if (!string.IsNullOrWhiteSpace(((Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).First() as PluginInfo)).PluginIconPath))
                    {
                        try
                        {
                            return new BitmapImage(new Uri(((Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).First() as PluginInfo)).PluginIconPath));
                        }
                        catch
                        {
                        }
                    }
                }

                return new BitmapImage(new Uri("pack://application:,,,/ODIF;component/Resources/Missing.ico"));
            }
        }

        /// <summary>
        /// Returns the name of this plugin
        /// </summary>
        public string PluginName
        {
            get
            {
                // Name, description, author and safe name have no fallback. A class without a
                // PluginInfo attribute throws MissingMetadata, and so does ToString.
                if (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).Count() > 0)
                {
                    return (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).First() as PluginInfo).PluginName;
                }

                throw new MissingMetadata();
            }
        }

        /// <summary>
        /// Returns the description of this plugin
        /// </summary>
        public string PluginDescription
        {
            get
            {
                if (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).Count() > 0)
                {
                    return (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).First() as PluginInfo).PluginDescription;
                }

                throw new MissingMetadata();
            }
        }

        /// <summary>
        /// Returns the author name of this plugin
        /// </summary>
        public string PluginAuthorName
        {
            get
            {
                if (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).Count() > 0)
                {
                    return (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).First() as PluginInfo).PluginAuthorName;
                }

                throw new MissingMetadata();
            }
        }

        /// <summary>
        /// The safe name of this plugin
        /// </summary>
        public string PluginSafeName
        {
            get
            {
                if (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).Count() > 0)
                {
                    // Removes every run of characters outside ASCII letters and digits, so "My
                    // Pad-2!" becomes "MyPad2". Names that differ only in spacing or punctuation
                    // give the same safe name.
                    return Regex.Replace((Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).First() as PluginInfo).PluginName, "[^0-9a-zA-Z]+", "");
                }

                throw new MissingMetadata();
            }
        }

        /// <summary>
        /// Returns the version of this plugin
        /// </summary>
        public Version PluginVersion
        {
            get
            {
                // A missing attribute, a null version string or one Version cannot parse ("1.2"
                // parses, "1" does not) falls back to the assembly version: that of Assembily, or,
                // before it is set, that of the plugin class.
                try
                {
                    if (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).Count() > 0)
                    {
                        if ((Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).First() as PluginInfo).PluginVersion != null)
                        {
                            return new Version((Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).First() as PluginInfo).PluginVersion);
                        }
                    }
                }
                catch
                {
                }

                return (Assembily ?? _PluginClassType.Assembly).GetName().Version;
            }
        }

        /// <summary>
        /// Type information of the plugins assembly
        /// </summary>
        public Assembly Assembily { get; set; }

        /// <summary>
        /// File location of the assembly
        /// </summary>
        public string PluginPath { get; set; }

        /// <summary>
        /// returns if this plugin instance is active
        /// </summary>
        public bool isActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                // activate or deactivate runs only when the state actually changes. Exceptions
                // from either are swallowed, so setting this property does not throw.
                try
                {
                    if (value && !_isActive)
                    {
                        activate();
                    }
                    else if (!value && _isActive)
                    {
                        deactivate();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the type of this plugin
        /// </summary>
        public PluginTypes PluginType
        {
            get
            {
                return _PluginType;
            }
        }

        /// <summary>
        /// If this plugin is a DynamicDeviceList
        /// this member represents the amount of devices to dynamicly load.
        /// </summary>
        public int DynamicDevicesCount { get; set; } = 0;

        /// <summary>
        /// The real instance of the plugin
        /// </summary>
        public IMPlugin Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// The devices of the plugin instance, when it is a DevicePlugin
        /// </summary>
        public System.Collections.Generic.IEnumerable<Device> Devices
        {
            get
            {
                return (_Instance as DevicePlugin)?.Devices ?? Enumerable.Empty<Device>();
            }
        }

        /// <summary>
        /// Contains raw information from the plugin server.
        /// </summary>
        public DLFile PluginServerInfo
        {
            get
            {
                return _PluginServerInfo;
            }
        }

        /// <summary>
        /// Stores plugin configurations
        /// </summary>
        public PluginConfiguration PluginConfiguration
        {
            get
            {
                return _PluginConfiguration;
            }
        }

        /// <summary>
        /// Is this plugin regsitered for custom plugin configuration
        /// </summary>
        public bool PluginConfigurable
        {
            get
            {
                // This is true only while an instance exists, which is why activate and deactivate
                // both raise PropertyChanged for it.
                return (_Instance is pluginSettings);
            }
        }

        /// <summary>
        /// Returns true if an update is available to download (from the plugin server)
        /// </summary>
        public bool UpdateAvailable
        {
            get
            {
                // No server info or an empty release means no update, and so does a release
                // string Version cannot parse. Otherwise Version ordering decides, so release
                // "1.10" is newer than 1.9.
                if (this.PluginServerInfo == null || string.IsNullOrWhiteSpace(this.PluginServerInfo.release))
                {
                    return false;
                }

                Version release;
                return Version.TryParse(this.PluginServerInfo.release, out release) && release > this.PluginVersion;
            }
        }

        #endregion Getters & Setters

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ODIF.PluginContainer" /> class.
        /// </summary>
        public PluginContainer()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ODIF.PluginContainer" /> class.
        /// </summary>
        /// <param name="PluginClassType">Type of the plugin class.</param>
        public PluginContainer(Type PluginClassType)
        {
            // A constructor cannot report failure; call loadPlugin directly to get the result.
            loadPlugin(PluginClassType);
        }

        /// <summary>
        /// Loads the plugin.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns><c>true</c> if a plugin was loaded, <c>false</c> otherwise.</returns>
        public bool loadPlugin(string path)
        {
            // Set before loading, so the path is kept even when loading fails. On success,
            // loadPlugin(Type) replaces it with the path from the assembly's code base.
            PluginPath = path;

            try
            {
                // Any failure, including a file that is not a managed assembly, returns false.
                Assembly assembly = Assembly.Load(AssemblyName.GetAssemblyName(path));
                return loadPlugin(assembly);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the plugin.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns><c>true</c> if a plugin was loaded, <c>false</c> otherwise.</returns>
        public bool loadPlugin(Assembly assembly)
        {
            Assembily = assembly;
            Type pluginType = typeof(IMPlugin);

            try
            {
                if (assembly != null)
                {
                    // Only the first concrete class implementing IMPlugin is loaded, and any
                    // further plugin classes in the assembly are ignored. If some types fail to
                    // load, GetTypes throws and false is returned.
                    foreach (Type type in assembly.GetTypes())
                    {
                        if (!type.IsInterface && !type.IsAbstract && type.GetInterface(pluginType.FullName) != null)
                        {
                            if (type != typeof(IMPlugin) && typeof(IMPlugin).IsAssignableFrom(type))
                            {
                                return loadPlugin(type);
                            }
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Loads the plugin.
        /// </summary>
        /// <param name="PluginClassType">Assembly containing the plugin as Type</param>
        /// <returns><c>true</c> if the plugin was loaded, <c>false</c> otherwise.</returns>
        public bool loadPlugin(Type PluginClassType)
        {
            _PluginClassType = PluginClassType;

            try
            {
                // The code base URI is unescaped, so "%20" becomes a space.
                PluginPath = Uri.UnescapeDataString(new UriBuilder(PluginClassType.Assembly.CodeBase).Path);

                // Only the direct base class is compared. A plugin that derives through an
                // intermediate class keeps its previous PluginType.
                if (PluginClassType.BaseType == typeof(InputModificationPlugin))
                {
                    _PluginType = PluginTypes.InputModification;
                }
                if (PluginClassType.BaseType == typeof(InputDevicePlugin))
                {
                    _PluginType = PluginTypes.InputDevice;
                }
                if (PluginClassType.BaseType == typeof(OutputDevicePlugin))
                {
                    _PluginType = PluginTypes.OutputDevice;
                }
                if (PluginClassType.BaseType == typeof(ApplicationPlugin))
                {
                    _PluginType = PluginTypes.Application;
                }

                _PluginClassType = PluginClassType;

                // Without a PluginInfo attribute the server ID stays 0, and loadServerInfo then
                // returns without contacting the server.
                if (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).Count() > 0)
                {
                    _PluginServerID = (Attribute.GetCustomAttributes(_PluginClassType).Where(t => t is PluginInfo).First() as PluginInfo).PluginID;
                }

                _PluginConfiguration = new ODIF.PluginConfiguration(PluginClassType);

                // The lookup runs on a new foreground thread, so loadPlugin returns true before
                // server info arrives. The process stays alive until the download ends.
                Thread asyncServerInfo = new Thread(new ThreadStart(loadServerInfo));
                asyncServerInfo.Start();
            }
            catch
            {
                return false;
            }

            return true;
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Loads the plugin server information.
        /// </summary>
        private void loadServerInfo()
        {            
            if (_PluginServerID == 0)
            {
                return;
            }

            // Assigned before the download, so PluginServerInfo is non-null while the request is
            // pending or after it fails.
            _PluginServerInfo = new DLFile();

            try
            {
                using (WebClient client = new WebClient())
                {                    
                    JsonConvert.PopulateObject(client.DownloadString(Global.ServerUrl("http://downloads.example/CloudInterface/core.php?function=dlFile&id=" + _PluginServerID)), _PluginServerInfo);
                }
            }
            catch
            {
            }            

            // This still fires after a failed download, because errors above are swallowed.
            // Handlers run on this worker thread, not the UI thread.
            if (PluginServerInfoReceived != null)
            {
                PluginServerInfoReceived(this, EventArgs.Empty);
            }

            if (UpdateAvailable)
            {
                Global.callUpdateAvailable(this, EventArgs.Empty);
            }
        }

        #endregion Private Methods

        #region Plugin Methods

        /// <summary>
        /// Starts the plugin.
        /// </summary>
        /// <returns>Always <c>true</c>.</returns>
        public bool activate()
        {
            // PluginActivated and the global notice fire before a new instance is created.
            // PluginInitilized below is the first point where Instance and its devices are ready.
            if (PluginActivated != null)
            {
                PluginActivated(this, EventArgs.Empty);
            }

            Global.callPluginActivated(this, EventArgs.Empty);

            // InputModification plugins get no instance here, so Instance keeps whatever it held
            // before.
            if (_PluginType != PluginTypes.InputModification)
            {
                _Instance = (IMPlugin)Activator.CreateInstance(_PluginClassType);
            }

            _isActive = true;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.PluginConfigurable)));
            }

            if (_Instance is DynamicDeviceList)
            {
                // Devices are added one at a time until the count reaches DynamicDevicesCount;
                // with a count of 0 nothing is added. If an AddDevice call adds nothing, a warning
                // is logged and the loop stops instead of repeating forever.
                while ((_Instance as DevicePlugin).Devices.Count() < DynamicDevicesCount)
                {
                    int n = (_Instance as DevicePlugin).Devices.Count();

                    (_Instance as DynamicDeviceList).AddDevice();

                    if ((_Instance as DevicePlugin).Devices.Count() == n)
                    {
                        ErrorHandling.LogWarning(this, new Warning("Plugin is not able to dynamically load devices from last instance."));
                        break;
                    }
                }
            }

            Hash.BuildHash();

            if (PluginInitilized != null)
            {
                PluginInitilized(this, EventArgs.Empty);
            }

            Global.CallPluginInitilized(this, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Stops the plugin.
        /// </summary>
        /// <returns>Always <c>true</c>.</returns>
        public bool deactivate()
        {
            // Deactivation events fire before anything is torn down, so handlers still see the
            // live instance.
            if (PluginDeactivated != null)
            {
                PluginDeactivated(this, EventArgs.Empty);
            }

            Global.callPluginDeactivated(this, EventArgs.Empty);

            // dispose must run while isActive is still true, because it disposes the instance only
            // in that state. Clearing the flag first would skip Instance.Dispose.
            dispose();

            if (isActive)
            {
                _Instance = null;
                _isActive = false;
            }            

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.PluginConfigurable)));
            }

            return true;
        }

        /// <summary>
        /// Clears all memory used by this plugin.
        /// </summary>
        /// <returns>Always <c>true</c>.</returns>
        public bool dispose()
        {
            // The instance is disposed only while the container is active. Calling dispose on its
            // own leaves _isActive and _Instance unchanged.
            if (isActive)
            {
                if (_Instance != null)
                {
                    _Instance.Dispose();
                }
            }

            // Each global store is locked separately, so another thread can see this container
            // removed from one store but not yet from the next.
            lock (Global.Hashes)
            {
                Global.Hashes.RemoveByValue(this);
            }

            lock (Global.InverseHashes)
            {
                Global.InverseHashes.Remove(this);
            }

            lock (Global.ParentStore)
            {
                // Removes both the entries whose value is this container and the entry keyed by
                // it.
                Global.ParentStore.RemoveByValue(this);
                Global.ParentStore.Remove(this);
            }

            // Fires only after the container has been removed from all three global stores.
            if (PluginDisposed != null)
            {
                PluginDisposed(this, EventArgs.Empty);
            }

            Global.CallPluginDisposed(this, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Throws MissingMetadata when the class has no PluginInfo attribute.
        /// </summary>
        public override string ToString()
        {
            return PluginName + " (" + PluginVersion + ")";
        }

        #endregion Plugin Methods
    }
}
