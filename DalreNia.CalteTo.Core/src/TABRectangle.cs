using System;


using System.Collections.Generic;


using System.IO;


namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// TABRectangle Class definition, corresponds to a MapInfo type RECT (TAB_GEOM_RECT) or 
    /// ROUNDRECT (TAB_GEOM_ROUNDRECT) feature.
    /// 
    /// Since RECT and ROUNDRECT can have a null pen and a null brush, and since these objects really 
    /// just define a rectangular region with attributes, TABRectangle is derived from TABRegion 
    /// mainly for implementation purposes to avoid duplicating all the basic region handling 
    /// functionality.  It is not to say that a Rectangle is a special case of a polygon.
    /// </summary>
    internal class TABRectangle : TABRegion
    {
        /// <summary>
        /// Bit flags for CSLTokenizeString2. Each is a distinct power of two so they can be
        /// combined with |. Only CSLT_HONOURSTRINGS is passed in this class.
        /// </summary>
        private const int CSLT_HONOURSTRINGS = 1;
        private const int CSLT_ALLOWEMPTYTOKENS = 2;
        private const int CSLT_PRESERVEQUOTES = 4;
        private const int CSLT_PRESERVEESCAPES = 8;

        /// <summary>
        /// The radii are half of the corner width and height stored in the file. A rounded ring is
        /// only built when the flag is set and both radii are non-zero.
        /// </summary>
        public bool m_bRoundCorners;
        public double m_dRoundXRadius, m_dRoundYRadius;

        /// <summary>
        /// Recompute the feature's MBR and update the object's fields accordingly
        /// </summary>
        public override int UpdateMBR(TABMAPFile poMapFile)
        {
            OGRGeometry hPolyGeom;
            OGREnvelope sEnvelope = new OGREnvelope();

            // Only a polygon is accepted, after flattening so a 2.5D polygon also passes. Anything
            // else reports an error, returns -1 and leaves the bounds untouched.
            hPolyGeom = GetGeometryRef();
            if (null != hPolyGeom && GlobalFunction.wkbFlatten((int)hPolyGeom.getGeometryType()) == OGRwkbGeometryType.wkbPolygon)
                hPolyGeom.getEnvelope(sEnvelope);
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure,
                          7,
                          "TABRectangle: Missing or Invalid Geometry!");

                return -1;
            }

            // Bounds come from the envelope of the current geometry, not from earlier stored
            // values. Geometry edits therefore show up here.
            m_dXMin = sEnvelope.MinX;
            m_dYMin = sEnvelope.MinY;
            m_dXMax = sEnvelope.MaxX;
            m_dYMax = sEnvelope.MaxY;

            // Integer bounds are refreshed only when a map file is given. Without one they keep
            // their previous values.
            if (poMapFile != null)
            {
                /* Update object's integer members */
                poMapFile.Coordsys2Int(m_dXMin, m_dYMin, ref m_nXMin, ref m_nYMin, false);
                poMapFile.Coordsys2Int(m_dXMax, m_dYMax, ref m_nXMax, ref m_nYMax, false);
            }

            return 0;
        }

        public TABRectangle(OGRFeatureDefn poDefnIn)
            : base(poDefnIn)
        {
            // A new feature starts as a plain rectangle with no corner rounding.
            m_bRoundCorners = false;
            m_dRoundXRadius = m_dRoundYRadius = 0.0;
        }

        public override TABFeatureClass GetFeatureClass()
        {
            return TABFeatureClass.TABFCRectangle;
        }

        /// <summary>
        /// Returns the MapInfo line type (20 or 23) corresponding to the geometry
        /// and symbol settings for this feature
        /// </summary>
        public override int ValidateMapInfoType(TABMAPFile poMapFile)
        {
            OGRGeometry hPolyGeom;

            hPolyGeom = GetGeometryRef();
            if (null != hPolyGeom && GlobalFunction.wkbFlatten((int)hPolyGeom.getGeometryType()) == OGRwkbGeometryType.wkbPolygon)
            {
                // Rounding with a zero radius on either axis is written as a plain RECT. ROUNDRECT
                // needs the flag and both radii non-zero, the same test used when building the
                // ring.
                if (m_bRoundCorners && m_dRoundXRadius != 0.0 && m_dRoundYRadius != 0.0)
                {
                    m_nMapInfoType = MapInfoType.TAB_GEOM_ROUNDRECT;
                }
                else
                {
                    m_nMapInfoType = MapInfoType.TAB_GEOM_RECT;
                }
            }
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure,
                          7,
                          "TABRectangle: Missing or Invalid Geometry!");
                // Missing or non-polygon geometry yields TAB_GEOM_NONE as the returned type.
                m_nMapInfoType = MapInfoType.TAB_GEOM_NONE;
            }

            // Make sure m_nXMin, etc. are uptodate
            UpdateMBR(poMapFile);

            return m_nMapInfoType;
        }

        /// <summary>
        /// Duplicate the TABFeature and all its members. 
        /// </summary>
        /// <param name="poNewDefn">The OGRFeatureDefn that the new feature should inherit from. If set to NULL then 
        /// the current feature defn will be used as-is.</param>
        public override TABFeature CloneTABFeature(OGRFeatureDefn poNewDefn)
        {
            // A null definition falls back to this feature's own definition.
            TABRectangle poNew = new TABRectangle((poNewDefn != null) ? poNewDefn : GetDefnRef());

            CopyTABFeatureBase(poNew);

            /* -------------------------------------------------------------
             *      Get and set the FeatureDefn specific members.
             * ------------------------------------------------------------- */
            /* Copy this object's Pen and Brush info into the new object's Pen and Brush
             * since this class can have both a pen and a brush
             */
            poNew.CsDefaultPen = GetPenDefRef();
            poNew.CsDefaultBrush = GetBrushDefRef();

            // Corner settings are copied so the clone chooses RECT or ROUNDRECT the same way as
            // the original.
            poNew.m_bRoundCorners = m_bRoundCorners;
            poNew.m_dRoundXRadius = m_dRoundXRadius;
            poNew.m_dRoundYRadius = m_dRoundYRadius;

            return poNew;
        }
        /// <summary>
        /// Fill this class members with the contents of the geometry part of the 
        /// passed MAP object and its corresponding coord. block.
        /// </summary>
        public override int ReadGeometryFromMAPFile(TABMAPFile poMapFile,
                                       TABMAPObjHdr poObjHdr,
                                       bool bCoordBlockDataOnly,
                                       ref TABMAPCoordBlock ppoCoordBlock)
        {
            double dXMin = 0.0, dYMin = 0.0, dXMax = 0.0, dYMax = 0.0;

            // Rectangles keep all their data in the object header, so there is nothing to read
            // from a coordinate block.
            if (bCoordBlockDataOnly)
            {
                return 0;
            }

            /*-------------------------------------------------------------
             * Init and fetch data from the object passed in
             *-------------------------------------------------------------*/
            m_nMapInfoType = poObjHdr.m_nType;
            // Both the plain and the compressed (_C) forms are accepted. Any other type fails with
            // -1 before the header is cast.
            if (m_nMapInfoType != MapInfoType.TAB_GEOM_RECT &&
                m_nMapInfoType != MapInfoType.TAB_GEOM_RECT_C &&
                m_nMapInfoType != MapInfoType.TAB_GEOM_ROUNDRECT &&
                m_nMapInfoType != MapInfoType.TAB_GEOM_ROUNDRECT_C)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure,
                          7,
                          "ReadGeometryFromMAPFile(): unsupported geometry type {0} ({1}2.2x)",
                          m_nMapInfoType, m_nMapInfoType);
                return -1;
            }

            // The type check above restricts this cast to the four rectangle types, whose header
            // is read as a rect/ellipse object.
            TABMAPObjRectEllipse poObjRE = (TABMAPObjRectEllipse)poObjHdr;

            if (m_nMapInfoType == MapInfoType.TAB_GEOM_ROUNDRECT ||
                m_nMapInfoType == MapInfoType.TAB_GEOM_ROUNDRECT_C)
            {
                poMapFile.Int2CoordsysDist(poObjRE.m_nCornerWidth,
                                         poObjRE.m_nCornerHeight,
                                         ref m_dRoundXRadius,
                                         ref m_dRoundYRadius);

                // The file stores full corner width and height, so they are halved into radii. For
                // example, a corner width of 10 units gives an X radius of 5.
                m_dRoundXRadius /= 2.0;
                m_dRoundYRadius /= 2.0;
                m_bRoundCorners = true;
            }
            else
            {
                // Plain rectangles clear any rounding left from a previous read.
                m_bRoundCorners = false;
                m_dRoundXRadius = m_dRoundYRadius = 0.0;
            }

            poMapFile.Int2Coordsys(poObjRE.m_nMinX, poObjRE.m_nMinY, ref dXMin, ref dYMin);
            poMapFile.Int2Coordsys(poObjRE.m_nMaxX, poObjRE.m_nMaxY, ref dXMax, ref dYMax);

            // Symbols
            M_nPenDefIndex = poObjRE.m_nPenId;
            // The header holds only table indices. The actual pen and brush are looked up in the
            // map file's tables.
            poMapFile.ReadPenDef(M_nPenDefIndex, CsDefaultPen);

            M_nBrushDefIndex = poObjRE.m_nBrushId;
            poMapFile.ReadBrushDef(M_nBrushDefIndex, CsDefaultBrush);

            // Setting and then reading the MBR back makes the ring vertices use the same precision
            // as the stored bounds.
            SetMBR(dXMin, dYMin, dXMax, dYMax);

            /*-------------------------------------------------------------
             * Read the values back from the MBR so that the coordinates
             * match the stored precision.
             *-------------------------------------------------------------*/
            GetMBR(ref dXMin, ref dYMin, ref dXMax, ref dYMax);

            /*-------------------------------------------------------------
             * Keep the integer MBR of the object header.
             *-------------------------------------------------------------*/
            SetIntMBR(poObjHdr.m_nMinX, poObjHdr.m_nMinY, poObjHdr.m_nMaxX, poObjHdr.m_nMaxY);

            /*-------------------------------------------------------------
             * Create Geometry object and fill with feature points.
             *-------------------------------------------------------------*/
            OGRPolygon poPolygonGeom = new OGRPolygon();
            OGRLinearRing poRingGeom = new OGRLinearRing();

            // Same rounding test as ValidateMapInfoType, so the ring shape matches the type that
            // will be written.
            if (m_bRoundCorners && m_dRoundXRadius != 0.0 && m_dRoundYRadius != 0.0)
            {
                double rx, ry, rxmax, rymax;

                /* First clamp radius to half the width or height, or else
                 * we can get to an unterminated loop which results in a
                 * stack overflow in TABGenerateArc()
                 */
                rxmax = (dXMax - dXMin) / 2.0;
                // Example: a box 10 wide with an X radius of 8 is clamped to 5, so the lower and
                // upper arcs meet at the middle of the edge.
                rx = (m_dRoundXRadius < rxmax) ? m_dRoundXRadius : rxmax;

                rymax = (dYMax - dYMin) / 2.0;
                ry = (m_dRoundYRadius < rymax) ? m_dRoundYRadius : rymax;

                /* We will approximate the corners with 45 degrees arcs
                 * Also takes care of closing the ring
                 */
                MitabUtils.TABGenerateArc(poRingGeom, 45,
                                   dXMin + rx, dYMin + ry, rx, ry,
                                   Math.PI, 1.5 * Math.PI);
                // The corners are visited counter-clockwise: lower-left (π to 1.5π), lower-right,
                // upper-right, upper-left. Each arc ends where the straight edge to the next one
                // starts. Changing this order or the angle ranges scrambles the ring.
                MitabUtils.TABGenerateArc(poRingGeom, 45,
                                   dXMax - rx, dYMin + ry, rx, ry,
                                   1.5 * Math.PI, 2.0 * Math.PI);
                MitabUtils.TABGenerateArc(poRingGeom, 45,
                                   dXMax - rx, dYMax - ry, rx, ry,
                                   0.0, 0.5 * Math.PI);
                MitabUtils.TABGenerateArc(poRingGeom, 45,
                                   dXMin + rx, dYMax - ry, rx, ry,
                                   0.5 * Math.PI, Math.PI);

                // Appends the first point again if the last one differs, so the ring is closed.
                MitabUtils.TABCloseRing(poRingGeom);
            }
            else
            {
                /*-------------------------------------------------------------
                 * Add extra points to this LinearRing
                 *-------------------------------------------------------------*/
                poRingGeom.addPoint(dXMin, dYMin);
                // Corners go counter-clockwise from the lower-left. The fifth point repeats the
                // first to close the ring.
                poRingGeom.addPoint(dXMax, dYMin);
                poRingGeom.addPoint(dXMax, dYMax);
                poRingGeom.addPoint(dXMin, dYMax);

                /* close polygon */
                poRingGeom.addPoint(dXMin, dYMin);
            }
            /*-------------------------------------------------------------
             * Build Polygon and return
             *-------------------------------------------------------------*/
            poPolygonGeom.addRingDirectly(poRingGeom);
            // The polygon takes the ring, and the feature takes the polygon; neither is copied.
            SetGeometryDirectly(poPolygonGeom);

            return 0;
        }

        /// <summary>
        /// Write feature geometry to the .MAP and .DAT files.
        /// 
        /// This method is used internally to write a feature geometry information
        /// to the .MAP and .DAT file that this feature's parent dataset has
        /// open.
        /// 
        /// The feature geometry will be written at the current position of the
        /// .MAP object block... it is the responsibility of the calling function
        /// to set it to the correct position before calling WriteGeometryToMAPFile()
        /// 
        /// </summary>
        public override int WriteGeometryToMAPFile(TABMAPFile poMapFile,
                                      TABMAPObjHdr poObjHdr,
                                      bool bCoordBlockDataOnly,
                                      ref TABMAPCoordBlock ppoCoordBlock)
        {
            /*-------------------------------------------------------------
             * Nothing to write when only coord block data is requested
             *-------------------------------------------------------------*/
            if (bCoordBlockDataOnly)
                return 0;

            /*-------------------------------------------------------------
             * Write the object data, starting with the object header and
             * coordinate block pointer.
             *-------------------------------------------------------------*/
            if (m_nMapInfoType != poObjHdr.m_nType)
                CPLErrorClass._CPLAssert("m_nMapInfoType == poObjHdr.m_nType", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());

            // This must run before the header is filled. It refreshes m_nXMin etc. from the
            // current geometry, and it fails with -1 when the geometry is not a polygon.
            if (UpdateMBR(poMapFile) != 0)
                return -1;                      /*Call CPLError() */

            TABMAPObjRectEllipse poObjRE = (TABMAPObjRectEllipse)poObjHdr;

            if (m_nMapInfoType == MapInfoType.TAB_GEOM_ROUNDRECT ||
                m_nMapInfoType == MapInfoType.TAB_GEOM_ROUNDRECT_C)
            {
                // This is the inverse of the read: radii are doubled back to corner width and
                // height. A radius of 5 is stored as 10.
                poMapFile.Coordsys2IntDist(m_dRoundXRadius * 2.0, m_dRoundYRadius * 2.0,
                                         ref poObjRE.m_nCornerWidth, ref poObjRE.m_nCornerHeight);
            }
            else
            {
                // A plain rectangle always stores a zero corner size.
                poObjRE.m_nCornerWidth = poObjRE.m_nCornerHeight = 0;
            }

            poObjRE.m_nMinX = m_nXMin;
            poObjRE.m_nMinY = m_nYMin;
            poObjRE.m_nMaxX = m_nXMax;
            poObjRE.m_nMaxY = m_nYMax;

            /*-------------------------------------------------------------
             * Symbol... Only Pen and Brush for this feature.
             *-------------------------------------------------------------*/
            M_nPenDefIndex = poMapFile.WritePenDef(CsDefaultPen);
            poObjRE.m_nPenId = (byte)M_nPenDefIndex;

            M_nBrushDefIndex = poMapFile.WriteBrushDef(CsDefaultBrush);
            poObjRE.m_nBrushId = (byte)M_nBrushDefIndex;

            // The Write*() calls report failure through the CPL error state, so that state is
            // checked once after all of them.
            if (CPLErrorClass.CPLGetLastErrorNo() != 0)
                return -1;          /* Problem in Write*() functions. */

            return 0;
        }
        #region MIF related

        /// <summary>
        /// Fill this class members with the contents of the geometry part of the 
        /// passed .MIF line
        /// 
        /// Returns 0 on success, -1 on error.
        /// </summary>
        public override int ReadGeometryFromMIFFile(MIDDATAFile fp)
        {
            string szLine;
            List<string> papszToken = null;

            // The last line is the one holding the Rect/Roundrect keyword. Token 0 is the keyword
            // and tokens 1 to 4 are xmin ymin xmax ymax. Fewer than 5 tokens returns -1.
            papszToken = CPLString.CSLTokenizeString2(fp.GetLastLine(), " \t" /* oDelim */, CSLT_HONOURSTRINGS);
            if (CPLString.CSLCount(papszToken) < 5)
            {
                papszToken.Clear();
                papszToken = null;
                return -1;
            }

            /*		Rect		*/
            /* xmin ymin xmax ymax */
            double dXMin, dYMin, dXMax, dYMax;

            // Values are parsed as double before the file's X/Y transform is applied.
            dXMin = fp.GetXTrans(Convert.ToDouble((papszToken[1]), System.Globalization.CultureInfo.InvariantCulture));
            dYMin = fp.GetYTrans(Convert.ToDouble((papszToken[2]), System.Globalization.CultureInfo.InvariantCulture));
            dXMax = fp.GetXTrans(Convert.ToDouble((papszToken[3]), System.Globalization.CultureInfo.InvariantCulture));
            dYMax = fp.GetYTrans(Convert.ToDouble((papszToken[4]), System.Globalization.CultureInfo.InvariantCulture));

            SetMBR(dXMin, dYMin, dXMax, dYMax);
            /*-------------------------------------------------------------
            * Read the values back from the MBR so that the coordinates
            * match the stored precision.
            *-------------------------------------------------------------*/
            GetMBR(ref dXMin, ref dYMin, ref dXMax, ref dYMax);

            m_bRoundCorners = false;
            m_dRoundXRadius = 0.0;
            m_dRoundYRadius = 0.0;
            // Only the first 9 characters are compared, so any keyword starting with ROUNDRECT
            // selects rounded corners.
            if (GlobalFunction.EQUALN(papszToken[0], "ROUNDRECT", 9))
            {
                m_bRoundCorners = true;

                if (CPLString.CSLCount(papszToken) == 6)
                {
                    // One diameter on the same line sets both radii. For example, "Roundrect 0 0
                    // 10 10 4" gives radii of 2.
                    m_dRoundYRadius = m_dRoundXRadius = (double)Convert.ToSingle((papszToken[5]), System.Globalization.CultureInfo.InvariantCulture) / 2.0;
                }
                else
                {
                    /* Old style .mif/.mid files use 1 extra line for corner width/height
                     */
                    papszToken.Clear();
                    papszToken = null;
                    // The corner value is the second token of the next line. A line with exactly
                    // one token leaves both radii at zero, which gives a square-cornered ring
                    // below.
                    papszToken = CPLString.CSLTokenizeString2(fp.GetLine(), " \t" /*oDelim */, CSLT_HONOURSTRINGS);
                    if (CPLString.CSLCount(papszToken) != 1)
                    {
                        m_dRoundYRadius = m_dRoundXRadius = (double)Convert.ToSingle((papszToken[1]), System.Globalization.CultureInfo.InvariantCulture) / 2.0;
                    }
                }
            }
            papszToken.Clear();
            papszToken = null;
            /*-------------------------------------------------------------
             * Create Geometry object and fill with feature points.
             *-------------------------------------------------------------*/
            OGRPolygon poPolygonGeom = new OGRPolygon();
            OGRLinearRing poRingGeom = new OGRLinearRing();

            // Same rounding test and clamping as the binary reader, so both formats give the same
            // ring for the same values.
            if (m_bRoundCorners && m_dRoundXRadius != 0.0 && m_dRoundYRadius != 0.0)
            {
                double rx, ry;

                /* First clamp radius to half the width or height, or else
                 * we can get to an unterminated loop which results in a
                 * stack overflow in TABGenerateArc()
                 */
                rx = (m_dRoundXRadius < (dXMax - dXMin) / 2.0) ? m_dRoundXRadius : (dXMax - dXMin) / 2.0;
                ry = (m_dRoundYRadius < (dYMax - dYMin) / 2.0) ? m_dRoundYRadius : (dYMax - dYMin) / 2.0;
                /* We will approximate the corners with 45 degrees arcs
                 * Also takes care of closing the ring
                 */
                MitabUtils.TABGenerateArc(poRingGeom, 45,
                                   dXMin + rx, dYMin + ry, rx, ry,
                                   Math.PI, 1.5 * Math.PI);
                MitabUtils.TABGenerateArc(poRingGeom, 45,
                                   dXMax - rx, dYMin + ry, rx, ry,
                                   1.5 * Math.PI, 2.0 * Math.PI);
                MitabUtils.TABGenerateArc(poRingGeom, 45,
                                   dXMax - rx, dYMax - ry, rx, ry,
                                   0.0, 0.5 * Math.PI);
                MitabUtils.TABGenerateArc(poRingGeom, 45,
                                   dXMin + rx, dYMax - ry, rx, ry,
                                   0.5 * Math.PI, Math.PI);

                MitabUtils.TABCloseRing(poRingGeom);
            }
            else
            {
                /*-------------------------------------------------------------
                 * Add extra points to this LinearRing
                 *-------------------------------------------------------------*/
                poRingGeom.addPoint(dXMin, dYMin);
                poRingGeom.addPoint(dXMax, dYMin);
                poRingGeom.addPoint(dXMax, dYMax);
                poRingGeom.addPoint(dXMin, dYMax);

                /* close polygon */
                poRingGeom.addPoint(dXMin, dYMin);
            }

            /*-------------------------------------------------------------
             * Build Polygon and return
             *-------------------------------------------------------------*/
            poPolygonGeom.addRingDirectly(poRingGeom);
            SetGeometryDirectly(poPolygonGeom);


            // Lines after the geometry are scanned for Pen and Brush clauses until end of file or
            // until the line that starts the next feature.
            while ((szLine = fp.GetLine()) != null &&
                  !fp.IsValidFeature(szLine))
            {
                // Splitting on parentheses, spaces and commas turns "Pen (1,2,0)" into the four
                // tokens Pen, 1, 2, 0.
                papszToken = CPLString.CSLTokenizeStringComplex(szLine, "() ," /*pszDelimiters*/,
                                                     true /*bHonourStrings*/,
                                                     false/*bAllowEmptyTokens*/);

                if (CPLString.CSLCount(papszToken) > 1)
                {
                    if (GlobalFunction.EQUALN(papszToken[0], "PEN", 3))
                    {
                        // A Pen clause needs exactly width, pattern and color. Any other count is
                        // ignored.
                        if (CPLString.CSLCount(papszToken) == 4)
                        {
                            SetPenWidthMIF(Convert.ToInt32((papszToken[1])));
                            SetPenPattern((byte)Convert.ToInt32((papszToken[2])));
                            SetPenColor(Convert.ToInt32((papszToken[3])));
                        }
                    }
                    else if (GlobalFunction.EQUALN(papszToken[0], "BRUSH", 5))
                    {
                        if (CPLString.CSLCount(papszToken) >= 3)
                        {
                            // Brush tokens are pattern, then foreground color, then an optional
                            // background color as the fourth token.
                            SetBrushFGColor(Convert.ToInt32((papszToken[2])));
                            SetBrushPattern((byte)Convert.ToInt32((papszToken[1])));

                            if (CPLString.CSLCount(papszToken) == 4)
                                SetBrushBGColor(Convert.ToInt32((papszToken[3])));
                            else
                                SetBrushTransparent(1);

                        }
                    }
                }

                papszToken.Clear();
                papszToken = null;
            }

            return 0;
        }

        /// <summary>
        /// Write feature geometry to a .MIF file.
        /// </summary>
        public override int WriteGeometryToMIFFile(MIDDATAFile fp)
        {
            OGRGeometry hPolyGeom;
            OGREnvelope sEnvelope = new OGREnvelope();

            hPolyGeom = GetGeometryRef();
            OGRPolygon poPolygon;

            if (null != hPolyGeom && GlobalFunction.wkbFlatten((int)hPolyGeom.getGeometryType()) == OGRwkbGeometryType.wkbPolygon)
                poPolygon = (OGRPolygon)hPolyGeom;
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure,
                          7,
                          "TABRectangle: Missing or Invalid Geometry!");
                return -1;
            }
            poPolygon.getEnvelope(sEnvelope);

            // Only the X diameter is written. Reading it back sets both radii from that one value,
            // so a different Y radius does not survive.
            if (m_bRoundCorners)
                fp.WriteLine("Roundrect %.15g %.15g %.15g %.15g %.15g\n",
                         sEnvelope.MinX, sEnvelope.MinY,
                         sEnvelope.MaxX, sEnvelope.MaxY,
                         m_dRoundXRadius * 2.0);
            else
                fp.WriteLine("Rect %.15g %.15g %.15g %.15g\n",
                         sEnvelope.MinX, sEnvelope.MinY,
                         sEnvelope.MaxX, sEnvelope.MaxY);

            /*-------------------------------------------------------------
             * Write Pen and Brush clauses... making sure there's a space
             * between them and prefixing each clause with 4 spaces.
             *-------------------------------------------------------------*/
            if (GetPenPattern() != 0)
            {
                // A zero pen pattern leaves out the Pen clause entirely. The same applies to the
                // brush below.
                fp.WriteLine("    Pen (%d,%d,%d)\n",
                         GetPenWidthMIF(),
                         GetPenPattern(),
                         GetPenColor());
            }

            if (GetBrushPattern() != 0)
            {
                // The background color is written only when the brush is not transparent.
                // Otherwise the two-value Brush form is used, matching the 3-token case on read.
                if (GetBrushTransparent() == 0)
                {
                    fp.WriteLine("    Brush (%d,%d,%d)\n",
                            GetBrushPattern(),
                            GetBrushFGColor(),
                            GetBrushBGColor());
                }
                else
                {
                    fp.WriteLine("    Brush (%d,%d)\n",
                             GetBrushPattern(),
                             GetBrushFGColor());
                }
            }

            return 0;
        }
        /// <summary>
        /// Generate a string that could be stored as feature style string in a
        /// MID file ie. a Brush and Pen Map Info Style string.
        /// 
        /// Override TABFeature.GetStyleString() to use inline style instead
        /// of the separate Brush and Pen clauses.
        /// </summary>
        public override string GetStyleString()
        {
            // Built on the first call and then cached. The brush part comes first, followed by the
            // pen part, separated by a semicolon.
            if (m_pszStyleString == null)
            {
                string pszPenStyle = GetPenStyleString();
                string pszBrushStyle = GetBrushStyleString();

                m_pszStyleString = CPLString.CPLSPrintf("{0};{1}", pszBrushStyle, pszPenStyle);
            }
            return m_pszStyleString;
        }

        /// <summary>
        /// Create a text dump of the feature geometry and symbols.
        /// </summary>
        public override void DumpMIF(Stream fsOut)
        {
            /*-------------------------------------------------------------
             * Dump geometry
             *-------------------------------------------------------------*/
            OGRGeometry hPolyGeom;
            OGRPolygon poPolygon = null;
            int iRing, numPoints, i;
            StreamWriter fp;
            if (fsOut == null)
            {
                // With no stream given, the dump goes to standard output.
                fp = new StreamWriter(Console.OpenStandardOutput());
            }
            else
            {
                fp = new StreamWriter(fsOut);
            }
            double dXMin = 0.0, dYMin = 0.0, dXMax = 0.0, dYMax = 0.0;

            // The header line shows the stored bounds, not a fresh envelope of the geometry.
            GetMBR(ref dXMin, ref dYMin, ref dXMax, ref dYMax);

            if (m_bRoundCorners)
                fp.Write("(ROUNDRECT {0,15} {1,15} {2,15} {3,15}    {4,15} {5,15})\n",
                                  dXMin, dYMin, dXMax, dYMax, m_dRoundXRadius, m_dRoundYRadius);
            else
                fp.Write("(RECT {0,15} {1,15} {2,15} {3,15})\n",
                                    dXMin, dYMin, dXMax, dYMax);

            hPolyGeom = GetGeometryRef();
            if (null != hPolyGeom && GlobalFunction.wkbFlatten((int)hPolyGeom.getGeometryType()) == OGRwkbGeometryType.wkbPolygon)
            {
                poPolygon = (OGRPolygon)hPolyGeom;

                int numRings;

                numRings = poPolygon.getNumInteriorRings();

                // The count includes the exterior ring as well as the interior rings.
                fp.Write("REGION {0}\n", numRings + 1);

                OGRGeometry hRingGeom;

                // Index -1 stands for the exterior ring, so it is printed first, followed by each
                // interior ring in order.
                for (iRing = -1; iRing < numRings; iRing++)
                {
                    if (iRing == -1)
                        hRingGeom = poPolygon.getExteriorRing();
                    else
                        hRingGeom = poPolygon.getInteriorRing(iRing);

                    OGRLinearRing poRing = (OGRLinearRing)hRingGeom;

                    if (poRing == null)
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure,
                                  7,
                                  "TABRectangle: Object Geometry contains NULL rings!");
                        return;
                    }

                    numPoints = poRing.getNumPoints();

                    fp.Write(" {0}\n", numPoints);
                    for (i = 0; i < numPoints; i++)
                        fp.Write("{0,15} {1,15} \n",
                                        poRing.getX(i), poRing.getY(i));
                }
            }
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure,
                          7,
                          "TABRectangle: Missing or Invalid Geometry!");

                return;
            }

            /*-------------------------------------------------------------
             * Dump the pen and brush definitions
             *-------------------------------------------------------------*/
            DumpPenDef(null);
            DumpBrushDef(null);

            // Flushing the StreamWriter leaves the stream it wraps open, so a caller can keep
            // writing to it.
            fp.Flush();

            return;
        }

        #endregion
    }
}
