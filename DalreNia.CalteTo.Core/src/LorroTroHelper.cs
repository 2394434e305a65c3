/*
 * Scales a real coordinate to a fixed-point integer by multiplying by 2^accuracy and dividing by
 * extentWidthLimitation. For example, 90 with accuracy 16 and width 360 gives 16384.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    internal static class LorroTroHelper
    {
        public static int TryToInt32Center(double realValue, int accuracy, double extentWidthLimitation)
        {
            int iValue = Convert.ToInt32(realValue * (1 << accuracy) / extentWidthLimitation);
            // Moves the value onto a 24-bit grid while keeping only accuracy bits of precision;
            // for example, 16384 times 2^8 gives 4194304.
            iValue *= 1 << (24 - accuracy);
            return iValue;
        }

        public static short TryToInt16(double realValue, int accuracy, double extentWidthLimitation)
        {
            return Convert.ToInt16(realValue * (1 << accuracy) / extentWidthLimitation);
        }

        public static ushort TryToUInt16(double realValue, int accuracy, double extentWidthLimitation)
        {
            // Magnitudes under one grid step return 0, and larger values are truncated by the cast
            // rather than rounded.
            if (Math.Abs(realValue) < (extentWidthLimitation / (1 << accuracy)))
            {
                return 0;
            }
            else
            {
                return (ushort)(realValue * (1 << accuracy) / extentWidthLimitation);
            }
        }

        public static int TryToInt32(double realValue, int accuracy, double extentWidthLimitation)
        {
            return Convert.ToInt32(realValue * (1 << accuracy) / extentWidthLimitation);
        }
    }
}
