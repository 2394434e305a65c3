/*
 * Where a polygon label sits: Default at zero, the centroid, or the bounding box center.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public enum PolygonLabelingLocationMode
    {
        Default = 0,
        Centroid = 1,
        BoundingBoxCenter = 2
    }
}
