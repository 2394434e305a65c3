/*
 * Table modes NONE, QUANT and HUFF with the values 0, 1 and 2.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum JpegTablesMode
	{
		NONE = 0,
		QUANT = 1,
		HUFF = 2
	}
}
