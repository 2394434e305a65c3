/*
 * Ink set codes: CMYK is 1, MULTIINK is 2; zero matches neither.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum InkSet
	{
		CMYK = 1,
		MULTIINK = 2
	}
}
