using System.Reflection;
using System.Runtime.Serialization;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// The base of the GeoJSON objects: its "type" member names the kind (Point, Feature, ...).
	/// The known types let the data-contract reader make the right kind from a "__type" hint.
	/// </summary>
	[DataContract]
	[Obfuscation]
	[KnownType(typeof(GeoJsonPointShape))]
	[KnownType(typeof(GeoJsonLineStringShape))]
	[KnownType(typeof(GeoJsonPolygonShape))]
	[KnownType(typeof(GeoJsonMultiPointShape))]
	[KnownType(typeof(GeoJsonMultiLineStringShape))]
	[KnownType(typeof(GeoJsonMultiPolygonShape))]
	[KnownType(typeof(GeoJsonGeometryCollectionShape))]
	[KnownType(typeof(GeoJsonFeature))]
	internal class GeoJsonObject
	{
		private string objectType;

		[DataMember(Name = "type")]
		public string ObjectType
		{
			get { return objectType; }
			set { objectType = value; }
		}
	}
}
