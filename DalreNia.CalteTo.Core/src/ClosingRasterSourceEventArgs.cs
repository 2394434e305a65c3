/*
 * Event arguments with no data of their own, marked serializable.
 */
namespace DalreNia.CalteTo.Core
{
    using System;

    [Serializable]
    public class ClosingRasterSourceEventArgs : EventArgs
    {
        public ClosingRasterSourceEventArgs()
        { ;}
    }
}
