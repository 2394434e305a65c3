/*
 * JPEG process codes fixed at 1 and 14, not numbered in sequence.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum JpegProc
	{
		BASELINE = 1,
		LOSSLESS = 14
	}
}
