/*
 * Spatial data as Geometry (zero) or Geography (one).
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum SpatialDataType
	{
		Geometry = 0,
		Geography = 1
	}
}
