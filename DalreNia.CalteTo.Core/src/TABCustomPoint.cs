/*
 * Represents a point feature drawn with a custom symbol; on top of TABPoint it carries a symbol
 * definition, a font definition and a one-byte custom style. It moves this data between the
 * feature and MAP object headers of type 43 or 44, converting integer coordinates through the map
 * file's coordinate system. It also moves it between the feature and MIF text, as a Point line
 * followed by a Symbol line. Font state lives in a TABFeatureFontBase instance to which every font
 * member forwards. Read and write methods report failure by returning -1.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Collections.Concurrent;

namespace DalreNia.CalteTo.Core
{
    internal class TABCustomPoint : TABPoint, ITABFeatureFont
    {
        /// <summary>
        /// These are tokenizer flags; only CSLT_HONOURSTRINGS is passed in this class.
        /// </summary>
        private const int CSLT_HONOURSTRINGS = 1;
        private const int CSLT_ALLOWEMPTYTOKENS = 2;
        private const int CSLT_PRESERVEQUOTES = 4;
        private const int CSLT_PRESERVEESCAPES = 8;

        /// <summary>
        /// These are the two MAP object type codes the read path accepts; a header of any other
        /// type is rejected with -1.
        /// </summary>
        private const int TAB_GEOM_CUSTOMSYMBOL_C = 43;
        private const int TAB_GEOM_CUSTOMSYMBOL = 44;

        /// <summary>
        /// The style byte is copied unchanged between the object header, the MIF Symbol clause and
        /// clones, and m_nUnknown_ passes through the MAP header the same way.
        /// </summary>
        protected byte m_nCustomStyle;
        public byte m_nUnknown_;

        private TABFeatureFontBase tabFeatureFontBase;

        public TABCustomPoint(OGRFeatureDefn poDefnIn)
            : base(poDefnIn)
        {
            this.m_nCustomStyle = this.m_nUnknown_ = 0;
            tabFeatureFontBase = new TABFeatureFontBase();
        }

        public override TABFeatureClass GetFeatureClass()
        {
            return TABFeatureClass.TABFCCustomPoint;
        }

        public override TABFeature CloneTABFeature(OGRFeatureDefn poNewDefn)
        {
            // A null poNewDefn falls back to this feature's own definition. The symbol and font
            // definitions are assigned from the reference getters, and the custom style byte is
            // copied.
            TABCustomPoint poNew = new TABCustomPoint(poNewDefn != null ? poNewDefn : GetDefnRef());

            CopyTABFeatureBase(poNew);

            poNew.M_SSymbolDef = GetSymbolDefRef();
            poNew.M_SFontDef = GetFontDefRef();
            poNew.SetCustomSymbolStyle(GetCustomSymbolStyle());

            return poNew;
        }

        /// <summary>
        /// Returns 0 at once when only coordinate-block data is asked for, because a custom point
        /// keeps everything in its object header. Otherwise the header is cast to
        /// TABMAPObjCustomPoint, and the symbol and font definitions are loaded by their stored
        /// indices. The single integer point becomes both the geometry and a zero-size double MBR,
        /// while the integer MBR is copied from the header.
        /// </summary>
        public override int ReadGeometryFromMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
            double dX = 0;
            double dY = 0;

            if (bCoordBlockDataOnly)
                return 0;

            m_nMapInfoType = poObjHdr.m_nType;
            if ((m_nMapInfoType != TAB_GEOM_CUSTOMSYMBOL) && (m_nMapInfoType != TAB_GEOM_CUSTOMSYMBOL_C))
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)TABErrNum.TAB_AssertionFailed, "ReadGeometryFromMAPFile(): unsupported geometry type {0} (0x{1:x2})", m_nMapInfoType, m_nMapInfoType);
                return -1;
            }

            TABMAPObjCustomPoint poObjHdrT = (TABMAPObjCustomPoint)poObjHdr;

            this.m_nUnknown_ = poObjHdrT.m_nUnknown_;
            this.m_nCustomStyle = poObjHdrT.m_nCustomStyle;

            this.M_NSymbolDefIndex = poObjHdrT.m_nSymbolId;
            poMapFile.ReadSymbolDef(this.M_NSymbolDefIndex, this.M_SSymbolDef);

            this.M_NFontDefIndex = poObjHdrT.m_nFontId;
            poMapFile.ReadFontDef(this.M_NFontDefIndex, this.M_SFontDef);

            poMapFile.Int2Coordsys(poObjHdrT.m_nX, poObjHdrT.m_nY, ref dX, ref dY);
            OGRGeometry poGeom = new OGRPoint(dX, dY);

            SetGeometryDirectly(poGeom);
            SetMBR(dX, dY, dX, dY);
            SetIntMBR(poObjHdr.m_nMinX, poObjHdr.m_nMinY, poObjHdr.m_nMaxX, poObjHdr.m_nMaxY);

            return 0;
        }

        /// <summary>
        /// A type mismatch only raises an assertion, and the write goes on. The point is converted
        /// to integer coordinates and its MBR collapses to that single point. The symbol and font
        /// definitions are written to the map file, and the indices it returns are stored in the
        /// header as bytes. A nonzero last CPL error at the end makes the result -1.
        /// </summary>
        public override int WriteGeometryToMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
            int nX = 0;
            int nY = 0;

            if (bCoordBlockDataOnly)
                return 0;

            if (!(this.m_nMapInfoType == poObjHdr.m_nType))
            {
                CPLErrorClass._CPLAssert("m_nMapInfoType == poObjHdr.m_nType", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            }

            OGRGeometry poGeometry = GetGeometryRef();
            OGRPoint poPoint;
            if ((poGeometry != null) && (GlobalFunction.wkbFlatten((int)poGeometry.getGeometryType()) == OGRwkbGeometryType.wkbPoint))
                poPoint = (OGRPoint)poGeometry;
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)TABErrNum.TAB_AssertionFailed, "TABCustomPoint: Missing or Invalid Geometry!");
                return -1;
            }

            poMapFile.Coordsys2Int(poPoint.getX(), poPoint.getY(), ref nX, ref nY, false);

            TABMAPObjCustomPoint poObjHdrT = (TABMAPObjCustomPoint)poObjHdr;

            poObjHdrT.m_nX = nX;
            poObjHdrT.m_nY = nY;
            poObjHdrT.SetMBR(nX, nY, nX, nY);

            poObjHdrT.m_nUnknown_ = this.m_nUnknown_;
            poObjHdrT.m_nCustomStyle = this.m_nCustomStyle;

            this.M_NSymbolDefIndex = poMapFile.WriteSymbolDef(this.M_SSymbolDef);
            poObjHdrT.m_nSymbolId = (byte)this.M_NSymbolDefIndex;

            this.M_NFontDefIndex = poMapFile.WriteFontDef(this.M_SFontDef);
            poObjHdrT.m_nFontId = (byte)this.M_NFontDefIndex;

            if (CPLErrorClass.CPLGetLastErrorNo() != 0)
                return -1;

            return 0;
        }

        /// <summary>
        /// Expects the saved line to hold the Point clause and the last line to hold the Symbol
        /// clause.
        /// </summary>
        public override int ReadGeometryFromMIFFile(MIDDATAFile fp)
        {
            OGRGeometry poGeom = null;

            List<string> papszLineBuf = null;
            string pszLine = null;

            // The saved line must be "Point x y", giving exactly three tokens. A non-numeric token
            // makes Convert.ToDouble throw FormatException instead of returning -1.
            papszLineBuf = CPLString.CSLTokenizeString2(fp.GetSavedLine(), " \t", CSLT_HONOURSTRINGS);
            if (CPLString.CSLCount(papszLineBuf) != 3)
            {
                papszLineBuf.Clear(); papszLineBuf = null;
                return -1;
            }

            // Coordinates are parsed in double precision with the invariant culture before the
            // transform.
            double dX = fp.GetXTrans(Convert.ToDouble(papszLineBuf[1], System.Globalization.CultureInfo.InvariantCulture));
            double dY = fp.GetYTrans(Convert.ToDouble(papszLineBuf[2], System.Globalization.CultureInfo.InvariantCulture));
            papszLineBuf.Clear(); papszLineBuf = null;

            // The line is split on spaces, commas, parentheses and tabs, and exactly five tokens
            // are required. After the keyword, indices 1 to 4 are font name, color, size and
            // custom style.
            papszLineBuf = CPLString.CSLTokenizeStringComplex(fp.GetLastLine(), " ,()\t", true, false);

            if (CPLString.CSLCount(papszLineBuf) != 5)
            {
                papszLineBuf.Clear(); papszLineBuf = null;
                return -1;
            }
            SetFontName(papszLineBuf[1]);
            // Example: tokens "255", "12" and "0" at indices 2 to 4 set color 255, size 12 and
            // style 0. Each is parsed with Convert.ToInt32, and size and style are then cast to
            // byte.
            SetSymbolColor(Convert.ToInt32(papszLineBuf[2]));
            SetSymbolSize((byte)Convert.ToInt32(papszLineBuf[3]));
            this.m_nCustomStyle = (byte)Convert.ToInt32(papszLineBuf[4]);
            papszLineBuf.Clear(); papszLineBuf = null;

            poGeom = new OGRPoint(dX, dY);
            SetGeometryDirectly(poGeom);
            SetMBR(dX, dY, dX, dY);

            // Skips the rest of this feature's lines until IsValidFeature accepts one, leaving the
            // reader at the start of the next feature. The end of input also stops the loop, and
            // the result is still 0.
            while ((pszLine = fp.GetLine()) != null)
            {
                if (fp.IsValidFeature(pszLine))
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Writes the two lines that ReadGeometryFromMIFFile parses: first the coordinates, then
        /// font name, color, size and custom style in the same order. A missing or non-point
        /// geometry returns -1 before anything is written.
        /// </summary>
        public override int WriteGeometryToMIFFile(MIDDATAFile fp)
        {
            OGRGeometry poGeom = GetGeometryRef();
            OGRPoint poPoint;

            if (poGeom != null &&
                GlobalFunction.wkbFlatten((int)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPoint)
                poPoint = (OGRPoint)poGeom;
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)TABErrNum.TAB_AssertionFailed, "TABCustomPoint: Missing or Invalid Geometry!");
                return -1;
            }

            fp.WriteLine("Point %.15g %.15g\n", poPoint.getX(), poPoint.getY());
            fp.WriteLine("    Symbol (\"%s\",%d,%d,%d)\n", GetFontNameRef(), GetSymbolColor(), GetSymbolSize(), m_nCustomStyle);

            return 0;
        }

        public override String GetStyleString()
        {
            // The symbol style string is built on the first call and kept in m_pszStyleString;
            // later calls return the stored value.
            if (this.m_pszStyleString == null)
            {
                this.m_pszStyleString = this.GetSymbolStyleString(0.0);
            }
            return this.m_pszStyleString;
        }


        public byte GetCustomSymbolStyle()
        {
            return this.m_nCustomStyle;
        }

        public void SetCustomSymbolStyle(byte nStyle)
        {
            this.m_nCustomStyle = nStyle;
        }

        #region ITABFeatureFont Members

        /// <summary>
        /// These font members forward to tabFeatureFontBase, which holds the font index and
        /// definition that the MAP read and write paths fill and store.
        /// </summary>
        public virtual int M_NFontDefIndex
        {
            get
            {
                return tabFeatureFontBase.M_NFontDefIndex;
            }
            set
            {
                tabFeatureFontBase.M_NFontDefIndex = value;
            }
        }

        public virtual TABFontDef M_SFontDef
        {
            get
            {
                return tabFeatureFontBase.M_SFontDef;
            }
            set
            {
                tabFeatureFontBase.M_SFontDef = value;
            }
        }

        public virtual int GetFontDefIndex()
        {
            return tabFeatureFontBase.GetFontDefIndex();
        }

        public virtual TABFontDef GetFontDefRef()
        {
            return tabFeatureFontBase.GetFontDefRef();
        }

        public virtual string GetFontNameRef()
        {
            return tabFeatureFontBase.GetFontNameRef();
        }

        #endregion

        public virtual void SetFontName(string pszName)
        {
            tabFeatureFontBase.SetFontName(pszName);
        }

        public virtual void DumpFontDef(Stream fpOut)
        {
            tabFeatureFontBase.DumpFontDef(fpOut);
        }
    }
}
