using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A attribute class called when calteto object deserializing
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class OnGeodeserializingAttribute : Attribute
    { }
}
