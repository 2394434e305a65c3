/*
 * R-tree index opened ReadOnly (zero) or ReadWrite.
 */
using System;
using System.Xml.Serialization;

namespace DalreNia.CalteTo.Core
{
    [Serializable()]
    public enum RtreeSpatialIndexReadWriteMode
    {
        ReadOnly = 0,
        ReadWrite = 1
    }
}
