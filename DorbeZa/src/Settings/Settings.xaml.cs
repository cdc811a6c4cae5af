/*
 * Builds a WPF settings page from an ODIF SettingGroup and picks a layout from the group's depth.
 * Depth three or more gives a tree with a navigation frame, depth two gives tabs, and depth one or
 * less gives a vertical list. The tree and tab layouts fill their frames with new Settings pages
 * for child groups, so the constructor recurses down the group hierarchy. The list layout turns
 * each visible setting into a row through getSettingFormated, and at depth one it adds each
 * visible subgroup through getGroupFormated. Each row's control writes edits straight back into
 * the Setting's settingValue through event handlers, so there is no separate save step.
 */
using ODIF;
using ODIF.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace DorbeZa.Settings
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Page
    {
        public Settings(SettingGroup settingGroup)
        {
            // InitializeComponent runs before the null check, so a null group still yields the
            // page from the XAML, only with no generated content.
            InitializeComponent();
            if (settingGroup == null)
            {
                ErrorHandling.LogError(this, new Exception("Setting group is null"));
                return;
            }
            
            //Settings name/description
            if (!String.IsNullOrWhiteSpace(settingGroup.description))
            {
                // The description is docked to the top and added before any layout panel, so it
                // sits above the tree, tabs or list.
                TextBlock descriptionTextBlock = new TextBlock();
                descriptionTextBlock.Text = settingGroup.description;
                descriptionTextBlock.Margin = new Thickness(3);
                DockPanel.SetDock(descriptionTextBlock, Dock.Top);
                SettingsDockPanel.Children.Add(descriptionTextBlock);
            }

            //Nested settings
            if (settingGroup.getDepth() >= 3)
            {
                // At depth three or more, child groups become a tree on the left. The frame, added
                // last to the DockPanel, fills the remaining space with the selected child's page.
                Frame settingsWin = new Frame();
                TreeView settingsTreeView = new TreeView();
                settingsTreeView.BorderBrush = null;
                settingsTreeView.Margin = new Thickness(0, 0, 5, 0);
                DockPanel.SetDock(settingsTreeView, Dock.Left);

                foreach (SettingGroup s in settingGroup.groups)
                {
                    if (s.visible)
                    {
                        TreeViewItem item = new TreeViewItem();
                        item.Tag = s;
                        item.Header = s.name;
                        item.ToolTip = s.description;
                        item.FontSize = 14;
                        item.Margin = new Thickness(3);
                        settingsTreeView.Items.Add(item);
                        // The first visible child is selected and its page is loaded here. The
                        // SelectedItemChanged handler is attached only after the loop, so this
                        // first selection has to be navigated explicitly. Hidden children get no
                        // item, so they are not counted.
                        if (settingsTreeView.Items.Count == 1)
                        {
                            item.IsSelected = true;
                            item.Focus();
                            settingsWin.Navigate(new Settings(s));
                        }
                    }

                }

                // Each selection builds a fresh Settings page for the chosen child, so going back
                // to an item rebuilds its page from the group's current values.
                settingsTreeView.SelectedItemChanged += delegate (object s, RoutedPropertyChangedEventArgs<object> e)
                {
                   settingsWin.Navigate(new Settings((e.NewValue as TreeViewItem).Tag as SettingGroup));
                };

                SettingsDockPanel.Children.Add(settingsTreeView);
                SettingsDockPanel.Children.Add(settingsWin);
            }

            //Setting Tabs with settings below
            if (settingGroup.getDepth() == 2)
            {
                // At depth two, each visible child gets a tab whose frame holds its page. Unlike
                // the tree, every child page is built up front in this constructor.
                TabControl settingsTabWin = new TabControl();
                
                foreach (SettingGroup s in settingGroup.groups)
                {
                    if (s.visible)
                    {
                        TabItem tabHeader = new TabItem();
                        tabHeader.Header = s.name;

                        Frame tabFrame = new Frame();
                        tabFrame.Navigate(new Settings(s));

                        tabHeader.Content = tabFrame;

                        settingsTabWin.Items.Add(tabHeader);
                    }
                }
                SettingsDockPanel.Children.Add(settingsTabWin);
            }
            //Settings without nested settings
            if (settingGroup.getDepth() <= 1)
            {
                // Only groups of depth one or less show actual setting controls; deeper groups
                // reach this layout through the recursive pages above.
                StackPanel settingStackPanel = new StackPanel();
                settingStackPanel.Orientation = Orientation.Vertical;

                foreach (Setting setting in settingGroup.settings)
                {
                    if (setting.visible)
                    {
                        settingStackPanel.Children.Add(getSettingFormated(setting));
                    }
                }
                
                // Hidden subgroups are skipped, as in the tree and tab layouts.
                if (settingGroup.getDepth() == 1)
                {
                    // Subgroups are drawn by getGroupFormated, which renders only their own
                    // settings, so groups nested inside a subgroup do not appear in this layout.
                    foreach (SettingGroup subGroup in settingGroup.groups)
                    {
                        if (subGroup.visible) settingStackPanel.Children.Add(getGroupFormated(subGroup));
                    }
                }
                SettingsDockPanel.Children.Add(settingStackPanel);
            }
        }
        /// <summary>
        /// Formats a ODIF.SettingGroup with name attributes as labels
        /// </summary>
        /// <param name="settingGroup">ODIF.SettingGroup</param>
        private StackPanel getGroupFormated(SettingGroup settingGroup)
        {
            // Stacks a dark blue title with the group's name above the group's visible settings,
            // and indents each setting row by 10 units.
            StackPanel groupSettingsStackPanel = new StackPanel();
            groupSettingsStackPanel.Orientation = Orientation.Vertical;

            Label title = new Label();
            title.Content = settingGroup.name;
            title.FontSize = 16;
            title.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 120));
            groupSettingsStackPanel.Children.Add(title);
        
            foreach (Setting setting in settingGroup.settings)
            {
                if (setting.visible)
                {
                    StackPanel settingPanel = getSettingFormated(setting);
                    settingPanel.Margin = new Thickness(10, 0, 0, 0);
                    groupSettingsStackPanel.Children.Add(settingPanel);
                }
            }

            return groupSettingsStackPanel;
        }

        /// <summary>
        /// Formats an ODIF.Setting
        /// </summary>
        private StackPanel getSettingFormated(Setting setting)
        {
            // Returns null for a hidden setting. Both callers check visible before calling, so
            // they never receive null.
            if (!setting.visible) return null;
            
            StackPanel settingStackPanel = new StackPanel();
            settingStackPanel.Orientation = Orientation.Horizontal;

            TextBlock SettingLabel = new TextBlock();
            SettingLabel.Text = LocalizedStrings.Retreive(setting.name);
            // The fixed label width lines the controls up in one column across rows.
            SettingLabel.Width = 200;
            SettingLabel.VerticalAlignment = VerticalAlignment.Top;

            // Stays null for a SettingControl value with no case below, which leaves a row with
            // just the label.
            UIElement settingControl = null;

            switch (setting.settingControl)
            {
                // Checked and Unchecked both copy IsChecked back, so the stored value follows each
                // change of the box.
                case SettingControl.Checkbox:
                    settingControl = new CheckBox();
                    (settingControl as CheckBox).IsChecked = (bool?)setting.settingValue;
                    (settingControl as CheckBox).Unchecked += delegate (object s, RoutedEventArgs e)
                    {
                        setting.settingValue = (settingControl as CheckBox).IsChecked;
                    };
                    (settingControl as CheckBox).Checked += delegate (object s, RoutedEventArgs e)
                    {
                        setting.settingValue = (settingControl as CheckBox).IsChecked;
                    };
                    break;
                // Works like the checkbox, but after each change the caption is swapped between
                // the configuration's trueValue and falseValue entries, so it names the current
                // state.
                case SettingControl.Toggle:
                    settingControl = new ToggleButton();
                    (settingControl as ToggleButton).IsChecked = (bool?)setting.settingValue;
                    (settingControl as ToggleButton).Content = setting.settingValue ? setting.configuration["trueValue"] : setting.configuration["falseValue"];
                    (settingControl as ToggleButton).Unchecked += delegate (object s, RoutedEventArgs e)
                    {
                        setting.settingValue = (settingControl as ToggleButton).IsChecked;
                        (settingControl as ToggleButton).Content = setting.settingValue ? setting.configuration["trueValue"] : setting.configuration["falseValue"];
                    };
                    (settingControl as ToggleButton).Checked += delegate (object s, RoutedEventArgs e)
                    {
                        setting.settingValue = (settingControl as ToggleButton).IsChecked;
                        (settingControl as ToggleButton).Content = setting.settingValue ? setting.configuration["trueValue"] : setting.configuration["falseValue"];
                    };
                    break;
                // TextChanged fires on each edit, so settingValue is updated keystroke by
                // keystroke rather than when focus leaves.
                case SettingControl.Textbox:
                    settingControl = new TextBox();
                    (settingControl as TextBox).Text = setting.settingValue;
                    (settingControl as TextBox).TextChanged += delegate (object s, TextChangedEventArgs e)
                    {
                        setting.settingValue = (settingControl as TextBox).Text;
                    };
                    (settingControl as TextBox).Width = 200;
                    break;
                // The choices come from the configuration's options entry. The current value is
                // preselected, and a new selection is stored as the selected item itself.
                case SettingControl.Dropdown:
                    settingControl = new ComboBox();
                    (settingControl as ComboBox).ItemsSource = setting.configuration["options"];
                    (settingControl as ComboBox).SelectedItem = setting.settingValue;
                    (settingControl as ComboBox).SelectionChanged += delegate (object s, SelectionChangedEventArgs e)
                    {
                        setting.settingValue = (settingControl as ComboBox).SelectedItem;
                    };
                    break;
                case SettingControl.Slider:
                    // The range comes from lowVal and highVal. For the tooltip precision,
                    // decimal.GetBits returns the flags word as element 3, and its third byte
                    // holds the decimal scale. An interval of 0.25 converts to a decimal with
                    // scale 2, which gives two decimal places.
                    settingControl = new Slider();
                    (settingControl as Slider).Value = setting.settingValue;
                    (settingControl as Slider).Minimum = setting.configuration["lowVal"];
                    (settingControl as Slider).Maximum = setting.configuration["highVal"];
                    (settingControl as Slider).Width = 200;
                    (settingControl as Slider).AutoToolTipPlacement = System.Windows.Controls.Primitives.AutoToolTipPlacement.BottomRight;
                    (settingControl as Slider).IsSnapToTickEnabled = setting.configuration.ContainsKey("interval");
                    // With an interval the thumb snaps to multiples of it, and the tooltip shows as
                    // many decimal places as the interval has; without one the value moves freely.
                    if (setting.configuration.ContainsKey("interval"))
                    {
                        (settingControl as Slider).TickFrequency = setting.configuration["interval"];
                        (settingControl as Slider).AutoToolTipPrecision = BitConverter.GetBytes(decimal.GetBits(Convert.ToDecimal(setting.configuration["interval"]))[3])[2];
                    }
                    (settingControl as Slider).ValueChanged += delegate (object s, RoutedPropertyChangedEventArgs<double> e)
                    {
                        // ValueChanged fires while the thumb is dragged, so the stored value is
                        // updated continuously.
                        setting.settingValue = (settingControl as Slider).Value;
                    };
                    break;
                // For a button, the label is emptied because the name is shown on the button
                // itself. Here settingValue is used as the Click handler rather than as a stored
                // value.
                case SettingControl.Button:
                    SettingLabel.Text = null;
                    settingControl = new Button();
                    (settingControl as Button).Content = LocalizedStrings.Retreive(setting.name);
                    (settingControl as Button).Click += setting.settingValue;
                    break;
            }

            //Add setting name
            settingStackPanel.Children.Add(SettingLabel);

            //Add the control
            if (settingControl != null) settingStackPanel.Children.Add(settingControl);

            //Setting the description under the control
            if (setting.descriptionVisibility == DescriptionVisibility.SubText && !String.IsNullOrWhiteSpace(setting.description))
            {
                // With SubText descriptions, the row is wrapped in a vertical panel with the
                // localized description below it. The enabled flag goes on this outer panel, so it
                // disables the description as well as the control.
                StackPanel settingDescriptionGroup = new StackPanel()
                {
                    Orientation = Orientation.Vertical,
                    Children =
                    {
                        settingStackPanel
                    }
                };
                TextBlock textBlockDescription = new TextBlock();
                textBlockDescription.FontStyle = System.Windows.FontStyles.Italic;
                textBlockDescription.Foreground = new SolidColorBrush(Color.FromArgb(255, 100, 100, 100));
                textBlockDescription.Text = LocalizedStrings.Retreive(setting.description);
                textBlockDescription.Margin = new Thickness(10, 0, 0, 0);
                textBlockDescription.TextWrapping = System.Windows.TextWrapping.Wrap;
                settingDescriptionGroup.Children.Add(textBlockDescription);
                settingDescriptionGroup.Margin = new Thickness(0, 0, 0, 5);
                settingDescriptionGroup.IsEnabled = setting.enabled;
                return settingDescriptionGroup;
            }
            // Without a subtext description, enabled is set on the row itself; WPF carries
            // IsEnabled down to the label and control inside it.
            settingStackPanel.IsEnabled = setting.enabled;
            return settingStackPanel;
        }
    }
}
