/*
 * Spline smoothing: Default at zero, then none, standard or forced.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum SplineType
	{
		Default = 0,
		None = 1,
		StandardSplining = 2,
		ForceSplining = 3
	}
}
