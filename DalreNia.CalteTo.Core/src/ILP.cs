/*
 * Integer lam/phi pair, the int counterpart of LP's double fields.
 */
namespace DalreNia.CalteTo.Core
{
	internal struct ILP
	{
		/* longitude */ /* latitude */
		internal int lam;
		internal int phi;
	}
}
