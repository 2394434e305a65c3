/*
 * Stores a polyline as a point count plus arrays of XY points and optional Z values, and
 * implements the curve operations for it: WKT export, envelope, cloning, point access and editing.
 * The arrays may be longer than nPointCount, which alone marks how many entries are valid.
 * Dimension is tied to padfZ: Make3D allocates it and sets dimension 3, and Make2D discards it and
 * sets 2. Setters grow the arrays through setNumPoints before writing, and getZ returns 0 when
 * there is no Z to read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace DalreNia.CalteTo.Core
{
    internal class OGRLineString : OGRCurve
    {
        /// <summary>
        /// Number of valid points; after setNumPoints shrinks the line the arrays keep their old
        /// length, so loops are bounded by this and not by array length.
        /// </summary>
        protected int nPointCount;
        protected OGRRawPoint[] paoPoints;
        /// <summary>
        /// Z per point, or null for a 2D line; when present it is indexed in step with paoPoints.
        /// </summary>
        protected double[] padfZ;

        /// <summary>
        /// Keeps any existing Z values; on an empty line it allocates one slot so padfZ is
        /// non-null, and setNumPoints later replaces it with a full-size array.
        /// </summary>
        protected void Make3D()
        {
            if (padfZ == null)
            {
                if (nPointCount == 0)
                {
                    padfZ = new double[1];
                }
                else
                {
                    padfZ = new double[nPointCount];
                }
            }

            nCoordDimension = 3;
        }

        protected void Make2D()
        {
            if (padfZ!=null)
            {
                padfZ = null;
            }

            nCoordDimension = 2;
        }

        public OGRLineString()
        {
            nPointCount = 0;
            paoPoints = null;
            padfZ = null;
        }

        public override OGRErr exportToWkt(ref string ppszDstText)
        {
            // Length budget of 120 characters per point plus 20, e.g. 2 points give 260; going
            // over it aborts the export.
            int dim = nPointCount * 40 * 3 + 20;
            int offset = 0;

            // An empty line produces "<name> EMPTY".
            if (nPointCount == 0)
            {
                string pszText = string.Format("{0:s} EMPTY", getGeometryName());
                ppszDstText = pszText;
                return OGRErr.OGRERR_NONE;
            }

            ppszDstText = string.Format("{0:s} (", getGeometryName());

            for (int i = 0; i < nPointCount; i++)
            {
                // Substring(offset).Length + offset is just the current text length, so this fails
                // once length + 32 reaches the budget; the output is then nulled and an
                // out-of-memory code returned.
                if (dim <= ppszDstText.Substring(offset).Length + 32 + offset)
                {

                    CPLErrorClass.CPLDebug("OGR", "OGRLineString::exportToWkt() ... buffer overflow.\nnMaxString={0}, ppszDstText.Length = {1}, i={2}\n*ppszDstText = {3}", dim, ppszDstText.Length, i, ppszDstText);
                    ppszDstText = null;
                    return OGRErr.OGRERR_NOT_ENOUGH_MEMORY;
                }

                if (i > 0) ppszDstText = ppszDstText + ",";

                // offset tracks the end of the text, so pszTmp starts empty and
                // OGRMakeWktCoordinate fills it by reference before it is appended.
                offset += ppszDstText.Substring(offset).Length;
                string pszTmp = ppszDstText.Substring(offset);
                // A 2D line passes 0 for Z because its padfZ may be null.
                if (getCoordinateDimension() == 3)
                {
                    OGRUtils.OGRMakeWktCoordinate(ref pszTmp, paoPoints[i].x, paoPoints[i].y, padfZ[i], nCoordDimension);
                }
                else
                {
                    OGRUtils.OGRMakeWktCoordinate(ref pszTmp, paoPoints[i].x, paoPoints[i].y, 0, nCoordDimension);
                }
                ppszDstText = ppszDstText + pszTmp;

                offset += ppszDstText.Substring(offset).Length;
            }

            // Closes the coordinate list opened with "(" before the loop.
            OGRPublicFun.strcat(ref ppszDstText, offset, ")");

            return OGRErr.OGRERR_NONE;
        }

        public override OGRGeometry clone()
        {
            OGRLineString poNewLineString = new OGRLineString();

            poNewLineString.assignSpatialReference(getSpatialReference());

            // setPoints writes the values into the clone's own arrays, and the source dimension is
            // then reapplied, since setPoints picks 2D or 3D only from whether Z is present.
            poNewLineString.setPoints(nPointCount, paoPoints, padfZ);

            poNewLineString.setCoordinateDimension(getCoordinateDimension());

            return (poNewLineString as OGRGeometry);
        }

        public override void getEnvelope(OGREnvelope psEnvelope)
        {
            // An empty line leaves psEnvelope unchanged.
            if (nPointCount == 0)
            {
                return;
            }

            // Single min/max pass over the valid points, e.g. (1,5),(3,2) gives X 1..3 and Y 2..5;
            // Z is ignored.
            double dfMinX, dfMinY, dfMaxX, dfMaxY;

            dfMinX = dfMaxX = paoPoints[0].x;
            dfMinY = dfMaxY = paoPoints[0].y;

            for (int i = 1; i < nPointCount; i++)
            {
                if (dfMaxX < paoPoints[i].x) dfMaxX = paoPoints[i].x;
                if (dfMaxY < paoPoints[i].y) dfMaxY = paoPoints[i].y;
                if (dfMinX > paoPoints[i].x) dfMinX = paoPoints[i].x;
                if (dfMinY > paoPoints[i].y) dfMinY = paoPoints[i].y;

            }

            psEnvelope.MinX = dfMinX;
            psEnvelope.MaxX = dfMaxX;
            psEnvelope.MinY = dfMinY;
            psEnvelope.MaxY = dfMaxY;
        }

        public override void StartPoint(OGRPoint poPoint)
        {
            getPoint(0, poPoint);
        }

        public override void EndPoint(OGRPoint poPoint)
        {
            // On an empty line this passes -1, which getPoint's i>=0 assertion reports.
            getPoint(getNumPoints() - 1, poPoint);
        }

        public int getNumPoints()
        {
            return nPointCount;
        }

        public void getPoint(int i,OGRPoint poPoint)
        {
            if (i < 0)
            {
                CPLErrorClass._CPLAssert("i>=0", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }

            if (i >= nPointCount)
            {
                CPLErrorClass._CPLAssert("i < nPointCount", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }

            if (poPoint == null)
            {
                CPLErrorClass._CPLAssert("poPoint != null", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }

            poPoint.setX(paoPoints[i].x);
            poPoint.setY(paoPoints[i].y);
            // Z is written only for a 3D line with Z storage; otherwise poPoint keeps whatever Z
            // it had.
            if (getCoordinateDimension() == 3 && padfZ != null)
            {
                poPoint.setZ(padfZ[i]);
            }
        }

        /// <summary>
        /// Only the array bounds apply here, and the array can be longer than nPointCount.
        /// </summary>
        public double getX(int i)
        {
            return paoPoints[i].x;
        }

        public double getY(int i)
        {
            return paoPoints[i].y;
        }

        public double getZ(int iVertex)
        {
            // Returns 0 for a 2D line, a missing Z array or an index outside 0..nPointCount-1
            // instead of failing.
            if (padfZ != null && iVertex >= 0 && iVertex < nPointCount && nCoordDimension >= 3)
            {
                return padfZ[iVertex];
            }
            else
                return 0d;
        }

        /// <summary>
        /// Only 2 and 3 change Z storage; any other value just sets the field.
        /// </summary>
        public override void setCoordinateDimension(int nNewDimension)
        {
            nCoordDimension = nNewDimension;

            if (nNewDimension == 2)
            {
                Make2D();
            }
            else if (nNewDimension == 3)
            {
                Make3D();
            }
        }

        public void setNumPoints(int nNewPointCount)
        {
            // Zero releases both arrays.
            if (nNewPointCount == 0)
            {
                paoPoints = null;
                padfZ = null;
                nPointCount = 0;
            }
            else
            {
                // Shrinking skips this block: the arrays keep their length and only the count
                // drops, so entries past the new count keep their old values.
                if (nNewPointCount > nPointCount)
                {
                    int i;
                    // First allocation: every new point starts at (0,0), and on a 3D line its Z
                    // starts at 0.
                    if (null == paoPoints)
                    {
                        paoPoints = new OGRRawPoint[nNewPointCount];
                        for (i = 0; i < nNewPointCount; i++)
                        {
                            paoPoints[i] = new OGRRawPoint();
                            paoPoints[i].x = 0;
                            paoPoints[i].y = 0;
                        }
                        if (getCoordinateDimension() == 3)
                        {
                            padfZ = new double[nNewPointCount];
                        }
                    }
                    else
                    {
                        // Appends nNewPointCount - nPointCount zero points to a copy of the
                        // existing array; with the array length equal to the count, 2 points grown
                        // to 5 gain three (0,0) points.
                        List<OGRRawPoint> tmp = new List<OGRRawPoint>(paoPoints);
                        for (i = 0; i < nNewPointCount - nPointCount; i++)
                        {
                            OGRRawPoint pt=new OGRRawPoint();
                            pt.x=0;
                            pt.y=0;
                            tmp.Add(pt);
                        }
                        paoPoints = tmp.ToArray();
                        tmp.Clear();

                        Debug.Assert(paoPoints != null);

                        // A 2D line leaves padfZ as it is; a 3D line pads Z with zeros, or trims
                        // it, to exactly nNewPointCount entries.
                        if (getCoordinateDimension() == 3)
                        {
                            if (null == padfZ)
                            {
                                padfZ = new double[nNewPointCount];
                            }
                            else
                            {
                                List<double> ltmp=new List<double>(padfZ);
                                if (nNewPointCount > ltmp.Count)
                                {
                                    double[] tmp2 = new double[nNewPointCount - ltmp.Count];
                                    for (i = 0; i < tmp2.Length; i++)
                                    {
                                        tmp2[i] = 0;
                                    }
                                    ltmp.AddRange(tmp2);
                                }
                                else if (nNewPointCount < ltmp.Count)
                                {
                                    ltmp.RemoveRange(nNewPointCount,ltmp.Count-nNewPointCount);
                                }
                                padfZ = ltmp.ToArray();
                                ltmp.Clear();


                            }
                        }
                    }
                }

                nPointCount = nNewPointCount;
            }
        }

        public void setPoint(int iPoint, double xIn, double yIn)
        {
            // Writing past the end grows the line, e.g. setPoint(4, …) on a 2-point line gives 5
            // points, with points 2 and 3 at (0,0); Z is not touched.
            if (iPoint >= nPointCount)
                setNumPoints(iPoint + 1);
            

            if (null == paoPoints[iPoint])
                paoPoints[iPoint] = new OGRRawPoint();

            paoPoints[iPoint].x = xIn;
            paoPoints[iPoint].y = yIn;
        }

        public void setPoint(int iPoint, double xIn, double yIn, double zIn)
        {
            // A line whose dimension is exactly 2 becomes 3D here even when zIn is 0, and
            // setNumPoints then resizes its Z array along with the points.
            if (getCoordinateDimension() == 2)
                Make3D();

            if (iPoint >= nPointCount)
                setNumPoints(iPoint + 1);

            paoPoints[iPoint].x = xIn;
            paoPoints[iPoint].y = yIn;


            // A nonzero Z forces 3D from any dimension; a zero Z is stored only if the line is
            // already 3D, so a line of another dimension keeps no Z.
            if (zIn != 0)
            {
                Make3D();
                padfZ[iPoint] = zIn;
            }
            else if (getCoordinateDimension() == 3)
            {
                padfZ[iPoint] = 0;
            }

        }

        /// <summary>
        /// The padfZ parameter shadows the field, so this.padfZ below is the line's own storage.
        /// </summary>
        public void setPoints(int nPointsIn, OGRRawPoint[] paoPointsIn, double[] padfZ)
        {
            setNumPoints(nPointsIn);

            for (int i = 0; i < nPointsIn; i++)
            {
                paoPoints[i].x = paoPointsIn[i].x;
                paoPoints[i].y = paoPointsIn[i].y;
            }


            // Without source Z a 3D line drops to 2D; with it the line becomes 3D, and the first
            // nPointsIn Z values are copied only when both arrays are long enough.
            if (padfZ == null && getCoordinateDimension() > 2)
            {
                Make2D();
            }
            else if (padfZ != null)
            {
                Make3D();

                if (this.padfZ != null && padfZ != null && this.padfZ.Length >= nPointsIn && padfZ.Length >= nPointsIn)
                {
                    Array.Copy(padfZ, this.padfZ, nPointsIn);
                }
            }
        }

        /// <summary>
        /// Reads nPointsIn values from each array starting at its own offset, e.g. indexX 2 with
        /// nPointsIn 3 reads padfX[2..4].
        /// </summary>
        public void setPoints(int nPointsIn, double[] padfX, int indexX, double[] padfY, int indexY, double[] padfZ, int indexZ)
        {
            // Choosing the dimension before setNumPoints lets it size the Z storage along with the
            // points.
            if (padfZ == null)
                Make2D();
            else
                Make3D();

            setNumPoints(nPointsIn);

            for (int i = 0; i < nPointsIn; i++)
            {
                paoPoints[i].x = padfX[indexX + i];
                paoPoints[i].y = padfY[indexY + i];
            }

            if (this.padfZ != null)
            {
                // Z is copied only when the source holds indexZ + nPointsIn values; otherwise the
                // Z array keeps the values it already had.
                if (this.padfZ != null && padfZ != null && this.padfZ.Length >= nPointsIn && padfZ.Length >= indexZ + nPointsIn)
                {
                    Array.Copy(padfZ, indexZ, this.padfZ, 0, nPointsIn);
                }
            }
        }

        /// <summary>
        /// Appends at index nPointCount through setPoint's grow path; Z is not set.
        /// </summary>
        public void addPoint(double x, double y)
        {
            setPoint(nPointCount, x, y);
        }

        /// <summary>
        /// The 2.5D type is reported only at dimension 3.
        /// </summary>
        public override OGRwkbGeometryType getGeometryType()
        {
            if (getCoordinateDimension() == 3)
            {
                return OGRwkbGeometryType.wkbLineString25D;
            }
            else 
                return OGRwkbGeometryType.wkbLineString;

        }

        /// <summary>
        /// exportToWkt uses this as the WKT tag, so a subclass that overrides it changes the
        /// exported name.
        /// </summary>
        public override string getGeometryName()
        {
            return "LINESTRING";
        }
    }
}
