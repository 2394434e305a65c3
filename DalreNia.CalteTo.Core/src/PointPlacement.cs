/*
 * Nine anchor positions 0 to 8. The middle row runs right to left (CenterRight 3, Center 4,
 * CenterLeft 5).
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum PointPlacement
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		CenterRight = 3,
		Center = 4,
		CenterLeft = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}
}
