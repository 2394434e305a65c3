namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The projection, datum and units of a MapInfo table as the .MAP header stores them: the
    /// MapInfo projection, ellipsoid, units and datum codes, the 6 projection parameters, the datum
    /// shift and its 5 further parameters, and the optional affine transformation.
    /// </summary>
    internal class TABProjInfo
    {
        public byte ProjId;
        public byte EllipsoidId;
        public byte UnitsId;
        public double[] ProjParams = new double[6];

        public short DatumId;
        public double DatumShiftX;
        public double DatumShiftY;
        public double DatumShiftZ;
        public double[] DatumParams = new double[5];

        public byte AffineFlag;
        public byte AffineUnits;
        public double AffineParamA;
        public double AffineParamB;
        public double AffineParamC;
        public double AffineParamD;
        public double AffineParamE;
        public double AffineParamF;

        public TABProjInfo()
        {
        }

        /// <summary>
        /// Builds an entry of the coordinate system bounds table: the 6-value array holds the
        /// projection parameters and the 5-value array the datum parameters.
        /// </summary>
        public TABProjInfo(byte projId, byte unitsId, short datumId, double[] projParams, short ellipsoidId,
                           double datumShiftX, double datumShiftY, double datumShiftZ, double[] datumParams)
        {
            ProjId = projId;
            UnitsId = unitsId;
            DatumId = datumId;
            EllipsoidId = (byte)ellipsoidId;
            DatumShiftX = datumShiftX;
            DatumShiftY = datumShiftY;
            DatumShiftZ = datumShiftZ;
            for (int i = 0; i < ProjParams.Length && projParams != null && i < projParams.Length; i++)
                ProjParams[i] = projParams[i];
            for (int i = 0; i < DatumParams.Length && datumParams != null && i < datumParams.Length; i++)
                DatumParams[i] = datumParams[i];
        }

        /// <summary>
        /// Sets every code and parameter back to 0.
        /// </summary>
        public void Reset()
        {
            ProjId = EllipsoidId = UnitsId = 0;
            ProjParams = new double[6];
            DatumId = 0;
            DatumShiftX = DatumShiftY = DatumShiftZ = 0.0;
            DatumParams = new double[5];
            AffineFlag = AffineUnits = 0;
            AffineParamA = AffineParamB = AffineParamC = AffineParamD = AffineParamE = AffineParamF = 0.0;
        }
    }
}
