using System;

namespace DalreNia.CalteTo.Core
{
#if (!MONOANDROID && !IOS)
    [Serializable]
#endif
    public class GeoLinearGradientBrush : GeoBrush
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private GeoColor startColor;
        [System.Reflection.Obfuscation(Exclude = true)]
        private GeoColor endColor;
        [System.Reflection.Obfuscation(Exclude = true)]
        private GeoWrapMode wrapMode;
        [System.Reflection.Obfuscation(Exclude = true)]
        private float directionAngle;

        /// <summary>
        /// Initializes a new instance of the GeoLinearGradientBrush class with default properties.
        /// </summary>
        protected GeoLinearGradientBrush()
            : this(GeoColor.StandardColors.Black, GeoColor.StandardColors.White, 0.0F)
        { }

        /// <summary>
        /// Intializes a new instance of the GeoLinearGradientBrush class with the specified GeoColors, and the specified GeoLinearGradientDirection.
        /// </summary>
        public GeoLinearGradientBrush(GeoColor startColor, GeoColor endColor, GeoLinearGradientDirection direction)
            : this(startColor, endColor, 0.0F)
        {
            directionAngle = ConvertDirectionToAngle(direction);
        }

        /// <summary>
        /// Intializes a new instance of the GeoLinearGradientBrush class with the specified GeoColor, GeoColor, and the specified degree.
        /// </summary>
        public GeoLinearGradientBrush(GeoColor startColor, GeoColor endColor, Single directionAngle)
        {
            this.startColor = startColor;
            this.endColor = endColor;
            this.directionAngle = directionAngle;
        }

        private static float ConvertDirectionToAngle(GeoLinearGradientDirection direction)
        {
            switch (direction)
            {
                case GeoLinearGradientDirection.LeftToRight:
                    return 0.0F;
                case GeoLinearGradientDirection.RightToLeft:
                    return 180.0F;
                case GeoLinearGradientDirection.TopToBottom:
                    return 90.0F;
                case GeoLinearGradientDirection.BottomToTop:
                    return 270.0F;
                case GeoLinearGradientDirection.UpperLeftToLowerRight:
                    return 45.0F;
                case GeoLinearGradientDirection.LowerRightToUpperLeft:
                    return 225.0F;
                case GeoLinearGradientDirection.LowerLeftToUpperRight:
                    return 315.0F;
                case GeoLinearGradientDirection.UpperRightToLowerLeft:
                    return 135.0F;
                default:
                    return 0.0F;
            }
        }

        /// <summary>
        /// Gets or Sets a GeoColor representing the starting color of this GeoLinearGradientBrush.
        /// </summary>
        public GeoColor StartColor
        {
            get { return startColor; }
            set { startColor = value; }
        }

        /// <summary>
        /// Gets or Sets a GeoColor representing the ending color of this GeoLinearGradientBrush.
        /// </summary>
        public GeoColor EndColor
        {
            get { return endColor; }
            set { endColor = value; }
        }

        /// <summary>
        /// Gets or Sets a float value representing the directional angle of this GeoLinearGradientBrush.
        /// </summary>
        public float DirectionAngle
        {
            get { return directionAngle; }
            set { directionAngle = value; }
        }

        /// <summary>
        /// Gets or sets a GeoWrapMode that indicates how this GeoLinearGradientBrush behaves
        /// outside its bounding rectangle.
        /// </summary>
        public GeoWrapMode WrapMode
        {
            get { return wrapMode; }
            set { wrapMode = value; }
        }
    }
}
