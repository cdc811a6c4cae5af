/*
 * Shows a SettingPage2 for one SettingGroup inside a bordered, padded frame that slides open below
 * an anchor element. While the popup is open, the anchor ignores mouse input, and closing the
 * popup restores it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ODIF;

namespace CustomControls_WinX86
{
    class PopupSettingsOverlay : Popup
    {
        Frame winFrame;
        SettingGroup settingGroup;
        SettingPage2 settingsPage;

        public PopupSettingsOverlay(SettingGroup settingGroup, UIElement anchor)
        {
            winFrame = new Frame();
            this.settingGroup = settingGroup;
            settingsPage = new SettingPage2(settingGroup);
            this.winFrame.Navigate(settingsPage);
            this.winFrame.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
            this.winFrame.BorderThickness = new Thickness(1);
            this.winFrame.BorderBrush = new SolidColorBrush(Color.FromRgb(20, 20, 20));
            this.winFrame.Padding = new Thickness(4);
            this.Child = winFrame;
            // With StaysOpen false, WPF closes the popup when the user clicks outside it, which
            // then raises Closed.
            this.StaysOpen = false;
            this.Placement = PlacementMode.Bottom;
            this.PlacementTarget = anchor;
            this.PopupAnimation = PopupAnimation.Slide;

            // These two handlers work as a pair: Opened turns off hit testing on the anchor and
            // Closed turns it back on.
            this.Opened += (s, e) => { anchor.IsHitTestVisible = false; };
            this.Closed += (s, e) => { anchor.IsHitTestVisible = true; };
        }
    }
}
