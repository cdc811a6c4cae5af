/*
 * A WPF page that lets the user pick a mapping source (a device channel or a mapping plugin) and
 * stores the pick in SelectedItem. Boolean dependency properties choose which device groups and
 * channel directions are offered. Each setter raises PropertyChanged for the computed list it
 * affects, and the lists are rebuilt from Global.Plugins on every read. While the page is loaded,
 * global device-list events re-notify InputDevices and OutputDevices. Clicking a device opens a
 * ChannelMenuPopup whose channel selection is copied into SelectedItem, and plugins implementing
 * DynamicDeviceList can have devices added or removed.
 */
using ODIF;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;

namespace CustomControls_WinX86
{
    /// <summary>
    /// Interaction logic for MappingMenu.xaml
    /// </summary>
    public partial class MappingMenu : Page, INotifyPropertyChanged
    {
        // VISIBILITY MODIFIERS
        public ChannelTypesVisibility channelTypesVisibility { get { 
                // Folds the four channel flags into one flags value for ChannelMenuPopup. Example:
                // if only inputDevicesInputChannelsVisible and outputDevicesOutputChannelsVisible
                // are true, the result is InputDeviceInputChannels | OutputDeviceOutputChannels.
                // If all four are false, it stays none.
                ChannelTypesVisibility result = ChannelTypesVisibility.none;
                if (inputDevicesInputChannelsVisible) result |= ChannelTypesVisibility.InputDeviceInputChannels;
                if (inputDevicesOutputChannelsVisible) result |= ChannelTypesVisibility.InputDeviceOutputChannels;
                if (outputDevicesInputChannelsVisible) result |= ChannelTypesVisibility.OutputDeviceInputChannels;
                if (outputDevicesOutputChannelsVisible) result |= ChannelTypesVisibility.OutputDeviceOutputChannels;
                return result;
        } }

