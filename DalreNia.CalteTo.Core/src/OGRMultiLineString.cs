using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A collection of line strings.
    /// </summary>
    internal class OGRMultiLineString : OGRGeometryCollection
    {
        public override string getGeometryName()
        {
            return "MULTILINESTRING";
        }

        public override OGRwkbGeometryType getGeometryType()
        {
            return getCoordinateDimension() == 3 ? OGRwkbGeometryType.wkbMultiLineString25D : OGRwkbGeometryType.wkbMultiLineString;
        }

        public override OGRGeometry clone()
        {
            OGRMultiLineString poNewGC = new OGRMultiLineString();
            poNewGC.assignSpatialReference(getSpatialReference());

            for (int i = 0; i < getNumGeometries(); i++)
            {
                poNewGC.addGeometry(getGeometryRef(i));
            }

            return poNewGC;
        }

        /// <summary>
        /// Gives "MULTILINESTRING ((line),(line),...)". Empty lines are left out, and when none
        /// is left the text is "MULTILINESTRING EMPTY".
        /// </summary>
        public override OGRErr exportToWkt(ref string ppszDstText)
        {
            List<string> papszLines = new List<string>();

            for (int i = 0; i < getNumGeometries(); i++)
            {
                string pszLine = "";
                OGRErr eErr = getGeometryRef(i).exportToWkt(ref pszLine);
                if (eErr != OGRErr.OGRERR_NONE)
                {
                    return eErr;
                }

                if (!OGRPublicFun.EQUALN(pszLine, "LINESTRING (", 12))
                {
                    CPLErrorClass.CPLDebug("OGR", "OGRMultiLineString::exportToWkt() - skipping {0}.", pszLine);
                    continue;
                }

                // Dropping "LINESTRING " keeps the parenthesised point list.
                papszLines.Add(pszLine.Substring(11));
            }

            if (papszLines.Count == 0)
            {
                ppszDstText = "MULTILINESTRING EMPTY";
                return OGRErr.OGRERR_NONE;
            }

            ppszDstText = "MULTILINESTRING (" + string.Join(",", papszLines.ToArray()) + ")";
            return OGRErr.OGRERR_NONE;
        }

        /// <summary>
        /// Only 2D and 2.5D line strings are admitted; anything else gives
        /// OGRERR_UNSUPPORTED_GEOMETRY_TYPE and is not added.
        /// </summary>
        public override OGRErr addGeometryDirectly(OGRGeometry poNewGeom)
        {
            if (poNewGeom.getGeometryType() != OGRwkbGeometryType.wkbLineString
                && poNewGeom.getGeometryType() != OGRwkbGeometryType.wkbLineString25D)
            {
                return OGRErr.OGRERR_UNSUPPORTED_GEOMETRY_TYPE;
            }

            return base.addGeometryDirectly(poNewGeom);
        }
    }
}
