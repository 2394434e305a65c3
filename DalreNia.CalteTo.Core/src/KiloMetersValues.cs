/*
 * Turns one scale bar's pixel width and ground length into the pixel lengths of eighteen fixed
 * steps: 1 to 5, 10 to 50 and 100 to 500 kilometers, then 1000, 2000 and 4000. The constructor
 * converts the ground length to kilometers and divides each step times the width by it, so every
 * value scales by one pixels-per-kilometer factor. The internal getters hand the numbers out
 * unchanged, and nothing is recomputed after construction.
 */
using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Holds the pixel length of each scale bar step from 1 to 4000 kilometers, so a scale bar can
    /// pick the steps that fit its width.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal struct KiloMetersValues
    {
        /// <summary>
        /// The fields are declared in the text order of their names, not in step order; the
        /// constructor and the getters pair each field with its step only by the number in its
        /// name.
        /// </summary>
        [Obfuscation(Exclude = true)]
        double v1;

        [Obfuscation(Exclude = true)]
        double v10;

        [Obfuscation(Exclude = true)]
        double v100;

        [Obfuscation(Exclude = true)]
        double v1000;

        [Obfuscation(Exclude = true)]
        double v2;

        [Obfuscation(Exclude = true)]
        double v20;

        [Obfuscation(Exclude = true)]
        double v200;

        [Obfuscation(Exclude = true)]
        double v2000;

        [Obfuscation(Exclude = true)]
        double v3;

        [Obfuscation(Exclude = true)]
        double v30;

        [Obfuscation(Exclude = true)]
        double v300;

        [Obfuscation(Exclude = true)]
        double v4;

        [Obfuscation(Exclude = true)]
        double v40;

        [Obfuscation(Exclude = true)]
        double v400;

        [Obfuscation(Exclude = true)]
        double v4000;

        [Obfuscation(Exclude = true)]
        double v5;

        [Obfuscation(Exclude = true)]
        double v50;

        [Obfuscation(Exclude = true)]
        double v500;

        /// <summary>
        /// width is the bar's pixel width and extentLengthBar the ground length it covers in
        /// distanceUnit. Each value is step * width / length in kilometers, so with width 400 and
        /// an extent of 100 kilometers, v1 is 4 pixels and v50 is 200.
        /// </summary>
        public KiloMetersValues(int width, double extentLengthBar, DistanceUnit distanceUnit)
        {
            // The divisor is the extent converted to kilometers. When that comes out zero, the
            // double division gives infinity, or NaN for a zero width, instead of throwing.
            v1 = width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            // The step times the width is computed in int before the division. With width 400 and
            // an extent of 100 kilometers this is 800 / 100, so v2 is 8 pixels.
            v2 = 2 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            v3 = 3 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            v4 = 4 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            v5 = 5 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            v10 = 10 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            v20 = 20 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            v30 = 30 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            v40 = 40 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            v50 = 50 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            // A step equal to the extent fills the bar exactly: with a 100 kilometer extent, v100
            // equals the width, and every larger step exceeds it.
            v100 = 100 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            v200 = 200 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            v300 = 300 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            v400 = 400 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            v500 = 500 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            v1000 = 1000 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            v2000 = 2000 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
            // 4000 * width is the largest int product here, so a width above 536,870 overflows int
            // before the division.
            v4000 = 4000 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Kilometer);
        }

        /// <summary>
        /// There are no setters, so a default instance, made without this constructor, returns 0
        /// from every getter.
        /// </summary>
        internal double V1
        {
            get { return v1; }
        }

        internal double V2
        {
            get { return v2; }
        }

        internal double V3
        {
            get { return v3; }
        }

        internal double V4
        {
            get { return v4; }
        }

        internal double V5
        {
            get { return v5; }
        }

        internal double V10
        {
            get { return v10; }
        }

        internal double V20
        {
            get { return v20; }
        }

        internal double V30
        {
            get { return v30; }
        }

        internal double V40
        {
            get { return v40; }
        }

        internal double V50
        {
            get { return v50; }
        }

        internal double V100
        {
            get { return v100; }
        }

        internal double V200
        {
            get { return v200; }
        }

        internal double V300
        {
            get { return v300; }
        }

        internal double V400
        {
            get { return v400; }
        }

        internal double V500
        {
            get { return v500; }
        }

        internal double V1000
        {
            get { return v1000; }
        }

        internal double V2000
        {
            get { return v2000; }
        }

        internal double V4000
        {
            // With width 400 and an extent of 100 kilometers, V4000 is 16000 pixels, forty times
            // the bar, so not every step fits the bar.
            get { return v4000; }
        }
    }
}
