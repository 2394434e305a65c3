using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// How far one layer instance may be used from several threads. Unsafe is 0, the default of
    /// Layer.
    /// </summary>
    [Serializable]
    public enum ThreadSafetyLevel
    {
        Unsafe = 0,
        Safe = 1
    }
}
