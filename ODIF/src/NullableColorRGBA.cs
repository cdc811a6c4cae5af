namespace ODIF
{
    /// <summary>
    /// Specification of RGBA color with values on [0 .. 1]
    ///  but allows for components to be null
    /// </summary>
    public class NullableColorRGBA
    {
        /// <summary>
        /// Red component
        /// </summary>
        public double? R { get; set; }

        /// <summary>
        /// Green component
        /// </summary>
        public double? G { get; set; }

        /// <summary>
        /// Blue component
        /// </summary>
        public double? B { get; set; }

        /// <summary>
        /// Alpha component
        /// </summary>
        public double? A { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="r">Red component</param>
        /// <param name="g">Green component</param>
        /// <param name="b">Blue component</param>
        /// <param name="a">Alpha component</param>
        public NullableColorRGBA(double? r, double? g, double? b, double? a = 1.0)
        {
            // Any component may be null; a null alpha is kept and not defaulted. Only an omitted
            // alpha argument becomes 1.0.
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public NullableColorRGBA()
        {
            // Unlike ColorRGBA, the default leaves every component, alpha included, null rather
            // than opaque black.
            R = null;
            G = null;
            B = null;
            A = null;
        }

        /// <summary>
        /// Print a human readable string of the color value
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // Null components print as empty text, so a fully null color prints as "(,,,)".
            return "(" + R + "," + G + "," + B + "," + A + ")";
        }
    }
}
