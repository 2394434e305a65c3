/*
 * Mutable pair of plane coordinates that Fwd returns and Inv reads.
 */
namespace DalreNia.CalteTo.Core
{
    internal class XY
    {
        internal double x;
        internal double y;
    }
}
