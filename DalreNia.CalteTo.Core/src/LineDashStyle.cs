/*
 * Line dash styles with explicit values: Solid is zero, Custom is one.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable]
	public enum LineDashStyle
	{
		Solid = 0,
		Custom = 1,
		DashDot = 2,
		DashDotDot = 3,
		Dot = 4,
		Dash = 5
	}
}
