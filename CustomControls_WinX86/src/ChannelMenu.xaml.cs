/*
 * Lets the user pick one channel of a device. The page holds the device, the channel kinds to show
 * and the chosen channel as dependency properties. Each box in the markup raises Click with its
 * channel as sender, and ChannelBox_Click stores that channel in selectedChannel. The setter then
 * raises PropertyChanged, so a host such as ChannelMenuPopup learns of the choice.
 */
namespace CustomControls_WinX86
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ODIF;
    using InputDevice = ODIF.InputDevice;

    /// <summary>
    /// Interaction logic for ChannelMenu.xaml
    /// </summary>
    public partial class ChannelMenu : Page, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty deviceProperty = DependencyProperty.Register("device", typeof(ODIF.Device), typeof(ChannelMenu), new PropertyMetadata(null));
        public static readonly DependencyProperty selectedChannelProperty = DependencyProperty.Register("selectedChannel", typeof(DeviceChannel), typeof(ChannelMenu), new PropertyMetadata(null));
        public static readonly DependencyProperty channelTypesVisibilityProperty = DependencyProperty.Register("channelTypesVisibility", typeof(ChannelTypesVisibility), typeof(ChannelMenu), new PropertyMetadata(ChannelTypesVisibility.none));

        public ODIF.Device device
        {
            get => (ODIF.Device)GetValue(deviceProperty);
            set => SetValue(deviceProperty, value);
        }

        public DeviceChannel selectedChannel
        {
            get => (DeviceChannel)GetValue(selectedChannelProperty);
            set
            {
                SetValue(selectedChannelProperty, value);
                // The dependency property alone does not notify INotifyPropertyChanged listeners,
                // so the change is announced here as well; it fires on every set, even when the
                // same channel is picked again.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(selectedChannel)));
            }
        }

        /// <summary>
        /// True only when the device kind and its flag agree: an InputDevice needs
        /// InputDeviceInputChannels and an OutputDevice needs OutputDeviceInputChannels, while a
        /// null device gives false. outputChannels tests the Output flags the same way, so an
        /// InputDevice with only InputDeviceOutputChannels set is false here and true there.
        /// </summary>
        public bool inputChannels
        {
            get => device is InputDevice && channelTypesVisibility.HasFlag(ChannelTypesVisibility.InputDeviceInputChannels) || device is OutputDevice && channelTypesVisibility.HasFlag(ChannelTypesVisibility.OutputDeviceInputChannels);
        }
        public bool outputChannels
        {
            get => device is InputDevice && channelTypesVisibility.HasFlag(ChannelTypesVisibility.InputDeviceOutputChannels) || device is OutputDevice && channelTypesVisibility.HasFlag(ChannelTypesVisibility.OutputDeviceOutputChannels);
        }
        public ChannelTypesVisibility channelTypesVisibility
        {
            get => (ChannelTypesVisibility)GetValue(channelTypesVisibilityProperty);
            set => SetValue(channelTypesVisibilityProperty, value);
        }

        public ChannelMenu()
        {
            InitializeComponent();
        }
        public ChannelMenu(ODIF.Device device, ChannelTypesVisibility channelTypesVisibility)
        {
            InitializeComponent();
            this.device = device;
            this.channelTypesVisibility = channelTypesVisibility;
            // Only handlers already attached when the constructor runs receive these two notices.
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(inputChannels)));
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(outputChannels)));
            }
        }

        private void ChannelBox_Click(object sender, EventArgs e)
        {
            // The sender is the clicked box's channel, not the box, because ChannelBox raises
            // Click that way; any other sender yields null.
            selectedChannel = sender as DeviceChannel;

        }

        /// <summary>
        /// The markup compiler hooks no event of this assembly's controls in a template, so each
        /// box's Click is hooked here when the border around it loads.
        /// </summary>
        private void ChannelBox_Loaded(object sender, RoutedEventArgs e)
        {
            ChannelBox box = (sender as Border).Child as ChannelBox;
            // Removing the handler first keeps one handler per box when the border loads more than
            // once.
            box.Click -= ChannelBox_Click;
            box.Click += ChannelBox_Click;
        }
    }
}
