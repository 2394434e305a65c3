using System;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// The byte order of well-known binary; the numbers are the order byte that starts it.
	/// </summary>
	[Serializable]
	public enum WkbByteOrder
	{
		BigEndian = 0,
		LittleEndian = 1
	}
}
