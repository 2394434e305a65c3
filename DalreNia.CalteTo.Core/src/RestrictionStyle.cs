/*
 * Restriction drawing: hatch pattern (zero), slash image, or custom styles.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum RestrictionStyle
	{
		HatchPattern = 0,
		CircleWithSlashImage = 1,
		UseCustomStyles = 2
	}
}
