/*
 * Turns a GeometryCollectionShape into a GeoJSON geometry collection for data-contract
 * serialization. Each member shape is converted through GeoJsonHelper.ToGeoJsonObject, and the
 * GeoJSON type names are kept as shared string constants.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace DalreNia.CalteTo.Core
{
	[Obfuscation]
	internal static class GeoJsonObjectType
	{
		public static readonly string Point = "Point";

		public static readonly string LineString = "LineString";

		public static readonly string Polygon = "Polygon";

		public static readonly string MultiPoint = "MultiPoint";

		public static readonly string MultiLineString = "MultiLineString";

		public static readonly string MultiPolygon = "MultiPolygon";

		public static readonly string GeometryCollection = "GeometryCollection";

		public static readonly string Feature = "Feature";

		public static readonly string FeatureCollection = "FeatureCollection";
	}

	[Obfuscation]
	[DataContract]
	internal class GeoJsonGeometryCollectionShape : GeoJsonObject
	{
		private Collection<GeoJsonObject> shapes;

		public GeoJsonGeometryCollectionShape(GeometryCollectionShape geometryCollection)
		{
			// Marks the object with the GeoJSON type name "GeometryCollection".
			ObjectType = GeoJsonObjectType.GeometryCollection;

			Shapes = new Collection<GeoJsonObject>();
			// Member shapes are converted in collection order, so the geometries list keeps the
			// source order.
			foreach (BaseShape shape in geometryCollection.Shapes)
			{
				Shapes.Add(GeoJsonHelper.ToGeoJsonObject(shape));
			}
		}

		/// <summary>
		/// Serialized under the GeoJSON member name "geometries".
		/// </summary>
		[DataMember(Name = "geometries")]
		public Collection<GeoJsonObject> Shapes
		{
			get { return shapes; }
			set { shapes = value; }
		}
	}
}
