using System;

namespace ODIF {
    /// <summary>
    /// Specification of RGBA color with values on [0 .. 1]
    /// </summary>
    public class ColorRGBA
    {
        /// <summary>
        /// Red component
        /// </summary>
        public double R { get; set; }

        /// <summary>
        /// Green component
        /// </summary>
        public double G { get; set; }

        /// <summary>
        /// Blue component
        /// </summary>
        public double B { get; set; }

        /// <summary>
        /// Alpha component
        /// </summary>
        public double A { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="r">Red component</param>
        /// <param name="g">Green component</param>
        /// <param name="b">Blue component</param>
        /// <param name="a">Alpha component</param>
        public ColorRGBA(double r, double g, double b, double a = 1.0)
        {
            // Components are stored without clamping, so values outside [0 .. 1] are kept as
            // given.
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ColorRGBA()
        {
            // The default is opaque black: zero for each channel and alpha of 1.
            R = 0;
            G = 0;
            B = 0;
            A = 1;
        }

        /// <summary>
        /// Compare the value of color objects
        /// </summary>
        /// <param name="obj">Object to compare</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // An explicit null check, though the "as" cast below would also yield null for it.
            if(obj == null) { return false; }
            ColorRGBA color = obj as ColorRGBA;
            if(color == null) { return false; }
            // Exact floating point comparison, so values reached by different arithmetic may
            // compare unequal. GetHashCode is not overridden to match this Equals.
            return R == color.R && G == color.G && B == color.B && A == color.A;
        }

        /// <summary>
        /// Print a human readable string of the color value
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // Uses the current culture's number format, so a decimal separator may be a comma, as
            // in "(0,5,0,0,1)".
            return "(" + R + "," + G + "," + B + "," + A + ")";
        }
    }
}
