/*
 * Double lam/phi coordinate pair, the floating-point counterpart of ILP.
 */
namespace DalreNia.CalteTo.Core
{
	internal struct LP
	{
		internal double lam;/* longitude */
		internal double phi;/* latitude */
	}
}
