/*
 * Holds an LED colour as a ColorRGBA; writing Value either replaces the whole colour or, for a
 * NullableColorRGBA, patches only its non-null parts onto the current colour, and only a changed
 * colour reaches the base value.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Windows.Media;

namespace ODIF
{
    public class RGBLED : DeviceChannel
    {
        public override dynamic Value
        { 
            get { return _Value; }
            set {
                // Values of any other type than the two handled here are ignored.
                if (value is ColorRGBA) if (value != base.Value) base.Value = value;

                // NullableColorRGBA was not automatically converted to typeof(value) without error...
                if (value is NullableColorRGBA)
                {
                    // Copying the current colour keeps null parts unchanged, e.g. current
                    // R=10,G=20 plus incoming R=null,G=50 gives R=10,G=50.
                    ColorRGBA newValue = new ColorRGBA()
                    {
                        R = _Value.R,
                        G = _Value.G,
                        B = _Value.B,
                        A = _Value.A,
                    };
                    if (value.R != null && value.R != _Value.R) newValue.R = value.R;
                    if (value.G != null && value.G != _Value.G) newValue.G = value.G;
                    if (value.B != null && value.B != _Value.B) newValue.B = value.B;
                    if (value.A != null && value.A != _Value.A) newValue.A = value.A;
                    if (newValue != base.Value) base.Value = newValue;
                }
            }
        }

        public RGBLED(string channelName, DataFlowDirection dataFlowDirection, string channelDescription = "", ImageSource icon = null) : base(channelName, dataFlowDirection, channelDescription, icon)
        {
            // Sets the field directly, skipping the Value setter's checks.
            _Value = new ColorRGBA();
        }

        public RGBLED() 
        {
            Value = new ColorRGBA();
        }
    }
}
