/*
 * Precomputes, for a bar whose width spans extentLengthBar, how much of that width each of a fixed
 * set of nautical-mile distances from 0.1 to 1000 takes up. The constructor converts the extent
 * into nautical miles and divides the scaled width by that length. The twenty-one results are then
 * fixed and read through matching read-only properties. The struct is serializable and its fields
 * are serialized under their names, so renaming a field changes the serialized form.
 */
using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal struct NauticalMilesValues
    {
        /// <summary>
        /// The digits in each field name give the distance, and a leading zero marks tenths: v01 is
        /// 0.1, v05 is 0.5 and v500 is 500.
        /// </summary>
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
        /// Each field is its multiplier times width, divided by the extent converted to nautical
        /// miles. For example, with width 400 and an extent that converts to 20 nautical miles, v1
        /// is 20, v05 is 10, v10 is 200 and v1000 is 20000. The converted length must not be zero.
        /// The conversion is called once for each field, always with the same arguments.
        /// </summary>
        public NauticalMilesValues(int width, double extentLengthBar, DistanceUnit distanceUnit)
        {
            v01 = 0.1 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v02 = 0.2 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v03 = 0.3 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v04 = 0.4 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v05 = 0.5 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            // v1 is the width of one nautical mile, and every other field is a multiple of it.
            v1 = width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            // For the whole-number multipliers, the product with width is computed in int before
            // the division. The fractional ones, such as 0.1 * width, are computed in double.
            v2 = 2 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v3 = 3 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v4 = 4 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v5 = 5 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v10 = 10 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v20 = 20 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v30 = 30 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v40 = 40 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v50 = 50 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v100 = 100 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v200 = 200 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v300 = 300 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v400 = 400 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            v500 = 500 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
            // 1000 * width is evaluated as an int, so a width above 2,147,483 wraps around before
            // the division.
            v1000 = 1000 * width / Conversion.ConvertMeasureUnits(extentLengthBar, distanceUnit, DistanceUnit.NauticalMile);
        }

        /// <summary>
        /// The properties only expose the values set by the constructor. An instance created with
        /// default(NauticalMilesValues) returns zero from every property.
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
