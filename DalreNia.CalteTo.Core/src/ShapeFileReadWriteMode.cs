/*
 * Shape file opened ReadOnly (zero) or ReadWrite.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum ShapeFileReadWriteMode
	{
		ReadOnly = 0,
		ReadWrite = 1
	}
}
