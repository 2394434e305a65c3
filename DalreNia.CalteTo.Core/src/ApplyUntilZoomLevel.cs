using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The last zoom level down to which a zoom level's styles are used: the levels after it, up
    /// to and including this one, draw with its styles unless they have styles of their own. None
    /// applies them to the zoom level alone.
    /// </summary>
    [Serializable]
    public enum ApplyUntilZoomLevel
    {
        None = 0,
        Level01 = 1,
        Level02 = 2,
        Level03 = 3,
        Level04 = 4,
        Level05 = 5,
        Level06 = 6,
        Level07 = 7,
        Level08 = 8,
        Level09 = 9,
        Level10 = 10,
        Level11 = 11,
        Level12 = 12,
        Level13 = 13,
        Level14 = 14,
        Level15 = 15,
        Level16 = 16,
        Level17 = 17,
        Level18 = 18,
        Level19 = 19,
        Level20 = 20
    }
}
