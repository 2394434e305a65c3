using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Tells which task of a database feature source a sql statement serves; handed with the
    /// statement to the ExecutingSqlStatement event.
    /// </summary>
    [Serializable]
    public enum ExecutingSqlStatementType
    {
        /// <summary>
        /// The task is not known.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Finds out whether the spatial column holds geometry or geography.
        /// </summary>
        GetSpatialDataType = 1,
        /// <summary>
        /// Reads the columns of the table.
        /// </summary>
        GetColumns = 2,
        /// <summary>
        /// Checks, builds or drops the spatial index.
        /// </summary>
        BuildIndex = 3,
        /// <summary>
        /// Runs a statement given by the caller that returns no rows.
        /// </summary>
        ExecuteNonQuery = 4,
        /// <summary>
        /// Runs a query given by the caller.
        /// </summary>
        ExecuteQuery = 5,
        /// <summary>
        /// Runs a statement that returns one value.
        /// </summary>
        ExecuteScalar = 6,
        /// <summary>
        /// Runs a spatial query against a shape.
        /// </summary>
        ExecuteSpatialQuery = 7,
        /// <summary>
        /// Reads every feature.
        /// </summary>
        GetAllFeatures = 8,
        /// <summary>
        /// Reads the extent of all features.
        /// </summary>
        GetBoundingBox = 9,
        /// <summary>
        /// Counts the features.
        /// </summary>
        GetCount = 10,
        /// <summary>
        /// Reads the features with the given ids or a given column value.
        /// </summary>
        GetFeaturesByIds = 11,
        /// <summary>
        /// Reads the features inside a bounding box.
        /// </summary>
        GetFeaturesInsideBoundingBoxEx = 12,
        /// <summary>
        /// Reads the features outside a bounding box.
        /// </summary>
        GetFeaturesOutsideBoundingBox = 13,
        /// <summary>
        /// Reads the geometry type of the first feature.
        /// </summary>
        GetFirstGeometryType = 14,
        /// <summary>
        /// Writes added, edited or deleted features.
        /// </summary>
        CommitTransactionEx = 15,
        /// <summary>
        /// Looks for invalid geometries.
        /// </summary>
        Validate = 16,
        /// <summary>
        /// Makes the invalid geometries valid.
        /// </summary>
        MakeAllGeometriesValid = 17
    }
}
