using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// A GeoJSON Polygon: its outer ring, then its inner rings, each a list of [x, y] positions.
	/// </summary>
	[DataContract]
	[Obfuscation]
	internal class GeoJsonPolygonShape : GeoJsonObject
	{
		public GeoJsonPolygonShape(PolygonShape polygon)
		{
			ObjectType = GeoJsonObjectType.Polygon;
			Rings = GeoJsonHelper.ToPositions(polygon);
		}

		[DataMember(Name = "coordinates")]
		public Collection<Collection<double[]>> Rings { get; set; }
	}
}
