/*
 * The four corners a matrix can be referenced from, UpperLeft at zero.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable]
	public enum MatrixReferenceCorner
	{
		UpperLeft = 0,
		UpperRight = 1,
		LowerLeft = 2,
		LowerRight = 3
	}
}
