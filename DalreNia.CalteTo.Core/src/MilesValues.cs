using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Holds the pixel length of each scale bar step from 0.1 to 1000 miles, so a scale bar can
    /// pick the steps that fit its width.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal struct MilesValues
    {
        [Obfuscation(Exclude = true)]
        double v01;

        [Obfuscation(Exclude = true)]
        double v02;

        [Obfuscation(Exclude = true)]
        double v03;

        [Obfuscation(Exclude = true)]
        double v04;

        [Obfuscation(Exclude = true)]
        double v05;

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
        double v5;

        [Obfuscation(Exclude = true)]
        double v50;

        [Obfuscation(Exclude = true)]
        double v500;

        /// <summary>
        /// width is the bar's pixel width and extentLengthBar the ground length it covers in
        /// distanceUnit. Each value is step * width / length in miles, so with width 400 and an
        /// extent of 20 miles, v1 is 20 pixels and v10 is 200.
        /// </summary>
        public MilesValues(int width, double extentLengthBar, DistanceUnit distanceUnit)
        {
            // Scaling by 0.1 makes the product a double, so the sub-mile steps keep their
            // fraction. With width 400 over 20 miles, v01 is 2 pixels and v05 is 10.
            v01 = 0.1 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v02 = 0.2 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v03 = 0.3 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v04 = 0.4 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v05 = 0.5 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            // Like every line here, this converts the extent to miles first, so the pixel values
            // do not depend on the unit extentLengthBar is given in.
            v1 = width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            // From here on the step product is int arithmetic and only the division is double.
            v2 = 2 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            // An extent of zero makes every value infinite, or NaN when width is also zero,
            // because double division does not throw.
            v3 = 3 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v4 = 4 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v5 = 5 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v10 = 10 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v20 = 20 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v30 = 30 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v40 = 40 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v50 = 50 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v100 = 100 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v200 = 200 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v300 = 300 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v400 = 400 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            v500 = 500 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
            // With width 400 over 20 miles this step is 20000 pixels. 1000 * width stays within
            // int for widths up to 2147483.
            v1000 = 1000 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.Mile);
        }

        /// <summary>
        /// A default instance, not built by the constructor, returns 0 from every property.
        /// </summary>
        internal double V01
        {
            get { return v01; }
        }

        internal double V02
        {
            get { return v02; }
        }

        internal double V03
        {
            get { return v03; }
        }

        internal double V04
        {
            get { return v04; }
        }

        internal double V05
        {
            get { return v05; }
        }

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
    }
}
