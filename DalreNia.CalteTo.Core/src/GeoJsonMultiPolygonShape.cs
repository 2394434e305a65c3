/*
 * Turns a multipolygon into its GeoJSON form: the type is set to MultiPolygon and each polygon
 * becomes one entry of "coordinates", built from its rings by GeoJsonHelper.ToPositions.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// A GeoJSON MultiPolygon: one list of rings per polygon.
	/// </summary>
	[DataContract]
	[Obfuscation]
	internal class GeoJsonMultiPolygonShape : GeoJsonObject
	{
		public GeoJsonMultiPolygonShape(MultipolygonShape multipolygon)
		{
			ObjectType = GeoJsonObjectType.MultiPolygon;
			Polygons = new Collection<Collection<Collection<double[]>>>();
			foreach (PolygonShape polygon in multipolygon.Polygons)
			{
				// Polygons are added in the order the multipolygon holds them.
				Polygons.Add(GeoJsonHelper.ToPositions(polygon));
			}
		}

		[DataMember(Name = "coordinates")]
		public Collection<Collection<Collection<double[]>>> Polygons { get; set; }
	}
}
