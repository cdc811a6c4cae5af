/*
 * A channel whose value is the integer 0 at first.
 */
using Newtonsoft.Json;
using System;
using System.Windows.Media;

namespace ODIF
{
    public class VariableLED : DeviceChannel
    {
        public VariableLED(String channelName, DataFlowDirection dataFlowDirection, String channelDescription = "", ImageSource icon = null) : base(channelName, dataFlowDirection, channelDescription, icon)
        {
            _Value = 0;
        }

        public VariableLED() : base()
        {
            // Uses the setter, so the null field becomes 0 through the change test and
            // PropertyChanged is raised.
            Value = 0;
        }
    }
}
