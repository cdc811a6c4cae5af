/*
 * Boolean device channel: both constructors pass straight through to DeviceChannel, then start the
 * stored value at false.
 */
using System.Windows.Media;

namespace ODIF
{
    public class Toggle : DeviceChannel
    {
        public Toggle(string channelName, DataFlowDirection dataFlowDirection,
                            string channelDescription = "", ImageSource icon = null)
            :base(channelName, dataFlowDirection, channelDescription, icon)
        {
            _Value = false;
        }
        public Toggle() : base()
        {
            _Value = false;
        }
    }
}
