using System;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// The shape types of a shape file. The numbers are the shape type codes of the published
	/// shape file format; Null (0) is a record with no shape.
	/// </summary>
	[Serializable]
	public enum ShapeFileType
	{
		Null = 0,
		Point = 1,
		Polyline = 3,
		Polygon = 5,
		Multipoint = 8,
		PointZ = 11,
		PolylineZ = 13,
		PolygonZ = 15,
		MultipointZ = 18,
		PointM = 21,
		PolylineM = 23,
		PolygonM = 25,
		MultipointM = 28,
		Multipatch = 31
	}
}
