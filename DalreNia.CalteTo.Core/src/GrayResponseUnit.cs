/*
 * Unit codes numbered 1 to 5; zero, an unassigned value, matches no member.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum GrayResponseUnit
	{
		GRU10S = 1,
		GRU100S = 2,
		GRU1000S = 3,
		GRU10000S = 4,
		GRU100000S = 5
	}
}
