/*
 * Map resize behaviours with explicit values 0, 1 and 3; PreserveScale is zero.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public enum MapResizeMode
    {
        PreserveScale = 0,
        PreserveScaleAndCenter = 1,
        PreserveExtent = 3
    }
}
