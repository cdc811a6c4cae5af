/*
 * Lets the user pick either a device channel or an output-device plugin from a menu built over the
 * active plugins, and stores the pick in one of two dependency properties. The Plugins list feeds
 * the menu. A channel item's click goes through ChannelItem_Click to ChannelClicked, and a plugin
 * item's click goes to Plugin_Clicked. Each selection raises its changed event only when the
 * stored value actually changes. Value-changed hooks added in the constructor keep setType naming
 * whichever property was set last.
 */
using ODIF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CustomControls_WinX86
{
    /// <summary>
    /// Interaction logic for InputChannelBoxMenu.xaml
    /// </summary>
    public partial class InputChannelBoxMenu : UserControl
    {

        /// <summary>
        /// Filter values to decide if input or output plugins are shown
        /// </summary>
        [Flags]
        public enum Filter
        {
            none = 0,
            inputDevices = 1,
            outputDevices = 2,
            modification = 4,
        }

        public enum SetType
        {
            none = 0,
            Channel = 1,
            Plugin = 2,
        }

        public static readonly DependencyProperty SelectedChannelProperty =
            DependencyProperty.Register("SelectedChannel", typeof(ODIF.DeviceChannel), typeof(InputChannelBoxMenu), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedPluginProperty =
            DependencyProperty.Register("SelectedPlugin", typeof(ODIF.PluginContainer), typeof(InputChannelBoxMenu), new PropertyMetadata(null));

        public ODIF.DeviceChannel SelectedChannel
        {
            get { return (ODIF.DeviceChannel)GetValue(SelectedChannelProperty); }
            set { SetValue(SelectedChannelProperty, value); }
        }

        public ODIF.PluginContainer SelectedPlugin
        {
            get { return (ODIF.PluginContainer)GetValue(SelectedPluginProperty); }
            set { SetValue(SelectedPluginProperty, value); }
        }

        /// <summary>
        /// The constructor's hooks keep this in step, not this setter, so a value written here
        /// directly is replaced on the next selection change.
        /// </summary>
        public SetType setType { get; set; }

        public IEnumerable<ODIF.PluginContainer> Plugins
        {
            get
            {
                // Active input and output device plugins are kept as they are. An active
                // input-modification plugin is kept only if its first input-direction device
                // exposes at least one output-direction channel. Example: a modification plugin
                // whose input device has only input channels is dropped.
                return ODIF.Global.Plugins.Where(p =>
                    (p.PluginType == PluginTypes.InputDevice && p.isActive) ||
                    (p.PluginType == PluginTypes.OutputDevice && p.isActive) ||
                    (p.PluginType == PluginTypes.InputModification && p.isActive &&
                                p.Instance != null &&
                                (p.Instance as ODIF.DevicePlugin).Devices.Where(d => d.dataFlowDirection == DataFlowDirection.Input).Count() > 0 &&
                                (p.Instance as ODIF.DevicePlugin).Devices.Where(d => d.dataFlowDirection == DataFlowDirection.Input).FirstOrDefault().Channels.Where(c => c.dataFlowDirection == DataFlowDirection.Output).Count() > 0));
            }
        }

        public event EventHandler SelectedPluginChanged;

        public event EventHandler SelectedChannelChanged;

        public InputChannelBoxMenu()
        {
            InitializeComponent();

            // Whichever property changed last decides setType, and clearing either one resets it
            // to none even if the other still holds a value.
            DependencyPropertyDescriptor.FromProperty(InputChannelBoxMenu.SelectedChannelProperty, typeof(InputChannelBoxMenu)).AddValueChanged(this, (sender, args) =>
            {
                setType = SelectedChannel == null ? SetType.none : SetType.Channel;
            });

            DependencyPropertyDescriptor.FromProperty(InputChannelBoxMenu.SelectedPluginProperty, typeof(InputChannelBoxMenu)).AddValueChanged(this, (sender, args) =>
            {
                setType = SelectedPlugin == null ? SetType.none : SetType.Plugin;
            });
        }

        /// <summary>
        /// Receives the clicked item's DataContext as sender. The comparison is by reference, so
        /// clicking the channel that is already selected raises no event.
        /// </summary>
        private void ChannelClicked(object sender, EventArgs e)
        {
            if (SelectedChannel != (sender as ODIF.DeviceChannel))
            {
                SelectedChannel = (sender as ODIF.DeviceChannel);
                if (SelectedChannelChanged != null) SelectedChannelChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A channel's menu item passes its channel on; the click is handled so that the plugin
        /// items it bubbles through don't take it too.
        /// </summary>
        private void ChannelItem_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            ChannelClicked((sender as MenuItem).DataContext, e);
        }

        private void Plugin_Clicked(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;

            // Only output-device plugins can be selected here, and clicks on input-device or
            // modification plugin items change nothing.
            if (menuItem.DataContext is ODIF.PluginContainer && (menuItem.DataContext as ODIF.PluginContainer).PluginType == PluginTypes.OutputDevice)
            {
                // This is again a reference comparison, so clicking the current plugin a second
                // time raises no SelectedPluginChanged.
                if (SelectedPlugin != (menuItem.DataContext as ODIF.PluginContainer))
                {
                    SelectedPlugin = menuItem.DataContext as ODIF.PluginContainer;
                    if (SelectedPluginChanged != null) SelectedPluginChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
