using System;
using System.Collections.Generic;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Defines a TABPoint feature   
    /// </summary>
    class TABPoint : TABRegion, ITABFeatureSymbol
    {
        /// <summary>
        /// Flag values passed to the tokenizer; only the honour-strings flag is used, so a quoted
        /// token with spaces stays one field.
        /// </summary>
        private const int CSLT_HONOURSTRINGS = 0x0001;    // Honour double-quoted strings.
        private const int CSLT_ALLOWEMPTYTOKENS = 0x0002; // Allow empty tokens between delimiter characters.
        private const int CSLT_PRESERVEQUOTES = 0x0004;
        private const int CSLT_PRESERVEESCAPES = 0x0008;

        // DO NOT MODIFY DIRECTLY
        private TABFeatureSymbolBase tabFeatureSymbol;
        public TABFeatureSymbolBase TabFeatureSymbol
        {
            get { return tabFeatureSymbol; }
        }

        /// <summary>
        /// The symbol holder is created only after the base constructor has run, so base code must
        /// not reach TabFeatureSymbol during construction.
        /// </summary>
        public TABPoint(OGRFeatureDefn poDefnIn)
            : base(poDefnIn)
        {
            tabFeatureSymbol = new TABFeatureSymbolBase();
        }

        public override TABFeatureClass GetFeatureClass()
        {
            return TABFeatureClass.TABFCPoint;
        }

        /// <summary>
        /// Picks the map-file object type from the feature class, so subclasses overriding
        /// GetFeatureClass get 41 or 44 without overriding this method.
        /// </summary>
        public override int ValidateMapInfoType(TABMAPFile poMapFile)
        { 
            //  Set proper symbol type depending on actual generic class.
            OGRGeometry poGeom = GetGeometryRef();
            // Geometry types are flattened first, so a point with a Z or M flag still counts as a
            // point.
            if (poGeom != null && GlobalFunction.wkbFlatten((int)(uint)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPoint)
            {
                switch (GetFeatureClass())
                {
                  case TABFeatureClass.TABFCFontPoint:
                    m_nMapInfoType = 41;
                    break;
                  case TABFeatureClass.TABFCCustomPoint:
                    m_nMapInfoType = 44;
                    break;
                  case TABFeatureClass.TABFCPoint:
                  default:
                    m_nMapInfoType = 2;
                    break;
                } 
            }
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 7, "TABPoint: Missing or Invalid Geometry!");
                // Type 0 marks a feature that cannot be written; the bounding box is still updated
                // below.
                m_nMapInfoType = 0;
            }

            // Runs on both branches, so the bounding box is refreshed even for a rejected
            // geometry.
            UpdateMBR(poMapFile);

            return m_nMapInfoType;
        }

        public override TABFeature CloneTABFeature(OGRFeatureDefn poNewDefn)
        {
            // With no new definition given, the clone shares this feature's definition.
            TABPoint poFeature = new TABPoint(poNewDefn != null ? poNewDefn : GetDefnRef());

            CopyTABFeatureBase(poFeature);
            // Only the symbol definition is carried over; the symbol index stays at its default of
            // -1 until the clone is written.
            poFeature.TabFeatureSymbol.M_SSymbolDef = GetSymbolDefRef();

            return poFeature;
        }

        public double GetX()
        {
            OGRGeometry poGeom = GetGeometryRef();
            OGRPoint poPoint = null;

            // Assert the geometry type, and set point if we have a point geom
            if (poGeom != null && GlobalFunction.wkbFlatten((int)(uint)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPoint)
                poPoint = (OGRPoint)poGeom;
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 7, "TABPoint: Missing or Invalid Geometry!");
                // A missing or non-point geometry gives 0.0 after raising an error, so callers
                // must check the error state to tell it from a real zero.
                return 0.0;
            }

            return poPoint.getX();
        }

        public double GetY()
        {
            OGRGeometry poGeom = GetGeometryRef();
            OGRPoint poPoint = null;
            if (poGeom != null && GlobalFunction.wkbFlatten((int)(uint)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPoint)
                poPoint = (OGRPoint)poGeom;
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 7, "TABPoint: Missing or Invalid Geometry!");
                return 0.0;
            }

            return poPoint.getY();
        }

        //------------------------------------------------------------------
        // Overloads for TABFeature virtual methods.
        // Note that not all methods are overriden ... only those that need to
        // be different for each geometry type.
        //------------------------------------------------------------------
        public override int ReadGeometryFromMAPFile(TABMAPFile poMapFile, TABMAPObjHdr poObjHdr, bool bCoordBlockDataOnly, ref TABMAPCoordBlock ppoCoordBlock)
        {
            double dX = 0.0;
            double dY = 0.0;


            // With bCoordBlockDataOnly set, points have no coordinate block to read, so the header
            // is left untouched.
            if (bCoordBlockDataOnly)
                return 0;  // Nothing to do.

            m_nMapInfoType = poObjHdr.m_nType;

            // This method should be used for a TABFCPoint only.
            if (!(m_nMapInfoType == 2 ||
                  m_nMapInfoType == 1))
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure,
                          7,
                          "ReadGeometryFromMAPFile(): unsupported geometry type {0} ({1}2.2x)",
                          m_nMapInfoType,
                          m_nMapInfoType);
                return -1;
            }


            TABMAPObjPoint poPointHdr = (TABMAPObjPoint)poObjHdr;
            // The header holds an index into the symbol table; the definition is read from the
            // table using that index.
            tabFeatureSymbol.M_NSymbolDefIndex = poPointHdr.m_nSymbolId;

            poMapFile.ReadSymbolDef(tabFeatureSymbol.M_NSymbolDefIndex, tabFeatureSymbol.M_SSymbolDef);

            // Coordinates of points need to converted.
            poMapFile.Int2Coordsys(poPointHdr.m_nX, poPointHdr.m_nY,
                                   ref dX, ref dY);

            // The header stores integer coordinates, which are turned into real coordinates above
            // before the geometry is built.
            OGRGeometry poGeom = new OGRPoint(dX, dY);
            SetGeometryDirectly(poGeom);

            SetMBR(dX, dY, dX, dY);
            // The integer bounding box is copied from the header as stored, not worked out again
            // from the point.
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


            // Nothing is written to the coordinate block for a point; everything goes into the
            // object header.
            if (bCoordBlockDataOnly)
                return 0;  // Nothing to do.

            // The header must have been built for the type chosen by ValidateMapInfoType; a
            // mismatch only raises an assertion and writing goes on.
            if (!(m_nMapInfoType == poObjHdr.m_nType))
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
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 7, "TABPoint: Missing or Invalid Geometry!");
                return -1;
            }

            // Coordinates of points need to converted.
            poMapFile.Coordsys2Int(poPoint.getX(), poPoint.getY(),
                                   ref nX, ref nY);

            // Write point-specific info to the object header instance.
            TABMAPObjPoint poPointHdr = (TABMAPObjPoint)poObjHdr;

            poPointHdr.m_nX = nX;
            poPointHdr.m_nY = nY;

            // A point's bounding box shrinks to the point itself, so min and max are equal.
            poPointHdr.SetMBR(nX, nY, nX, nY);

            tabFeatureSymbol.M_NSymbolDefIndex = poMapFile.WriteSymbolDef(tabFeatureSymbol.M_SSymbolDef);
            // The symbol index is cut to one byte, so only the low 8 bits of indices above 255 are
            // kept.
            poPointHdr.m_nSymbolId = (byte)tabFeatureSymbol.M_NSymbolDefIndex;

            // Any error recorded earlier, including one from WriteSymbolDef, fails the write.
            if (CPLErrorClass.CPLGetLastErrorNo() != 0)
                return -1;

            return 0;
        }

        public override int ReadGeometryFromMIFFile(MIDDATAFile fp)
        {

            OGRGeometry poGeom;

            List<string> papszFields = null;

            // The saved line must be exactly "Point x y"; any other token count rejects the
            // feature.
            papszFields = CPLString.CSLTokenizeString2(fp.GetSavedLine(), " \t", CSLT_HONOURSTRINGS);
            if (CPLString.CSLCount(papszFields) != 3)
            {
                papszFields.Clear();
                papszFields = null;

                return -1;
            }

            // Coordinates are parsed in double precision with the invariant culture before the
            // transform.
            double dX = fp.GetXTrans(System.Convert.ToDouble(papszFields[1], System.Globalization.CultureInfo.InvariantCulture));
            double dY = fp.GetYTrans(System.Convert.ToDouble(papszFields[2], System.Globalization.CultureInfo.InvariantCulture));

            papszFields.Clear();
            papszFields = null;

            // The symbol clause is optional; if the last line is not a four-token SYMBOL clause,
            // the default symbol stays.
            string pszLine = fp.GetLastLine();
            if (pszLine != null)
                papszFields = CPLString.CSLTokenizeStringComplex(pszLine, " ,()\t", true, false);

            if (CPLString.CSLCount(papszFields) == 4 &&
                GlobalFunction.EQUAL(papszFields[0], "SYMBOL"))
            {
                SetSymbolNo((short)(System.Convert.ToInt32(papszFields[1])));
                SetSymbolColor(System.Convert.ToInt32(papszFields[2]));
                SetSymbolSize((short)(System.Convert.ToInt32(papszFields[3])));
            }
            if (papszFields != null)
                papszFields.Clear();
            papszFields = null;

            // Read next line, until next feature is found.
            for (; pszLine != null && !fp.IsValidFeature(pszLine);  // check for end of list
                    pszLine = fp.GetLine())
            {
            }
            poGeom = new OGRPoint(dX, dY);

            SetGeometryDirectly(poGeom);

            // The bounding box is set from the transformed coordinates; no integer bounding box is
            // set for text input.
            SetMBR(dX, dY, dX, dY);

            return 0;
        }

        public override int WriteGeometryToMIFFile(MIDDATAFile fp)
        {
            OGRGeometry poGeom = GetGeometryRef();
            OGRPoint poPoint = null;

            // Assert the geometry type, and set bounding box with point as bounds!
            if (poGeom != null && GlobalFunction.wkbFlatten((int)(uint)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPoint)
                poPoint = (OGRPoint)poGeom;
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 7, "TABPoint: Missing or Invalid Geometry!");
                return -1;
            }

            // Uses %.15g so a double survives the write and read back without loss.
            fp.WriteLine("Point %.15g %.15g\n", poPoint.getX(), poPoint.getY());

            fp.WriteLine("    Symbol (%d,%d,%d)\n",
                          GetSymbolNo(),
                          GetSymbolColor(),
                          GetSymbolSize());

            return 0;
        }

        /**
        * Returns a OGR style string for feature, or NULL if there is no
        * defined style for this feature.
        *
        * Some format drivers might only return a part of the features style that
        * they can represent (for instance, MapInfo .tab format will not return a
        * pen color if the feature is a text feature.)
        */
        public override string GetStyleString()
        {
            // The style string is built once and cached; later symbol changes do not reset it
            // here.
            if (m_pszStyleString == null)
            {
                // Build a symbol style string on the fly.
                m_pszStyleString = GetSymbolStyleString(0.0);
            }

            return m_pszStyleString;
        }

        #region diagnostics
        /**
        * Dump object in a format "similar" to a point in .MIF file.
        * If fpOut==NULL, then output goes to stdout.
        */
        public override void DumpMIF(Stream fsOut)
        {
            OGRGeometry poGeom = GetGeometryRef();
            OGRPoint poPoint = null;
            // Assert the geometry type, and set bounding box with point as bounds!
            if (poGeom != null && GlobalFunction.wkbFlatten((int)(uint)poGeom.getGeometryType()) == OGRwkbGeometryType.wkbPoint)
                poPoint = (OGRPoint)poGeom;
            else
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 7, "TABPoint: Missing or Invalid Geometry!");
                return;
            }

            // With a null stream, output goes to standard output.
            StreamWriter fpOut;
            if (fsOut == null)
            {
                fpOut = new StreamWriter(Console.OpenStandardOutput());
            }
            else
            {
                fpOut = new StreamWriter(fsOut);
            }

            fpOut.Write("POINT {0,15} {1,15}\n", poPoint.getX(), poPoint.getY());
            // The symbol and font dumps open their own writers on the same stream, so this writer
            // is flushed before each of them and at the end, leaving the stream passed in open.
            fpOut.Flush();
            DumpSymbolDef(fsOut);

            // Cast on feature class because the font and custom point subclasses share this dump.
            if (GetFeatureClass() == TABFeatureClass.TABFCFontPoint)
            {
                TABFontPoint poFP = (TABFontPoint)this;
                fpOut.Write("  m_nFontStyle     = {0} ({1})\n", poFP.GetFontStyleTABValue(), poFP.GetFontStyleTABValue());
                fpOut.Flush();
                poFP.DumpFontDef(fsOut);
            }
            if (GetFeatureClass() == TABFeatureClass.TABFCCustomPoint)
            {
                TABCustomPoint poCP = (TABCustomPoint)this;
                fpOut.Write("  m_nUnknown_      = {0} ({1})\n", poCP.m_nUnknown_, poCP.m_nUnknown_);
                fpOut.Write("  m_nCustomStyle   = {0} ({1})\n", poCP.GetCustomSymbolStyle(), poCP.GetCustomSymbolStyle());
                fpOut.Flush();
                poCP.DumpFontDef(fsOut);
            }

            fpOut.Flush();
        }
        #endregion diagnostics

        // TABFeatureSymbolBase


        public virtual int M_NSymbolDefIndex
        {
            get { return tabFeatureSymbol.M_NSymbolDefIndex; }
            set { tabFeatureSymbol.M_NSymbolDefIndex = value; }
        }


        /// <summary>
        /// The holder starts with the shared default symbol definition, so changing fields through
        /// it may change that default for other features.
        /// </summary>
        public virtual TABSymbolDef M_SSymbolDef // Assigned at the constructor
        {
            get { return tabFeatureSymbol.M_SSymbolDef; }
            set { tabFeatureSymbol.M_SSymbolDef = value; }
        }

        public virtual int GetSymbolDefIndex()
        {
            return tabFeatureSymbol.GetSymbolDefIndex();
        }

        public virtual TABSymbolDef GetSymbolDefRef()
        {
            return tabFeatureSymbol.GetSymbolDefRef();
        }

        public virtual short GetSymbolNo()
        {
            return tabFeatureSymbol.GetSymbolNo();
        }

        public virtual short GetSymbolSize()
        {
            return tabFeatureSymbol.GetSymbolSize();
        }

        public virtual int GetSymbolColor()
        {
            return tabFeatureSymbol.GetSymbolColor();
        }

        public virtual void SetSymbolNo(short val)
        {
            tabFeatureSymbol.SetSymbolNo(val);
        }

        public virtual void SetSymbolSize(short val)
        {
            tabFeatureSymbol.SetSymbolSize(val);
        }

        public virtual void SetSymbolColor(int clr)
        {
            tabFeatureSymbol.SetSymbolColor(clr);
        }

        public virtual string GetSymbolStyleString(double dfAngle)
        {
            return tabFeatureSymbol.GetSymbolStyleString(dfAngle);
        }

        public virtual void SetSymbolFromStyleString(string pszStyleString)
        {
            tabFeatureSymbol.SetSymbolFromStyleString(pszStyleString);
        }

        public virtual void DumpSymbolDef(Stream fpOut)
        {
            tabFeatureSymbol.DumpSymbolDef(fpOut);
        }
    }
}
