/*
 * Printer drawing as raster or vector, with Default at zero.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum MapPrinterDrawingMode
	{
		Default = 0,
		Raster = 1,
		Vector = 2
	}
}
