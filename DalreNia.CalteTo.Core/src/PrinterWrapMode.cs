/*
 * Printed text handling: AutoSizeText is zero, WrapText is one.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum PrinterWrapMode
	{
		AutoSizeText = 0,
		WrapText = 1
	}
}
