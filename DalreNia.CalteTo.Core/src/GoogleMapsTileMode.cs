/*
 * Multi-tile or single-tile requests; MultiTile is zero, the unassigned value.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable]
	public enum GoogleMapsTileMode
	{
		MultiTile = 0,
		SingleTile = 1
	}
}
