using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Whether a feature layer draws its features again beside the world's edges: WrapDateline
    /// repeats them one WrappingExtent width to the east and west while the view reaches past it.
    /// </summary>
    [Serializable]
    public enum WrappingMode
    {
        None = 0,
        WrapDateline = 1
    }
}
