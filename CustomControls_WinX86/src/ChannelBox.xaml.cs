namespace CustomControls_WinX86
{
    using ODIF;
    using InputDevice = ODIF.InputDevice;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for ChannelBox.xaml
    /// </summary>
    public partial class ChannelBox : UserControl
    {
        public static readonly DependencyProperty ChannelProperty = DependencyProperty.Register("Channel", typeof(ODIF.DeviceChannel), typeof(ChannelBox), new PropertyMetadata(null));
        public static readonly DependencyProperty AllowRemoveProperty = DependencyProperty.Register("AllowRemove", typeof(bool), typeof(ChannelBox), new PropertyMetadata(false));

        public event EventHandler Click;

        public event EventHandler Remove;

        public DeviceChannel Channel
        {
            get => (DeviceChannel)GetValue(ChannelProperty);
            set => SetValue(ChannelProperty, value);
        }

        public bool AllowRemove
        {
            get => (bool)GetValue(AllowRemoveProperty);

            set => SetValue(AllowRemoveProperty, value);
        }

        /// <summary>
        /// Colour rule: a mapping error wins over everything, then a channel with no parent is
        /// grey, then device kind and flow direction pick one of four colours. A null channel or
        /// any other combination is white. Each read builds a new brush, so callers must assign it
        /// to OuterSP.Background again whenever the channel or its MappingException changes.
        /// </summary>
        public Brush BackgroundColor
        {
            get
            {
                if (Channel == null)
                    return new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                else
                {
                    if (Channel.MappingException != null)
                        return new SolidColorBrush(Color.FromRgb(255, 100, 100));
                    else if (Channel.Parent == null)
                        return new SolidColorBrush(Color.FromArgb(255, 150, 150, 150));
                    else if (Channel.Parent is InputDevice && Channel.dataFlowDirection == DataFlowDirection.Input)
                        return new SolidColorBrush(Color.FromRgb(228, 184, 242));
                    else if (Channel.Parent is InputDevice && Channel.dataFlowDirection == DataFlowDirection.Output)
                        return new SolidColorBrush(Color.FromRgb(185, 232, 169));
                    else if (Channel.Parent is OutputDevice && Channel.dataFlowDirection == DataFlowDirection.Input)
                        return new SolidColorBrush(Color.FromRgb(161, 210, 227));
                    else if (Channel.Parent is OutputDevice && Channel.dataFlowDirection == DataFlowDirection.Output)
                        return new SolidColorBrush(Color.FromRgb(242, 233, 162));
                    else
                        return new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                }

            }
        }

        public ChannelBox()
        {
            InitializeComponent();
            OuterSP.Background = (BackgroundColor);
            // Channel changes made while the box is loaded, such as through a binding, reach
            // Channel_ValueChanged; loading takes up any change made before.
            Loaded += ChannelBox_Loaded;
            Unloaded += ChannelBox_Unloaded;
        }

        private static readonly DependencyPropertyDescriptor ChannelDescriptor = DependencyPropertyDescriptor.FromProperty(ChannelProperty, typeof(ChannelBox));

        private DeviceChannel subscribedChannel;

        /// <summary>
        /// Recolours the box and moves its subscription from the previous channel to the new one,
        /// so later mapping errors recolour it too.
        /// </summary>
        private void Channel_ValueChanged(object sender, EventArgs args)
        {
            OuterSP.Background = (BackgroundColor);
            if (subscribedChannel != null)
            {
                subscribedChannel.PropertyChanged -= Channel_PropertyChanged;
            }
            subscribedChannel = Channel;
            if (Channel != null)
            {
                Channel.PropertyChanged += Channel_PropertyChanged;
            }
        }

        /// <summary>
        /// An unloaded box lets go of its channel and of the value-changed hook, which would
        /// otherwise keep it alive; loading takes both up again.
        /// </summary>
        private void ChannelBox_Unloaded(object sender, RoutedEventArgs e)
        {
            ChannelDescriptor.RemoveValueChanged(this, Channel_ValueChanged);
            if (subscribedChannel != null)
            {
                subscribedChannel.PropertyChanged -= Channel_PropertyChanged;
            }
            subscribedChannel = null;
        }

        private void ChannelBox_Loaded(object sender, RoutedEventArgs e)
        {
            ChannelDescriptor.RemoveValueChanged(this, Channel_ValueChanged);
            ChannelDescriptor.AddValueChanged(this, Channel_ValueChanged);
            Channel_ValueChanged(this, EventArgs.Empty);
        }

        private void Channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Channel.MappingException))
            {
                // PropertyChanged can be raised on any thread, so Invoke runs the brush update on
                // the thread that owns OuterSP.
                OuterSP.Dispatcher.Invoke(() => OuterSP.Background = BackgroundColor);
            }
        }

        public ChannelBox(DeviceChannel channel)
        {
            InitializeComponent();

            // Channel is set before the value-changed handler is attached, so this assignment does
            // not reach it. That is why the initial channel is coloured here; loading subscribes
            // to it.
            this.Channel = channel;
            OuterSP.Background = (BackgroundColor);

            Loaded += ChannelBox_Loaded;
            Unloaded += ChannelBox_Unloaded;
        }

        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Preview fires for a press anywhere in the grid, including on the X button, so Click
            // is raised before Remove. The sender is the channel, not the control.
            this.Click?.Invoke(this.Channel, EventArgs.Empty);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The sender is the channel, matching Click.
            this.Remove?.Invoke(this.Channel, EventArgs.Empty);
        }
    }
}
