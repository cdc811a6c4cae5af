/*
 * A channel whose value is a double that starts at 0.0.
 */
using Newtonsoft.Json;
using System;
using System.Windows.Media;

namespace ODIF
{
    public class RumbleMotor : DeviceChannel
    {
        public RumbleMotor(String channelName, DataFlowDirection dataFlowDirection, String channelDescription = "", ImageSource icon = null) : base(channelName, dataFlowDirection, channelDescription, icon)
        {
            _Value = 0.0;
        }

        public RumbleMotor() : base()
        {
            // Uses the setter, so the stored null becomes 0.0 through the change test and raises
            // PropertyChanged, before any handler can be attached.
            Value = 0.0;
        }
    }
}
