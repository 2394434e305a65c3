using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Defines a public method to be called when a geometry object is deserialized.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class OnGeodeserializedAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the OnGeodeserializedAttribute class.
        /// </summary>
        public OnGeodeserializedAttribute() { }
    }
}
