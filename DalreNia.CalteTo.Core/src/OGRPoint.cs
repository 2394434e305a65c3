/*
 * Stores one point's x, y and z and performs the geometry operations for it: copying, WKT text,
 * bounding box and type. Z and the coordinate dimension are kept in step. setZ raises the
 * dimension to 3, and setting it back to 2 zeroes z, so getGeometryType reports the 2.5D type only
 * after a Z was given.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A point; setting Z makes it three-dimensional.
    /// </summary>
    internal class OGRPoint : OGRGeometry
    {
        private double x;
        private double y;
        /// <summary>
        /// Stays 0 for two-dimensional points; setCoordinateDimension(2) resets it, so a later
        /// return to 3 does not bring back an old height.
        /// </summary>
        private double z;

        public OGRPoint()
        {
        }

        public OGRPoint(double xIn, double yIn)
        {
            x = xIn;
            y = yIn;
        }

        public double getX()
        {
            return x;
        }

        public double getY()
        {
            return y;
        }

        public double getZ()
        {
            return z;
        }

        public void setX(double xIn)
        {
            x = xIn;
        }

        public void setY(double yIn)
        {
            y = yIn;
        }

        public void setZ(double zIn)
        {
            z = zIn;
            // Any call, even setZ(0), makes the point three-dimensional.
            nCoordDimension = 3;
        }

        /// <summary>
        /// Going back to two dimensions drops the Z value.
        /// </summary>
        public override void setCoordinateDimension(int nNewDimension)
        {
            nCoordDimension = nNewDimension;
            if (nNewDimension == 2)
            {
                z = 0;
            }
        }

        public override OGRGeometry clone()
        {
            OGRPoint poNewPoint = new OGRPoint(x, y);
            // z and the dimension are copied separately because the two-argument constructor sets
            // only x and y.
            poNewPoint.z = z;
            poNewPoint.nCoordDimension = nCoordDimension;
            poNewPoint.assignSpatialReference(getSpatialReference());
            return poNewPoint;
        }

        /// <summary>
        /// Gives "POINT (x y)", or "POINT (x y z)" in three dimensions.
        /// </summary>
        public override OGRErr exportToWkt(ref string ppszDstText)
        {
            string pszCoordinate = null;
            OGRUtils.OGRMakeWktCoordinate(ref pszCoordinate, x, y, z, nCoordDimension);
            ppszDstText = "POINT (" + pszCoordinate + ")";
            return OGRErr.OGRERR_NONE;
        }

        public override void getEnvelope(OGREnvelope psEnvelope)
        {
            // A point's envelope has zero width and height, since both corners are the point
            // itself; z is not recorded.
            psEnvelope.MinX = psEnvelope.MaxX = x;
            psEnvelope.MinY = psEnvelope.MaxY = y;
        }

        public override string getGeometryName()
        {
            return "POINT";
        }

        public override OGRwkbGeometryType getGeometryType()
        {
            return nCoordDimension == 3 ? OGRwkbGeometryType.wkbPoint25D : OGRwkbGeometryType.wkbPoint;
        }
    }
}
