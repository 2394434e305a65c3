/*
 * Justification: undefined at zero, then left and right.
 */
namespace DalreNia.CalteTo.Core
{
    internal enum OGRJustification
    {
        OJUndefined = 0,
        OJLeft,
        OJRight
    }
}
