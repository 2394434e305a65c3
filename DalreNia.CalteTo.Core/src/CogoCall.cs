namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Base for a single survey call. When the SRID is not 4326, each call's core converts the
    /// points to WGS84 and its result back; an XY call's point is already in the SRID.
    /// </summary>
    public abstract class CogoCall
    {
        private bool isPointOfBeginning;
        internal static readonly int DefaultPrecision = 2;

        public CogoCall()
        {
        }

        public bool IsPointOfBeginning
        {
            get { return isPointOfBeginning; }
            set { isPointOfBeginning = value; }
        }

        #region Public Methods

        public LineShape CalculateCallLine(PointShape startPoint)
        {
            // Without an SRID, 4326 is assumed, so no reprojection takes place.
            return CalculateCallLine(startPoint, null, 4326);
        }

        public LineShape CalculateCallLine(PointShape startPoint, int srid)
        {
            return CalculateCallLine(startPoint, null, srid);
        }

        public LineShape CalculateCallLine(PointShape startPoint, PointShape backsightPoint)
        {
            return CalculateCallLine(startPoint, backsightPoint, 4326);
        }

        public LineShape CalculateCallLine(PointShape startPoint, PointShape backsightPoint, int srid)
        {
            return CalculateCallLineCore(startPoint, backsightPoint, srid);
        }

        public string GetDescriptionString(CogoDirectionType returningDirectionType, CogoDirectionUnit returningDirectionUnit)
        {
            return GetDescriptionStringCore(returningDirectionType, returningDirectionUnit);
        }

        public string GetTraverseString(CogoDirectionType returningDirectionType, CogoDirectionUnit returningDirectionUnit)
        {
            return GetTraverseStringCore(returningDirectionType, returningDirectionUnit);
        }

        public void LoadFromTraverseString(string traverseString, CogoDirectionType directionType, CogoDirectionUnit directionUnit)
        {
            // Only null is rejected here; each subclass checks the format.
            CogoValidators.CheckParameterIsNotNull(traverseString, "traverseString");
            LoadFromTraverseStringCore(traverseString, directionType, directionUnit);
        }

        #endregion

        #region Protected Methods

        protected abstract LineShape CalculateCallLineCore(PointShape startPoint, PointShape backsightPoint, int srid);

        protected abstract string GetDescriptionStringCore(CogoDirectionType returningDirectionType, CogoDirectionUnit returningDirectionUnit);

        protected abstract string GetTraverseStringCore(CogoDirectionType returningDirectionType, CogoDirectionUnit returningDirectionUnit);

        protected abstract void LoadFromTraverseStringCore(string traverseString, CogoDirectionType directionType, CogoDirectionUnit directionUnit);

        internal static LineShape ReprojectCogoRestul(ManagedProj4Projection proj4, LineShape result)
        {
            // A null projection means the input was already 4326, and the line is returned
            // unchanged.
            if (proj4 != null)
            {
                result = (LineShape)proj4.ConvertToInternalProjection(result);
                proj4.Close();
            }
            return result;
        }

        /// <summary>
        /// For any SRID other than 4326, opens a projection from that EPSG code to WGS84 and
        /// converts both points in place through the ref parameters (a missing backsight stays
        /// null). The caller owns the returned
        /// projection and must pass it to ReprojectCogoRestul. Null means no conversion.
        /// </summary>
        internal static ManagedProj4Projection ReprojectCogoParameters(ref PointShape startPoint, ref PointShape backsightPoint, int srid)
        {
            ManagedProj4Projection proj4 = null;

            if (!srid.Equals(4326))
            {
                proj4 = new ManagedProj4Projection();

                proj4.InternalProjectionParametersString = ManagedProj4Projection.GetEpsgParametersString(srid);
                proj4.ExternalProjectionParametersString = ManagedProj4Projection.GetWgs84ParametersString();

                proj4.Open();

                startPoint = (PointShape)proj4.ConvertToExternalProjection(startPoint);
                backsightPoint = backsightPoint == null ? null : (PointShape)proj4.ConvertToExternalProjection(backsightPoint);
            }
            return proj4;
        }

        #endregion
    }
}
