/*
 * Resolution units 1 to 3: none, inch, centimeter; zero has no member.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum ResUnit
	{
		NONE = 1,
		INCH = 2,
		CENTIMETER = 3
	}
}
