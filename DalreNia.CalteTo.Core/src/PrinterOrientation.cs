/*
 * Page orientation: Portrait is zero, the unassigned value; Landscape is one.
 */
using System;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum PrinterOrientation
	{
		Portrait = 0,
		Landscape = 1
	}
}
