using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Levels run from 01, the coarsest, to 12, the finest. Each level halves the previous one in
    /// every unit, so Level12 is Level01 / 2^11: 4892.0801 / 2048 ≈ 2.3887 meters.
    /// </summary>
    internal struct TinyGeoAccuracyTable
    {
        /// <summary>
        /// Fixed accuracy table by Level, In Decimal Degree
        /// </summary>
        public static readonly double Level01DecimalDegree = 0.04395;
        /// <summary>
        /// Fixed accuracy table by Level, In Decimal Degree
        /// </summary>
        public static readonly double Level02DecimalDegree = 0.02197;
        /// <summary>
        /// Fixed accuracy table by Level, In Decimal Degree
        /// </summary>
        public static readonly double Level03DecimalDegree = 0.01099;
        /// <summary>
        /// Fixed accuracy table by Level, In Decimal Degree
        /// </summary>
        public static readonly double Level04DecimalDegree = 0.005493;
        /// <summary>
        /// Fixed accuracy table by Level, In Decimal Degree
        /// </summary>
        public static readonly double Level05DecimalDegree = 0.002747;
        /// <summary>
        /// Fixed accuracy table by Level, In Decimal Degree
        /// </summary>
        public static readonly double Level06DecimalDegree = 0.001373;
        /// <summary>
        /// Fixed accuracy table by Level, In Decimal Degree
        /// </summary>
        public static readonly double Level07DecimalDegree = 0.0006866;
        /// <summary>
        /// Fixed accuracy table by Level, In Decimal Degree
        /// </summary>
        public static readonly double Level08DecimalDegree = 0.0003433;
        /// <summary>
        /// Fixed accuracy table by Level, In Decimal Degree
        /// </summary>
        public static readonly double Level09DecimalDegree = 0.0001717;
        /// <summary>
        /// Fixed accuracy table by Level, In Decimal Degree
        /// </summary>
        public static readonly double Level10DecimalDegree = 0.00008583;
        /// <summary>
        /// Fixed accuracy table by Level, In Decimal Degree
        /// </summary>
        public static readonly double Level11DecimalDegree = 0.00004291;
        /// <summary>
        /// Fixed accuracy table by Level, In Decimal Degree
        /// </summary>
        public static readonly double Level12DecimalDegree = 0.00002145;

        /// <summary>
        /// Fixed accuracy table by Level, In Meter
        /// </summary>
        public static readonly double Level01Meter = 4892.0801;
        /// <summary>
        /// Fixed accuracy table by Level, In Meter
        /// </summary>
        public static readonly double Level02Meter = 2446.04;
        /// <summary>
        /// Fixed accuracy table by Level, In Meter
        /// </summary>
        public static readonly double Level03Meter = 1223.02;
        /// <summary>
        /// Fixed accuracy table by Level, In Meter
        /// </summary>
        public static readonly double Level04Meter = 611.51;
        /// <summary>
        /// Fixed accuracy table by Level, In Meter
        /// </summary>
        public static readonly double Level05Meter = 305.755;
        /// <summary>
        /// Fixed accuracy table by Level, In Meter
        /// </summary>
        public static readonly double Level06Meter = 152.8775;
        /// <summary>
        /// Fixed accuracy table by Level, In Meter
        /// </summary>
        public static readonly double Level07Meter = 76.4388;
        /// <summary>
        /// Fixed accuracy table by Level, In Meter
        /// </summary>
        public static readonly double Level08Meter = 38.2194;
        /// <summary>
        /// Fixed accuracy table by Level, In Meter
        /// </summary>
        public static readonly double Level09Meter = 19.1097;
        /// <summary>
        /// Fixed accuracy table by Level, In Meter
        /// </summary>
        public static readonly double Level10Meter = 9.5558;
        /// <summary>
        /// Fixed accuracy table by Level, In Meter
        /// </summary>
        public static readonly double Level11Meter = 4.7774;
        /// <summary>
        /// Fixed accuracy table by Level, In Meter
        /// </summary>
        public static readonly double Level12Meter = 2.3887;

        /// <summary>
        /// Fixed accuracy table by Level, In Feet
        /// </summary>
        public static readonly double Level01Feet = 16050.0578;
        /// <summary>
        /// Fixed accuracy table by Level, In Feet
        /// </summary>
        public static readonly double Level02Feet = 8025.0289;
        /// <summary>
        /// Fixed accuracy table by Level, In Feet
        /// </summary>
        public static readonly double Level03Feet = 4012.5144;
        /// <summary>
        /// Fixed accuracy table by Level, In Feet
        /// </summary>
        public static readonly double Level04Feet = 2006.2572;
        /// <summary>
        /// Fixed accuracy table by Level, In Feet
        /// </summary>
        public static readonly double Level05Feet = 1003.1286;
        /// <summary>
        /// Fixed accuracy table by Level, In Feet
        /// </summary>
        public static readonly double Level06Feet = 501.5643;
        /// <summary>
        /// Fixed accuracy table by Level, In Feet
        /// </summary>
        public static readonly double Level07Feet = 250.7822;
        /// <summary>
        /// Fixed accuracy table by Level, In Feet
        /// </summary>
        public static readonly double Level08Feet = 125.3911;
        /// <summary>
        /// Fixed accuracy table by Level, In Feet
        /// </summary>
        public static readonly double Level09Feet = 62.6955;
        /// <summary>
        /// Fixed accuracy table by Level, In Feet
        /// </summary>
        public static readonly double Level10Feet = 31.3478;
        /// <summary>
        /// Fixed accuracy table by Level, In Feet
        /// </summary>
        public static readonly double Level11Feet = 15.6739;
        /// <summary>
        /// Fixed accuracy table by Level, In Feet
        /// </summary>
        public static readonly double Level12Feet = 7.8370;
    }
}
