using System;

namespace CustomControls_WinX86
{
    /// <summary>
    /// Which channels of which devices a channel menu shows.
    /// </summary>
    [Flags]
    public enum ChannelTypesVisibility
    {
        none = 0,
        InputDeviceInputChannels = 1,
        InputDeviceOutputChannels = 2,
        OutputDeviceInputChannels = 4,
        OutputDeviceOutputChannels = 8
    }

    /// <summary>
    /// Which channel directions of a device are shown.
    /// </summary>
    [Flags]
    public enum ChannelVisibility
    {
        none = 0,
        input = 1,
        output = 2
    }
}
