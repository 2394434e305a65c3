/*
 * Represents a collection that admits only polygons and writes itself as MULTIPOLYGON well-known
 * text. addGeometryDirectly rejects any non-polygon member. exportToWkt builds its text from each
 * member's own WKT, so its output relies on members exporting as "POLYGON (...)". clone builds a
 * new collection with the same spatial reference and members.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// 多多边形
    /// </summary>
    internal class OGRMultiPolygon : OGRGeometryCollection
    {
        /// <summary>
        /// 构造函数
        /// </summary>
		public OGRMultiPolygon() 
        {
		}

        /// <summary>
        /// 返回几何几何类型名字
        /// </summary>
        public override String getGeometryName()
        {
            return "MULTIPOLYGON";
        }

        /// <summary>
        /// 返回几何类型(wkbMultiPolygon或wkbMultiPolygon25D)
        /// </summary>
        public override OGRwkbGeometryType getGeometryType()
        {
            // A coordinate dimension of 3 selects the 2.5D code; any other value, including 2,
            // gives the flat code.
            if (getCoordinateDimension() == 3)
                return OGRwkbGeometryType.wkbMultiPolygon25D;
            else
                return OGRwkbGeometryType.wkbMultiPolygon;
        }

        /// <summary>
        /// 克隆
        /// </summary>
        public override OGRGeometry clone()
        {
            OGRMultiPolygon poNewGC = new OGRMultiPolygon();
            // The spatial reference is set before members are added, and members are added in
            // index order starting at 0.
            poNewGC.assignSpatialReference(getSpatialReference());

            for (int i = 0; i < getNumGeometries(); i++)
            {
                poNewGC.addGeometry(getGeometryRef(i));
            }
            return poNewGC;
        }

        /// <summary>
        /// 转成Wkt
        /// </summary>
        public override OGRErr exportToWkt(ref string ppszDstText)
        {
            bool bMustWriteComma = false;
            string[] papszPolygons;
            int j;
            int nCount = 0, nPolygonsCount = 0;

            //Build a list of strings containing the stuff to put in the GEOMETRYCOLLECTION.
            papszPolygons = new String[getNumGeometries()];
            for (j = 0; j < getNumGeometries(); j++)
            {
                // A failing member stops the export at once and returns that member's error,
                // leaving ppszDstText unassigned by this method.
                OGRErr err = getGeometryRef(j).exportToWkt(ref papszPolygons[j]);
                if (err != OGRErr.OGRERR_NONE) return err;

                //Skip empty polygons, we put one of those in when we find no non-empty ones.
                if (!OGRPublicFun.EQUALN(papszPolygons[j], "POLYGON (", 9))
                {
                    CPLErrorClass.CPLDebug("OGR", "OGRMultiPolygon::exportToWkt() - skipping {0}.", papszPolygons[j]);
                    // Clearing the slot marks it as skipped for the join loop below, so text such
                    // as "POLYGON EMPTY" never reaches the output.
                    papszPolygons[j] = null;
                    continue;
                }

                nCount += OGRPublicFun.strlen(papszPolygons[j] + 8);
                nPolygonsCount++;
            }

            // Reached when the collection has no members or every member was skipped.
            if (nPolygonsCount == 0)
            {
                ppszDstText = "MULTIPOLYGON EMPTY";
                return OGRErr.OGRERR_NONE;
            }


            //Build the MultiPolygon text by concatenating the Polygons.
            ppszDstText = "MULTIPOLYGON (";

            for (j = 0; j < getNumGeometries(); j++)
            {
                if (papszPolygons[j]==null)
                {
                    continue;
                }

                if (bMustWriteComma)
                {
                    ppszDstText = ppszDstText + ",";
                }
                bMustWriteComma = true;
                // Substring(8) drops the leading "POLYGON " and keeps the parenthesised rings. For
                // example, "POLYGON ((0 0,1 0,0 1,0 0))" becomes "((0 0,1 0,0 1,0 0))", so two
                // kept polygons give "MULTIPOLYGON (((...)),((...)))" with a comma only between
                // kept ones.
                ppszDstText = ppszDstText + papszPolygons[j].Substring(8);

                papszPolygons[j] = null;
            }

            ppszDstText = ppszDstText + ")";
            papszPolygons = null;
            return OGRErr.OGRERR_NONE;
        }

        /// <summary>
        /// 添加OGRGeometry类型到几何集中
        /// </summary>
        public override OGRErr addGeometryDirectly(OGRGeometry poNewGeom)
        {
            // Only polygon and 2.5D polygon members are admitted; any other type returns the
            // unsupported-type code without reaching the base collection.
            if (poNewGeom.getGeometryType() != OGRwkbGeometryType.wkbPolygon
            && poNewGeom.getGeometryType() != OGRwkbGeometryType.wkbPolygon25D)
            {
                return OGRErr.OGRERR_UNSUPPORTED_GEOMETRY_TYPE;
            }

            return base.addGeometryDirectly(poNewGeom);
        }
    }
}
