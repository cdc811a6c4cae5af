/*
 * Builds a WPF page that shows an ODIF.SettingGroup as editable controls, picking a layout from
 * the depth that SettingExtensions.getDepth reports for the group. Depth 3 or more gives a tree of
 * child groups beside a frame, depth 2 gives one tab per child group, and depth 1 or less gives a
 * vertical list of settings, with child groups added as headed sections at depth 1. Child groups
 * are shown by nesting new SettingsPage instances in frames, so the same layout choice is made
 * again at each level. getSettingFormated turns one setting into a labelled row whose control
 * events write straight back into setting.settingValue, and getGroupFormated stacks such rows
 * under a group heading.
 */
using ODIF;
using ODIF.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;
using System.Windows.Documents;
using System.Windows.Media;
using System.Collections.Specialized;

namespace CustomControls_WinX86
{
    public partial class SettingsPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Set only after the constructor's null check passes, so it stays null on a page built
        /// from a null group.
        /// </summary>
        private ODIF.SettingGroup settingGroup;

        public SettingsPage(ODIF.SettingGroup settingGroup)
        {
            // Must run first: SettingsDockPanel, used throughout the constructor, comes from the
            // XAML markup and is only set up here.
            InitializeComponent();



            // A null group is logged and leaves an empty page; the field and the Loaded handler
            // are then never set.
            if (settingGroup == null) { ErrorHandling.LogError(this, new Exception("Setting group is null")); return; }

            this.settingGroup = settingGroup;
            Loaded += Page_Loaded;

            //Adds description if present
            if (!String.IsNullOrWhiteSpace(settingGroup.description))
            {
                TextBlock controlDescription = new TextBlock();
                controlDescription.Text = settingGroup.description;
                controlDescription.Margin = new Thickness(3);
                // Docked to the top so the description sits above whichever layout below is added
                // next.
                DockPanel.SetDock(controlDescription, Dock.Top);
                SettingsDockPanel.Children.Add(controlDescription);
            }
            // The three depth ranges used here (3 or more, exactly 2, 1 or less) do not overlap,
            // so one layout is built for any given depth value.
            if (SettingExtensions.getDepth(settingGroup) >= 3)
            {
                // The frame shows the page of whichever tree item is selected; each child page
                // picks its own layout again from its own depth.
                Frame settingsWin = new Frame();

                TreeView treeView = new TreeView();
                treeView.BorderBrush = null;
                treeView.Margin = new Thickness(0, 0, 5, 0);
                DockPanel.SetDock(treeView, Dock.Left);
                foreach (ODIF.SettingGroup group in settingGroup.groups)
                {
                    if (group.visible)
                    {
                        TreeViewItem treeItem = new TreeViewItem();
                        treeItem.Tag = group;
                        treeItem.Header = group.name;
                        treeItem.ToolTip = group.description;
                        treeItem.FontSize = 14;
                        treeItem.Margin = new Thickness(3);
                        treeView.Items.Add(treeItem);
                        // Only the first visible group is selected and shown at build time. The
                        // selection handler is attached after the loop, so this initial page has
                        // to be navigated to explicitly here.
                        if (treeView.Items.Count == 1)
                        {
                            treeItem.IsSelected = true;
                            treeItem.Focus();
                            settingsWin.Navigate(new SettingsPage(group));
                        }
                    }
                }
                // Every selection change builds a fresh SettingsPage for the selected group from
                // its Tag, rather than reusing an earlier page.
                treeView.SelectedItemChanged += delegate (object s, RoutedPropertyChangedEventArgs<Object> e) { settingsWin.Navigate(new SettingsPage(((e.NewValue as TreeViewItem).Tag as ODIF.SettingGroup))); };

                SettingsDockPanel.Children.Add(treeView);
                // Added last, so the DockPanel's last child takes the space left over beside the
                // tree.
                SettingsDockPanel.Children.Add(settingsWin);
            }
            if (SettingExtensions.getDepth(settingGroup) == 2)
            {
                // Unlike the tree layout, every visible child group's page is built up front, one
                // frame per tab.
                System.Windows.Controls.TabControl tabControl = new System.Windows.Controls.TabControl();
                foreach (ODIF.SettingGroup group in settingGroup.groups)
                {
                    if (group.visible)
                    {
                        System.Windows.Controls.TabItem tabItem = new System.Windows.Controls.TabItem();
                        tabItem.Header = group.name;
                        Frame settingsFrame = new Frame();
                        settingsFrame.Navigate(new SettingsPage(group));
                        tabItem.Content = settingsFrame;
                        tabControl.Items.Add(tabItem);
                    }
                }
                SettingsDockPanel.Children.Add(tabControl);
            }

            if (SettingExtensions.getDepth(settingGroup) <= 1)
            {
                var stackPanel = new System.Windows.Controls.StackPanel();
                stackPanel.Orientation = System.Windows.Controls.Orientation.Vertical;

                // Settings come first, then (at depth 1 only) each visible child group as a
                // heading with its own settings indented below.
                foreach (ODIF.Setting setting in settingGroup.settings)
                {
                    if (setting.visible == false) { continue; }
                    stackPanel.Children.Add(getSettingFormated(setting));
                }
                if (SettingExtensions.getDepth(settingGroup) == 1)
                {
                    foreach (ODIF.SettingGroup group in settingGroup.groups)
                    {
                        if (group.visible) stackPanel.Children.Add(getGroupFormated(group));
                    }
                }

                SettingsDockPanel.Children.Add(stackPanel);
            }
        }

