/*
 * ANSI page sizes A to E as 0 to 4, with Custom last at 5.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum PrinterPageSize
	{
		AnsiA = 0,
		AnsiB = 1,
		AnsiC = 2,
		AnsiD = 3,
		AnsiE = 4,
		Custom = 5
	}
}
