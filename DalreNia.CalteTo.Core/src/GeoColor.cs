using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A color made of alpha, red, green and blue components, each from 0 to 255. An alpha of 0 is
    /// fully transparent and 255 fully opaque.
    /// </summary>
    [Serializable]
    public class GeoColor
    {
        private static readonly StandardColors standardColors = new StandardColors();
        private static readonly SimpleColors simpleColors = new SimpleColors();

        /// <summary>
        /// The palette name, lower case with no spaces ("darkgray"); null for colors built from
        /// numbers or HTML strings.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private string name;
        [Obfuscation(Exclude = true)]
        private ColorType colorType;
        [Obfuscation(Exclude = true)]
        private byte alphaComponent;
        [Obfuscation(Exclude = true)]
        private byte redComponent;
        [Obfuscation(Exclude = true)]
        private byte greenComponent;
        [Obfuscation(Exclude = true)]
        private byte blueComponent;

        /// <summary>
        /// Initializes a new instance of the GeoColor class from its four components.
        /// </summary>
        /// <param name="alpha">The alpha component, 0 (transparent) to 255 (opaque).</param>
        /// <param name="red">The red component, 0 to 255.</param>
        /// <param name="green">The green component, 0 to 255.</param>
        /// <param name="blue">The blue component, 0 to 255.</param>
        public GeoColor(int alpha, int red, int green, int blue)
            : this(null, ColorType.NonStandardColor, alpha, red, green, blue)
        { }

        /// <summary>
        /// Used by the palettes, which give each color its name and the palette it belongs to.
        /// </summary>
        internal GeoColor(string name, ColorType colorType, int alpha, int red, int green, int blue)
        {
            this.name = name;
            this.colorType = colorType;
            alphaComponent = ToComponent(alpha, "alpha");
            redComponent = ToComponent(red, "red");
            greenComponent = ToComponent(green, "green");
            blueComponent = ToComponent(blue, "blue");
        }

        /// <summary>
        /// Gets the standard named colors (the HTML color names).
        /// </summary>
        public static StandardColors StandardColors
        {
            get { return standardColors; }
        }

        /// <summary>
        /// Gets the palette of simple map colors.
        /// </summary>
        public static SimpleColors SimpleColors
        {
            get { return simpleColors; }
        }

        /// <summary>
        /// Gets the alpha component, 0 (transparent) to 255 (opaque).
        /// </summary>
        public byte AlphaComponent
        {
            get { return alphaComponent; }
        }

        /// <summary>
        /// Gets the red component.
        /// </summary>
        public byte RedComponent
        {
            get { return redComponent; }
        }

        /// <summary>
        /// Gets the green component.
        /// </summary>
        public byte GreenComponent
        {
            get { return greenComponent; }
        }

        /// <summary>
        /// Gets the blue component.
        /// </summary>
        public byte BlueComponent
        {
            get { return blueComponent; }
        }

        /// <summary>
        /// Creates a color from its four components, each 0 to 255.
        /// </summary>
        public static GeoColor FromArgb(int alpha, int red, int green, int blue)
        {
            return new GeoColor(alpha, red, green, blue);
        }

        /// <summary>
        /// Creates an opaque color from an HTML color: "#RRGGBB", "#RGB" or a color name such as
        /// "maroon". The result has alpha 255, except for "transparent".
        /// </summary>
        public static GeoColor FromHtml(string htmlColor)
        {
            Color color = ColorTranslator.FromHtml(htmlColor);
            return new GeoColor(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Two colors are equal when all four components are equal; the palette name does not
        /// count.
        /// </summary>
        public override bool Equals(object obj)
        {
            GeoColor other = obj as GeoColor;
            return other != null
                && other.alphaComponent == alphaComponent
                && other.redComponent == redComponent
                && other.greenComponent == greenComponent
                && other.blueComponent == blueComponent;
        }

        public override int GetHashCode()
        {
            return (alphaComponent << 24) | (redComponent << 16) | (greenComponent << 8) | blueComponent;
        }

        public override string ToString()
        {
            if (name != null)
            {
                return name;
            }
            return string.Format(CultureInfo.InvariantCulture, "A:{0} R:{1} G:{2} B:{3}", alphaComponent, redComponent, greenComponent, blueComponent);
        }

        private static byte ToComponent(int value, string parameterName)
        {
            if (value < 0 || value > 255)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, "A color component must be between 0 and 255.");
            }
            return (byte)value;
        }
    }
}