        private void Group_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }
        /// <summary>
        /// Returns null for an invisible setting, so callers skip invisible settings first;
        /// getGroupFormated sets Margin on the result without a null check. settingValue is used as
        /// whatever type the control needs (bool, number, string, element or delegate), and each
        /// event handler captures the setting and writes the control's new value back into it
        /// immediately.
        /// </summary>
        private System.Windows.Controls.StackPanel getSettingFormated(ODIF.Setting setting)
        {
            if (setting.visible == false) { return null; }
            System.Windows.Controls.StackPanel horizontalStackPanel = new System.Windows.Controls.StackPanel();
            horizontalStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;

            TextBlock controlNameText = new TextBlock();
            // Fixed 200-wide label column so controls in successive rows line up.
            controlNameText.Text = setting.localizedName;
            controlNameText.Width = 200;
            controlNameText.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            System.Windows.UIElement settingControl = null;
            switch (setting.settingControl)
            {
                case SettingControl.Checkbox:
                    // IsChecked is set before the Checked and Unchecked handlers are attached, so
                    // the initial value is not written back; both events store the same IsChecked
                    // value.
                    settingControl = new System.Windows.Controls.CheckBox();
                    (settingControl as System.Windows.Controls.CheckBox).IsChecked = setting.settingValue;
                    (settingControl as System.Windows.Controls.CheckBox).Unchecked += delegate (object s, System.Windows.RoutedEventArgs e) { setting.settingValue = (settingControl as System.Windows.Controls.CheckBox).IsChecked; };
                    (settingControl as System.Windows.Controls.CheckBox).Checked += delegate (object s, System.Windows.RoutedEventArgs e) { setting.settingValue = (settingControl as System.Windows.Controls.CheckBox).IsChecked; };
                    break;
                case SettingControl.Toggle:
                    // The button text follows the state: configuration "trueValue" when on and
                    // "falseValue" when off, updated in both handlers after the new state is
                    // stored.
                    settingControl = new System.Windows.Controls.Primitives.ToggleButton();
                    (settingControl as System.Windows.Controls.Primitives.ToggleButton).IsChecked = setting.settingValue;
                    (settingControl as System.Windows.Controls.Primitives.ToggleButton).Content = setting.settingValue ? setting.configuration["trueValue"] : setting.configuration["falseValue"];
                    (settingControl as System.Windows.Controls.Primitives.ToggleButton).Unchecked += delegate (object s, System.Windows.RoutedEventArgs e) { setting.settingValue = (settingControl as System.Windows.Controls.Primitives.ToggleButton).IsChecked; (settingControl as System.Windows.Controls.Primitives.ToggleButton).Content = setting.settingValue ? setting.configuration["trueValue"] : setting.configuration["falseValue"]; };
                    (settingControl as System.Windows.Controls.Primitives.ToggleButton).Checked += delegate (object s, System.Windows.RoutedEventArgs e) { setting.settingValue = (settingControl as System.Windows.Controls.Primitives.ToggleButton).IsChecked; (settingControl as System.Windows.Controls.Primitives.ToggleButton).Content = setting.settingValue ? setting.configuration["trueValue"] : setting.configuration["falseValue"]; };
                    break;
                case SettingControl.TextField:
                    settingControl = new System.Windows.Controls.TextBox();
                    // For Integer and Decimal, text that does not parse leaves the stored value
                    // unchanged: typing "12a" keeps the last valid number, and the box still shows
                    // the invalid text.
                    if (setting.settingType == SettingType.Integer)
                    {
                        (settingControl as System.Windows.Controls.TextBox).Text = setting.settingValue.ToString();
                        (settingControl as System.Windows.Controls.TextBox).TextChanged += delegate (object s, TextChangedEventArgs e) { int result; if (int.TryParse((settingControl as System.Windows.Controls.TextBox).Text, out result)) { setting.settingValue = result; } };
                    }
                    else if (setting.settingType == SettingType.Decimal)
                    {
                        (settingControl as System.Windows.Controls.TextBox).Text = (setting.settingValue.ToString());
                        (settingControl as System.Windows.Controls.TextBox).TextChanged += delegate (object s, TextChangedEventArgs e) { float result; if (float.TryParse((settingControl as System.Windows.Controls.TextBox).Text, out result)) { setting.settingValue = result; } };
                    }
                    else
                    {
                        (settingControl as System.Windows.Controls.TextBox).Text = (string)(setting.settingValue);
                        (settingControl as System.Windows.Controls.TextBox).TextChanged += delegate (object s, TextChangedEventArgs e) { setting.settingValue = ((settingControl as System.Windows.Controls.TextBox).Text); };
                    }
                    (settingControl as System.Windows.Controls.TextBox).Width = 200;
                    break;
                case SettingControl.Dropdown:
                    // Items come from configuration "options", and the current value is
                    // preselected by matching it against those items.
                    settingControl = new System.Windows.Controls.ComboBox();
                    (settingControl as System.Windows.Controls.ComboBox).ItemsSource = (setting.configuration["options"]);
                    (settingControl as System.Windows.Controls.ComboBox).SelectedItem = (setting.settingValue);
                    (settingControl as System.Windows.Controls.ComboBox).SelectionChanged += delegate (object s, System.Windows.Controls.SelectionChangedEventArgs e) { setting.settingValue = ((settingControl as System.Windows.Controls.ComboBox).SelectedItem); };
                    break;
                case SettingControl.Slider:
                    // Minimum and Maximum come from configuration "lowVal" and "highVal". The
                    // ValueChanged handler is attached last, so none of these setup assignments
                    // are written back into the setting.
                    settingControl = new System.Windows.Controls.Slider();

                    (settingControl as System.Windows.Controls.Slider).Value = setting.settingValue;
                    (settingControl as System.Windows.Controls.Slider).Minimum = setting.configuration["lowVal"];
                    (settingControl as System.Windows.Controls.Slider).Maximum = setting.configuration["highVal"];
                    (settingControl as System.Windows.Controls.Slider).Width = 200;
                    (settingControl as System.Windows.Controls.Slider).AutoToolTipPlacement = System.Windows.Controls.Primitives.AutoToolTipPlacement.BottomRight;
                    (settingControl as System.Windows.Controls.Slider).IsSnapToTickEnabled = setting.configuration.ContainsKey("interval");

                    // An "interval" entry turns on snapping to ticks. The tooltip shows as many
                    // decimal places as the interval has: 0.5 gives 1 place, 0.25 gives 2, and 2 none.
                    if ((setting.configuration.ContainsKey("interval")))
                    {
                        (settingControl as System.Windows.Controls.Slider).TickFrequency = setting.configuration["interval"];
                        (settingControl as System.Windows.Controls.Slider).AutoToolTipPrecision = BitConverter.GetBytes(decimal.GetBits(Convert.ToDecimal(setting.configuration["interval"]))[3])[2];
                    }
                    (settingControl as System.Windows.Controls.Slider).ValueChanged += delegate (object s, RoutedPropertyChangedEventArgs<double> e) { setting.settingValue = (settingControl as System.Windows.Controls.Slider).Value; };
                    break;
                // For a Bool matrix the setting value is itself a UI element and is placed in the
                // row as is; the early return skips the name label, the description and the
                // enabled state. Any other matrix type leaves settingControl null, so only the
                // name is shown.
                case SettingControl.Matrix:
                    if (setting.settingType == SettingType.Bool)
                    {
                        horizontalStackPanel.Children.Clear();

                        horizontalStackPanel.Children.Add(setting.settingValue);

                        return horizontalStackPanel;
                    }
                    break;
                case SettingControl.Button:
                    // The name appears on the button itself, so the label text is cleared; the
                    // empty label still takes its 200-wide column. A click invokes the setting
                    // value as a delegate.
                    controlNameText.Text = null;

                    settingControl = new Button();
                    (settingControl as Button).Content = setting.localizedName;
                    (settingControl as Button).Click += delegate (object s, RoutedEventArgs e) { setting.settingValue.Invoke(); };
                    break;
            }
            // Label first, then the control, giving a left-to-right row.
            horizontalStackPanel.Children.Add(controlNameText);
            if (settingControl != null)
            {
                horizontalStackPanel.Children.Add(settingControl);
            }
            // A sub-text description wraps the row in a vertical panel with the description in
            // grey italics beneath it; otherwise the bare row is returned.
            if (setting.descriptionVisibility == DescriptionVisibility.SubText && !String.IsNullOrWhiteSpace(setting.description))
            {

                System.Windows.Controls.StackPanel verticalStackPanel = new System.Windows.Controls.StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical, Children = { horizontalStackPanel } };

                TextBlock controlDescription = new TextBlock();
                controlDescription.FontStyle = FontStyles.Italic;
                controlDescription.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 100, 100, 100));
                controlDescription.Text = setting.localizedDescription;
                controlDescription.Margin = new Thickness(10, 0, 0, 0);
                controlDescription.TextWrapping = TextWrapping.Wrap;

                verticalStackPanel.Children.Add(controlDescription);

                verticalStackPanel.Margin = new Thickness(0, 0, 0, 5);

                // Set on the outer panel; WPF passes a false IsEnabled down to the children, so
                // the label, control and description are all disabled together.
                verticalStackPanel.IsEnabled = setting.enabled;

                return verticalStackPanel;
            }
            horizontalStackPanel.IsEnabled = setting.enabled;

            return horizontalStackPanel;
        }

        /// <summary>
        /// Shows the group's name as a dark blue heading followed by its visible settings, indented
        /// by 10. Only the group's own settings are shown here, not its child groups.
        /// </summary>
        private System.Windows.Controls.StackPanel getGroupFormated(ODIF.SettingGroup settingGroup)
        {
            System.Windows.Controls.StackPanel verticalStackPanel = new System.Windows.Controls.StackPanel();
            verticalStackPanel.Orientation = System.Windows.Controls.Orientation.Vertical;

            Label categoryName = new Label();
            categoryName.Content = settingGroup.name;
            categoryName.FontSize = 16;
            categoryName.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 120));
            verticalStackPanel.Children.Add(categoryName);

            foreach (ODIF.Setting setting in settingGroup.settings)
            {
                if (setting.visible == true)
                {
                    // Safe from the null return because only visible settings reach this call.
                    var settingStackPanel = getSettingFormated(setting);
                    settingStackPanel.Margin = new Thickness(10, 0, 0, 0);
                    verticalStackPanel.Children.Add(settingStackPanel);
                }
            }

            return verticalStackPanel;
        }

        /// <summary>
        /// The page listens to its group only while it is loaded, so the long-lived group does not
        /// keep pages that are no longer shown.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            settingGroup.groups.CollectionChanged += Group_CollectionChanged;
            settingGroup.settings.CollectionChanged += Group_CollectionChanged;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Returns early when the constructor stopped at its null check, since the field was
            // never assigned.
            if (settingGroup == null) return;
            settingGroup.groups.CollectionChanged -= Group_CollectionChanged;
            settingGroup.settings.CollectionChanged -= Group_CollectionChanged;
        }
    }
}