        // SOURCES
        public System.Collections.Generic.List<Device> InputDevices { get {
                // A new list is built on each read, so callers get a snapshot and never the live
                // plugin data. An empty list is returned when input devices are hidden, or when
                // both of their channel flags are false.
                if (inputDevicesVisible)
                {
                    if (inputDevicesInputChannelsVisible || inputDevicesOutputChannelsVisible)
                    {
                        System.Collections.Generic.List<Device> results = new System.Collections.Generic.List<Device>();
                        // With both directions allowed, every device of every active input-device
                        // plugin is listed. With only one direction allowed, a device is kept only
                        // if it has at least one channel in that direction.
                        if (inputDevicesInputChannelsVisible && inputDevicesOutputChannelsVisible)
                        {
                            results.AddRange(Global.Plugins.Where(p => p.isActive && p.PluginType == PluginTypes.InputDevice).SelectMany(p => p.Devices));
                        }
                        else if (inputDevicesInputChannelsVisible && !inputDevicesOutputChannelsVisible)
                        {
                            // Example: a device whose channels are all Output is dropped here, but
                            // it is listed when both flags are true.
                            results.AddRange(Global.Plugins.Where(p => p.isActive && p.PluginType == PluginTypes.InputDevice).SelectMany(p => p.Devices).Where(d => d.Channels.Where(c => c.dataFlowDirection == DataFlowDirection.Input).Count() > 0));
                        }
                        else if (!inputDevicesInputChannelsVisible && inputDevicesOutputChannelsVisible)
                        {
                            results.AddRange(Global.Plugins.Where(p => p.isActive && p.PluginType == PluginTypes.InputDevice).SelectMany(p => p.Devices).Where(d => d.Channels.Where(c => c.dataFlowDirection == DataFlowDirection.Output).Count() > 0));
                        }
                        return results;
                    }
                }
                return new System.Collections.Generic.List<Device>();
            } }
        /// <summary>
        /// Mirrors InputDevices with the output-device flags, reading only active plugins of type
        /// OutputDevice.
        /// </summary>
        public System.Collections.Generic.List<Device> OutputDevices { get {
                if (outputDevicesVisible)
                {
                    if (outputDevicesInputChannelsVisible || outputDevicesOutputChannelsVisible)
                    {
                        System.Collections.Generic.List<Device> results = new System.Collections.Generic.List<Device>();
                        if (outputDevicesInputChannelsVisible && outputDevicesOutputChannelsVisible)
                        {
                            results.AddRange(Global.Plugins.Where(p => p.isActive && p.PluginType == PluginTypes.OutputDevice).SelectMany(p => p.Devices));
                        }
                        else if (outputDevicesInputChannelsVisible && !outputDevicesOutputChannelsVisible)
                        {
                            results.AddRange(Global.Plugins.Where(p => p.isActive && p.PluginType == PluginTypes.OutputDevice).SelectMany(p => p.Devices).Where(d => d.Channels.Where(c => c.dataFlowDirection == DataFlowDirection.Input).Count() > 0));
                        }
                        else if (!outputDevicesInputChannelsVisible && outputDevicesOutputChannelsVisible)
                        {
                            results.AddRange(Global.Plugins.Where(p => p.isActive && p.PluginType == PluginTypes.OutputDevice).SelectMany(p => p.Devices).Where(d => d.Channels.Where(c => c.dataFlowDirection == DataFlowDirection.Output).Count() > 0));
                        }
                        return results;
                    }
                }
                return new System.Collections.Generic.List<Device>();
            } }
        /// <summary>
        /// Lists only active output-device plugins whose instance implements DynamicDeviceList.
        /// PluginAddDevice relies on this when it casts Instance. A new collection is built on each
        /// read.
        /// </summary>
        public AsyncObservableCollection<PluginContainer> AddablePlugins { get { return new AsyncObservableCollection<PluginContainer>(Global.Plugins.Where(p => p.isActive && p.PluginType == PluginTypes.OutputDevice && p.Instance is DynamicDeviceList)); } }
        public AsyncObservableCollection<PluginContainer> MappingPlugins { get {
                // Offers active InputModification plugins. If a plugin class carries a
                // CompatibleTypes attribute with nonzero InputTypes, it is kept only when those
                // bits share at least one bit with typeFilter. Example: InputTypes and typeFilter
                // with no common bit means the plugin is hidden. When mappingPluginsVisible is
                // false, the collection is empty.
                if (mappingPluginsVisible) return new AsyncObservableCollection<PluginContainer>(Global.Plugins.Where(p =>
                {
                    if (p.isActive && p.PluginType == PluginTypes.InputModification)
                    {
                        if(p.PluginClassType.GetCustomAttributes().Where(t => t is CompatibleTypes).Count() != 0)
                        {
                            if((p.PluginClassType.GetCustomAttributes().First(t => t is CompatibleTypes) as CompatibleTypes).InputTypes != 0)
                            {
                                return p.PluginClassType.GetCustomAttributes().Where(t => t is CompatibleTypes).Count() > 0 && ((p.PluginClassType.GetCustomAttributes().First(t => t is CompatibleTypes) as CompatibleTypes).InputTypes & typeFilter) > 0;
                            }
                        }
                        // A plugin with no CompatibleTypes attribute, or with zero InputTypes, is
                        // listed whatever typeFilter holds.
                        return true;
                    }
                    // Plugins that are inactive or of any other type are never offered.
                    return false;
                 } ));
                return new AsyncObservableCollection<PluginContainer>();
            } }

