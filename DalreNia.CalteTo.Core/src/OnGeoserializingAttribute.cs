using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Marks a method that GeoObjectModeler calls before it serializes the object.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class OnGeoserializingAttribute : Attribute
    { }
}
