/*
 * Serializable EventArgs subclass with no members of its own, carrying no data.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    public class RadarUpdatedNoaaRadarRasterSourceEventArgs:EventArgs
    {
    }
}
