/*
 * Holds a point in the form data-contract serialization writes: the object type is set to Point
 * and X and Y go into a two-element array emitted under the member name "coordinates".
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace DalreNia.CalteTo.Core
{
    [Obfuscation(Exclude = true)]
    [DataContract]
    internal class GeoJsonPointShape : GeoJsonObject
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="point">Input Point.</param>
        public GeoJsonPointShape(PointShape point)
            : this(point.X, point.Y)
        {

        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public GeoJsonPointShape(double x, double y)
        {
            ObjectType = GeoJsonObjectType.Point;
            // X is stored at index 0 and Y at index 1, so a point (3, 5) serializes as coordinates
            // [3, 5].
            XY = new double[2];
            XY[0] = x;
            XY[1] = y;
        }

        [DataMember(Name = "coordinates")]
        public double[] XY { get; set; }
    }
}
