using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents an attribute that can be applied to a method that should be called after deserialization has been completed.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class OnGeoserializedAttribute : Attribute
    { }
}
