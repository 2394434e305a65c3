/*
 * Holds one text label feature and converts it between three forms: memory, the binary .MAP object
 * header with its string in a coordinate block, and MIF text. The stored geometry is the unrotated
 * lower left point of the box. When the angle, height or width changes, or before writing,
 * UpdateTextMBR derives the rotated MBR from that point. Both readers do the reverse: they take an
 * MBR from the file and recover the point and width through SetPointFromMBR. For that reason the
 * angle and height must be set before that call. Justification, spacing and label line type share
 * one packed alignment word, font data is delegated to a helper object, and the pen comes from the
 * base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A text label: the string, its box height and width in ground units, its angle in degrees,
    /// its font with style and colours, the justification, line spacing and label line packed in
    /// one word, and the pen of the label line. The OGR geometry is the lower left corner of the
    /// text box before rotation (MapInfo rotates around it); the feature MBR is the box after
    /// rotation.
    /// </summary>
    internal class TABText : TABPenFeature, ITABFeatureFont
    {
        /// <summary>
        /// Owns the font index and font definition; the M_NFontDefIndex and M_SFontDef properties
        /// and the font methods below all forward to it.
        /// </summary>
        private TABFeatureFontBase m_featureFont;

        private string m_pszString;
        private double m_dAngle;
        private double m_dHeight;
        private double m_dWidth;
        /// <summary>
        /// Label line end in ground coordinates; it is only meaningful once m_bLineEndSet is true,
        /// otherwise GetTextLineEndPoint replaces it with the MBR centre.
        /// </summary>
        private double m_dfLineEndX;
        private double m_dfLineEndY;
        /// <summary>
        /// Set by SetTextLineEndPoint, by both file readers and by the first GetTextLineEndPoint
        /// call; WriteGeometryToMIFFile writes a Label clause only when it is set.
        /// </summary>
        private bool m_bLineEndSet;
        /// <summary>
        /// Colours are packed as R*65536 + G*256 + B; ReadGeometryFromMAPFile builds them this way
        /// and WriteGeometryToMAPFile splits them with COLOR_R/G/B.
        /// </summary>
        private int m_rgbForeground;
        private int m_rgbBackground;
        /// <summary>
        /// Packed word; the constants below say which bits mean what, and the .MAP header field is
        /// copied to and from it unchanged.
        /// </summary>
        private short m_nTextAlignment;
        /// <summary>
        /// Kept as the MIF style number and copied as is to the .MAP header field m_nFontStyle.
        /// </summary>
        private short m_nFontStyle;

        // The justification, spacing and label line bits of the alignment word.
        private const short TJ_CENTER = 0x0200;
        private const short TJ_RIGHT = 0x0400;
        private const short TS_1_5 = 0x0800;
        private const short TS_DOUBLE = 0x1000;
        private const short TL_SIMPLE = 0x2000;
        private const short TL_ARROW = 0x4000;

        /// <summary>
        /// Defaults give black text on a white background with an alignment word of 0, which the
        /// getters read as left justification, single spacing and no label line.
        /// </summary>
        public TABText(OGRFeatureDefn poDefnIn)
            : base(poDefnIn)
        {
            m_featureFont = new TABFeatureFontBase();
            m_pszString = null;
            m_dAngle = m_dHeight = m_dWidth = 0.0;
            m_dfLineEndX = m_dfLineEndY = 0.0;
            m_bLineEndSet = false;
            m_rgbForeground = 0x000000;
            m_rgbBackground = 0xffffff;
            m_nTextAlignment = 0;
            m_nFontStyle = 0;
        }

        public override TABFeatureClass GetFeatureClass()
        {
            return TABFeatureClass.TABFCText;
        }

        /// <summary>
        /// Uses the new definition when one is given, else this feature's own. Pen and font
        /// definitions go through their setters, and every text field is copied, including the line
        /// end state, so the clone's label line default is not recomputed.
        /// </summary>
        public override TABFeature CloneTABFeature(OGRFeatureDefn poNewDefn)
        {
            TABText poNew = new TABText(poNewDefn != null ? poNewDefn : GetDefnRef());

            CopyTABFeatureBase(poNew);

            poNew.CsDefaultPen = GetPenDefRef();
            poNew.M_SFontDef = GetFontDefRef();
            poNew.m_pszString = m_pszString;
            poNew.m_dAngle = m_dAngle;
            poNew.m_dHeight = m_dHeight;
            poNew.m_dWidth = m_dWidth;
            poNew.m_dfLineEndX = m_dfLineEndX;
            poNew.m_dfLineEndY = m_dfLineEndY;
            poNew.m_bLineEndSet = m_bLineEndSet;
            poNew.m_rgbForeground = m_rgbForeground;
            poNew.m_rgbBackground = m_rgbBackground;
            poNew.m_nTextAlignment = m_nTextAlignment;
            poNew.m_nFontStyle = m_nFontStyle;

            return poNew;
        }

        #region Text attributes

        /// <summary>
        /// A null string is returned as an empty array, so callers never see null here.
        /// </summary>
        public char[] GetTextString()
        {
            return (m_pszString ?? "").ToCharArray();
        }

        /// <summary>
        /// Null stays null rather than becoming an empty string; later code reads it with ?? "".
        /// </summary>
        public void SetTextString(char[] pszStr)
        {
            m_pszString = pszStr == null ? null : new string(pszStr);
        }

        public double GetTextAngle()
        {
            return m_dAngle;
        }

        /// <summary>
        /// Angles are kept in 0..360; the rotated MBR follows.
        /// </summary>
        public void SetTextAngle(double dAngle)
        {
            while (dAngle < 0.0) dAngle += 360.0;
            while (dAngle > 360.0) dAngle -= 360.0;
            m_dAngle = dAngle;
            UpdateTextMBR();
        }

        public double GetTextBoxHeight()
        {
            return m_dHeight;
        }

        /// <summary>
        /// Like the other box setters, this calls UpdateTextMBR, which does nothing until a point
        /// geometry exists.
        /// </summary>
        public void SetTextBoxHeight(double dHeight)
        {
            m_dHeight = dHeight;
            UpdateTextMBR();
        }

        /// <summary>
        /// The box width; when none was given it is estimated as 0.6 times the height per
        /// character.
        /// </summary>
        public double GetTextBoxWidth()
        {
            // The estimate is stored in m_dWidth, so it sticks and later SetTextBoxHeight calls do
            // not change it. Example: height 2 and "Main" give 0.6*2*4 = 4.8.
            if (m_dWidth == 0.0 && !string.IsNullOrEmpty(m_pszString))
                m_dWidth = 0.6 * m_dHeight * m_pszString.Length;
            return m_dWidth;
        }

        public void SetTextBoxWidth(double dWidth)
        {
            m_dWidth = dWidth;
            UpdateTextMBR();
        }

        /// <summary>
        /// The end of the label line; until one is set it is the centre of the text MBR.
        /// </summary>
        public void GetTextLineEndPoint(ref double dX, ref double dY)
        {
            // The default is taken once from the current MBR and then frozen by setting the flag,
            // so later MBR changes do not move it.
            if (!m_bLineEndSet)
            {
                m_dfLineEndX = (m_dXMin + m_dXMax) / 2.0;
                m_dfLineEndY = (m_dYMin + m_dYMax) / 2.0;
                m_bLineEndSet = true;
            }
            dX = m_dfLineEndX;
            dY = m_dfLineEndY;
        }

        public void SetTextLineEndPoint(double dX, double dY)
        {
            m_dfLineEndX = dX;
            m_dfLineEndY = dY;
            m_bLineEndSet = true;
        }

        public int GetFontFGColor()
        {
            return m_rgbForeground;
        }

        public void SetFontFGColor(int rgbColor)
        {
            m_rgbForeground = rgbColor;
        }

        public int GetFontBGColor()
        {
            return m_rgbBackground;
        }

        public void SetFontBGColor(int rgbColor)
        {
            m_rgbBackground = rgbColor;
        }

        public short GetFontStyleMIFValue()
        {
            return m_nFontStyle;
        }

        public void SetFontStyleMIFValue(int nStyle)
        {
            m_nFontStyle = (short)nStyle;
        }

        /// <summary>
        /// Centre is tested before right, so a word with both bits set reads as centre.
        /// </summary>
        public TABTextJust GetTextJustification()
        {
            if ((m_nTextAlignment & TJ_CENTER) != 0)
                return TABTextJust.TABTJCenter;
            if ((m_nTextAlignment & TJ_RIGHT) != 0)
                return TABTextJust.TABTJRight;
            return TABTextJust.TABTJLeft;
        }

        public void SetTextJustification(TABTextJust eJustification)
        {
            // Both justification bits are cleared first so that at most one is set; left is the
            // absence of both.
            m_nTextAlignment &= ~(TJ_CENTER | TJ_RIGHT);
            if (eJustification == TABTextJust.TABTJCenter)
                m_nTextAlignment |= TJ_CENTER;
            else if (eJustification == TABTextJust.TABTJRight)
                m_nTextAlignment |= TJ_RIGHT;
        }

        public TABTextSpacing GetTextSpacing()
        {
            // If both spacing bits are set, 1.5 wins because it is tested first.
            if ((m_nTextAlignment & TS_1_5) != 0)
                return TABTextSpacing.TABTS1_5;
            if ((m_nTextAlignment & TS_DOUBLE) != 0)
                return TABTextSpacing.TABTSDouble;
            return TABTextSpacing.TABTSSingle;
        }

        public void SetTextSpacing(TABTextSpacing eSpacing)
        {
            // Clears both spacing bits so each call leaves exactly the chosen spacing; single
            // spacing means neither bit is set.
            m_nTextAlignment &= ~(TS_1_5 | TS_DOUBLE);
            if (eSpacing == TABTextSpacing.TABTS1_5)
                m_nTextAlignment |= TS_1_5;
            else if (eSpacing == TABTextSpacing.TABTSDouble)
                m_nTextAlignment |= TS_DOUBLE;
        }

        public TABTextLineType GetTextLineType()
        {
            // Simple is tested before arrow, and no line means neither bit is set.
            if ((m_nTextAlignment & TL_SIMPLE) != 0)
                return TABTextLineType.TABTLSimple;
            if ((m_nTextAlignment & TL_ARROW) != 0)
                return TABTextLineType.TABTLArrow;
            return TABTextLineType.TABTLNoLine;
        }

        public void SetTextLineType(TABTextLineType eLineType)
        {
            // The other bits of the word (justification, spacing) are left as they are.
            m_nTextAlignment &= ~(TL_SIMPLE | TL_ARROW);
            if (eLineType == TABTextLineType.TABTLSimple)
                m_nTextAlignment |= TL_SIMPLE;
            else if (eLineType == TABTextLineType.TABTLArrow)
                m_nTextAlignment |= TL_ARROW;
        }

        #endregion

        #region Font

        /// <summary>
        /// Read and written by the .MAP reader and writer, which store the index of the font
        /// definition in the file's table.
        /// </summary>
        public int M_NFontDefIndex
        {
            get { return m_featureFont.M_NFontDefIndex; }
            set { m_featureFont.M_NFontDefIndex = value; }
        }

        public TABFontDef M_SFontDef
        {
            get { return m_featureFont.M_SFontDef; }
            set { m_featureFont.M_SFontDef = value; }
        }

        public int GetFontDefIndex()
        {
            return m_featureFont.GetFontDefIndex();
        }

        public TABFontDef GetFontDefRef()
        {
            return m_featureFont.GetFontDefRef();
        }

        public string GetFontNameRef()
        {
            return m_featureFont.GetFontNameRef();
        }

        public void SetFontName(string pszName)
        {
            m_featureFont.SetFontName(pszName);
        }

        public void DumpFontDef(Stream fpOut)
        {
            m_featureFont.DumpFontDef(fpOut);
        }

        #endregion

        #region Geometry

        /// <summary>
        /// Recomputes the feature MBR as the text box (from the lower left point, the width and the
        /// height) rotated around the lower left point.
        /// </summary>
        private void UpdateTextMBR()
        {
            // Without a point there is nothing to rotate around, and the old MBR is left
            // unchanged.
            OGRGeometry poGeom = GetGeometryRef();
            if (poGeom == null || wkbFlatten((int)poGeom.getGeometryType()) != OGRwkbGeometryType.wkbPoint)
                return;

            OGRPoint poPoint = (OGRPoint)poGeom;
            double dX0 = poPoint.getX();
            double dY0 = poPoint.getY();
            double dSin = Math.Sin(m_dAngle * PI / 180.0);
            double dCos = Math.Cos(m_dAngle * PI / 180.0);
            // This may store the 0.6-per-character width estimate as a side effect.
            double dWidth = GetTextBoxWidth();

            // The four corners of the unrotated box in order: lower left, lower right, upper
            // right, upper left.
            double[] adX = { dX0, dX0 + dWidth, dX0 + dWidth, dX0 };
            double[] adY = { dY0, dY0, dY0 + m_dHeight, dY0 + m_dHeight };

            // Starting from the lower left point is correct because that corner maps onto itself
            // under rotation.
            m_dXMin = m_dXMax = dX0;
            m_dYMin = m_dYMax = dY0;
            for (int i = 0; i < 4; i++)
            {
                // Standard rotation about (dX0, dY0). Example: angle 90, width 4, height 1 at
                // (0,0) gives corners (0,0), (0,4), (-1,4), (-1,0), so the MBR is x -1..0 and y
                // 0..4.
                double dX1 = dX0 + (adX[i] - dX0) * dCos - (adY[i] - dY0) * dSin;
                double dY1 = dY0 + (adX[i] - dX0) * dSin + (adY[i] - dY0) * dCos;
                m_dXMin = Math.Min(m_dXMin, dX1);
                m_dXMax = Math.Max(m_dXMax, dX1);
                m_dYMin = Math.Min(m_dYMin, dY1);
                m_dYMax = Math.Max(m_dYMax, dY1);
            }
        }

        /// <summary>
        /// Returns -1 without a point geometry. Otherwise it recomputes the ground MBR and, when a
        /// map file is given, converts it to the integer MBR fields.
        /// </summary>
        public override int UpdateMBR(TABMAPFile poMapFile)
        {
            OGRGeometry poGeom = GetGeometryRef();
            if (poGeom == null || wkbFlatten((int)poGeom.getGeometryType()) != OGRwkbGeometryType.wkbPoint)
                return -1;

            UpdateTextMBR();

            if (poMapFile != null)
            {
                poMapFile.Coordsys2Int(m_dXMin, m_dYMin, ref m_nXMin, ref m_nYMin);
                poMapFile.Coordsys2Int(m_dXMax, m_dYMax, ref m_nXMax, ref m_nYMax);
            }
            return 0;
        }

        /// <summary>
        /// The lower left corner of the text before rotation, found from the rotated MBR, the
        /// height and the angle; then the width of the unrotated box from the same values.
        /// </summary>
        private void SetPointFromMBR(double dXMin, double dYMin, double dXMax, double dYMax)
        {
            // The sign of sin and cos picks the quadrant, which decides which MBR corner or edge
            // the lower left point touches.
            double dSin = Math.Sin(m_dAngle * PI / 180.0);
            double dCos = Math.Cos(m_dAngle * PI / 180.0);
            double dX, dY;

            if (dSin > 0.0 && dCos > 0.0)
            {
                // 0 to 90 degrees: the point lies on the bottom edge, shifted right by height*sin.
                // Example: MBR x -1..0, y 0..4, height 1, angle 90 (cos is a tiny positive double)
                // gives (0,0).
                dX = dXMin + m_dHeight * dSin;
                dY = dYMin;
            }
            else if (dSin > 0.0 && dCos < 0.0)
            {
                // 90 to 180 degrees: the point lies on the right edge, raised by height*|cos|.
                dX = dXMax;
                dY = dYMin - m_dHeight * dCos;
            }
            else if (dSin < 0.0 && dCos < 0.0)
            {
                // 180 to 270 degrees: the point lies on the top edge, shifted left by
                // height*|sin|.
                dX = dXMax + m_dHeight * dSin;
                dY = dYMax;
            }
            else
            {
                // The remaining cases, including exactly 0 degrees where sin is 0: the point lies
                // on the left edge, height*cos below the top. Example: angle 0, MBR x 0..4, y
                // 0..1, height 1 gives (0,0).
                dX = dXMin;
                dY = dYMax - m_dHeight * dCos;
            }

            // The point is replaced directly. The MBR is not recomputed here, so it stays as the
            // caller set it from the file.
            SetGeometryDirectly(new OGRPoint(dX, dY));

            dSin = Math.Abs(dSin);
            dCos = Math.Abs(dCos);
            // A zero height would divide by zero in both formulas, so the width is forced to 0
            // instead.
            if (m_dHeight == 0.0)
                m_dWidth = 0.0;
            else if (dCos > dSin)
                m_dWidth = m_dHeight * ((dXMax - dXMin) - m_dHeight * dSin) / (m_dHeight * dCos);
            else
                m_dWidth = m_dHeight * ((dYMax - dYMin) - m_dHeight * dCos) / (m_dHeight * dSin);
            m_dWidth = Math.Abs(m_dWidth);
        }

        /// <summary>
        /// Texts are always written with uncompressed coordinates.
        /// </summary>
        public override int ValidateMapInfoType(TABMAPFile poMapFile)
        {
            // Only a point geometry can be written as text. Anything else reports an error and
            // yields the none type.
            OGRGeometry poGeom = GetGeometryRef();
            if (poGeom != null && wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPoint)
            {
                m_nMapInfoType = TAB_GEOM_TEXT;
            }
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "TABText: Missing or Invalid Geometry!");
                m_nMapInfoType = TAB_GEOM_NONE;
            }

            // Runs even in the error case; UpdateMBR then just returns -1, and the returned type
            // tells the caller what happened.
            UpdateMBR(poMapFile);
            return m_nMapInfoType;
        }

        public override int ReadGeometryFromMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
            double dXMin = 0, dYMin = 0, dXMax = 0, dYMax = 0, dJunk = 0;

            // Only the plain and compressed text types are accepted; any other header type is
            // reported and rejected.
            m_nMapInfoType = poObjHdr.m_nType;
            if (m_nMapInfoType != TAB_GEOM_TEXT && m_nMapInfoType != TAB_GEOM_TEXT_C)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "ReadGeometryFromMAPFile(): unsupported geometry type {0} (0x{0:x2})", m_nMapInfoType);
                return -1;
            }

            TABMAPObjText poTextHdr = (TABMAPObjText)poObjHdr;
            int nCoordBlockPtr = poTextHdr.m_nCoordBlockPtr;
            // For text objects, the coordinate data size field holds the string's byte length.
            int nStringLen = poTextHdr.m_nCoordDataSize;

            m_nTextAlignment = poTextHdr.m_nTextAlignment;
            // The header holds tenths of a degree: 300 becomes 30.0.
            m_dAngle = poTextHdr.m_nAngle / 10.0;
            m_nFontStyle = poTextHdr.m_nFontStyle;
            m_rgbForeground = poTextHdr.m_nFGColorR * 256 * 256 + poTextHdr.m_nFGColorG * 256 + poTextHdr.m_nFGColorB;
            m_rgbBackground = poTextHdr.m_nBGColorR * 256 * 256 + poTextHdr.m_nBGColorG * 256 + poTextHdr.m_nBGColorB;

            // The line end is taken from the file as is, so no MBR centre default is applied
            // later.
            poMapFile.Int2Coordsys(poTextHdr.m_nLineEndX, poTextHdr.m_nLineEndY, ref m_dfLineEndX, ref m_dfLineEndY);
            m_bLineEndSet = true;

            // Converted as a distance, with only the Y component kept as the height.
            poMapFile.Int2CoordsysDist(0, poTextHdr.m_nHeight, ref dJunk, ref m_dHeight);

            // In coordinate-block-only mode the font and pen tables are not consulted, and the
            // current definitions are kept.
            if (!bCoordBlockDataOnly)
            {
                M_NFontDefIndex = poTextHdr.m_nFontId;
                poMapFile.ReadFontDef(M_NFontDefIndex, M_SFontDef);

                M_nPenDefIndex = poTextHdr.m_nPenId;
                poMapFile.ReadPenDef(M_nPenDefIndex, CsDefaultPen);
            }

            poMapFile.Int2Coordsys(poTextHdr.m_nMinX, poTextHdr.m_nMinY, ref dXMin, ref dYMin);
            poMapFile.Int2Coordsys(poTextHdr.m_nMaxX, poTextHdr.m_nMaxY, ref dXMax, ref dYMax);

            TABMAPCoordBlock poCoordBlock = null;
            string pszString = "";
            if (nStringLen > 0)
            {
                // A caller-supplied block is read in sequence; otherwise the block at the stored
                // pointer is fetched.
                poCoordBlock = ppoCoordBlock != null ? ppoCoordBlock : poMapFile.GetCoordBlock(nCoordBlockPtr);
                byte[] abyString = new byte[nStringLen];
                // A missing block or a short read fails the whole object with -1, leaving the
                // string unset.
                if (poCoordBlock == null || poCoordBlock.ReadBytes(nStringLen, abyString) != 0)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                             "ReadGeometryFromMAPFile(): failed reading text string at offset {0}", nCoordBlockPtr);
                    return -1;
                }
                // The bytes are decoded with the map file's encoding, the same one
                // WriteGeometryToMAPFile encodes with.
                pszString = poMapFile.GetEncoding().GetString(abyString);
                // The block is handed back only when the caller passed one, so that the caller can
                // continue reading from it.
                if (ppoCoordBlock != null)
                    ppoCoordBlock = poCoordBlock;
            }
            m_pszString = pszString;

            SetMBR(dXMin, dYMin, dXMax, dYMax);
            // Reads the MBR back so the point is derived from the values actually stored. The
            // integer MBR is copied from the header rather than converted again.
            GetMBR(ref dXMin, ref dYMin, ref dXMax, ref dYMax);
            SetIntMBR(poObjHdr.m_nMinX, poObjHdr.m_nMinY, poObjHdr.m_nMaxX, poObjHdr.m_nMaxY);

            // Must come after m_dAngle and m_dHeight are set above, because the point and width
            // are derived from them.
            SetPointFromMBR(dXMin, dYMin, dXMax, dYMax);
            return 0;
        }

        public override int WriteGeometryToMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
            // A type mismatch only raises an assertion; writing continues.
            if (m_nMapInfoType != poObjHdr.m_nType)
            {
                CPLErrorClass._CPLAssert("m_nMapInfoType == poObjHdr.m_nType", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }

            TABMAPObjText poTextHdr = (TABMAPObjText)poObjHdr;

            // The string goes to the coordinate blocks.
            TABMAPCoordBlock poCoordBlock = ppoCoordBlock != null ? ppoCoordBlock : poMapFile.GetCurCoordBlock();
            // The block address is taken after StartNewFeature, so the pointer refers to where
            // this string begins.
            poCoordBlock.StartNewFeature();
            int nCoordBlockPtr = poCoordBlock.GetCurAddress();

            byte[] abyString = poMapFile.GetEncoding().GetBytes(m_pszString ?? "");
            // An empty string writes no bytes and stores pointer 0 with size 0, which the reader
            // treats as an empty string.
            if (abyString.Length > 0)
                poCoordBlock.WriteBytes(abyString.Length, abyString);
            else
                nCoordBlockPtr = 0;

            poTextHdr.m_nCoordBlockPtr = nCoordBlockPtr;
            poTextHdr.m_nCoordDataSize = abyString.Length;
            poTextHdr.m_nTextAlignment = m_nTextAlignment;
            // Rounded to tenths of a degree and narrowed to short: 30.04 becomes 300.
            poTextHdr.m_nAngle = (short)ROUND_INT(m_dAngle * 10.0);
            poTextHdr.m_nFontStyle = m_nFontStyle;
            poTextHdr.m_nFGColorR = COLOR_R(m_rgbForeground);
            poTextHdr.m_nFGColorG = COLOR_G(m_rgbForeground);
            poTextHdr.m_nFGColorB = COLOR_B(m_rgbForeground);
            poTextHdr.m_nBGColorR = COLOR_R(m_rgbBackground);
            poTextHdr.m_nBGColorG = COLOR_G(m_rgbBackground);
            poTextHdr.m_nBGColorB = COLOR_B(m_rgbBackground);

            // The MBR is rebuilt from the point, width, height and angle, so the header MBR
            // matches the current geometry.
            UpdateTextMBR();
            int nXMin = 0, nYMin = 0, nXMax = 0, nYMax = 0;
            poMapFile.Coordsys2Int(m_dXMin, m_dYMin, ref nXMin, ref nYMin);
            poMapFile.Coordsys2Int(m_dXMax, m_dYMax, ref nXMax, ref nYMax);

            double dX = 0, dY = 0;
            // Called after UpdateTextMBR so that a line end that was never set defaults to the
            // centre of the fresh MBR.
            GetTextLineEndPoint(ref dX, ref dY);
            poMapFile.Coordsys2Int(dX, dY, ref poTextHdr.m_nLineEndX, ref poTextHdr.m_nLineEndY);

            int nX = 0, nY = 0;
            // The height is converted as a distance along Y; only the Y result is stored.
            poMapFile.Coordsys2IntDist(0.0, m_dHeight, ref nX, ref nY);
            poTextHdr.m_nHeight = nY;

            if (!bCoordBlockDataOnly)
            {
                // The font definition is registered in the file's table, and its index is narrowed
                // to a byte for the header.
                M_NFontDefIndex = poMapFile.WriteFontDef(M_SFontDef);
                poTextHdr.m_nFontId = (byte)M_NFontDefIndex;
            }

            poTextHdr.SetMBR(nXMin, nYMin, nXMax, nYMax);

            if (!bCoordBlockDataOnly)
            {
                M_nPenDefIndex = poMapFile.WritePenDef(CsDefaultPen);
                poTextHdr.m_nPenId = (byte)M_nPenDefIndex;
            }

            if (ppoCoordBlock != null)
                ppoCoordBlock = poCoordBlock;

            // Any failure reported during the conversions and writes, as seen through the last
            // error type, turns the result into -1.
            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;

            return 0;
        }

        /// <summary>
        /// Reads TEXT "string" (the string may also be on the next line), the line with the text
        /// box x1 y1 x2 y2, then the FONT, SPACING, JUSTIFY, ANGLE and LABEL clauses.
        /// </summary>
        public override int ReadGeometryFromMIFFile(MIDDATAFile fp)
        {
            // Quoted strings stay one token, so token 1 is the whole label when it is on the Text
            // line.
            List<string> papszToken = CPLString.CSLTokenizeString2(fp.GetLastLine(), " \t", (int)CSLT.CSLT_HONOURSTRINGS);
            string pszString;

            if (papszToken.Count > 1)
            {
                pszString = papszToken[1];
            }
            else
            {
                // No string on the Text line means it must be the first token of the next line; a
                // missing or empty line fails with -1.
                string pszNext = fp.GetLine();
                papszToken = pszNext == null ? new List<string>() :
                    CPLString.CSLTokenizeString2(pszNext, " \t", (int)CSLT.CSLT_HONOURSTRINGS);
                if (papszToken.Count == 0)
                    return -1;
                pszString = papszToken[0];
            }

            // Undoes the MIF escaping, which WriteGeometryToMIFFile applies with TABEscapeString.
            m_pszString = MitabUtils.TABUnEscapeString(ref pszString, false);

            string pszLine = fp.GetLine();
            papszToken = pszLine == null ? new List<string>() :
                CPLString.CSLTokenizeString2(pszLine, " \t", (int)CSLT.CSLT_HONOURSTRINGS);
            // The box line must have exactly four numbers, x1 y1 x2 y2, in that order.
            if (papszToken.Count != 4)
                return -1;

            double dXMin = fp.GetXTrans(TABPolyline.ParseDouble(papszToken[0]));
            double dXMax = fp.GetXTrans(TABPolyline.ParseDouble(papszToken[2]));
            double dYMin = fp.GetYTrans(TABPolyline.ParseDouble(papszToken[1]));
            double dYMax = fp.GetYTrans(TABPolyline.ParseDouble(papszToken[3]));

            // The box is first taken as unrotated. SetPointFromMBR later recomputes the width once
            // the Angle clause is known.
            m_dHeight = Math.Abs(dYMax - dYMin);
            m_dWidth = Math.Abs(dXMax - dXMin);

            SetMBR(dXMin, dYMin, dXMax, dYMax);
            GetMBR(ref dXMin, ref dYMin, ref dXMax, ref dYMax);

            // Clauses are read until a line that starts the next feature or until end of input.
            while ((pszLine = fp.GetLine()) != null && !fp.IsValidFeature(pszLine))
            {
                // Commas and parentheses also separate tokens here, so Font ("Arial",0,12,0)
                // becomes Font, Arial, 0, 12, 0.
                papszToken = CPLString.CSLTokenizeStringComplex(pszLine, " ,()\t", true, false);
                if (papszToken.Count < 2)
                    continue;

                string pszKeyword = papszToken[0].ToUpperInvariant();
                if (pszKeyword.StartsWith("FONT", StringComparison.Ordinal))
                {
                    // Tokens are name, style, size and foreground, plus an optional background.
                    // The size token is not used.
                    if (papszToken.Count >= 5)
                    {
                        SetFontName(papszToken[1]);
                        SetFontFGColor(int.Parse(papszToken[4]));
                        if (papszToken.Count == 6)
                            SetFontBGColor(int.Parse(papszToken[5]));
                        SetFontStyleMIFValue(int.Parse(papszToken[2]));
                    }
                }
                else if (pszKeyword.StartsWith("SPACING", StringComparison.Ordinal))
                {
                    // Matched by prefix: "2" and "2.0" both mean double, "1.5" means one and a
                    // half, and anything else leaves the spacing unchanged.
                    if (papszToken[1].StartsWith("2", StringComparison.Ordinal))
                        SetTextSpacing(TABTextSpacing.TABTSDouble);
                    else if (papszToken[1].StartsWith("1.5", StringComparison.Ordinal))
                        SetTextSpacing(TABTextSpacing.TABTS1_5);
                }
                else if (pszKeyword.StartsWith("JUSTIFY", StringComparison.Ordinal))
                {
                    if (papszToken[1].StartsWith("Center", StringComparison.OrdinalIgnoreCase))
                        SetTextJustification(TABTextJust.TABTJCenter);
                    else if (papszToken[1].StartsWith("Right", StringComparison.OrdinalIgnoreCase))
                        SetTextJustification(TABTextJust.TABTJRight);
                }
                else if (pszKeyword.StartsWith("ANGLE", StringComparison.Ordinal))
                {
                    // Set directly, without the 0..360 folding of SetTextAngle or an MBR update.
                    // It takes effect in SetPointFromMBR after the loop.
                    m_dAngle = TABPolyline.ParseDouble(papszToken[1]);
                }
                else if (pszKeyword.StartsWith("LABEL", StringComparison.Ordinal) && papszToken.Count == 5)
                {
                    // The clause needs exactly five tokens, as in Label Line Simple x y. A type
                    // other than simple or arrow leaves the line type unchanged, but the end point
                    // is still set.
                    if (papszToken[2].StartsWith("simple", StringComparison.OrdinalIgnoreCase))
                        SetTextLineType(TABTextLineType.TABTLSimple);
                    else if (papszToken[2].StartsWith("arrow", StringComparison.OrdinalIgnoreCase))
                        SetTextLineType(TABTextLineType.TABTLArrow);
                    SetTextLineEndPoint(fp.GetXTrans(TABPolyline.ParseDouble(papszToken[3])),
                                        fp.GetYTrans(TABPolyline.ParseDouble(papszToken[4])));
                }
            }

            // Done after all clauses so that the final angle and height decide the lower left
            // point.
            SetPointFromMBR(dXMin, dYMin, dXMax, dYMax);
            return 0;
        }

        public override int WriteGeometryToMIFFile(MIDDATAFile fp)
        {
            string pszString = MitabUtils.TABEscapeString(m_pszString ?? "");
            // The string is escaped so the reader's TABUnEscapeString restores it.
            fp.WriteLine("Text \"%s\"\n", pszString);

            double dXMin = 0, dYMin = 0, dXMax = 0, dYMax = 0;
            GetMBR(ref dXMin, ref dYMin, ref dXMax, ref dYMax);
            // The MBR written here is the rotated one, which the reader expects as its box line.
            fp.WriteLine("    %.15g %.15g %.15g %.15g\n", dXMin, dYMin, dXMax, dYMax);

            // The size field is written as 0, and the background colour is not written.
            fp.WriteLine("    Font (\"%s\",%d,%d,%d)\n", GetFontNameRef(), GetFontStyleMIFValue(), 0, GetFontFGColor());

            // Single spacing and left justification are the defaults, so they produce no clause.
            if (GetTextSpacing() == TABTextSpacing.TABTS1_5)
                fp.WriteLine("    Spacing 1.5\n");
            else if (GetTextSpacing() == TABTextSpacing.TABTSDouble)
                fp.WriteLine("    Spacing 2.0\n");

            if (GetTextJustification() == TABTextJust.TABTJCenter)
                fp.WriteLine("    Justify Center\n");
            else if (GetTextJustification() == TABTextJust.TABTJRight)
                fp.WriteLine("    Justify Right\n");

            // Angles within 0.000001 of zero produce no Angle clause.
            if (Math.Abs(GetTextAngle()) > 0.000001)
                fp.WriteLine("    Angle %.15g\n", GetTextAngle());

            // A Label clause needs both a line type and an explicitly set end point. The MBR
            // centre default is not used here.
            if (GetTextLineType() != TABTextLineType.TABTLNoLine && m_bLineEndSet)
                fp.WriteLine("    Label Line %s %.15g %.15g\n",
                             GetTextLineType() == TABTextLineType.TABTLSimple ? "Simple" : "Arrow",
                             m_dfLineEndX, m_dfLineEndY);

            return 0;
        }

        #endregion

        /// <summary>
        /// The text as an OGR LABEL style, e.g. LABEL(t:"Main St",a:30,s:2g,c:#000000,f:"Arial").
        /// </summary>
        public override string GetStyleString()
        {
            // The string is built once and kept in m_pszStyleString, and later calls return the
            // kept string.
            if (m_pszStyleString == null)
            {
                StringBuilder sb = new StringBuilder();
                // Double quotes in the text are backslash-escaped. The colour is printed as six
                // hex digits, so 0xFF0000 gives #ff0000, and the invariant culture keeps the
                // decimal point a dot.
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture,
                    "LABEL(t:\"{0}\",a:{1},s:{2}g,c:#{3:x6},f:\"{4}\")",
                    (m_pszString ?? "").Replace("\"", "\\\""), m_dAngle, m_dHeight, m_rgbForeground, GetFontNameRef());
                m_pszStyleString = sb.ToString();
            }
            return m_pszStyleString;
        }

        public override void DumpMIF(Stream fsOut)
        {
            // Writes to the given stream, or to standard output when none is given.
            StreamWriter fp = new StreamWriter(fsOut ?? Console.OpenStandardOutput());
            fp.Write("TEXT \"{0}\"\n", m_pszString);
            // This may store the estimated width as a side effect of GetTextBoxWidth.
            fp.Write("  Angle {0}, Height {1}, Width {2}\n", m_dAngle, m_dHeight, GetTextBoxWidth());
            fp.Flush();
        }
    }
}
