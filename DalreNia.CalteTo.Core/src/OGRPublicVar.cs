/*
 * Carries a single integer constant, OGR_WKT_TOKEN_MAX, equal to 64.
 */
namespace DalreNia.CalteTo.Core
{
    internal enum OGRPublicVar
    {
        OGR_WKT_TOKEN_MAX = 64
    } ;
}
