using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A polygon: ring 0 is the exterior ring, the rings after it are the holes.
    /// </summary>
    internal class OGRPolygon : OGRGeometry
    {
        private List<OGRLinearRing> papoRings = new List<OGRLinearRing>();

        /// <summary>
        /// Takes the ring itself, not a copy; a three-dimensional ring makes the polygon
        /// three-dimensional.
        /// </summary>
        public void addRingDirectly(OGRLinearRing poNewRing)
        {
            papoRings.Add(poNewRing);

            if (poNewRing.getCoordinateDimension() == 3)
            {
                nCoordDimension = 3;
            }
        }

        /// <summary>
        /// Null when the polygon has no ring.
        /// </summary>
        public OGRLinearRing getExteriorRing()
        {
            return papoRings.Count > 0 ? papoRings[0] : null;
        }

        public int getNumInteriorRings()
        {
            return papoRings.Count > 0 ? papoRings.Count - 1 : 0;
        }

        /// <summary>
        /// Hole iRing, counted from 0; null outside 0 .. getNumInteriorRings() - 1.
        /// </summary>
        public OGRLinearRing getInteriorRing(int iRing)
        {
            if (iRing < 0 || iRing >= papoRings.Count - 1)
            {
                return null;
            }
            return papoRings[iRing + 1];
        }

        public override OGRGeometry clone()
        {
            OGRPolygon poNewPolygon = new OGRPolygon();
            poNewPolygon.assignSpatialReference(getSpatialReference());

            foreach (OGRLinearRing poRing in papoRings)
            {
                poNewPolygon.addRingDirectly((OGRLinearRing)poRing.clone());
            }
            poNewPolygon.nCoordDimension = nCoordDimension;

            return poNewPolygon;
        }

        /// <summary>
        /// Gives "POLYGON ((exterior),(hole),...)". Empty rings are left out, and a polygon
        /// without points gives "POLYGON EMPTY".
        /// </summary>
        public override OGRErr exportToWkt(ref string ppszDstText)
        {
            List<string> papszRings = new List<string>();

            foreach (OGRLinearRing poRing in papoRings)
            {
                string pszRing = "";
                OGRErr eErr = poRing.exportToWkt(ref pszRing);
                if (eErr != OGRErr.OGRERR_NONE)
                {
                    return eErr;
                }

                if (!OGRPublicFun.EQUALN(pszRing, "LINEARRING (", 12))
                {
                    CPLErrorClass.CPLDebug("OGR", "OGRPolygon::exportToWkt() - skipping {0}.", pszRing);
                    continue;
                }

                // Dropping "LINEARRING " keeps the parenthesised point list.
                papszRings.Add(pszRing.Substring(11));
            }

            if (papszRings.Count == 0)
            {
                ppszDstText = "POLYGON EMPTY";
                return OGRErr.OGRERR_NONE;
            }

            ppszDstText = "POLYGON (" + string.Join(",", papszRings.ToArray()) + ")";
            return OGRErr.OGRERR_NONE;
        }

        /// <summary>
        /// The box around the points of all rings; a polygon without points leaves the envelope
        /// as it is.
        /// </summary>
        public override void getEnvelope(OGREnvelope psEnvelope)
        {
            bool bFirst = true;
            OGREnvelope oRingEnv = new OGREnvelope();

            foreach (OGRLinearRing poRing in papoRings)
            {
                if (poRing.getNumPoints() == 0)
                {
                    continue;
                }

                if (bFirst)
                {
                    poRing.getEnvelope(psEnvelope);
                    bFirst = false;
                    continue;
                }

                poRing.getEnvelope(oRingEnv);
                if (psEnvelope.MinX > oRingEnv.MinX) psEnvelope.MinX = oRingEnv.MinX;
                if (psEnvelope.MinY > oRingEnv.MinY) psEnvelope.MinY = oRingEnv.MinY;
                if (psEnvelope.MaxX < oRingEnv.MaxX) psEnvelope.MaxX = oRingEnv.MaxX;
                if (psEnvelope.MaxY < oRingEnv.MaxY) psEnvelope.MaxY = oRingEnv.MaxY;
            }
        }

        public override void setCoordinateDimension(int nNewDimension)
        {
            foreach (OGRLinearRing poRing in papoRings)
            {
                poRing.setCoordinateDimension(nNewDimension);
            }
            base.setCoordinateDimension(nNewDimension);
        }

        public override string getGeometryName()
        {
            return "POLYGON";
        }

        public override OGRwkbGeometryType getGeometryType()
        {
            return nCoordDimension == 3 ? OGRwkbGeometryType.wkbPolygon25D : OGRwkbGeometryType.wkbPolygon;
        }
    }
}
