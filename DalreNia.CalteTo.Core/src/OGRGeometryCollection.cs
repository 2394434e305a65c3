using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A collection of geometries of any kind; the multi-geometries derive from it and admit
    /// only their own member type.
    /// </summary>
    internal class OGRGeometryCollection : OGRGeometry
    {
        private List<OGRGeometry> papoGeoms = new List<OGRGeometry>();

        public int getNumGeometries()
        {
            return papoGeoms.Count;
        }

        /// <summary>
        /// Null outside 0 .. getNumGeometries() - 1.
        /// </summary>
        public OGRGeometry getGeometryRef(int i)
        {
            if (i < 0 || i >= papoGeoms.Count)
            {
                return null;
            }
            return papoGeoms[i];
        }

        /// <summary>
        /// Takes the geometry itself, not a copy; a three-dimensional member makes the
        /// collection three-dimensional.
        /// </summary>
        public virtual OGRErr addGeometryDirectly(OGRGeometry poNewGeom)
        {
            papoGeoms.Add(poNewGeom);

            if (poNewGeom.getCoordinateDimension() == 3)
            {
                nCoordDimension = 3;
            }

            return OGRErr.OGRERR_NONE;
        }

        /// <summary>
        /// Adds a copy of the geometry, under the same rules as addGeometryDirectly.
        /// </summary>
        public OGRErr addGeometry(OGRGeometry poNewGeom)
        {
            return addGeometryDirectly(poNewGeom.clone());
        }

        /// <summary>
        /// Removes member iGeom, or every member when iGeom is -1; any other index outside the
        /// collection gives OGRERR_FAILURE. bDelete is kept for the callers; a removed member is
        /// simply dropped.
        /// </summary>
        public OGRErr removeGeometry(int iGeom, int bDelete)
        {
            if (iGeom < -1 || iGeom >= papoGeoms.Count)
            {
                return OGRErr.OGRERR_FAILURE;
            }

            if (iGeom == -1)
            {
                papoGeoms.Clear();
            }
            else
            {
                papoGeoms.RemoveAt(iGeom);
            }

            return OGRErr.OGRERR_NONE;
        }

        public override OGRGeometry clone()
        {
            OGRGeometryCollection poNewGC = new OGRGeometryCollection();
            poNewGC.assignSpatialReference(getSpatialReference());

            foreach (OGRGeometry poGeom in papoGeoms)
            {
                poNewGC.addGeometry(poGeom);
            }

            return poNewGC;
        }

        /// <summary>
        /// Gives "GEOMETRYCOLLECTION (member,member,...)" with each member's own text, or
        /// "GEOMETRYCOLLECTION EMPTY"; the first member that fails stops the export with its
        /// error.
        /// </summary>
        public override OGRErr exportToWkt(ref string ppszDstText)
        {
            if (papoGeoms.Count == 0)
            {
                ppszDstText = "GEOMETRYCOLLECTION EMPTY";
                return OGRErr.OGRERR_NONE;
            }

            string[] papszGeoms = new string[papoGeoms.Count];
            for (int i = 0; i < papoGeoms.Count; i++)
            {
                papszGeoms[i] = "";
                OGRErr eErr = papoGeoms[i].exportToWkt(ref papszGeoms[i]);
                if (eErr != OGRErr.OGRERR_NONE)
                {
                    return eErr;
                }
            }

            ppszDstText = "GEOMETRYCOLLECTION (" + string.Join(",", papszGeoms) + ")";
            return OGRErr.OGRERR_NONE;
        }

        /// <summary>
        /// The box around all members; members without points are left out, and a collection
        /// without points leaves the envelope as it is.
        /// </summary>
        public override void getEnvelope(OGREnvelope psEnvelope)
        {
            bool bFirst = true;

            foreach (OGRGeometry poGeom in papoGeoms)
            {
                // An empty member leaves the envelope untouched, so the NaN marks it.
                OGREnvelope oGeomEnv = new OGREnvelope();
                oGeomEnv.MinX = double.NaN;
                poGeom.getEnvelope(oGeomEnv);
                if (double.IsNaN(oGeomEnv.MinX))
                {
                    continue;
                }

                if (bFirst || psEnvelope.MinX > oGeomEnv.MinX) psEnvelope.MinX = oGeomEnv.MinX;
                if (bFirst || psEnvelope.MinY > oGeomEnv.MinY) psEnvelope.MinY = oGeomEnv.MinY;
                if (bFirst || psEnvelope.MaxX < oGeomEnv.MaxX) psEnvelope.MaxX = oGeomEnv.MaxX;
                if (bFirst || psEnvelope.MaxY < oGeomEnv.MaxY) psEnvelope.MaxY = oGeomEnv.MaxY;
                bFirst = false;
            }
        }

        public override void setCoordinateDimension(int nNewDimension)
        {
            foreach (OGRGeometry poGeom in papoGeoms)
            {
                poGeom.setCoordinateDimension(nNewDimension);
            }
            base.setCoordinateDimension(nNewDimension);
        }

        /// <summary>
        /// The members take the same spatial reference.
        /// </summary>
        public override void assignSpatialReference(OGRSpatialReference poSR)
        {
            base.assignSpatialReference(poSR);
            foreach (OGRGeometry poGeom in papoGeoms)
            {
                poGeom.assignSpatialReference(poSR);
            }
        }

        public override string getGeometryName()
        {
            return "GEOMETRYCOLLECTION";
        }

        public override OGRwkbGeometryType getGeometryType()
        {
            return nCoordDimension == 3 ? OGRwkbGeometryType.wkbGeometryCollection25D : OGRwkbGeometryType.wkbGeometryCollection;
        }
    }
}
