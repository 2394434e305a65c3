/*
 * Holds an X and Y offset pair as a serializable value type with value equality. The == and !=
 * operators and Equals(object) all go through one private exact comparison of both offsets.
 */
using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Legend Drawing Parameters
    /// </summary>
    [Serializable]
    public struct LegendDrawingParameters
    {
        [Obfuscation(Exclude = true)]
        private float xOffset;

        [Obfuscation(Exclude = true)]
        private float yOffset;

        /// <summary>
        /// Gets or sets the XOffset
        /// </summary>
        public float XOffset
        {
            get { return xOffset; }
            set
            {
                xOffset = value;
            }
        }

        /// <summary>
        /// Gets or sets the YOffset
        /// </summary>
        public float YOffset
        {
            get { return yOffset; }
            set
            {
                yOffset = value;
            }
        }

        /// <param name="obj">obj</param>
        /// <returns>bool</returns>
        public override bool Equals(object obj)
        {
            // Any object that is not a boxed LegendDrawingParameters, including null, is unequal.
            if (obj is LegendDrawingParameters)
            {
                return Equals((LegendDrawingParameters)obj);
            }
            return false;
        }

        /// <returns>int</returns>
        public override int GetHashCode()
        {
            // Scales each offset by 1,000,000, truncates it to int, then XORs the two. Example:
            // XOffset 1.5 and YOffset 0.25 give 1500000 ^ 250000. Offsets that compare equal hash
            // the same, and swapping X and Y leaves the hash unchanged.
            return (int)(xOffset * 1000000f) ^ (int)(yOffset * 1000000f);
        }

        private bool Equals(LegendDrawingParameters param)
        {
            // Exact float comparison with no tolerance, so two offsets that differ only in the
            // last bit are unequal.
            if (this.XOffset == param.XOffset &&
                this.YOffset == param.YOffset)
            {
                return true;
            }

            return false;
        }

        /// <param name="param1">param1</param>
        /// <param name="param2">param2</param>
        /// <returns>bool</returns>
        public static bool operator ==(LegendDrawingParameters param1, LegendDrawingParameters param2)
        {
            return param1.Equals(param2);
        }

        /// <param name="param1">param1</param>
        /// <param name="param2">param2</param>
        /// <returns>bool</returns>
        public static bool operator !=(LegendDrawingParameters param1, LegendDrawingParameters param2)
        {
            return !(param1 == param2);
        }
    }
}
