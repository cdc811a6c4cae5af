using Newtonsoft.Json;
using System;
using System.Linq;

namespace ODIF
{
    /// <summary>
    /// Represents and axis, usually part of a stick, joystick, etc.
    /// </summary>
    [JsonObject(IsReference=true, ItemTypeNameHandling = TypeNameHandling.All)]
    public class JoyAxis : DeviceChannel
    {
        #region Properties
        public double max_Value { get; set; }
        public double min_Value { get; set; }
        public double center_Value {
            get
            {
                // The minimum plus half the span, rounded up to a whole number. With the defaults
                // -1..1 this gives 0; with 0..255 it gives 128.
                return min_Value + (int)Math.Ceiling((double)(max_Value - min_Value) / 2);
            }
        }
        #endregion

        public JoyAxis(System.String channelName, DataFlowDirection dataFlowDirection, String channelDescription = "", System.Windows.Media.ImageSource icon = null) : base(channelName, dataFlowDirection, channelDescription, icon)
        {
            // Seeding the field first means the Value assignment finds no change and raises
            // nothing.
            _Value = 0.0;
                Value = 0.0;
            max_Value = 1;
            min_Value = -1;
        }
    }
}
