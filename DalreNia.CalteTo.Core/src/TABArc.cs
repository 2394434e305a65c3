/*
 * Holds a MapInfo arc feature and converts it between the .MAP binary object, MIF text and an OGR
 * line string. Both read paths fill the centre, radii and angles and then store GenerateArc's line
 * string as the geometry. Both write paths work from those fields, not from the geometry.
 * ValidateMapInfoType sets the object type and calls UpdateMBR, which fills the double and integer
 * MBR that WriteGeometryToMAPFile copies into the object header. Validation therefore has to run
 * before a .MAP write. The .MAP file keeps angles in tenths of a degree.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// An arc of an ellipse: the centre, the X and Y radii and the start and end angles in degrees
    /// (counter-clockwise from east). The OGR geometry is the arc as a line string of 2 degree
    /// steps; a caller may also give only the centre as a point, the arc fields then define it.
    /// </summary>
    internal class TABArc : TABPenFeature
    {
        /// <summary>
        /// The setters normalize these angles, but both read paths assign them directly without
        /// normalizing.
        /// </summary>
        private double m_dStartAngle;
        private double m_dEndAngle;

        public double m_dCenterX;
        public double m_dCenterY;
        public double m_dXRadius;
        public double m_dYRadius;

        public TABArc(OGRFeatureDefn poDefnIn)
            : base(poDefnIn)
        {
            m_dStartAngle = m_dEndAngle = 0.0;
            m_dCenterX = m_dCenterY = m_dXRadius = m_dYRadius = 0.0;
        }

        public override TABFeatureClass GetFeatureClass()
        {
            return TABFeatureClass.TABFCArc;
        }

        public override TABFeature CloneTABFeature(OGRFeatureDefn poNewDefn)
        {
            // A null poNewDefn makes the clone use this feature's own definition.
            TABArc poNew = new TABArc(poNewDefn != null ? poNewDefn : GetDefnRef());

            CopyTABFeatureBase(poNew);

            // The pen comes from GetPenDefRef; the arc fields are copied value by value.
            poNew.CsDefaultPen = GetPenDefRef();
            poNew.m_dStartAngle = m_dStartAngle;
            poNew.m_dEndAngle = m_dEndAngle;
            poNew.m_dCenterX = m_dCenterX;
            poNew.m_dCenterY = m_dCenterY;
            poNew.m_dXRadius = m_dXRadius;
            poNew.m_dYRadius = m_dYRadius;

            return poNew;
        }

        /// <summary>
        /// Angles are kept in 0..360: 450 becomes 90 and -90 becomes 270.
        /// </summary>
        public void SetStartAngle(double dAngle)
        {
            m_dStartAngle = NormalizeAngle(dAngle);
        }

        public void SetEndAngle(double dAngle)
        {
            m_dEndAngle = NormalizeAngle(dAngle);
        }

        /// <summary>
        /// 360 itself is left as 360, so results fall in 0..360 inclusive; -720 becomes 0.
        /// </summary>
        private static double NormalizeAngle(double dAngle)
        {
            while (dAngle < 0.0) dAngle += 360.0;
            while (dAngle > 360.0) dAngle -= 360.0;
            return dAngle;
        }

        /// <summary>
        /// The arc as a line string with a vertex every 2 degrees (at least 2).
        /// </summary>
        private OGRLineString GenerateArc()
        {
            // One vertex per 2 degrees of sweep, truncated, plus one. When the end is below the
            // start the arc crosses 0 degrees: start 350 and end 10 give (370 - 350) / 2 + 1 = 11
            // points. Start 0 and end 90 give 46.
            int numPts;
            if (m_dEndAngle < m_dStartAngle)
                numPts = (int)Math.Abs(((m_dEndAngle + 360.0) - m_dStartAngle) / 2.0) + 1;
            else
                numPts = (int)Math.Abs((m_dEndAngle - m_dStartAngle) / 2.0) + 1;
            // Equal angles give 1, which is raised to 2 so the line string is still valid.
            numPts = Math.Max(2, numPts);

            OGRLineString poLine = new OGRLineString();
            MitabUtils.TABGenerateArc(poLine, numPts, m_dCenterX, m_dCenterY, m_dXRadius, m_dYRadius,
                                      m_dStartAngle * PI / 180.0, m_dEndAngle * PI / 180.0);
            return poLine;
        }

        /// <summary>
        /// The MBR is that of the arc line; when the geometry is only the centre point the arc is
        /// generated from the arc fields to find it.
        /// </summary>
        public override int UpdateMBR(TABMAPFile poMapFile)
        {
            OGREnvelope sEnvelope = new OGREnvelope();
            OGRGeometry poGeom = GetGeometryRef();

            if (poGeom != null && wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbLineString)
            {
                // A line string geometry already is the arc, so its own envelope is used.
                poGeom.getEnvelope(sEnvelope);
            }
            else if (poGeom != null && wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPoint)
            {
                // A point geometry carries only the centre, so the arc is rebuilt from the fields
                // just to measure it.
                GenerateArc().getEnvelope(sEnvelope);
            }
            else
            {
                // Any other or missing geometry returns -1 and leaves the stored MBR unchanged.
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "TABArc: Missing or Invalid Geometry!");
                return -1;
            }

            m_dXMin = sEnvelope.MinX;
            m_dYMin = sEnvelope.MinY;
            m_dXMax = sEnvelope.MaxX;
            m_dYMax = sEnvelope.MaxY;

            if (poMapFile != null)
            {
                // The integer MBR is filled only when a map file is given to convert the
                // coordinates.
                poMapFile.Coordsys2Int(m_dXMin, m_dYMin, ref m_nXMin, ref m_nYMin);
                poMapFile.Coordsys2Int(m_dXMax, m_dYMax, ref m_nXMax, ref m_nYMax);
            }

            return 0;
        }

        /// <summary>
        /// Arcs are always written with uncompressed coordinates.
        /// </summary>
        public override int ValidateMapInfoType(TABMAPFile poMapFile)
        {
            OGRGeometry poGeom = GetGeometryRef();
            if (poGeom != null &&
                (wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbLineString ||
                 wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPoint))
            {
                m_nMapInfoType = TAB_GEOM_ARC;
            }
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "TABArc: Missing or Invalid Geometry!");
                m_nMapInfoType = TAB_GEOM_NONE;
            }

            // UpdateMBR runs even after a failure and its result is ignored; callers see
            // TAB_GEOM_NONE in that case.
            UpdateMBR(poMapFile);
            return m_nMapInfoType;
        }

        /// <summary>
        /// Reads the ellipse MBR, the arc MBR and the angles. In the west quadrants the angles are
        /// stored end first and mirrored about the Y axis; in the south quadrants they run
        /// clockwise.
        /// </summary>
        public override int ReadGeometryFromMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
            double dXMin = 0, dYMin = 0, dXMax = 0, dYMax = 0;

            m_nMapInfoType = poObjHdr.m_nType;
            // Both accepted type codes are read through the same TABMAPObjArc fields.
            if (m_nMapInfoType != TAB_GEOM_ARC && m_nMapInfoType != TAB_GEOM_ARC_C)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "ReadGeometryFromMAPFile(): unsupported geometry type {0} (0x{0:x2})", m_nMapInfoType);
                return -1;
            }

            TABMAPObjArc poArcHdr = (TABMAPObjArc)poObjHdr;
            int nQuadrant = poMapFile.GetHeaderBlock().m_nCoordOriginQuadrant;

            // In quadrants 2 and 4 exactly one axis is flipped, which turns the stored direction
            // around, so start and end are swapped to keep the arc counter-clockwise.
            if (nQuadrant == 2 || nQuadrant == 4)
            {
                m_dStartAngle = poArcHdr.m_nEndAngle / 10.0;
                m_dEndAngle = poArcHdr.m_nStartAngle / 10.0;
            }
            else
            {
                m_dStartAngle = poArcHdr.m_nStartAngle / 10.0;
                m_dEndAngle = poArcHdr.m_nEndAngle / 10.0;
            }

            if (nQuadrant == 2 || nQuadrant == 3)
            {
                // Mirrors about the Y axis and keeps the result in 0..360: 30 becomes 150 and 200
                // becomes 340. For quadrant 2, stored 30..60 is swapped to 60..30 and becomes
                // 120..150.
                m_dStartAngle = (m_dStartAngle <= 180.0) ? (180.0 - m_dStartAngle) : (540.0 - m_dStartAngle);
                m_dEndAngle = (m_dEndAngle <= 180.0) ? (180.0 - m_dEndAngle) : (540.0 - m_dEndAngle);
            }

            if (nQuadrant == 3 || nQuadrant == 4)
            {
                // Mirrors about the X axis. Quadrant 3 has no swap, and 180-θ followed by 360-that
                // gives 180+θ, so 30 becomes 210. An angle of 0 becomes 360.
                m_dStartAngle = 360.0 - m_dStartAngle;
                m_dEndAngle = 360.0 - m_dEndAngle;
            }

            // The first pair of corners is the whole ellipse's box. Centre and radii come from it,
            // and Math.Abs keeps the radii positive if the corners come reversed.
            poMapFile.Int2Coordsys(poArcHdr.m_nArcEllipseMinX, poArcHdr.m_nArcEllipseMinY, ref dXMin, ref dYMin);
            poMapFile.Int2Coordsys(poArcHdr.m_nArcEllipseMaxX, poArcHdr.m_nArcEllipseMaxY, ref dXMax, ref dYMax);

            m_dCenterX = (dXMin + dXMax) / 2.0;
            m_dCenterY = (dYMin + dYMax) / 2.0;
            m_dXRadius = Math.Abs((dXMax - dXMin) / 2.0);
            m_dYRadius = Math.Abs((dYMax - dYMin) / 2.0);

            // The second pair is the arc's own box, stored as the feature MBR as read rather than
            // recomputed from the generated line.
            poMapFile.Int2Coordsys(poArcHdr.m_nMinX, poArcHdr.m_nMinY, ref dXMin, ref dYMin);
            poMapFile.Int2Coordsys(poArcHdr.m_nMaxX, poArcHdr.m_nMaxY, ref dXMax, ref dYMax);
            SetMBR(dXMin, dYMin, dXMax, dYMax);
            SetIntMBR(poObjHdr.m_nMinX, poObjHdr.m_nMinY, poObjHdr.m_nMaxX, poObjHdr.m_nMaxY);

            if (!bCoordBlockDataOnly)
            {
                // The pen is read only for a full read, not for coordinate-block-only reads.
                M_nPenDefIndex = poArcHdr.m_nPenId;
                poMapFile.ReadPenDef(M_nPenDefIndex, CsDefaultPen);
            }

            SetGeometryDirectly(GenerateArc());
            return 0;
        }

        /// <summary>
        /// Files are written in the north-east quadrant, so the angles are stored as they are.
        /// </summary>
        public override int WriteGeometryToMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
            // A type mismatch only asserts, and writing carries on.
            if (m_nMapInfoType != poObjHdr.m_nType)
            {
                CPLErrorClass._CPLAssert("m_nMapInfoType == poObjHdr.m_nType", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }

            TABMAPObjArc poArcHdr = (TABMAPObjArc)poObjHdr;

            // Degrees are stored as tenths, the reverse of the division by 10.0 on reading.
            poArcHdr.m_nStartAngle = ROUND_INT(m_dStartAngle * 10.0);
            poArcHdr.m_nEndAngle = ROUND_INT(m_dEndAngle * 10.0);

            // The ellipse box is rebuilt from centre and radii, not taken from the geometry.
            poMapFile.Coordsys2Int(m_dCenterX - m_dXRadius, m_dCenterY - m_dYRadius,
                                   ref poArcHdr.m_nArcEllipseMinX, ref poArcHdr.m_nArcEllipseMinY);
            poMapFile.Coordsys2Int(m_dCenterX + m_dXRadius, m_dCenterY + m_dYRadius,
                                   ref poArcHdr.m_nArcEllipseMaxX, ref poArcHdr.m_nArcEllipseMaxY);

            // These integer bounds are the ones UpdateMBR set.
            poArcHdr.m_nMinX = m_nXMin;
            poArcHdr.m_nMinY = m_nYMin;
            poArcHdr.m_nMaxX = m_nXMax;
            poArcHdr.m_nMaxY = m_nYMax;

            if (!bCoordBlockDataOnly)
            {
                M_nPenDefIndex = poMapFile.WritePenDef(CsDefaultPen);
                // The pen index is stored as a single byte in the header.
                poArcHdr.m_nPenId = (byte)M_nPenDefIndex;
            }

            // A failure already recorded as the last CPL error from an earlier call also makes
            // this return -1.
            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;

            return 0;
        }

        /// <summary>
        /// Reads "ARC x1 y1 x2 y2" (the ellipse MBR) followed by the angles, on the same line or
        /// the next one, then the PEN clause.
        /// </summary>
        public override int ReadGeometryFromMIFFile(MIDDATAFile fp)
        {
            double dXMin, dYMin, dXMax, dYMax;
            // Token 0 is the keyword; tokens 1 to 4 are the two ellipse corners.
            List<string> papszToken = CPLString.CSLTokenizeString2(fp.GetLastLine(), " \t", (int)CSLT.CSLT_HONOURSTRINGS);

            if (papszToken.Count == 5 || papszToken.Count == 7)
            {
                // X and Y values pass through GetXTrans and GetYTrans, and the radii use Math.Abs,
                // so either corner order gives the same arc.
                dXMin = fp.GetXTrans(TABPolyline.ParseDouble(papszToken[1]));
                dXMax = fp.GetXTrans(TABPolyline.ParseDouble(papszToken[3]));
                dYMin = fp.GetYTrans(TABPolyline.ParseDouble(papszToken[2]));
                dYMax = fp.GetYTrans(TABPolyline.ParseDouble(papszToken[4]));

                if (papszToken.Count == 5)
                {
                    string pszLine = fp.GetLine();
                    papszToken = pszLine == null ? new List<string>() :
                        CPLString.CSLTokenizeString2(pszLine, " \t", (int)CSLT.CSLT_HONOURSTRINGS);
                    // A missing next line or a line without exactly two tokens fails before any
                    // field is changed.
                    if (papszToken.Count != 2)
                        return -1;
                    // MIF angles are kept as written, without normalizing.
                    m_dStartAngle = TABPolyline.ParseDouble(papszToken[0]);
                    m_dEndAngle = TABPolyline.ParseDouble(papszToken[1]);
                }
                else
                {
                    m_dStartAngle = TABPolyline.ParseDouble(papszToken[5]);
                    m_dEndAngle = TABPolyline.ParseDouble(papszToken[6]);
                }
            }
            else
            {
                return -1;
            }

            m_dCenterX = (dXMin + dXMax) / 2.0;
            m_dCenterY = (dYMin + dYMax) / 2.0;
            m_dXRadius = Math.Abs((dXMax - dXMin) / 2.0);
            m_dYRadius = Math.Abs((dYMax - dYMin) / 2.0);

            OGRLineString poLine = GenerateArc();
            SetGeometryDirectly(poLine);

            OGREnvelope sEnvelope = new OGREnvelope();
            poLine.getEnvelope(sEnvelope);
            // Unlike the .MAP read, the MBR here is measured from the generated arc.
            SetMBR(sEnvelope.MinX, sEnvelope.MinY, sEnvelope.MaxX, sEnvelope.MaxY);

            // Reads the clauses after the geometry lines, such as the pen.
            ReadMIFClauses(fp);
            return 0;
        }

        public override int WriteGeometryToMIFFile(MIDDATAFile fp)
        {
            // The ellipse box is written from centre and radii, followed by the two angles on
            // their own line.
            fp.WriteLine("Arc %.15g %.15g %.15g %.15g\n",
                         m_dCenterX - m_dXRadius, m_dCenterY - m_dYRadius,
                         m_dCenterX + m_dXRadius, m_dCenterY + m_dYRadius);
            fp.WriteLine("  %.15g %.15g\n", m_dStartAngle, m_dEndAngle);

            // The Pen clause is left out when the pen pattern is 0.
            if (GetPenPattern() != 0)
                fp.WriteLine("    Pen (%d,%d,%d)\n", GetPenWidthMIF(), GetPenPattern(), GetPenColor());

            return 0;
        }

        public override string GetStyleString()
        {
            // The pen style string is built once and then served from m_pszStyleString on later
            // calls.
            if (m_pszStyleString == null)
                m_pszStyleString = GetPenStyleString();
            return m_pszStyleString;
        }

        public override void DumpMIF(Stream fsOut)
        {
            // A null fsOut writes to standard output; the angles are cut to whole degrees in this
            // dump.
            StreamWriter fp = new StreamWriter(fsOut ?? Console.OpenStandardOutput());
            fp.Write("(ARC {0} {1} {2} {3}   {4} {5})\n",
                     m_dCenterX - m_dXRadius, m_dCenterY - m_dYRadius,
                     m_dCenterX + m_dXRadius, m_dCenterY + m_dYRadius,
                     (int)m_dStartAngle, (int)m_dEndAngle);
            fp.Flush();
        }
    }
}
