/*
 * Random color ranges: All at zero, then Pastel and Bright.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum RandomColorType
	{
		All = 0,
		Pastel = 1,
		Bright = 2
	}
}
