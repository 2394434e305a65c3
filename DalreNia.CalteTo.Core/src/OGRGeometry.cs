namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Base of the OGR geometries. A geometry has a coordinate dimension (2, or 3 when it holds
    /// Z values) and may carry a spatial reference, whose references it counts.
    /// </summary>
    internal abstract class OGRGeometry
    {
        protected int nCoordDimension = 2;
        private OGRSpatialReference poSRS;

        public abstract OGRGeometry clone();

        /// <summary>
        /// Writes the geometry as well-known text into ppszDstText.
        /// </summary>
        public abstract OGRErr exportToWkt(ref string ppszDstText);

        public abstract void getEnvelope(OGREnvelope psEnvelope);

        public abstract string getGeometryName();

        public abstract OGRwkbGeometryType getGeometryType();

        public virtual int getCoordinateDimension()
        {
            return nCoordDimension;
        }

        public virtual void setCoordinateDimension(int nNewDimension)
        {
            nCoordDimension = nNewDimension;
        }

        public OGRSpatialReference getSpatialReference()
        {
            return poSRS;
        }

        /// <summary>
        /// Releases the reference held so far and takes one on the new spatial reference, which
        /// may be null.
        /// </summary>
        public virtual void assignSpatialReference(OGRSpatialReference poSR)
        {
            if (poSRS != null)
            {
                poSRS.Dereference();
            }

            poSRS = poSR;

            if (poSRS != null)
            {
                poSRS.Reference();
            }
        }
    }
}
