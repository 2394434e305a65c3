using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A font by family name, size in points and style.
    /// </summary>
    [Serializable]
    public class GeoFont
    {
        [Obfuscation(Exclude = true)]
        private string fontName;
        [Obfuscation(Exclude = true)]
        private float size;
        [Obfuscation(Exclude = true)]
        private DrawingFontStyles style;

        /// <summary>
        /// Initializes a new instance of the GeoFont class with the regular style.
        /// </summary>
        /// <param name="fontName">The font family name, e.g. "Arial".</param>
        /// <param name="size">The size in points.</param>
        public GeoFont(string fontName, float size)
            : this(fontName, size, DrawingFontStyles.Regular)
        { }

        /// <summary>
        /// Initializes a new instance of the GeoFont class.
        /// </summary>
        /// <param name="fontName">The font family name, e.g. "Arial".</param>
        /// <param name="size">The size in points.</param>
        /// <param name="style">The style flags; Regular is 1, not 0.</param>
        public GeoFont(string fontName, float size, DrawingFontStyles style)
        {
            this.fontName = fontName;
            this.size = size;
            this.style = style;
        }

        /// <summary>
        /// Gets or sets the font family name.
        /// </summary>
        public string FontName
        {
            get { return fontName; }
            set { fontName = value; }
        }

        /// <summary>
        /// Gets or sets the size in points.
        /// </summary>
        public float Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// Gets or sets the style flags.
        /// </summary>
        public DrawingFontStyles Style
        {
            get { return style; }
            set { style = value; }
        }
    }
}
