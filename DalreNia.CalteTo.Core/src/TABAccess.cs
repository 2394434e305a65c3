/*
 * Access modes: TABRead 1, TABWrite 2, and TABReadWrite 3, which equals their bitwise OR.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum TABAccess
	{
		TABRead = 1,
		TABWrite = 2,
		TABReadWrite = 3
	}
}
