/*
 * Pairs a PJName and an OGRName with two integer codes, EPSG and GCS.
 */
namespace DalreNia.CalteTo.Core
{
    internal struct OGRProj4Datum
    {
        internal string PJName;
        internal string OGRName;
        internal int EPSG;
        internal int GCS;
    }
}
