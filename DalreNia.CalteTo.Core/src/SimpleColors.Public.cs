/*
 * Supplies a fixed palette of named colors as read-only properties. Each getter builds a new
 * GeoColor tagged ColorType.SimpleColor from a lowercase name and four numbers, so callers never
 * share one color instance. The class holds no state, so every instance returns identical values
 * and the order of reads does not matter. The colors fall into base, Dark, Light, Pale, Bright and
 * Pastel families, plus three metals and the two ends Transparent and Black/White.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public class SimpleColors
    {
        /// <summary>
        /// Internal, so code outside this assembly cannot construct the palette and must be handed
        /// an instance; with no fields, any instance behaves the same.
        /// </summary>
        internal SimpleColors()
        {
        }

        /// <summary>
        /// Transparent is the only entry whose four numbers are all zero; every other entry starts
        /// with 255.
        /// </summary>
        public GeoColor Transparent { get { return new GeoColor("transparent", ColorType.SimpleColor, 0, 0, 0, 0); } }

        /// <summary>
        /// Black and White bracket the set: Black ends in three zeros, while White below uses 255
        /// for all four numbers.
        /// </summary>
        public GeoColor Black { get { return new GeoColor("black", ColorType.SimpleColor, 255, 0, 0, 0); } }
        public GeoColor Red { get { return new GeoColor("red", ColorType.SimpleColor, 255, 255, 0, 0); } }
        public GeoColor Blue { get { return new GeoColor("blue", ColorType.SimpleColor, 255, 0, 0, 255); } }
        public GeoColor Yellow { get { return new GeoColor("yellow", ColorType.SimpleColor, 255, 254, 255, 0); } }
        public GeoColor Green { get { return new GeoColor("green", ColorType.SimpleColor, 255, 43, 144, 43); } }
        public GeoColor Orange { get { return new GeoColor("orange", ColorType.SimpleColor, 255, 255, 127, 0); } }

        /// <summary>
        /// Names are the property name in lowercase, so DarkRed yields "darkred"; the Bright
        /// entries below are the exception.
        /// </summary>
        public GeoColor DarkRed { get { return new GeoColor("darkred", ColorType.SimpleColor, 255, 153, 0, 0); } }
        public GeoColor DarkBlue { get { return new GeoColor("darkblue", ColorType.SimpleColor, 255, 60, 90, 196); } }
        public GeoColor DarkYellow { get { return new GeoColor("darkyellow", ColorType.SimpleColor, 255, 174, 175, 34); } }
        public GeoColor DarkGreen { get { return new GeoColor("darkgreen", ColorType.SimpleColor, 255, 112, 220, 52); } }
        public GeoColor DarkOrange { get { return new GeoColor("darkorange", ColorType.SimpleColor, 255, 175, 104, 34); } }

        public GeoColor LightRed { get { return new GeoColor("lightred", ColorType.SimpleColor, 255, 220, 52, 56); } }
        public GeoColor LightBlue { get { return new GeoColor("lightblue", ColorType.SimpleColor, 255, 116, 160, 255); } }
        public GeoColor LightYellow { get { return new GeoColor("lightyellow", ColorType.SimpleColor, 255, 241, 243, 105); } }
        public GeoColor LightGreen { get { return new GeoColor("lightgreen", ColorType.SimpleColor, 255, 184, 226, 51); } }
        public GeoColor LightOrange { get { return new GeoColor("lightorange", ColorType.SimpleColor, 255, 243, 175, 105); } }

        public GeoColor PaleRed { get { return new GeoColor("palered", ColorType.SimpleColor, 255, 204, 153, 153); } }
        public GeoColor PaleBlue { get { return new GeoColor("paleblue", ColorType.SimpleColor, 255, 118, 151, 220); } }
        public GeoColor PaleYellow { get { return new GeoColor("paleyellow", ColorType.SimpleColor, 255, 207, 208, 142); } }
        public GeoColor PaleGreen { get { return new GeoColor("palegreen", ColorType.SimpleColor, 255, 150, 191, 147); } }
        public GeoColor PaleOrange { get { return new GeoColor("paleorange", ColorType.SimpleColor, 255, 226, 205, 184); } }

        /// <summary>
        /// The Bright family reuses the base names and numbers exactly: BrightRed and Red both
        /// yield "red" with 255, 255, 0, 0, so neither name nor numbers tell them apart.
        /// </summary>
        public GeoColor BrightRed { get { return new GeoColor("red", ColorType.SimpleColor, 255, 255, 0, 0); } }
        public GeoColor BrightBlue { get { return new GeoColor("blue", ColorType.SimpleColor, 255, 0, 0, 255); } }
        public GeoColor BrightYellow { get { return new GeoColor("yellow", ColorType.SimpleColor, 255, 254, 255, 0); } }
        public GeoColor BrightGreen { get { return new GeoColor("green", ColorType.SimpleColor, 255, 43, 144, 43); } }
        public GeoColor BrightOrange { get { return new GeoColor("orange", ColorType.SimpleColor, 255, 255, 127, 0); } }

        public GeoColor PastelRed { get { return new GeoColor("pastelred", ColorType.SimpleColor, 255, 235, 205, 205); } }
        public GeoColor PastelBlue { get { return new GeoColor("pastelblue", ColorType.SimpleColor, 255, 204, 217, 255); } }
        public GeoColor PastelYellow { get { return new GeoColor("pastelyellow", ColorType.SimpleColor, 255, 226, 226, 184); } }
        public GeoColor PastelGreen { get { return new GeoColor("pastelgreen", ColorType.SimpleColor, 255, 180, 224, 182); } }
        /// <summary>
        /// PastelOrange carries the same four numbers as PaleOrange (255, 226, 205, 184), so only
        /// the name distinguishes them.
        /// </summary>
        public GeoColor PastelOrange { get { return new GeoColor("pastelorange", ColorType.SimpleColor, 255, 226, 205, 184); } }

        public GeoColor Silver { get { return new GeoColor("silver", ColorType.SimpleColor, 255, 192, 192, 192); } }
        public GeoColor Gold { get { return new GeoColor("gold", ColorType.SimpleColor, 255, 255, 215, 0); } }
        public GeoColor Copper { get { return new GeoColor("copper", ColorType.SimpleColor, 255, 184, 115, 51); } }

        public GeoColor White { get { return new GeoColor("white", ColorType.SimpleColor, 255, 255, 255, 255); } }
    }
}
