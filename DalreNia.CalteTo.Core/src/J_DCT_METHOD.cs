/*
 * DCT method selectors 0 to 2; JDCT_ISLOW is zero, the unassigned value.
 */
namespace DalreNia.CalteTo.Core
{
	internal enum J_DCT_METHOD
	{
		JDCT_ISLOW,
		JDCT_IFAST,
		JDCT_FLOAT
	}
}
