/*
 * Sample layout codes: CONTIG is 1, SEPARATE is 2, and zero is UNKNOWN.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum PlanarConfig
	{
		UNKNOWN = 0,
		CONTIG = 1,
		SEPARATE = 2
	}
}
