using System;
using System.Xml.Serialization;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Values are ordinals, not sizes; the page doubles per step, 4KB to 32KB.
    /// </summary>
    [Serializable()]
    public enum RtreeSpatialIndexPageSize
    {
        /// <summary>
        /// 4KB
        /// </summary>
        FourKilobytes = 0,

        /// <summary>
        /// 8KB
        /// </summary>
        EightKilobytes = 1,

        /// <summary>
        /// 16KB
        /// </summary>
        SixteenKilobytes = 2,

        /// <summary>
        /// 32KB
        /// </summary>
        ThirtytwoKilobytes = 3
    }
}
