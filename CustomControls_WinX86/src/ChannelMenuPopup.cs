/*
 * Shows a ChannelMenu page in a framed popup to the right of the anchor element and passes the
 * chosen channel out. When the page reports a new selectedChannel, the popup re-raises the notice
 * under its own selectedChannel name. It then makes the anchor hit-testable again and closes.
 */
namespace CustomControls_WinX86
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.ComponentModel;

    public class ChannelMenuPopup : Popup, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty AnchorElementProperty = DependencyProperty.Register("AnchorElement", typeof(UIElement), typeof(ChannelMenuPopup), new PropertyMetadata(null));

        public UIElement AnchorElement
        {
            get => (UIElement)GetValue(AnchorElementProperty);
            set => SetValue(AnchorElementProperty, value);
        }

        private Frame winFrame = new Frame();

        private ChannelMenu channelPage;

        public ODIF.DeviceChannel selectedChannel
        {
            // Reads and writes go straight to the page, so the popup keeps no channel of its own.
            get => channelPage.selectedChannel;
            set => channelPage.selectedChannel = value;
        }

        public ChannelMenuPopup(UIElement anchor, ODIF.Device device, ChannelTypesVisibility channelTypesVisibility)
        {
            winFrame = new Frame();
            channelPage = new ChannelMenu(device, channelTypesVisibility);
            winFrame.Navigate(channelPage);
            winFrame.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
            winFrame.BorderThickness = new Thickness(1);
            winFrame.BorderBrush = new SolidColorBrush(Color.FromRgb(20, 20, 20));
            winFrame.Padding = new Thickness(4);

            Child = winFrame;
            // With StaysOpen false, the popup closes when the user clicks outside it.
            StaysOpen = false;
            Placement = PlacementMode.Right;

            PlacementTarget = anchor;
            PopupAnimation = PopupAnimation.Slide;

            channelPage.PropertyChanged += (s, e) =>
            {
                // Both properties are named selectedChannel, so this nameof gives the same string
                // the page sends.
                if(e.PropertyName == nameof(selectedChannel))
                {
                    // Without a subscriber nothing below runs: the popup stays open and the anchor
                    // is left as it was.
                    if (PropertyChanged != null)
                    {
                        PropertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(selectedChannel)));
                        anchor.IsHitTestVisible = true;
                        IsOpen = false;
                    }
                }
            };
        }
    }
}
