/*
 * Small static helpers for a range test, swapping doubles and picking a polygon ring by one index.
 */
using System;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    internal class TABDefineFuntion
    {
        public static int EDGE_CHECK(double x0, double x, double x1)
        { 
            // Works for x0 and x1 in either order: 0 below the span, 1 inside it including its
            // ends, 2 above, e.g. (5, 3, 1) gives 1.
            if (x < Math.Min(x0, x1)) { 
                return 0; 
            } else if (x > Math.Max(x0, x1)) { 
                return 2; 
            } else { 
                return 1; 
            }
        }

        public static void SWAP(ref double a, ref double b, double t)
        {
            t = (a);
            a = (b);
            b = (t);
        }

        /// <summary>
        /// Index 0 is the exterior ring, and i maps to interior ring i-1.
        /// </summary>
        public static OGRLinearRing OGR_GET_RING(OGRPolygon poly, int i)
        {
            if (i == 0) { 
                return poly.getExteriorRing(); 
            } else return poly.getInteriorRing(i - 1);
        }
    }
}
