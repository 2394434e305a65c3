/*
 * Picks a managed or unmanaged LibTiff variant, with Default at zero.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum GeoTiffLibraryType
	{
		Default = 0,
		ManagedLibTiff = 1,
		UnmanagedLibTiff = 2,
	}
}
