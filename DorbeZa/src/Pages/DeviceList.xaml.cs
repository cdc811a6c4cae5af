/*
 * Shows the devices of every active input plugin and every active output plugin in two list boxes.
 * Each device is wrapped so that it also carries its plugin's name and a context menu collected
 * from plugins. The lists are rebuilt whenever one of the global device or plugin events fires
 * while the page is loaded, and the rebuild always runs on the UI thread.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ODIF;

namespace DorbeZa.Pages
{
    /// <summary>
    /// Interaction logic for DeviceList.xaml
    /// </summary>
    public partial class DeviceList : Page
    {
        public DeviceList()
        {
            InitializeComponent();
            // ToList fixes the set of devices at this moment, but the Select after it is lazy, so
            // new wrappers are made each time the list box enumerates its source.
            InputDeviceListBox.ItemsSource = Global.Plugins.Where(p => p.PluginType == PluginTypes.InputDevice).Where(p => p.isActive).SelectMany(ds => ds.Devices).ToList().Select(x => new DeviceWithMenuItemWrapper(x));
            OutputDeviceListBox.ItemsSource = Global.Plugins.Where(p => p.PluginType == PluginTypes.OutputDevice).Where(p => p.isActive).SelectMany(ds => ds.Devices).ToList().Select(x => new DeviceWithMenuItemWrapper(x));
            // All four events run the same refresh. The page listens only while it is loaded, so
            // these static events don't keep it alive after it leaves; loading refreshes once.
            Loaded += (s, e) =>
            {
                Global.InputDeviceListChanged += Global_DeviceStateChanged;
                Global.OutputDeviceListChanged += Global_DeviceStateChanged;
                Global.DeviceStateChanged += Global_DeviceStateChanged;
                Global.PluginInitilized += Global_DeviceStateChanged;
                Global_DeviceStateChanged(s, e);
            };

        }

        private void Global_DeviceStateChanged(object sender, System.EventArgs e)
        {
            // If the event came from another thread, Invoke runs this same method again on the UI
            // thread, where CheckAccess passes and the lists are rebuilt.
            if (InputDeviceListBox.Dispatcher.CheckAccess())
            {
                InputDeviceListBox.ItemsSource = Global.Plugins.Where(p => p.PluginType == PluginTypes.InputDevice).Where(p => p.isActive).SelectMany(ds => ds.Devices).ToList().Select(x => new DeviceWithMenuItemWrapper(x));
                OutputDeviceListBox.ItemsSource = Global.Plugins.Where(p => p.PluginType == PluginTypes.OutputDevice).Where(p => p.isActive).SelectMany(ds => ds.Devices).ToList().Select(x => new DeviceWithMenuItemWrapper(x));
            }
            else
                InputDeviceListBox.Dispatcher.Invoke(() =>
                {
                    Global_DeviceStateChanged(sender, e);
                });

        }

      



        /// <summary>
        /// The same handler is removed from all four events that Loaded added it to, so a page that
        /// has left no longer rebuilds its lists.
        /// </summary>
        private void DeviceListBox_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.InputDeviceListChanged -= Global_DeviceStateChanged;
            Global.OutputDeviceListChanged -= Global_DeviceStateChanged;
            Global.DeviceStateChanged -= Global_DeviceStateChanged;
            Global.PluginInitilized -= Global_DeviceStateChanged;
        }

        private void DeviceListBox_Initialized(object sender, System.EventArgs e)
        {

        }
    }

    public class DeviceWithMenuItemWrapper
    {
        public Device device { get; }
        public string PluginName { get; }

        /// <summary>
        /// The menu is built anew on every read from all plugins whose Instance is a
        /// DeviceListMenuItem, skipping null items. Every device therefore gets the same menu
        /// items.
        /// </summary>
        public AsyncObservableCollection<ApplicationMenuItem> deviceMenu
        {
            get
            {
                AsyncObservableCollection<ApplicationMenuItem> _deviceMenu = new AsyncObservableCollection<ApplicationMenuItem>();
                foreach (var item in Global.Plugins.Where(p =>  p.Instance is DeviceListMenuItem).ToList())
                {
                    if ((item.Instance as DeviceListMenuItem).DeviceMenuItem != null)
                    {
                        _deviceMenu.Add((item.Instance as DeviceListMenuItem).DeviceMenuItem);
                    }
                }
                return _deviceMenu;
            }
        }
        public DeviceWithMenuItemWrapper(Device device)
        {
            try
            {
                this.device = device;
                // The plugin name is two parents up from the device. If that chain can't be
                // walked, the exception is dropped: device stays set and PluginName stays null.
                PluginName = device.Parent.Parent.PluginName;

            }
            catch
            {

            }
        }
    }

}
