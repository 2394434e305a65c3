/*
 * JPEG reading status codes 0 to 6, with JPEG_SUSPENDED at zero.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum ReadResult
	{
		JPEG_SUSPENDED = 0,
		JPEG_HEADER_OK = 1,
		JPEG_HEADER_TABLES_ONLY = 2,
		JPEG_REACHED_SOS = 3,
		JPEG_REACHED_EOI = 4,
		JPEG_ROW_COMPLETED = 5,
		JPEG_SCAN_COMPLETED = 6
	}
}
