/*
 * Shape validation level: Simple at zero, Advanced at one.
 */
using System;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public enum ShapeValidationMode
    {
        Simple = 0,
        Advanced = 1
    }
}
