/*
 * Converts a LineShape into a GeoJSON LineString object, whose vertices are serialized through the
 * data contract under the "coordinates" member as [x, y] arrays kept in the line's vertex order.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace DalreNia.CalteTo.Core
{
    [DataContract]
    [System.Reflection.Obfuscation]
    internal class GeoJsonLineStringShape : GeoJsonObject
    {
        public GeoJsonLineStringShape(LineShape line)
        {
            ObjectType = GeoJsonObjectType.LineString;
            Vertices = new Collection<double[]>();
            foreach (var vertex in line.Vertices)
            {
                // Each vertex becomes a two-element array with X first and Y second, so a vertex
                // at (3, 7) is stored as [3, 7].
                double[] xy = new double[2];
                xy[0] = vertex.X;
                xy[1] = vertex.Y;
                Vertices.Add(xy);
            }
        }

        /// <summary>
        /// Gets or sets the x and y coordinates of the line's vertices.
        /// </summary>
        [DataMember(Name = "coordinates")]
        public Collection<double[]> Vertices { get; set; }
    }
}
