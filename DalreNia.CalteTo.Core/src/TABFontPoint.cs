using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DalreNia.CalteTo.Core
{
  /// <summary>
    /// Defines a FontPoint feature   
    /// </summary>
    class TABFontPoint : TABPoint, ITABFeatureFont
    {
        /// <summary>
        /// Tokenizer flags; only the honour-strings flag is used when reading the point line.
        /// </summary>
        private const int CSLT_HONOURSTRINGS = 0x0001;    // Honour double-quoted strings.
        private const int CSLT_ALLOWEMPTYTOKENS = 0x0002; // Allow empty tokens between delimiter characters.
        private const int CSLT_PRESERVEQUOTES = 0x0004;
        private const int CSLT_PRESERVEESCAPES = 0x0008;

        // DO NOT MODIFY DIRECTLY
        protected double m_dAngle;
        /// <summary>
        /// Kept in map-file bit layout; the text file uses a different layout, converted by the MIF
        /// get and set methods.
        /// </summary>
        protected short m_nFontStyle;  // Bits combination of MITAB_FONT_XXXX

        private TABFeatureFontBase tabFeatureFont;
        internal TABFeatureFontBase TabFeatureFont
        {
          get { return tabFeatureFont; }
        }

        /// <summary>
        /// Angle and style start at zero, meaning no rotation and no style bits.
        /// </summary>
        public TABFontPoint(OGRFeatureDefn poDefnIn)
            : base(poDefnIn)
        {
            m_nFontStyle = 0;
            m_dAngle = 0f;
            tabFeatureFont = new TABFeatureFontBase();
        }

        public override TABFeatureClass GetFeatureClass()
        {
            return TABFeatureClass.TABFCFontPoint;
        }

        public override TABFeature CloneTABFeature(OGRFeatureDefn poNewDefn)
        {
            TABFontPoint poFeature = new TABFontPoint(poNewDefn != null ? poNewDefn : GetDefnRef());

            CopyTABFeatureBase(poFeature);
            poFeature.TabFeatureSymbol.M_SSymbolDef = GetSymbolDefRef();
            // Font definition, angle and style are copied in addition to the symbol the base clone
            // copies.
            poFeature.TabFeatureFont.M_SFontDef = GetFontDefRef();

            // Goes through the setter, so the angle is normalised to 0..360 again.
            poFeature.SetSymbolAngle(GetSymbolAngle());
            poFeature.SetFontStyleTABValue(GetFontStyleTABValue());

            return poFeature;
        }

        public override int ReadGeometryFromMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        { 
            double dX = 0.0;
            double dY = 0.0;

            if (bCoordBlockDataOnly)
                return 0;  // Nothing to do.

            m_nMapInfoType = poObjHdr.m_nType;

            // This method should be used for a TABFCFontPoint only.
            if (!(m_nMapInfoType == 41 ||
                  m_nMapInfoType == 40))
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure,
                          7,
                          "ReadGeometryFromMAPFile(): unsupported geometry type {0} (0x{1:x2})",
                          m_nMapInfoType, 
                          m_nMapInfoType);
                return -1;
            }

            // Read font-point-specific part of object header
            TABMAPObjFontPoint poFontPointHdr = (TABMAPObjFontPoint)poObjHdr;

            // Font points store their symbol inline in the header, not in the symbol table, so the
            // index is set to -1.
            M_NSymbolDefIndex = -1;
            M_SSymbolDef.nRefCount = 0; // We could IncrementRefCounter() but not useful
            M_SSymbolDef.nSymbolNo = poFontPointHdr.m_nSymbolId;
            M_SSymbolDef.nPointSize = poFontPointHdr.m_nPointSize;
            m_nFontStyle = poFontPointHdr.m_nFontStyle;
            // Colour is packed as 0xRRGGBB; R=255,G=128,B=0 gives 0xFF8000.
            M_SSymbolDef.rgbColor = (poFontPointHdr.m_nR << 16) + (poFontPointHdr.m_nG << 8) + poFontPointHdr.m_nB;
            // The header holds tenths of a degree; 455 is read as 45.5 degrees.
            m_dAngle = (float)poFontPointHdr.m_nAngle / 10.0;
            // Only the font name goes through the font table; the index is kept so the definition
            // can be read.
            M_NFontDefIndex = poFontPointHdr.m_nFontId;

            poMapFile.ReadFontDef(M_NFontDefIndex, M_SFontDef);

            // Coordinates of points need to converted.
            poMapFile.Int2Coordsys(poFontPointHdr.m_nX, poFontPointHdr.m_nY,
                                   ref dX, ref dY);

            OGRPoint poGeom = new OGRPoint(dX, dY);
            SetGeometryDirectly(poGeom);

            SetMBR(dX, dY, dX, dY);
            SetIntMBR(poObjHdr.m_nMinX, poObjHdr.m_nMinY,
                       poObjHdr.m_nMaxX, poObjHdr.m_nMaxY);

            return 0;
        }

        /**
         * Write feature geometry to I/O buffers, and update poObjHdr accordingly.
         * poObjHdr MBR values should be set in this function.
         */
        public override int WriteGeometryToMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
            int nX = 0, nY = 0;

            if (bCoordBlockDataOnly)
                return 0;  // Nothing to do.

            if (!(m_nMapInfoType == poObjHdr.m_nType ))
            {
                CPLErrorClass._CPLAssert("m_nMapInfoType == poObjHdr.m_nType", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }

            OGRGeometry poGeom = GetGeometryRef();
            OGRPoint poPoint = null;

            // Assert the geometry type, and set bounding box with point as bounds!
            if (poGeom != null && GlobalFunction.wkbFlatten((int)(uint)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPoint)
                poPoint = (OGRPoint)poGeom;
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 7, "TABFontPoint: Missing or Invalid Geometry!");
                return -1;
            }

            // Coordinates of points need to converted.
            poMapFile.Coordsys2Int(poPoint.getX(), poPoint.getY(),
                                   ref nX, ref nY);

            TABMAPObjFontPoint poFontPointHdr = (TABMAPObjFontPoint)poObjHdr;

            poFontPointHdr.m_nX = nX;
            poFontPointHdr.m_nY = nY;

            poFontPointHdr.SetMBR(nX, nY, nX, nY);

            // Symbol number and point size are cut to one byte each.
            poFontPointHdr.m_nSymbolId = (byte)(M_SSymbolDef.nSymbolNo);
            poFontPointHdr.m_nPointSize = (byte)(M_SSymbolDef.nPointSize);
            poFontPointHdr.m_nFontStyle = m_nFontStyle;
            poFontPointHdr.m_nR = GlobalFunction.COLOR_R(M_SSymbolDef.rgbColor);
            poFontPointHdr.m_nG = GlobalFunction.COLOR_G(M_SSymbolDef.rgbColor);
            poFontPointHdr.m_nB = GlobalFunction.COLOR_B(M_SSymbolDef.rgbColor);
            // Stored in tenths of a degree, rounded: 45.53 becomes 455.
            poFontPointHdr.m_nAngle = (short)GlobalFunction.ROUND_INT(m_dAngle * 10);
                        
            M_NFontDefIndex = poMapFile.WriteFontDef(M_SFontDef);
            // The font index is cut to one byte.
            poFontPointHdr.m_nFontId = (byte)M_NFontDefIndex;

            // Errors raised by WriteFontDef or earlier fail the write.
            if (CPLErrorClass.CPLGetLastErrorNo() != 0)
                return -1;

            return 0;
        }

        //--------------------------------------------------------------------
        // TABFontPoint::ReadGeometryFromMIFFile()
        //
        // Reads feature geometry from MIF as well as attribues that are specified
        // on the next line.
        //--------------------------------------------------------------------
        public override int ReadGeometryFromMIFFile(MIDDATAFile fp)
        {
            OGRGeometry poGeom;
            List<string> papszFields = null;

            /*-------------------------------------------------------------
             *  Geometry
             * Format: Point x y
             *------------------------------------------------------------*/
            papszFields = CPLString.CSLTokenizeString2(fp.GetSavedLine(), " \t", CSLT_HONOURSTRINGS);
            if( CPLString.CSLCount(papszFields) != 3)
            {
                papszFields.Clear();
                papszFields = null;
                return -1;
            }

            double dX = fp.GetXTrans(System.Convert.ToDouble(papszFields[1], System.Globalization.CultureInfo.InvariantCulture));
            double dY = fp.GetYTrans(System.Convert.ToDouble(papszFields[2], System.Globalization.CultureInfo.InvariantCulture));

            papszFields.Clear();
            papszFields = null;

            /*-------------------------------------------------------------
             *  Font Attributes
             * Format:
             * Symbol (symbolNo,rgb,size,"fontName",style,angle)
             *------------------------------------------------------------*/
            string pszLine = fp.GetLastLine();
            // Font name is read from the tokens with quotes removed, so a quoted name with spaces
            // stays one field.
            papszFields = CPLString.CSLTokenizeStringComplex(pszLine, " ,()\t", true, false);


            // "Symbol" + 6 values = 7
            if (CPLString.CSLCount(papszFields) != 7)
            {
                papszFields = null;
                return -1;
            }

            SetSymbolNo((short)(System.Convert.ToInt32(papszFields[1])));
            SetSymbolColor((int)(System.Convert.ToInt32(papszFields[2])));
            SetSymbolSize((short)(System.Convert.ToInt32(papszFields[3])));
            SetFontName(papszFields[4]);
            SetFontStyleMIFValue((int)(System.Convert.ToInt32(papszFields[5])));
            SetSymbolAngle(System.Convert.ToSingle(papszFields[6], System.Globalization.CultureInfo.InvariantCulture));

            papszFields.Clear();
            papszFields = null;


            // Read next line, until next feature is found.
            do
            {
                pszLine = fp.GetLine();
            } while (pszLine != null && !fp.IsValidFeature(pszLine));  // check for end of list

            poGeom = new OGRPoint(dX, dY);
            SetGeometryDirectly(poGeom);

            SetMBR(dX, dY, dX, dY);

            return 0;
        }

        //--------------------------------------------------------------------
        // TABFontPoint::WriteGeometryToMIFFile()
        //--------------------------------------------------------------------
        public override int WriteGeometryToMIFFile(MIDDATAFile fp)
        {
            OGRGeometry poGeom = GetGeometryRef();
            OGRPoint poPoint = null;

            // Assert the geometry type, and set bounding box with point as bounds!
            if (poGeom != null && GlobalFunction.wkbFlatten((int)(uint)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPoint)
                poPoint = (OGRPoint)poGeom;
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 7, "TABFontPoint: Missing or Invalid Geometry!");
                return -1;
            }

            fp.WriteLine("Point %.15g %.15g\n", poPoint.getX(), poPoint.getY());

            // The font name is written between double quotes so a name with spaces reads back as
            // one token.
            fp.WriteLine("    Symbol (%d,%d,%d,\"%s\",%d,%.15g)\n",
                      GetSymbolNo(),
                      GetSymbolColor(),
                      GetSymbolSize(),
                      GetFontNameRef(),
                      GetFontStyleMIFValue(),
                      GetSymbolAngle());

            return 0;
        }

        #region Style
        public override string GetStyleString()
        {
            if (m_pszStyleString == null)
            {
                // Build a symbol style string on the fly.
                m_pszStyleString = GetSymbolStyleString(GetSymbolAngle());
            }

            return m_pszStyleString;
        }
        #endregion Style

        #region Fonts
        // In .MIF/.TAB, style is represented as a bit-combination
        //  from the enum TABFontStyle. eg. 0x0001+0x0010 = Bold+Italic
        // In .MAP, styles use different bits.
        //
        // When expected to return the style as used in .MIF files, we need the
        // following conversion:
        //
        //   MIF = ((MAP & 0xff) |
        //          ((MAP & 0xfe00) >> 1) );
        //
        public int GetFontStyleMIFValue()
        {
            // Map bit 8 is dropped and bits 9..15 move down one place: map 0x0201 gives MIF
            // 0x0101.
            return ((m_nFontStyle & 0xff) | ((m_nFontStyle & 0xfe00) >> 1));
        }

        //
        // The SetFontStyleMIFValue() method takes a MIF style as parameter
        // similarly to GetFontStyleMIFValue(), and makes the necessary conversions to
        // store the style using the .MAP representation in m_nFontStyle.
        //
        //   MAP = ((MIF & 0xff) |
        //          ((MIF & 0x7f00) << 1) )
        //
        public void SetFontStyleMIFValue(int nStyle)
        {
            // Reverse of the getter: MIF 0x0101 gives map 0x0201; MIF bit 15 is dropped and map
            // bit 8 is left clear.
            m_nFontStyle = (short)((nStyle & 0xff) | ((nStyle & 0x7f00) << 1));
        }

        //
        // .TAB font styles are represented using the same bit values as .MAP.
        // Therefore no conversion is necessary to go between the various representations.
        //
        public int GetFontStyleTABValue()
        {
            return m_nFontStyle;
        }
        //
        // Store the font style using the .MAP styles
        //
        public void SetFontStyleTABValue(int nStyle)
        {
            m_nFontStyle = (short)nStyle;
        }
        public double GetSymbolAngle()
        {
            return m_dAngle;
        }

        /// <summary>
        /// Puts the angle in 0..360: -90 becomes 270 and 450 becomes 90; exactly 360 is kept as is.
        /// </summary>
        public void SetSymbolAngle(double dAngle)
        {
            while (dAngle < 0.0)
                dAngle += 360.0;
            while (dAngle > 360.0)
                dAngle -= 360.0;

            m_dAngle = dAngle;
        }
        #endregion Fonts

        #region TABFeatureFontBase
        public virtual int M_NFontDefIndex
        {
            get { return tabFeatureFont.M_NFontDefIndex; }
            set { tabFeatureFont.M_NFontDefIndex = value; }
        }

        public virtual TABFontDef M_SFontDef // Assigned at the constructor
        {
            get { return tabFeatureFont.M_SFontDef; }
            set { tabFeatureFont.M_SFontDef = value; }
        }

        public virtual int GetFontDefIndex()
        {
            return tabFeatureFont.GetFontDefIndex();
        }

        public virtual TABFontDef GetFontDefRef()
        {
            return tabFeatureFont.GetFontDefRef();
        }

        public virtual string GetFontNameRef()
        {
            return tabFeatureFont.GetFontNameRef();
        }

        public virtual void SetFontName(string pszName)
        {
            tabFeatureFont.SetFontName(pszName);
        }

        public virtual void DumpFontDef(Stream fpOut)
        {
            tabFeatureFont.DumpFontDef(fpOut);
        }
        #endregion TABFeatureFontBase
    }
}
