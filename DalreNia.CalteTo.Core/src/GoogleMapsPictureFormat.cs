/*
 * Picture formats; Png32 is 32, not 3, so values aren't contiguous.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum GoogleMapsPictureFormat
	{
		Jpeg = 0,
		Gif = 1,
		Png8 = 2,
		Png32 = 32
	}
}
