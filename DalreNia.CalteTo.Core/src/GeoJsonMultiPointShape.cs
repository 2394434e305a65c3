/*
 * Converts a MultipointShape into a GeoJSON MultiPoint object, turning each point into an [X, Y]
 * array serialized under the "coordinates" member.
 */
using System.Runtime.Serialization;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a GeoJson MultiPoint geometry.
    /// </summary>
    [DataContract]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal class GeoJsonMultiPointShape : GeoJsonObject
    {
        private System.Collections.ObjectModel.Collection<double[]> coordinates;

        public GeoJsonMultiPointShape(MultipointShape multiPoint)
        {
            ObjectType = GeoJsonObjectType.MultiPoint;
            Points = new System.Collections.ObjectModel.Collection<double[]>();

            foreach (var point in multiPoint.Points)
            {
                // Only X and Y are kept; for example, point (3.5, 7) becomes [3.5, 7].
                var coorindates = new double[2];
                coorindates[0] = point.X;
                coorindates[1] = point.Y;
                Points.Add(coorindates);
            }
        }

        /// <summary>
        /// Gets and sets the points of the GeoJsonMultiPointShape.
        /// </summary>
        [DataMember(Name = "coordinates")]
        public System.Collections.ObjectModel.Collection<double[]> Points
        {
            get { return coordinates; }
            set { coordinates = value; }
        }
    }
}
