namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The kind of a MapInfo feature, as GetFeatureClass returns it. The numbers are those of the
    /// C mitab API (mitab_c_create_feature and mitab_c_get_type pass them as plain ints), so
    /// TABFCNone and TABFCNoGeomFeature are the same value.
    /// </summary>
    internal enum TABFeatureClass
    {
        TABFCNoGeomFeature = 0,
        TABFCNone = 0,
        TABFCPoint = 1,
        TABFCFontPoint = 2,
        TABFCCustomPoint = 3,
        TABFCText = 4,
        TABFCPolyline = 5,
        TABFCArc = 6,
        TABFCRegion = 7,
        TABFCRectangle = 8,
        TABFCEllipse = 9,
        TABFCMultiPoint = 10,
        TABFCCollection = 11,
        TABFCDebugFeature = 12
    }
}