        // PROPERTIES
        /// <summary>
        /// This property must be set to true if input devices are required as input to the Mapping Menu
        /// </summary>
        public bool inputDevicesVisible { get { return (bool)GetValue(inputDevicesVisibleProperty); } set { SetValue(inputDevicesVisibleProperty, value); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(InputDevices))); } }
        /// <summary>
        /// All visibility properties default to true, so a page with nothing set offers every
        /// device, channel direction and mapping plugin. The PropertyChanged call in each wrapper
        /// runs only when the property is assigned through the wrapper in code. WPF bindings,
        /// styles and XAML attributes call SetValue directly and skip it.
        /// </summary>
        public static readonly DependencyProperty inputDevicesVisibleProperty = DependencyProperty.Register("inputDevicesVisible", typeof(bool), typeof(MappingMenu), new PropertyMetadata(true));

        /// <summary>
        /// This property must be set to true if output devices are required as input to the Mapping Menu
        /// </summary>
        public bool outputDevicesVisible { get { return (bool)GetValue(outputDevicesVisibleProperty); } set { SetValue(outputDevicesVisibleProperty, value); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(OutputDevices))); } }
        public static readonly DependencyProperty outputDevicesVisibleProperty = DependencyProperty.Register("outputDevicesVisible", typeof(bool), typeof(MappingMenu), new PropertyMetadata(true));

        /// <summary>
        /// This property must be set to true if mapping plugins are required as input to the Mapping Menu
        /// </summary>
        public bool mappingPluginsVisible { get { return (bool)GetValue(mappingPluginsVisibleProperty); } set { SetValue(mappingPluginsVisibleProperty, value); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(MappingPlugins))); } }
        public static readonly DependencyProperty mappingPluginsVisibleProperty = DependencyProperty.Register("mappingPluginsVisible", typeof(bool), typeof(MappingMenu), new PropertyMetadata(true));

        // CHANNEL VISIBILITY MODIFIERS
        /// <summary>
        /// This property must be set to true if input device input channels are required as input to the Mapping Menu
        /// </summary>
        public bool inputDevicesInputChannelsVisible { get { return (bool)GetValue(inputDevicesInputChannelsVisibleProperty); } set { SetValue(inputDevicesInputChannelsVisibleProperty, value); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(InputDevices))); } }
        /// <summary>
        /// Changing either input-device channel flag notifies InputDevices, because that list's
        /// filter reads both flags.
        /// </summary>
        public static readonly DependencyProperty inputDevicesInputChannelsVisibleProperty = DependencyProperty.Register("inputDevicesInputChannelsVisible", typeof(bool), typeof(MappingMenu), new PropertyMetadata(true));

        /// <summary>
        /// This property must be set to true if input device output channels are required as input to the Mapping Menu
        /// </summary>
        public bool inputDevicesOutputChannelsVisible { get { return (bool)GetValue(inputDevicesOutputChannelsVisibleProperty); } set { SetValue(inputDevicesOutputChannelsVisibleProperty, value); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(InputDevices))); } }
        public static readonly DependencyProperty inputDevicesOutputChannelsVisibleProperty = DependencyProperty.Register("inputDevicesOutputChannelsVisible", typeof(bool), typeof(MappingMenu), new PropertyMetadata(true));

        /// <summary>
        /// This property must be set to true if output device input channels are required as input to the Mapping Menu
        /// </summary>
        public bool outputDevicesInputChannelsVisible { get { return (bool)GetValue(outputDevicesInputChannelsVisibleProperty); } set { SetValue(outputDevicesInputChannelsVisibleProperty, value); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(OutputDevices))); } }
        /// <summary>
        /// Changing either output-device channel flag notifies OutputDevices, because that list's
        /// filter reads both flags.
        /// </summary>
        public static readonly DependencyProperty outputDevicesInputChannelsVisibleProperty = DependencyProperty.Register("outputDevicesInputChannelsVisible", typeof(bool), typeof(MappingMenu), new PropertyMetadata(true));

        /// <summary>
        /// This property must be set to true if output device output channels are required as input to the Mapping Menu
        /// </summary>
        public bool outputDevicesOutputChannelsVisible { get { return (bool)GetValue(outputDevicesOutputChannelsVisibleProperty); } set { SetValue(outputDevicesOutputChannelsVisibleProperty, value); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(OutputDevices))); } }
        public static readonly DependencyProperty outputDevicesOutputChannelsVisibleProperty = DependencyProperty.Register("outputDevicesOutputChannelsVisible", typeof(bool), typeof(MappingMenu), new PropertyMetadata(true));

        // TYPE MODIFIERS
        /// <summary>
        /// This property determines the allowed plugin types in the Mapping Plugin list based on Channel Type
        /// </summary>
        public mappingIOTypes typeFilter { get { return (mappingIOTypes)GetValue(typeFilterProperty); } set { SetValue(typeFilterProperty, value); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(MappingPlugins))); } }
        /// <summary>
        /// typeFilter is read only in the MappingPlugins filter, so its setter notifies that list
        /// alone.
        /// </summary>
        public static readonly DependencyProperty typeFilterProperty = DependencyProperty.Register("typeFilter", typeof(mappingIOTypes), typeof(MappingMenu), new PropertyMetadata(mappingIOTypes.None));

        // RESULTS MODIFIERS
        public ChannelVisibility inputDevicesChannelsVisible { get {
                // Combines the two input-device channel flags: both true gives input | output, and
                // both false gives none.
                ChannelVisibility result = ChannelVisibility.none;
                if (inputDevicesInputChannelsVisible) result |= ChannelVisibility.input;
                if (inputDevicesOutputChannelsVisible) result |= ChannelVisibility.output;
                return result;
            } }
        public ChannelVisibility outputDevicesChannelsVisible { get {
                // Same combination as above, for the output-device channel flags.
                ChannelVisibility result = ChannelVisibility.none;
                if (outputDevicesInputChannelsVisible) result |= ChannelVisibility.input;
                if (outputDevicesOutputChannelsVisible) result |= ChannelVisibility.output;
                return result;
            } }
        
        // RESULT
        public dynamic SelectedItem { get { return GetValue(SelectedItemProperty); } set { if((GetValue(SelectedItemProperty) == null && value != null) || (GetValue(SelectedItemProperty) != null && value == null) || (GetValue(SelectedItemProperty) != null && GetValue(SelectedItemProperty).GetType() != value.GetType()) || GetValue(SelectedItemProperty) != value) { SetValue(SelectedItemProperty, value); if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(SelectedItem))); } } }
        /// <summary>
        /// The SelectedItem wrapper stores a value and raises PropertyChanged only when the value
        /// differs from the stored one. That covers null to non-null, non-null to null, a change of
        /// runtime type, or a != result. Short-circuit evaluation keeps GetType from being called
        /// on a null value. Assigning null over null raises nothing. The != test is bound
        /// dynamically, so it resolves on the runtime types.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(MappingMenu), new PropertyMetadata(null));
        /// <summary>
        /// Raised by hand for the computed list properties and SelectedItem, which have no change
        /// tracking of their own.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public MappingMenu()
        {
            InitializeComponent();

            // The global device-list events only notify bindings, and the device lists are
            // recomputed when they are next read. The page listens only while it is loaded, so the
            // static events don't keep it alive; loading notifies once for changes it missed.
            Loaded += (s, e) => { Global.OutputDeviceListChanged += OutputDeviceListChanged; Global.InputDeviceListChanged += InputDeviceListChanged; OutputDeviceListChanged(s, null); InputDeviceListChanged(s, null); };
            // Removing the same method groups works because delegates for the same instance method
            // on the same target compare equal.
            Unloaded += (s, e) => { Global.OutputDeviceListChanged -= OutputDeviceListChanged; Global.InputDeviceListChanged -= InputDeviceListChanged; };
        }

        /// <summary>
        /// Neither argument is read. Loaded passes null for the event args to force a refresh.
        /// </summary>
        private void OutputDeviceListChanged(object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(OutputDevices))); }

        private void InputDeviceListChanged(object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(InputDevices))); }

        /// <summary>
        /// The sender must be a MenuItem, or the cast yields null and the property access throws.
        /// If its DataContext is not a DeviceChannel, SelectedItem is set to null.
        /// </summary>
        private void ChannelClick(object sender, System.EventArgs e)
        {
            DeviceChannel chnl = (sender as MenuItem).DataContext as DeviceChannel;
            SelectedItem = chnl;
        }

        /// <summary>
        /// Same pattern for plugin buttons: a non-PluginContainer DataContext sets SelectedItem to
        /// null.
        /// </summary>
        private void PluginClick(object sender, System.Windows.RoutedEventArgs e)
        {
            PluginContainer plgn = (sender as Button).DataContext as PluginContainer;
            SelectedItem = plgn;
        }

        /// <summary>
        /// The menu item's DataContext must be a PluginContainer whose Instance implements
        /// DynamicDeviceList, as items from AddablePlugins do. Otherwise a cast yields null and the
        /// call throws.
        /// </summary>
        private void PluginAddDevice(object sender, System.Windows.RoutedEventArgs e)
        {
            (((sender as MenuItem).DataContext as PluginContainer).Instance as DynamicDeviceList).AddDevice();
        }

        /// <summary>
        /// The button's DataContext must be a Device whose Parent implements DynamicDeviceList,
        /// otherwise the RemoveDevice call is made on null.
        /// </summary>
        private void RemoveDevice(object sender, System.Windows.RoutedEventArgs e)
        {
            Device d = (sender as Button).DataContext as Device;
            (d.Parent as DynamicDeviceList).RemoveDevice(d);
        }

        /// <summary>
        /// Holds only the most recently opened popup, so Button_Click can close it before opening a
        /// new one.
        /// </summary>
        private ChannelMenuPopup channelMenuPopup;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing the previous popup keeps at most one channel popup open from this page.
            if (channelMenuPopup != null)
            {
                channelMenuPopup.IsOpen = false;
            }

            // The channel-type flags are read at click time, so flags changed later do not affect
            // a popup that is already open.
            channelMenuPopup = new ChannelMenuPopup((sender as Button), (sender as Button).DataContext as Device, channelTypesVisibility);
            // When the popup reports a new selectedChannel, it is copied into SelectedItem and
            // goes through that setter's change check. The handler reads the channelMenuPopup
            // field at the time it runs.
            channelMenuPopup.PropertyChanged += (s, ea) =>
            {
                if (ea.PropertyName == nameof(channelMenuPopup.selectedChannel))
                {
                    SelectedItem = channelMenuPopup.selectedChannel;
                }
            };
            // Opened only after the handler is attached, so a selection made in the popup is not
            // missed.
            channelMenuPopup.IsOpen = true;
        }
    }
}
