/*
 * Converts a scale bar's ground length to meters and precomputes how many pixels each round step
 * of 10 to 1000 meters takes across its width, exposing each through a read-only property. Values
 * are fixed once the constructor runs, and a default instance, built without it, reads 0 for every
 * step.
 */
using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Holds the pixel length of each scale bar step from 10 to 1000 meters, so a scale bar can
    /// pick the steps that fit its width.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal struct MetersValues
    {
        /// <summary>
        /// Each field is assigned only in the constructor and read through the property of the
        /// matching name.
        /// </summary>
        [Obfuscation(Exclude = true)]
        double v10;

        [Obfuscation(Exclude = true)]
        double v100;

        [Obfuscation(Exclude = true)]
        double v1000;

        [Obfuscation(Exclude = true)]
        double v20;

        [Obfuscation(Exclude = true)]
        double v200;

        [Obfuscation(Exclude = true)]
        double v30;

        [Obfuscation(Exclude = true)]
        double v300;

        [Obfuscation(Exclude = true)]
        double v40;

        [Obfuscation(Exclude = true)]
        double v400;

        [Obfuscation(Exclude = true)]
        double v50;

        [Obfuscation(Exclude = true)]
        double v500;

        /// <summary>
        /// width is the bar's pixel width and extentLengthBar the ground length it covers in
        /// distanceUnit. Each value is step * width / length in meters, so with width 400 and an
        /// extent of 1000 meters, v100 is 40 pixels and v1000 is 400.
        /// </summary>
        public MetersValues(int width, double extentLengthBar, DistanceUnit distanceUnit)
        {
            // 10 * width is an int product divided as a double by the extent in meters, so an
            // extent of 0 gives positive infinity for a positive width and NaN for a width of 0.
            v10 = 10 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Meter);
            v20 = 20 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Meter);
            v30 = 30 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Meter);
            v40 = 40 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Meter);
            v50 = 50 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Meter);
            // Each step repeats the same unit conversion; with width 200 and an extent of 5
            // kilometers (5000 meters), v10 is 0.4 pixels and v100 is 4.
            v100 = 100 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Meter);
            v200 = 200 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Meter);
            v300 = 300 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Meter);
            v400 = 400 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Meter);
            v500 = 500 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Meter);
            v1000 = 1000 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Meter);
        }

        /// <summary>
        /// Up to rounding, every property is V10 times its step over 10, e.g. V500 is 50 times V10
        /// and V1000 is 100 times.
        /// </summary>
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

        /// <summary>
        /// The pixel length of the largest step; with the 200-pixel, 5000-meter example above it is
        /// 40 pixels.
        /// </summary>
        internal double V1000
        {
            get { return v1000; }
        }
    }
}
