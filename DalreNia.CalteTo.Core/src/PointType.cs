/*
 * A point draws as a Symbol (zero), a Bitmap or a Character.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum PointType
	{
		Symbol = 0,
		Bitmap = 1,
		Character = 2
	}
}
