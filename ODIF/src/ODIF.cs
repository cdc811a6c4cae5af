/*
 * Declares the shared vocabulary for plugins and devices. Enums cover connection kinds, data
 * direction, plugin kinds, setting controls and value types, and small interfaces let classes
 * expose a settings group, a menu item, a mapping page or window, or add and remove devices.
 */
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shell;

namespace ODIF
{
    /// <summary>
    /// Each value is a distinct bit, so USB and BT combined give 3.
    /// </summary>
    public enum ConnectionTypes
    {
        None = 0,
        USB = 1,
        BT = 2,
        WiFi = 4,
        RF = 8,
        Virtual = 16
    }
    public interface CustomMappingWindow
    {
        Page mappingPage { get; }
    }
    public enum DataFlowDirection
    {
        NotDefined,
        Input,
        Output
    }
    public enum DescriptionVisibility
    {
        None,
        SubText,
        ToolTip
    }
    public interface DeviceListMenuItem
    {
        ApplicationMenuItem DeviceMenuItem { get; }
    }
    public interface DeviceMappingWindow
    {
        MappingWindow mappingWindow { get; }
    }
    public interface DynamicDeviceList
    {
        void AddDevice();
        void RemoveDevice(Device device);
    }
    /// <summary>
    /// Implemented by every plugin class; PluginContainer disposes instances through it.
    /// </summary>
    public interface IMPlugin : IDisposable
    {
    }
    public interface IReferenceable
    {
        string referenceHandle { get; set; }
    }

    /// <summary>
    /// These values are also single bits, starting at 1 with no zero member.
    /// </summary>
    public enum PluginTypes
    {
        Application = 1,
        InputDevice = 2,
        OutputDevice = 4,
        InputModification = 8
    }

    public enum SettingControl
    {
        Checkbox,
        Textbox,
        Slider,
        Radio,
        Dropdown,
        TextField,

        Color,
        Toggle,
        Button,

        Custom,
        Numeric,
        InputChannelSelector,
        Matrix
    }
    public enum SettingType
    {
        none,
        Bool,
        Integer,
        Decimal,
        Text,
        Color,
        UIElement
    }

    /// <summary>
    /// Both instanceSettings and pluginSettings expose only a read-only SettingGroup.
    /// </summary>
    public interface instanceSettings
    {
        SettingGroup settings { get; }
    }
    /// <summary>
    /// Combine values with |; for example, Bool | Double is 3, and None means no type.
    /// </summary>
    [Flags]
    public enum mappingIOTypes
    {
        None   = 0x00,
        Bool   = (1 << 0),
        Double = (1 << 1),
        Color  = (1 << 2)
    }
    public interface pluginSettings
    {
        SettingGroup settings { get; }
    }
}
