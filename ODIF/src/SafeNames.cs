namespace ODIF
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Exstentions for safe name conversions
    /// </summary>
    public static class SafeNames
    {
        /// <summary>
        /// Returns the safe name of a input channel on a device
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns></returns>
        public static string safeName(this DeviceChannel channel)
        {
            // A null channel or null name gives an empty string, not a bare prefix.
            if (channel == null)
            {
                return "";
            }

            if (channel.ChannelName == null)
            {
                return "";
            }

            // An input channel "Left Stick X" becomes "inLeftStickX". Every direction other than
            // Input gets the "out" prefix.
            return ((channel.dataFlowDirection == DataFlowDirection.Input) ? "in" : "out") + Regex.Replace(channel.ChannelName, "[^0-9a-zA-Z]+", "");
        }

        /// <summary>
        /// Returns the safe name of a device
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        public static string DeviceSafeName(this Device device)
        {
            // Requires a non-null device with a non-null DeviceName; otherwise this throws. Any
            // device that is not an InputDevice gets "out".
            return ((device is InputDevice) ? "in" : "out") + Regex.Replace(device.DeviceName, "[^0-9a-zA-Z]+", "");
        }
    }
}
