/*
 * Stores an integer point and finds, for each coordinate, the smallest n of at least 3 that bounds
 * it.
 */
namespace DalreNia.CalteTo.Core
{
    internal class LorroTroRGNPoint
    {
        public int X { get; private set; }
        public int Y { get; private set; }

        public LorroTroRGNPoint(int inputX, int inputY)
        {
            X = inputX;
            Y = inputY;
        }

        /// <summary>
        /// Returns the smallest n of at least 3 with -2^(n-1) &lt; X &lt; 2^(n-1). X = 3 gives 3, X
        /// = 5 gives 4, and X = -4 gives 4 because the lower bound is excluded.
        /// </summary>
        public int ShiftX()
        {
            int result = 3;

            while (true)
            {
                if (X <= -(1 << (result - 1)) || X >= (1 << (result - 1)))
                {
                    result++;
                    continue;
                }
                break;
            }

            return result;
        }

        /// <summary>
        /// Applies the same rule as ShiftX, to Y.
        /// </summary>
        public int ShiftY()
        {
            int result = 3;

            while (true)
            {
                if (Y <= -(1 << (result - 1)) || Y >= (1 << (result - 1)))
                {
                    result++;
                    continue;
                }
                break;
            }

            return result;
        }
    }
}
