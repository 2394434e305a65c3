/*
 * Eight spatial relationship tests numbered 0 to 7, from Disjoint at zero to TopologicalEqual.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum QueryType
	{
		Disjoint = 0,
		Intersects = 1,
		Touches = 2,
		Crosses = 3,
		Within = 4,
		Contains = 5,
		Overlaps = 6,
		TopologicalEqual = 7
	}

}
