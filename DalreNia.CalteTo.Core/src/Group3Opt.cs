namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// Powers of two that can be OR-ed, e.g. 1 | 4 = 5; -1 stands apart.
	/// </summary>
	internal enum Group3Opt
	{
		UNKNOWN = -1,/* unknown option */
		ENCODING2D = 1,/* 2d-encoded data */
		UNCOMPRESSED = 2,/* uncompressed data */
		FILLBITS = 4/* fill to byte boundary */
	}
}
