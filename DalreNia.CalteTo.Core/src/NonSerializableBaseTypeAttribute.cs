using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Marks a class whose base classes GeoObjectModeler leaves out: it takes the private fields of
    /// this class and its subclasses only.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class NonSerializableBaseTypeAttribute : Attribute
    { }
}
