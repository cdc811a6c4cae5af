/*
 * Page that holds a SettingGroup in a dependency property for its markup to bind to, and handles
 * the buttons that markup creates. An action button calls its Setting's value as a delegate. A
 * channel button opens a trimmed mapping menu anchored to itself and stores the chosen item in its
 * own Tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ODIF;
using Button = System.Windows.Controls.Button;

namespace CustomControls_WinX86
{
   public partial class SettingPage2 : Page
   {
      /// <summary>
      /// Defaults to null until the constructor assigns the group after InitializeComponent.
      /// </summary>
      public static readonly DependencyProperty settingGroupProperty = DependencyProperty.Register("settingGroup", typeof(SettingGroup), typeof(SettingPage2), new PropertyMetadata(null));
      public SettingGroup settingGroup
      {
         get { return (SettingGroup)GetValue(settingGroupProperty); }
         set { SetValue(settingGroupProperty, value); }
      }

      public SettingPage2(SettingGroup settingGroup)
      {
         InitializeComponent();
         this.settingGroup = settingGroup;
      }

      private void CheckBox_Checked(object sender, RoutedEventArgs e)
      {

      }
      private void Button_Click(object sender, RoutedEventArgs e)
      {
         Button clickedButton = sender as Button;
         // The clicked button's DataContext is taken as a Setting, and settingValue is called
         // through dynamic Invoke, so the call is only resolved at run time.
         Setting settingSource = clickedButton.DataContext as Setting;
         ((dynamic)settingSource.settingValue).Invoke();
      }

      private void ChannelBox_Click(object sender, RoutedEventArgs e)
      {
         Button newMappingBtn = sender as Button;

         MappingMenuPopup newMappingBox = new MappingMenuPopup(newMappingBtn);
         newMappingBox.MaxWidth = 400;
         newMappingBox.MaxHeight = 800;
         // Hides three of the menu's categories, leaving only the remaining lists selectable.
         newMappingBox.inputDevicesOutputChannelsVisible = false;
         newMappingBox.outputDevicesInputChannelsVisible = false;
         newMappingBox.mappingPluginsVisible = false;

         // Every click builds a new popup with its own handler, and only SelectedItem changes are
         // copied to the button's Tag.
         newMappingBox.PropertyChanged += (s, ea) =>
         {
            if(ea.PropertyName == "SelectedItem")
            {
               newMappingBtn.Tag = newMappingBox.SelectedItem;
            }
         };
         newMappingBox.IsOpen = true;
      }
   }
}
