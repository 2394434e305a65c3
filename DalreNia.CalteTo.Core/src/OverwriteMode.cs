/*
 * Whether existing data is overwritten; Overwrite is zero, the unassigned value.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum OverwriteMode
	{
		Overwrite = 0,
		DoNotOverwrite = 1
	}
}
