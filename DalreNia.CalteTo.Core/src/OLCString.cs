/*
 * Holds capability names as string constants, so callers can compare against these names instead
 * of repeating literals. Each value equals its constant's name with the prefix removed, as in
 * OLCRandomRead for "RandomRead".
 */
namespace DalreNia.CalteTo.Core
{
    internal class OLCString
    {
        public const string OLCRandomRead = ("RandomRead");

        public const string OLCSequentialWrite = ("SequentialWrite");

        public const string OLCRandomWrite = ("RandomWrite");

        public const string OLCFastSpatialFilter = ("FastSpatialFilter");

        public const string OLCFastFeatureCount = ("FastFeatureCount");

        public const string OLCFastGetExtent = ("FastGetExtent");

        public const string OLCCreateField = ("CreateField");

        public const string OLCTransactions = ("Transactions");

        public const string OLCDeleteFeature = ("DeleteFeature");

        public const string OLCFastSetNextByIndex = ("FastSetNextByIndex");

        /// <summary>
        /// The ODsC and ODrC constants follow the same naming rule with their own prefixes.
        /// </summary>
        public const string ODsCCreateLayer = ("CreateLayer");
        public const string ODsCDeleteLayer = ("DeleteLayer");

        public const string ODrCCreateDataSource = "CreateDataSource";
        public const string ODrCDeleteDataSource = "DeleteDataSource";
    }
}
