using System;
using System.Reflection;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Defines a support class for GeoBrush object and provides a solid color.
    /// </summary>
    [Serializable]
    public class GeoSolidBrush : GeoBrush
    {
        [Obfuscation(Exclude = true)]
        private GeoColor color;

        /// <summary>
        /// Initializes a new instance of the GeoSolidBrush class.
        /// </summary>
        public GeoSolidBrush()
            : this(GeoColor.StandardColors.Transparent)
        { }

        /// <summary>
        /// Initializes a new instance of the GeoSolidBrush class based on a color.
        /// </summary>
        /// <param name="color">The color of this GeoBrush.</param>
        public GeoSolidBrush(GeoColor color)
        {
            // The parameterless constructor passes the standard transparent color here, so a
            // default brush has a transparent color rather than an unset one. The color is not
            // validated.
            this.color = color;
        }

        /// <summary>
        ///  Gets or sets this GeoBrush object's color.
        /// </summary>
        public GeoColor Color
        {
            get { return color; }
            set { color = value; }
        }
    }
}
