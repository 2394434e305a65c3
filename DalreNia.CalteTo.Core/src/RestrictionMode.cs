/*
 * Whether restriction zones are hidden (zero) or shown.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum RestrictionMode
	{
		HideZones = 0,
		ShowZones = 1
	}
}
