using System;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// The kinds of shape in well-known text and binary. The numbers are the well-known binary
	/// geometry type codes; Invalid (0) is no kind at all.
	/// </summary>
	[Serializable]
	public enum WellKnownType
	{
		Invalid = 0,
		Point = 1,
		Line = 2,
		Polygon = 3,
		Multipoint = 4,
		Multiline = 5,
		Multipolygon = 6,
		GeometryCollection = 7
	}
}
