/*
 * Simplification algorithm: topology-preserving at zero, Douglas-Peucker at one.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public enum SimplificationType
    {
        TopologyPreserving = 0,
        DouglasPeucker = 1
    }
}
