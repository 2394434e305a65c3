/*
 * Seek origins 0 to 2, numbered like System.IO.SeekOrigin: start, current, end.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum SeekEnum
	{
		SEEK_SET,
		SEEK_CUR,
		SEEK_END
	}
}
