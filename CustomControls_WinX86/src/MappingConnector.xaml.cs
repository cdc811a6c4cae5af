/*
 * Shows one ODIF.MappingConnector and edits its lists when nested items ask to be removed. Each
 * channel box and nested connector inside the template is wired, when its border loads, to
 * handlers that take the sender out of the model's Mappings or Connectors list. A nested
 * MappingConnector control raises its own Remove with its model as sender. The enclosing control's
 * MappingConnector_Remove then deletes that model from its Connectors list, so a removal travels
 * one level up the tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CustomControls_WinX86
{
    /// <summary>
    /// Interaction logic for MappingConnector.xaml
    /// </summary>
    public partial class MappingConnector : UserControl
    {
        /// <summary>
        /// The default value is a single ODIF.MappingConnector created once at registration, so
        /// every control that never sets this property reads that same instance.
        /// </summary>
        public static readonly DependencyProperty MappingConnectorProperty =
            DependencyProperty.Register("mappingConnector", typeof(ODIF.MappingConnector), typeof(MappingConnector), new PropertyMetadata(new ODIF.MappingConnector()));

        public static readonly DependencyProperty AllowRemoveProperty =
            DependencyProperty.Register("AllowRemove", typeof(bool), typeof(MappingConnector), new PropertyMetadata(false));

        public static readonly DependencyProperty AllowAddProperty =
            DependencyProperty.Register("AllowAdd", typeof(bool), typeof(MappingConnector), new PropertyMetadata(false));

        public ODIF.MappingConnector mappingConnector
        {
            get { return (ODIF.MappingConnector)GetValue(MappingConnectorProperty); }
            set { SetValue(MappingConnectorProperty, value); }
        }

        /// <summary>
        /// Bool if the Remove Button can show/should be shown
        /// </summary>
        public bool AllowRemove
        {
            get { return (bool)GetValue(AllowRemoveProperty); }
            set { SetValue(AllowRemoveProperty, value); }
        }

        /// <summary>
        /// Bool if the Add (+) Button can show/should be shown
        /// </summary>
        public bool AllowAdd
        {
            get { return (bool)GetValue(AllowAddProperty); }
            set { SetValue(AllowAddProperty, value); }
        }

        /// <summary>
        /// Shows the visibility of the + Button depending on the bool AllowAdd
        /// </summary>
        public System.Windows.Visibility AddVisivility
        {
            get
            {
                // This is worked out on each read from AllowAdd and raises no change notification
                // of its own. It uses Collapsed rather than Hidden, so the hidden button takes no
                // space.
                if (!AllowAdd)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Visible;
            }
        }

        public event EventHandler SelectedMappingChanged;

        public event EventHandler Remove;

        public MappingConnector()
        {
            InitializeComponent();

            DependencyPropertyDescriptor.FromProperty(MappingConnectorProperty,
                typeof(MappingConnector)).AddValueChanged(this, (sender, args) =>
            {
            });
        }

        public MappingConnector(ODIF.MappingConnector mappingConnector)
        {
            InitializeComponent();

            this.mappingConnector = mappingConnector;
        }

        private void PluginBox_Remove(object sender, EventArgs e)
        {
            // Passes the model, not this control, as sender, because the parent's
            // MappingConnector_Remove casts the sender to ODIF.MappingConnector.
            if (Remove != null)
                Remove(mappingConnector, EventArgs.Empty);
        }


        private void ChannelBox_Remove(object sender, EventArgs e)
        {
            // Locks the list object itself, so this removal is serialized with any other code that
            // locks the same Mappings list.
            lock (mappingConnector.Mappings)
            {
                // The sender is expected to be the ODIF.DeviceChannel being removed.
                mappingConnector.Mappings.Remove(sender as ODIF.DeviceChannel);
            }
        }

        private void MappingConnector_Remove(object sender, EventArgs e)
        {
            lock (mappingConnector.Connectors)
            {
                // Here the sender is the child model that the nested control passed from its
                // PluginBox_Remove.
                mappingConnector.Connectors.Remove(sender as ODIF.MappingConnector);
            }
        }

        /// <summary>
        /// The markup compiler hooks no event of this assembly's controls in a template, so each
        /// item's Remove is hooked here when the border around it loads.
        /// </summary>
        private void ChannelBox_Loaded(object sender, RoutedEventArgs e)
        {
            ChannelBox box = (sender as Border).Child as ChannelBox;
            // Removing the handler before adding it keeps a single subscription when Loaded fires
            // again, as it does each time the element rejoins the visual tree.
            box.Remove -= ChannelBox_Remove;
            box.Remove += ChannelBox_Remove;
        }

        private void MappingConnector_Loaded(object sender, RoutedEventArgs e)
        {
            MappingConnector connector = (sender as Border).Child as MappingConnector;
            // Same detach-then-attach step, so a nested connector that loads many times still
            // triggers one removal per Remove.
            connector.Remove -= MappingConnector_Remove;
            connector.Remove += MappingConnector_Remove;
        }
    }
}
