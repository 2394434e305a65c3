namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A MapInfo datum: its code, the ellipsoid code it sits on and its shift to WGS 84 with the
    /// 5 further parameters (rotations and scale) of the 7-parameter datums.
    /// </summary>
    internal class MapInfoDatumInfo
    {
        public int nMapInfoDatumID;
        public int nEllipsoid;
        public double dfShiftX;
        public double dfShiftY;
        public double dfShiftZ;
        public double dfDatumParm0;
        public double dfDatumParm1;
        public double dfDatumParm2;
        public double dfDatumParm3;
        public double dfDatumParm4;

        public MapInfoDatumInfo(int nMapInfoDatumID, int nEllipsoid, double dfShiftX, double dfShiftY, double dfShiftZ,
                                double dfDatumParm0, double dfDatumParm1, double dfDatumParm2, double dfDatumParm3, double dfDatumParm4)
        {
            this.nMapInfoDatumID = nMapInfoDatumID;
            this.nEllipsoid = nEllipsoid;
            this.dfShiftX = dfShiftX;
            this.dfShiftY = dfShiftY;
            this.dfShiftZ = dfShiftZ;
            this.dfDatumParm0 = dfDatumParm0;
            this.dfDatumParm1 = dfDatumParm1;
            this.dfDatumParm2 = dfDatumParm2;
            this.dfDatumParm3 = dfDatumParm3;
            this.dfDatumParm4 = dfDatumParm4;
        }
    }
}
