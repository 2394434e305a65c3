using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// GeoBrush using a HatchStyle pattern to fill a shape
    /// </summary>
    [Serializable]
    public class GeoHatchBrush : GeoBrush
    {
        #region Private Fields

        /// <summary>
        /// The two-argument constructor fills in black as the background, so a hatch brush always
        /// has both colors set.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private GeoHatchStyle hatchStyle;

        [Obfuscation(Exclude = true)]
        private GeoColor foregroundColor;

        [Obfuscation(Exclude = true)]
        private GeoColor backgroundColor;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Leaves all fields at their defaults; outside code can only build a brush with a hatch
        /// style and a foreground color.
        /// </summary>
        private GeoHatchBrush() { }

        /// <summary>
        /// Constructor to initialize the GeoHatchBrush
        /// </summary>
        /// <param name="hatchStyle"> The GeoHatchStyle of the hatch pattern</param>
        /// <param name="foregroundColor"> The GeoColor of the hatch pattern</param>
        public GeoHatchBrush(GeoHatchStyle hatchStyle, GeoColor foregroundColor)
            : this(hatchStyle, foregroundColor, GeoColor.StandardColors.Black)
        { }

        /// <summary>
        /// Constructor to initialize the GeoHatchBrush
        /// </summary>
        /// <param name="hatchStyle"> The GeoHatchStyle of the hatch pattern</param>
        /// <param name="foregroundColor"> The GeoColor of the hatch pattern</param>
        /// <param name="backgroundColor"> The background GeoColor of the fill</param>
        public GeoHatchBrush(GeoHatchStyle hatchStyle, GeoColor foregroundColor, GeoColor backgroundColor)
        {
            this.hatchStyle = hatchStyle;
            this.foregroundColor = foregroundColor;
            this.backgroundColor = backgroundColor;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the hatch pattern
        /// </summary>
        public GeoHatchStyle HatchStyle
        {
            get
            {
                return hatchStyle;
            }
            set
            {
                hatchStyle = value;
            }
        }

        /// <summary>
        /// Gets or sets the color of the hatch pattern
        /// </summary>
        public GeoColor ForegroundColor
        {
            get
            {
                return foregroundColor;
            }
            set
            {
                foregroundColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the background color of the GeoHatchBrush
        /// </summary>
        public GeoColor BackgroundColor
        {
            get
            {
                return backgroundColor;
            }
            set
            {
                backgroundColor = value;
            }
        }

        #endregion Public Properties
    }
}
