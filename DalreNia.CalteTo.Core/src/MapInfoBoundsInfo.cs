namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// One entry of the coordinate system bounds table: a projection and the default bounds that
    /// MapInfo uses with it.
    /// </summary>
    internal class MapInfoBoundsInfo
    {
        public TABProjInfo sProj;
        public double dXMin;
        public double dYMin;
        public double dXMax;
        public double dYMax;

        public MapInfoBoundsInfo(TABProjInfo sProj, double dXMin, double dXMax, double dYMin, double dYMax)
        {
            this.sProj = sProj;
            this.dXMin = dXMin;
            this.dXMax = dXMax;
            this.dYMin = dYMin;
            this.dYMax = dYMax;
        }
    }
}
