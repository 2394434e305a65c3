/*
 * Whether query results return no columns (zero) or all columns.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum ReturningColumnsType
	{
		NoColumns = 0,
		AllColumns = 1
	}
}
