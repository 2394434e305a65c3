/*
 * Fixed (zero), aspect-ratio-preserving, or freely resizable printer elements.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum PrinterResizeMode
	{
		Fixed = 0,
		MaintainAspectRatio = 1,
		Resizable = 2
	}
}
