/*
 * Wraps a MappingMenu page in a bordered, padded Frame and shows it as this popup's only child.
 * Every filter and selection property forwards straight to the page, so the popup keeps no copy of
 * these values and the page is the only place they live. The page is created in the constructor,
 * so these properties can be read and set as soon as the popup exists. Of the page's change
 * notifications, only SelectedItem is raised again, with the popup as sender.
 */
namespace CustomControls_WinX86
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.ComponentModel;
    using ODIF;

    /// <summary>
    /// Hosts a MappingMenu page in a framed popup to the right of the anchor and hands its
    /// visibility, filter and selection through. StaysOpen is false, so a click outside closes it.
    /// </summary>
    public class MappingMenuPopup : Popup, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only for SelectedItem, when the page reports that change; setting the visibility
        /// flags or typeFilter raises nothing here.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The frame holds the page and gives it the background, border and padding.
        /// </summary>
        private Frame winFrame;

        private MappingMenu mappingPage;

        /// <summary>
        /// Reads and writes go to the page, so a value read back is whatever the page now holds.
        /// </summary>
        public bool inputDevicesInputChannelsVisible
        {
            get => mappingPage.inputDevicesInputChannelsVisible;
            set => mappingPage.inputDevicesInputChannelsVisible = value;
        }

        public bool inputDevicesOutputChannelsVisible
        {
            get => mappingPage.inputDevicesOutputChannelsVisible;
            set => mappingPage.inputDevicesOutputChannelsVisible = value;
        }

        public bool outputDevicesInputChannelsVisible
        {
            get => mappingPage.outputDevicesInputChannelsVisible;
            set => mappingPage.outputDevicesInputChannelsVisible = value;
        }

        public bool outputDevicesOutputChannelsVisible
        {
            get => mappingPage.outputDevicesOutputChannelsVisible;
            set => mappingPage.outputDevicesOutputChannelsVisible = value;
        }

        public bool mappingPluginsVisible
        {
            get => mappingPage.mappingPluginsVisible;
            set => mappingPage.mappingPluginsVisible = value;
        }

        /// <summary>
        /// Passed to the page unchanged; any filtering by this value is the page's own.
        /// </summary>
        public mappingIOTypes typeFilter
        {
            get => mappingPage.typeFilter;
            set => mappingPage.typeFilter = value;
        }

        /// <summary>
        /// Typed dynamic, so the member lookup happens at run time against whatever object the page
        /// holds.
        /// </summary>
        public dynamic SelectedItem
        {
            get => mappingPage.SelectedItem;
            set => mappingPage.SelectedItem = value;
        }

        public MappingMenuPopup(UIElement anchor)
        {
            winFrame = new Frame();
            mappingPage = new MappingMenu();
            // Navigating the frame to the page object makes the page the frame's content.
            winFrame.Navigate(mappingPage);
            winFrame.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
            winFrame.BorderThickness = new Thickness(1);
            winFrame.BorderBrush = new SolidColorBrush(Color.FromRgb(20, 20, 20));
            winFrame.Padding = new Thickness(4);

            Child = winFrame;
            // With StaysOpen false, a click outside the popup closes it, so callers need not close
            // it themselves.
            StaysOpen = false;
            Placement = PlacementMode.Right;

            // Placement Right is measured from this anchor, so the popup opens beside the element
            // it was created for.
            PlacementTarget = anchor;
            PopupAnimation = PopupAnimation.Slide;

            // Matching on nameof(SelectedItem) works only while the page raises its change under
            // this same property name.
            mappingPage.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(SelectedItem))
                {
                    // Raised again with this popup as sender, so anything listening to the popup
                    // sees the selection change without reaching into the page.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedItem)));
                }
            };
        }
    }
}
