/*
 * Reads and writes an ellipse feature both in the binary map file and in the MIF text form, with
 * the centre and radii as its working state. Reading from either source turns a bounding rectangle
 * into a centre and radii, sets the MBR, and then replaces the geometry with the closed 180-step
 * polygon built by GenerateEllipse. Writing does the reverse and rebuilds the rectangle from the
 * centre and radii. The map-file writer derives the centre and radii from the feature MBR when
 * both radii are zero, so that MBR must already be set. Pen and brush definitions are read and
 * written with the geometry unless only coordinate-block data is requested.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// An ellipse given by its centre and X and Y radii, drawn with a pen and filled with a brush
    /// like a region. The OGR geometry is a polygon of 180 vertices around the ellipse; a caller
    /// may also give a polygon whose MBR defines the ellipse, or only the centre as a point.
    /// </summary>
    internal class TABEllipse : TABRegion
    {
        /// <summary>
        /// The centre and radii are in coordinate-system units. Readers set them from a rectangle,
        /// and the writers turn them back into one.
        /// </summary>
        public double m_dCenterX;
        public double m_dCenterY;
        public double m_dXRadius;
        public double m_dYRadius;

        public TABEllipse(OGRFeatureDefn poDefnIn)
            : base(poDefnIn)
        {
            // All four start at zero, so WriteGeometryToMAPFile derives them from the MBR unless a
            // reader or a caller has set them.
            m_dCenterX = m_dCenterY = m_dXRadius = m_dYRadius = 0.0;
        }

        public override TABFeatureClass GetFeatureClass()
        {
            return TABFeatureClass.TABFCEllipse;
        }

        public override TABFeature CloneTABFeature(OGRFeatureDefn poNewDefn)
        {
            // The clone takes the new feature definition when one is given and the current one
            // otherwise.
            TABEllipse poNew = new TABEllipse(poNewDefn != null ? poNewDefn : GetDefnRef());

            CopyTABFeatureBase(poNew);

            poNew.CsDefaultPen = GetPenDefRef();
            poNew.CsDefaultBrush = GetBrushDefRef();
            poNew.m_dCenterX = m_dCenterX;
            poNew.m_dCenterY = m_dCenterY;
            poNew.m_dXRadius = m_dXRadius;
            poNew.m_dYRadius = m_dYRadius;

            return poNew;
        }

        /// <summary>
        /// The polygon of an ellipse: 180 steps around it, closed.
        /// </summary>
        private OGRPolygon GenerateEllipse()
        {
            OGRPolygon poPolygon = new OGRPolygon();
            OGRLinearRing poRing = new OGRLinearRing();
            // Generates 180 steps from angle 0 to 2π radians, and TABCloseRing then closes the
            // ring.
            MitabUtils.TABGenerateArc(poRing, 180, m_dCenterX, m_dCenterY, m_dXRadius, m_dYRadius, 0.0, 2.0 * PI);
            MitabUtils.TABCloseRing(poRing);
            poPolygon.addRingDirectly(poRing);
            return poPolygon;
        }

        /// <summary>
        /// The MBR is that of the polygon, or centre plus and minus the radii when the geometry is
        /// only the centre point.
        /// </summary>
        public override int UpdateMBR(TABMAPFile poMapFile)
        {
            OGRGeometry poGeom = GetGeometryRef();

            // A polygon geometry gives its own envelope, which may differ from the rectangle
            // implied by the centre and radii.
            if (poGeom != null && wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPolygon)
            {
                OGREnvelope sEnvelope = new OGREnvelope();
                poGeom.getEnvelope(sEnvelope);
                m_dXMin = sEnvelope.MinX;
                m_dYMin = sEnvelope.MinY;
                m_dXMax = sEnvelope.MaxX;
                m_dYMax = sEnvelope.MaxY;
            }
            else if (poGeom != null && wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPoint)
            {
                // A point is taken as the centre. For example, centre (10,5) with radii 3 and 2
                // gives an MBR of (7,3) to (13,7).
                m_dXMin = m_dCenterX - m_dXRadius;
                m_dYMin = m_dCenterY - m_dYRadius;
                m_dXMax = m_dCenterX + m_dXRadius;
                m_dYMax = m_dCenterY + m_dYRadius;
            }
            else
            {
                // Any other geometry, including none, reports a failure and returns -1 without
                // touching the MBR.
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "TABEllipse: Missing or Invalid Geometry!");
                return -1;
            }

            // Without a map file, only the double MBR changes and the integer MBR keeps its old
            // values.
            if (poMapFile != null)
            {
                poMapFile.Coordsys2Int(m_dXMin, m_dYMin, ref m_nXMin, ref m_nYMin);
                poMapFile.Coordsys2Int(m_dXMax, m_dYMax, ref m_nXMax, ref m_nYMax);
            }

            return 0;
        }

        public override int ValidateMapInfoType(TABMAPFile poMapFile)
        {
            OGRGeometry poGeom = GetGeometryRef();
            if (poGeom != null &&
                (wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPolygon ||
                 wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPoint))
            {
                // Both a polygon and a point are stored as TAB_GEOM_ELLIPSE.
                m_nMapInfoType = TAB_GEOM_ELLIPSE;
            }
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "TABEllipse: Missing or Invalid Geometry!");
                m_nMapInfoType = TAB_GEOM_NONE;
            }

            // ValidateCoordType runs even after a failure, and the type it leaves is returned.
            ValidateCoordType(poMapFile);
            return m_nMapInfoType;
        }

        public override int ReadGeometryFromMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
            double dXMin = 0, dYMin = 0, dXMax = 0, dYMax = 0;

            m_nMapInfoType = poObjHdr.m_nType;
            // Only the two ellipse type codes are accepted. Any other code fails before the header
            // is cast to TABMAPObjRectEllipse.
            if (m_nMapInfoType != TAB_GEOM_ELLIPSE && m_nMapInfoType != TAB_GEOM_ELLIPSE_C)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "ReadGeometryFromMAPFile(): unsupported geometry type {0} (0x{0:x2})", m_nMapInfoType);
                return -1;
            }

            TABMAPObjRectEllipse poRectHdr = (TABMAPObjRectEllipse)poObjHdr;

            poMapFile.Int2Coordsys(poRectHdr.m_nMinX, poRectHdr.m_nMinY, ref dXMin, ref dYMin);
            poMapFile.Int2Coordsys(poRectHdr.m_nMaxX, poRectHdr.m_nMaxY, ref dXMax, ref dYMax);

            // For example, a rectangle of (0,0) to (10,4) gives centre (5,2) with radii 5 and 2.
            // Math.Abs keeps the radii positive if the corners come in reverse.
            m_dCenterX = (dXMin + dXMax) / 2.0;
            m_dCenterY = (dYMin + dYMax) / 2.0;
            m_dXRadius = Math.Abs((dXMax - dXMin) / 2.0);
            m_dYRadius = Math.Abs((dYMax - dYMin) / 2.0);

            SetMBR(dXMin, dYMin, dXMax, dYMax);
            // The integer MBR is copied from the header as stored, without converting back from
            // the doubles.
            SetIntMBR(poObjHdr.m_nMinX, poObjHdr.m_nMinY, poObjHdr.m_nMaxX, poObjHdr.m_nMaxY);

            // When only coordinate-block data is wanted, the pen and brush indexes and definitions
            // stay as they were.
            if (!bCoordBlockDataOnly)
            {
                M_nPenDefIndex = poRectHdr.m_nPenId;
                poMapFile.ReadPenDef(M_nPenDefIndex, CsDefaultPen);

                M_nBrushDefIndex = poRectHdr.m_nBrushId;
                poMapFile.ReadBrushDef(M_nBrushDefIndex, CsDefaultBrush);
            }

            // The geometry is always rebuilt from the new centre and radii, replacing any earlier
            // geometry.
            SetGeometryDirectly(GenerateEllipse());
            return 0;
        }

        /// <summary>
        /// The ellipse is stored as its MBR; radii left at 0 are taken from the feature MBR.
        /// </summary>
        public override int WriteGeometryToMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
            // A type mismatch only raises an assertion report, and writing goes on.
            if (m_nMapInfoType != poObjHdr.m_nType)
            {
                CPLErrorClass._CPLAssert("m_nMapInfoType == poObjHdr.m_nType", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }

            TABMAPObjRectEllipse poRectHdr = (TABMAPObjRectEllipse)poObjHdr;

            // When both radii are zero, they and the centre come from the feature's double MBR.
            // For example, an MBR of (2,2) to (6,8) gives centre (4,5) with radii 2 and 3.
            if (m_dXRadius == 0.0 && m_dYRadius == 0.0)
            {
                m_dCenterX = (m_dXMax + m_dXMin) / 2.0;
                m_dCenterY = (m_dYMax + m_dYMin) / 2.0;
                m_dXRadius = Math.Abs(m_dXMax - m_dXMin) / 2.0;
                m_dYRadius = Math.Abs(m_dYMax - m_dYMin) / 2.0;
            }

            int nXMin = 0, nYMin = 0, nXMax = 0, nYMax = 0;
            // The stored rectangle is rebuilt from the centre and radii, not copied from the MBR.
            poMapFile.Coordsys2Int(m_dCenterX - m_dXRadius, m_dCenterY - m_dYRadius, ref nXMin, ref nYMin);
            poMapFile.Coordsys2Int(m_dCenterX + m_dXRadius, m_dCenterY + m_dYRadius, ref nXMax, ref nYMax);
            poRectHdr.SetMBR(nXMin, nYMin, nXMax, nYMax);

            if (!bCoordBlockDataOnly)
            {
                M_nPenDefIndex = poMapFile.WritePenDef(CsDefaultPen);
                // The indexes returned by the map file are narrowed to bytes in the header.
                poRectHdr.m_nPenId = (byte)M_nPenDefIndex;

                M_nBrushDefIndex = poMapFile.WriteBrushDef(CsDefaultBrush);
                poRectHdr.m_nBrushId = (byte)M_nBrushDefIndex;
            }

            // The result follows the last reported error type, so a failure reported during the
            // conversions or the definition writes gives -1.
            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;

            return 0;
        }

        /// <summary>
        /// Reads "ELLIPSE x1 y1 x2 y2" (the MBR) and the PEN and BRUSH clauses that follow.
        /// </summary>
        public override int ReadGeometryFromMIFFile(MIDDATAFile fp)
        {
            // The current line must hold exactly the keyword and four numbers. Otherwise the
            // method returns -1 and no field has changed.
            List<string> papszToken = CPLString.CSLTokenizeString2(fp.GetLastLine(), " \t", (int)CSLT.CSLT_HONOURSTRINGS);
            if (papszToken.Count != 5)
                return -1;

            // Tokens 1 and 3 are X values and tokens 2 and 4 are Y values, each passed through the
            // file's coordinate translation.
            double dXMin = fp.GetXTrans(TABPolyline.ParseDouble(papszToken[1]));
            double dXMax = fp.GetXTrans(TABPolyline.ParseDouble(papszToken[3]));
            double dYMin = fp.GetYTrans(TABPolyline.ParseDouble(papszToken[2]));
            double dYMax = fp.GetYTrans(TABPolyline.ParseDouble(papszToken[4]));

            m_dCenterX = (dXMin + dXMax) / 2.0;
            m_dCenterY = (dYMin + dYMax) / 2.0;
            m_dXRadius = Math.Abs((dXMax - dXMin) / 2.0);
            m_dYRadius = Math.Abs((dYMax - dYMin) / 2.0);

            SetMBR(dXMin, dYMin, dXMax, dYMax);
            SetGeometryDirectly(GenerateEllipse());

            string pszLine;
            // Lines are consumed until the next feature line or the end of the file. Lines that
            // are neither PEN nor BRUSH are skipped.
            while ((pszLine = fp.GetLine()) != null && !fp.IsValidFeature(pszLine))
            {
                // Splitting on parentheses, spaces and commas turns "Pen (1,2,0)" into four
                // tokens.
                papszToken = CPLString.CSLTokenizeStringComplex(pszLine, "() ,", true, false);
                if (papszToken.Count < 2)
                    continue;

                // A PEN clause needs exactly a width, a pattern and a colour. Any other count is
                // ignored, and a non-numeric value makes int.Parse throw.
                if (GlobalFunction.EQUALN(papszToken[0].ToUpperInvariant(), "PEN", 3) && papszToken.Count == 4)
                {
                    SetPenWidthMIF(int.Parse(papszToken[1]));
                    SetPenPattern((byte)int.Parse(papszToken[2]));
                    SetPenColor(int.Parse(papszToken[3]));
                }
                else if (GlobalFunction.EQUALN(papszToken[0].ToUpperInvariant(), "BRUSH", 5) && papszToken.Count >= 3)
                {
                    // A BRUSH clause is ordered as pattern, foreground colour and optional
                    // background colour. For example, "Brush (2,16711680)" gives pattern 2,
                    // foreground 0xFF0000 and a transparent fill.
                    SetBrushFGColor(int.Parse(papszToken[2]));
                    SetBrushPattern((byte)int.Parse(papszToken[1]));
                    if (papszToken.Count == 4)
                        SetBrushBGColor(int.Parse(papszToken[3]));
                    else
                        SetBrushTransparent(1);
                }
            }

            return 0;
        }

        public override int WriteGeometryToMIFFile(MIDDATAFile fp)
        {
            // The two corners are the centre minus and plus the radii, mirroring what
            // ReadGeometryFromMIFFile parses.
            fp.WriteLine("Ellipse %.15g %.15g %.15g %.15g\n",
                         m_dCenterX - m_dXRadius, m_dCenterY - m_dYRadius,
                         m_dCenterX + m_dXRadius, m_dCenterY + m_dYRadius);

            // A pattern of 0 leaves the Pen clause out, and the same rule applies to the Brush
            // clause below.
            if (GetPenPattern() != 0)
                fp.WriteLine("    Pen (%d,%d,%d)\n", GetPenWidthMIF(), GetPenPattern(), GetPenColor());

            if (GetBrushPattern() != 0)
            {
                // A transparent brush is written without a background colour, which the reader
                // turns back into a transparent fill.
                if (GetBrushTransparent() == 0)
                    fp.WriteLine("    Brush (%d,%d,%d)\n", GetBrushPattern(), GetBrushFGColor(), GetBrushBGColor());
                else
                    fp.WriteLine("    Brush (%d,%d)\n", GetBrushPattern(), GetBrushFGColor());
            }

            return 0;
        }

        public override void DumpMIF(Stream fsOut)
        {
            // A null stream writes to standard output. The writer is flushed but not disposed, so
            // the underlying stream stays open.
            StreamWriter fp = new StreamWriter(fsOut ?? Console.OpenStandardOutput());
            fp.Write("(ELLIPSE {0} {1}, {2} {3})\n",
                     m_dCenterX - m_dXRadius, m_dCenterY - m_dYRadius,
                     m_dCenterX + m_dXRadius, m_dCenterY + m_dYRadius);
            fp.Flush();
        }
    }
}
