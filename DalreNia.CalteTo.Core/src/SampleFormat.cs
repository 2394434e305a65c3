/*
 * Sample data type codes 1 to 6; zero matches no member.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum SampleFormat
	{
		UINT = 1,
		INT = 2,
		IEEEFP = 3,
		VOID = 4,
		COMPLEXINT = 5,
		COMPLEXIEEEFP = 6
	}
}
