/*
 * Turns a multi-binding's values into the item source for a mapping connector: the bound lists are
 * flattened into one CompositeCollection, and a "≡" button is added after them. The button toggles
 * a MappingMenuPopup. Its type filter comes from the connector plugin's CompatibleTypes attribute
 * or, for an initial connector, from the type of its source channel. Picking a channel in the
 * popup adds it to the connector's Mappings, and picking a plugin adds a new child connector to
 * Connectors. Each conversion builds a fresh button and popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CustomControls_WinX86
{
    public class MappingListCollectionConverter : IMultiValueConverter
    {
        #region IValueConverter übergreifende Methoden

        /// <summary>
        /// values[0] must be the parent ODIF.MappingConnector. Every other value becomes an item,
        /// and an IEnumerable is wrapped in a CollectionContainer so its items appear one by one
        /// rather than as a single entry. Until values[0] resolves to a connector the binding has
        /// no value.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(values.First() is ODIF.MappingConnector))
                return DependencyProperty.UnsetValue;
            object instanceParent = new object();
            CompositeCollection outputCompositedCollection = new CompositeCollection();

            foreach (object o in values)
            {
                // This is a reference check against values[0], so only that element becomes the
                // parent, and any later connector value is treated as an ordinary item. Example:
                // values [connector, mappings list, connectors list] give two CollectionContainers
                // followed by the button.
                if (o is ODIF.MappingConnector && o == values.First())
                    instanceParent = o as ODIF.MappingConnector;

                else if (o is IEnumerable)
                    outputCompositedCollection.Add(new CollectionContainer { Collection = o as IEnumerable });
                else
                    outputCompositedCollection.Add(o);
            }

            Button b = new Button { Width = 200, Content = "≡", Padding = new Thickness(0) };

            //Filter determintion because of plugins that arent compatible as output devices or if plugin type is even unknown/ no output plugin
            ODIF.mappingIOTypes mappingIOType = ODIF.mappingIOTypes.None;
            #region determination if the plugin is not known and should only be able to be mapped to an certain channel type like a joystick axis or button
            // When there is a plugin instance, the type limit comes from the plugin class's
            // CompatibleTypes attribute. An OutputTypes of zero leaves the limit at None.
            if ((instanceParent as ODIF.MappingConnector).Instance != null)
            {
                if (((instanceParent as ODIF.MappingConnector).Plugin.PluginClassType.GetCustomAttributes(true).Where(t => t is ODIF.CompatibleTypes)).Count() > 0)
                {
                    if (((instanceParent as ODIF.MappingConnector).Plugin.PluginClassType.GetCustomAttributes(true).Where(t => t is ODIF.CompatibleTypes).First() as ODIF.CompatibleTypes).OutputTypes > 0)
                    {
                        mappingIOType = ((instanceParent as ODIF.MappingConnector).Plugin.PluginClassType.GetCustomAttributes(true).Where(t => t is ODIF.CompatibleTypes).First() as ODIF.CompatibleTypes).OutputTypes;
                    }
                }
            }
            else if (instanceParent is ODIF.InitialMappingConnector)
            {
                if ((instanceParent as ODIF.InitialMappingConnector).SourceChannel is ODIF.Button)
                {
                    mappingIOType = ODIF.mappingIOTypes.Bool;
                }
                else if ((instanceParent as ODIF.InitialMappingConnector).SourceChannel is ODIF.JoyAxis)
                {
                    mappingIOType = ODIF.mappingIOTypes.Double;
                }
            }
            #endregion

            MappingMenuPopup popup = new MappingMenuPopup(b)
            {
                MaxWidth = 400,
                MaxHeight = 800
            };

            popup.inputDevicesInputChannelsVisible = false;
            popup.outputDevicesOutputChannelsVisible = false;
            // None here means no type rule was found above.
            popup.typeFilter = mappingIOType;

            // Reacts to any PropertyChanged from the popup, and the null check skips events that
            // come after SelectedItem is cleared. Each branch clears SelectedItem, so the plugin
            // branch cannot also match a channel that was just handled.
            popup.PropertyChanged += (s, e) => 
            {
                if (popup.SelectedItem != null)
                {
                    if (popup.SelectedItem is ODIF.DeviceChannel)
                    {
                        (instanceParent as ODIF.MappingConnector).Mappings.Add((popup.SelectedItem as ODIF.DeviceChannel));
                        popup.SelectedItem = null;
                    }
                    if (popup.SelectedItem is ODIF.PluginContainer)
                    {
                        (instanceParent as ODIF.MappingConnector).Connectors.Add(
                            new ODIF.MappingConnector
                        {
                            Plugin = (popup.SelectedItem as ODIF.PluginContainer)
                        });
                        popup.SelectedItem = null;
                    }
                }
            };

            // Each click flips the popup, so a second click on the button closes it.
            b.Click += (s, e) => { popup.IsOpen = !popup.IsOpen; };

            // Added last, so the button follows every bound item.
            outputCompositedCollection.Add(b);
            return outputCompositedCollection;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way only, and any binding that writes back through this converter
            // throws.
            throw new NotImplementedException();
        }

        #endregion
    }
}
