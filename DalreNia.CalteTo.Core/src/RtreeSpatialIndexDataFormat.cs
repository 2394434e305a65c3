/*
 * R-tree index coordinates stored as Float (zero) or Double.
 */
using System;
using System.Xml.Serialization;

namespace DalreNia.CalteTo.Core
{
    [Serializable()]
    public enum RtreeSpatialIndexDataFormat
    {
        Float = 0,
        Double = 1
    }
}
