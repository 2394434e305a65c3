/*
 * Eight gradient directions, numbered 0 to 7, each even value followed by its reverse.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[ Serializable]
	public enum GeoLinearGradientDirection
	{
		LeftToRight = 0,
		RightToLeft = 1,
		TopToBottom = 2,
		BottomToTop = 3,
		UpperLeftToLowerRight = 4,
		LowerRightToUpperLeft = 5,
		LowerLeftToUpperRight = 6,
		UpperRightToLowerLeft = 7,
	}
}
