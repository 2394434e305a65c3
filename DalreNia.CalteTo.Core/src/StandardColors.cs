using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Named colors with the values of the HTML color names. Every property builds a new GeoColor
    /// on each read, so callers never share an instance.
    /// </summary>
    [Serializable]
    public class StandardColors
    {
        /// <summary>
        /// Internal, so only code in this assembly can create the palette.
        /// </summary>
        internal StandardColors()
        {
        }

        /// <summary>
        /// As in HTML, transparent is white with alpha 0, while SimpleColors.Transparent is black
        /// with alpha 0. Both draw nothing.
        /// </summary>
        public GeoColor Transparent { get { return new GeoColor("transparent", ColorType.StandardColor, 0, 255, 255, 255); } }

        public GeoColor Black { get { return new GeoColor("black", ColorType.StandardColor, 255, 0, 0, 0); } }
        public GeoColor White { get { return new GeoColor("white", ColorType.StandardColor, 255, 255, 255, 255); } }
        public GeoColor Red { get { return new GeoColor("red", ColorType.StandardColor, 255, 255, 0, 0); } }
        public GeoColor Maroon { get { return new GeoColor("maroon", ColorType.StandardColor, 255, 128, 0, 0); } }

        /// <summary>
        /// As in HTML, DarkGray (169) is lighter than Gray (128).
        /// </summary>
        public GeoColor Gray { get { return new GeoColor("gray", ColorType.StandardColor, 255, 128, 128, 128); } }
        public GeoColor DarkGray { get { return new GeoColor("darkgray", ColorType.StandardColor, 255, 169, 169, 169); } }
        public GeoColor LightGray { get { return new GeoColor("lightgray", ColorType.StandardColor, 255, 211, 211, 211); } }
    }
}
