/*
 * Holds one MapInfo record's attribute values and a bounding rectangle, kept twice: once in layer
 * coordinates and once in the integer coordinates of the .MAP file. It is both the record type for
 * features without geometry and the base that the geometry classes derive from.
 * CreateFromMapInfoType picks the class to build from a type code read from the file. The DAT and
 * MID methods then move attribute values between the fields and the file, while the MAP and MIF
 * methods of this class read or write no coordinates. UpdateMBR fills both rectangles from the
 * current geometry, and ValidateCoordType builds on it to choose compressed or regular coordinates
 * and an origin, so it gives meaningful bounds only after the geometry is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// This is an abstract class to represent a MapInfo feature (i.e. a record from a .MAP/.DAT file)
    /// with both attribute and geometry information.
    /// 
    /// The CloneTABFeature() and TABFeature::GetFeatureClass() methods both returns the exact TABFeature-derived
    /// class of the feature.  They both allow casting the feature to the actual instantiable class to get
    /// direct access to the class specific members.
    /// </summary>
    internal class TABFeature : OGRFeature
    {
        /// <summary>
        /// Type code of the object as stored in the .MAP file. ValidateCoordType and
        /// ForceCoordTypeAndOrigin treat a code with remainder 2 mod 3 as the regular-coordinate
        /// form and the code one below it as the compressed form.
        /// </summary>
        protected int m_nMapInfoType;
        /// <summary>
        /// Bounding rectangle in layer coordinates; SetMBR keeps min &lt;= max on each axis.
        /// </summary>
        protected double m_dXMin;
        protected double m_dYMin;
        protected double m_dXMax;
        protected double m_dYMax;
        /// <summary>
        /// Same rectangle in the .MAP file's integer space. UpdateMBR fills it only when given a
        /// map file; SetIntMBR and ForceCoordTypeAndOrigin set it directly.
        /// </summary>
        protected int m_nXMin;
        protected int m_nYMin;
        protected int m_nXMax;
        protected int m_nYMax;
        /// <summary>
        /// Origin that compressed coordinates are measured from. It is the midpoint of the integer
        /// rectangle when set by ValidateCoordType, or any value passed to ForceCoordTypeAndOrigin.
        /// </summary>
        protected int m_nComprOrgX;
        protected int m_nComprOrgY;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="poDefnIn"></param>
        public TABFeature(OGRFeatureDefn poDefnIn)
            : base(poDefnIn)
        {
            // Starts with type code 0 and an all-zero rectangle until ValidateMapInfoType,
            // ValidateCoordType or UpdateMBR supply real values.
            m_nMapInfoType = 0;
            this.SetMBR(0.0, 0.0, 0.0, 0.0);
        }

        /// <summary>
        /// Copies what this class holds into poDestFeature: attribute values, geometry and both
        /// rectangles. CloneTABFeature calls it right after building the new feature.
        /// </summary>
        protected void CopyTABFeatureBase(TABFeature poDestFeature)
        {
            OGRFeatureDefn poDefn = this.GetDefnRef();

            // This is a reference comparison of the definition objects. Field values are copied
            // only when both features share the very same definition, so index iField names the
            // same field on both sides. With a different definition, the destination keeps its own
            // field values.
            if (poDefn == poDestFeature.GetDefnRef())
            {
                for (int iField = 0; iField < poDefn.GetFieldCount(); iField++)
                {
                    poDestFeature.SetField(iField, this.GetRawFieldRef(iField));
                }
            }

            /* -------------------------------------------------------------
             *  We don't copy the FID since this can cause confusion!
             *  If we don't copy it then CreateFeature() will automatically
             *  assign it a proper FID when the feature gets written to the 
             *  file.
             * ------------------------------------------------------------- */
            poDestFeature.SetGeometry(GetGeometryRef());

            // Copy the base TABFeature data
            double dXMin = 0.0, dYMin = 0.0, dXMax = 0.0, dYMax = 0.0;
            // The rectangle is read back as stored, so it reaches the destination already ordered
            // min <= max.
            this.GetMBR(ref dXMin, ref dYMin, ref dXMax, ref dYMax);
            poDestFeature.SetMBR(dXMin, dYMin, dXMax, dYMax);

            int nXMin = 0, nYMin = 0, nXMax = 0, nYMax = 0;
            // The integer rectangle is copied too, so the copy holds the same file bounds even
            // when no map file is at hand to recompute them.
            this.GetIntMBR(ref nXMin, ref nYMin, ref nXMax, ref nYMax);
            poDestFeature.SetIntMBR(nXMin, nYMin, nXMax, nYMax);
        }

        /// <summary>
        /// Recomputes both rectangles from the envelope of the current geometry. It returns -1 and
        /// leaves every rectangle field unchanged when there is no geometry; otherwise it returns
        /// 0. With a null poMapFile, only the layer-coordinate rectangle is updated and the integer
        /// one keeps its old values.
        /// </summary>
        public virtual int UpdateMBR(TABMAPFile poMapFile)
        {
            OGRGeometry poGeom = null;

            poGeom = this.GetGeometryRef();

            if (poGeom != null)
            {
                OGREnvelope sMBR = new OGREnvelope();

                poGeom.getEnvelope(sMBR);
                this.m_dXMin = sMBR.MinX;
                this.m_dYMin = sMBR.MinY;
                this.m_dXMax = sMBR.MaxX;
                this.m_dYMax = sMBR.MaxY;

                if (poMapFile != null)
                {
                    // The minimum and maximum corners are converted one at a time. No reordering
                    // is done afterwards, unlike SetMBR, so the integer rectangle takes whatever
                    // order Coordsys2Int yields.
                    poMapFile.Coordsys2Int(sMBR.MinX, sMBR.MinY,
                                    ref m_nXMin, ref m_nYMin, false);
                    poMapFile.Coordsys2Int(sMBR.MaxX, sMBR.MaxY,
                                    ref m_nXMax, ref m_nYMax, false);
                }

                return 0;
            }
            else
                return -1;
        }

        /// <summary>
        /// Factory that maps a .MAP object type code to the class able to hold that object. Each
        /// shape comes as a pair of codes, the _C form and the plain form, and both map to the same
        /// class. The compressed or regular choice is therefore carried by the type code, not by
        /// the class.
        /// </summary>
        public static TABFeature CreateFromMapInfoType(int nMapInfoType, OGRFeatureDefn poDefn)
        {
            TABFeature poNewFeature = null;

            switch (nMapInfoType)
            {
                case (int)TABGeomType.TAB_GEOM_NONE:
                    poNewFeature = new TABFeature(poDefn);
                    break;
                case (int)TABGeomType.TAB_GEOM_SYMBOL_C:
                case (int)TABGeomType.TAB_GEOM_SYMBOL:
                    poNewFeature = new TABPoint(poDefn);
                    break;
                case (int)TABGeomType.TAB_GEOM_FONTSYMBOL_C:
                case (int)TABGeomType.TAB_GEOM_FONTSYMBOL:
                    poNewFeature = new TABFontPoint(poDefn);
                    break;
                case (int)TABGeomType.TAB_GEOM_CUSTOMSYMBOL_C:
                case (int)TABGeomType.TAB_GEOM_CUSTOMSYMBOL:
                    poNewFeature = new TABCustomPoint(poDefn);
                    break;
                // Single lines, polylines and every multi-part line variant all become a
                // TABPolyline.
                case (int)TABGeomType.TAB_GEOM_LINE_C:
                case (int)TABGeomType.TAB_GEOM_LINE:
                case (int)TABGeomType.TAB_GEOM_POLYLINE_C:
                case (int)TABGeomType.TAB_GEOM_POLYLINE:
                case (int)TABGeomType.TAB_GEOM_V450_MULTIPLINE_C:  // Line/Region
                case (int)TABGeomType.TAB_GEOM_V450_MULTIPLINE:    // Line/Region
                case (int)TABGeomType.TAB_GEOM_MULTIPLINE_C:
                case (int)TABGeomType.TAB_GEOM_MULTIPLINE:
                case (int)TABGeomType.TAB_GEOM_V800_MULTIPLINE_C:
                case (int)TABGeomType.TAB_GEOM_V800_MULTIPLINE:
                    poNewFeature = new TABPolyline(poDefn);
                    break;
                case (int)TABGeomType.TAB_GEOM_ARC_C:
                case (int)TABGeomType.TAB_GEOM_ARC:
                    poNewFeature = new TABArc(poDefn);
                    break;
                // Every region variant, plain or compressed, becomes a TABRegion.
                case (int)TABGeomType.TAB_GEOM_REGION_C:
                case (int)TABGeomType.TAB_GEOM_REGION:
                case (int)TABGeomType.TAB_GEOM_V450_REGION_C:
                case (int)TABGeomType.TAB_GEOM_V450_REGION:
                case (int)TABGeomType.TAB_GEOM_V800_REGION_C:
                case (int)TABGeomType.TAB_GEOM_V800_REGION:
                    poNewFeature = new TABRegion(poDefn);
                    break;
                // Rectangles and rounded rectangles share one class.
                case (int)TABGeomType.TAB_GEOM_RECT_C:
                case (int)TABGeomType.TAB_GEOM_RECT:
                case (int)TABGeomType.TAB_GEOM_ROUNDRECT_C:
                case (int)TABGeomType.TAB_GEOM_ROUNDRECT:
                    poNewFeature = new TABRectangle(poDefn);
                    break;
                case (int)TABGeomType.TAB_GEOM_ELLIPSE_C:
                case (int)TABGeomType.TAB_GEOM_ELLIPSE:
                    poNewFeature = new TABEllipse(poDefn);
                    break;
                case (int)TABGeomType.TAB_GEOM_TEXT_C:
                case (int)TABGeomType.TAB_GEOM_TEXT:
                    poNewFeature = new TABText(poDefn);
                    break;
                case (int)TABGeomType.TAB_GEOM_MULTIPOINT_C:
                case (int)TABGeomType.TAB_GEOM_MULTIPOINT:
                case (int)TABGeomType.TAB_GEOM_V800_MULTIPOINT_C:
                case (int)TABGeomType.TAB_GEOM_V800_MULTIPOINT:
                    poNewFeature = new TABMultiPoint(poDefn);
                    break;
                case (int)TABGeomType.TAB_GEOM_COLLECTION_C:
                case (int)TABGeomType.TAB_GEOM_COLLECTION:
                case (int)TABGeomType.TAB_GEOM_V800_COLLECTION_C:
                case (int)TABGeomType.TAB_GEOM_V800_COLLECTION:
                    poNewFeature = new TABCollection(poDefn);
                    break;
                // An unknown code is not fatal. A warning is raised and a plain TABFeature is
                // returned, so the record's attributes can still be read while its geometry is
                // dropped.
                default:
                    poNewFeature = new TABFeature(poDefn);
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Warning, 11,
                              string.Format( "Unsupported object type {0} ({1}2.2x).  Feature will be returned with NONE geometry.", nMapInfoType, nMapInfoType));
                    break;
            }

            return poNewFeature;

        }


        /// <summary>
        /// Makes a plain TABFeature copy. Passing null keeps this feature's definition, which also
        /// causes attribute values to be copied. A different definition yields a copy with geometry
        /// and rectangles but with its own default field values.
        /// </summary>
        public virtual TABFeature CloneTABFeature(OGRFeatureDefn poNewDefn)
        {
            TABFeature poNewFeature = new TABFeature(poNewDefn != null ? poNewDefn : this.GetDefnRef());
            this.CopyTABFeatureBase(poNewFeature);

            return poNewFeature;
        }


        /// <summary>
        /// Reports the no-geometry class tag; a class that overrides it returns its own tag.
        /// </summary>
        public virtual TABFeatureClass GetFeatureClass()
        {
            return TABFeatureClass.TABFCNoGeomFeature;
        }


        /// <summary>
        /// Returns the code last stored by the constructor, ValidateMapInfoType, ValidateCoordType
        /// or ForceCoordTypeAndOrigin, without checking it.
        /// </summary>
        public virtual int GetMapInfoType() { return this.m_nMapInfoType; }


        /// <summary>
        /// For this class the map file is not consulted. The type is reset to TAB_GEOM_NONE and
        /// returned, discarding any code set earlier.
        /// </summary>
        public virtual int ValidateMapInfoType(TABMAPFile poMapFile)
        {
            m_nMapInfoType = (int)TABGeomType.TAB_GEOM_NONE;  // No Map Geometry.
            return m_nMapInfoType;
        }

        public void SetRecordDeleted(bool bDeleted)
        {
        }


        /// <summary>
        /// Reads the DAT file's current record into the feature in column order, choosing the
        /// reader from each column's declared type and width. The same index iField addresses both
        /// the file column and the feature field, so the feature definition must list fields in the
        /// file's order. Char, logical, date, time and datetime values are stored as strings,
        /// decimal and float as doubles, and integer and small int as ints.
        /// </summary>
        public virtual int ReadRecordFromDATFile(TABDATFile poDATFile)
        {
            if (poDATFile == null)
            {
                CPLErrorClass._CPLAssert("poDATFile!=null", DalreNia.CalteTo.Core.CPLErrorClass.sf.GetFileName(), DalreNia.CalteTo.Core.CPLErrorClass.sf.GetFileLineNumber());
            }

            for (int iField = 0, nNumFields = poDATFile.GetNumFields(); iField < nNumFields; iField++)
            {
                int nVal;
                double dValue;
                string pszStr;
                switch (poDATFile.GetFieldType(iField))
                {
                    case TABFieldType.TABFChar:
                        pszStr = poDATFile.ReadCharField(poDATFile.GetFieldWidth(iField));
                        this.SetField(iField, pszStr);
                        break;
                    case TABFieldType.TABFDecimal:
                        dValue = poDATFile.ReadDecimalField(poDATFile.GetFieldWidth(iField));
                        this.SetField(iField, dValue);
                        break;
                    case TABFieldType.TABFInteger:
                        nVal = poDATFile.ReadIntegerField(poDATFile.GetFieldWidth(iField));
                        this.SetField(iField, nVal);
                        break;
                    case TABFieldType.TABFSmallInt:
                        nVal = poDATFile.ReadSmallIntField(poDATFile.GetFieldWidth(iField));
                        this.SetField(iField, nVal);
                        break;
                    case TABFieldType.TABFFloat:
                        dValue = poDATFile.ReadFloatField(poDATFile.GetFieldWidth(iField));
                        this.SetField(iField, dValue);
                        break;
                    case TABFieldType.TABFLogical:
                        pszStr = poDATFile.ReadLogicalField(poDATFile.GetFieldWidth(iField));
                        this.SetField(iField, pszStr);
                        break;
                    case TABFieldType.TABFDate:
                        pszStr = poDATFile.ReadDateField(poDATFile.GetFieldWidth(iField));
                        this.SetField(iField, pszStr);
                        break;
                    case TABFieldType.TABFTime:
                        pszStr = poDATFile.ReadTimeField(poDATFile.GetFieldWidth(iField));
                        this.SetField(iField, pszStr);
                        break;
                    case TABFieldType.TABFDateTime:
                        pszStr = poDATFile.ReadDateTimeField(poDATFile.GetFieldWidth(iField));
                        this.SetField(iField, pszStr);
                        break;
                    // An unsupported column type is reported, but the loop moves on to the next
                    // column and the method still returns 0.
                    default:
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)TABErrorNumber.TAB_AssertionFailed,
                                 "Unsupported field type!");
                        break;
                }
            }

            return 0;
        }


        /// <summary>
        /// A feature of this class has no geometry to read, so it consumes nothing from the .MAP
        /// file and returns 0.
        /// </summary>
        public virtual int ReadGeometryFromMAPFile(TABMAPFile poMapFile,
                                           TABMAPObjHdr poObjHdr,
                                           bool bCoordDataOnly,
                                           ref TABMAPCoordBlock ppoCoordBlock)
        {
            return 0;
        }


        /// <summary>
        /// Writes each DAT column from the matching feature field, then commits the record. For
        /// each field, panIndexNo supplies the index number passed to poINDFile with the value; it
        /// may be null only when the definition has no fields. Returns 0 on success, or -1 if a
        /// field write or the commit fails.
        /// </summary>
        public virtual int WriteRecordToDATFile(TABDATFile poDATFile,
                                        TABINDFile poINDFile, int[] panIndexNo)
        {
            int iField, numFields;
            int nStatus = 0;

            if (poDATFile == null)
            {
                CPLErrorClass._CPLAssert("poDATFile!=null", DalreNia.CalteTo.Core.CPLErrorClass.sf.GetFileName(), DalreNia.CalteTo.Core.CPLErrorClass.sf.GetFileLineNumber());
            }
            if (panIndexNo == null && this.GetDefnRef().GetFieldCount() != 0)
            {
                CPLErrorClass._CPLAssert("panIndexNo != null || GetDefnRef().GetFieldCount() == 0", DalreNia.CalteTo.Core.CPLErrorClass.sf.GetFileName(), DalreNia.CalteTo.Core.CPLErrorClass.sf.GetFileLineNumber());
            }

            numFields = poDATFile.GetNumFields();

            // The loop stops at the first field whose write returns nonzero. The record is then
            // not committed, and the method returns -1.
            for (iField = 0; nStatus == 0 && iField < numFields; iField++)
            {
                // A column past the last feature field can only be the extra FID column that the
                // file carries when the layer has no attribute fields. That column must be the
                // first and of integer type, and it takes the feature's FID with index number 0.
                if (iField >= this.GetDefnRef().GetFieldCount())
                {
                    // TABFIDColumn
                    if (poDATFile.GetFieldType(iField) != TABFieldType.TABFInteger ||
                        iField != 0)
                    {
                        CPLErrorClass._CPLAssert("poDATFile.GetFieldType(iField) == TABFieldType.TABFInteger && iField == 0", DalreNia.CalteTo.Core.CPLErrorClass.sf.GetFileName(), DalreNia.CalteTo.Core.CPLErrorClass.sf.GetFileLineNumber());
                    }
                    // The FID is narrowed to int before it is written.
                    nStatus = poDATFile.WriteIntegerField((int)GetFID(), poINDFile, 0);
                    // continue skips the type switch; the loop condition still checks the status
                    // of this write before going on.
                    continue;
                }
                switch (poDATFile.GetFieldType(iField))
                {
                    case TABFieldType.TABFChar:
                        nStatus = poDATFile.WriteCharField(this.GetFieldAsString(iField),
                                                poDATFile.GetFieldWidth(iField),
                                                poINDFile, panIndexNo[iField]);
                        break;
                    case TABFieldType.TABFDecimal:
                        nStatus = poDATFile.WriteDecimalField(this.GetFieldAsDouble(iField),
                                                 poDATFile.GetFieldWidth(iField),
                                                 poDATFile.GetFieldPrecision(iField),
                                                 poINDFile, panIndexNo[iField]);
                        break;
                    case TABFieldType.TABFInteger:
                        nStatus = poDATFile.WriteIntegerField(this.GetFieldAsInteger(iField),
                                                  poINDFile, panIndexNo[iField]);
                        break;
                    case TABFieldType.TABFSmallInt:
                        // The cast narrows the value to short. In the default unchecked context, a
                        // value outside short's range wraps: 40000 becomes -25536.
                        nStatus = poDATFile.WriteSmallIntField((short)this.GetFieldAsInteger(iField),
                                                  poINDFile, panIndexNo[iField]);
                        break;
                    case TABFieldType.TABFFloat:
                        // Narrowing to float keeps only about seven significant digits of the
                        // double field value.
                        nStatus = poDATFile.WriteFloatField((float)this.GetFieldAsDouble(iField),
                                               poINDFile, panIndexNo[iField]);
                        break;
                    case TABFieldType.TABFLogical:
                        nStatus = poDATFile.WriteLogicalField(this.GetFieldAsString(iField),
                                                 poINDFile, panIndexNo[iField]);
                        break;
                    case TABFieldType.TABFDate:
                        nStatus = poDATFile.WriteDateField(this.GetFieldAsString(iField),
                                              poINDFile, panIndexNo[iField]);
                        break;
                    case TABFieldType.TABFTime:
                        nStatus = poDATFile.WriteTimeField(this.GetFieldAsString(iField),
                                              poINDFile, panIndexNo[iField]);
                        break;
                    case TABFieldType.TABFDateTime:
                        nStatus = poDATFile.WriteDateTimeField(this.GetFieldAsString(iField),
                                                 poINDFile, panIndexNo[iField]);
                        break;
                    // An unsupported column type is reported but leaves nStatus at 0, so the
                    // following columns are still written and the record can still be committed.
                    default:
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)TABErrorNumber.TAB_AssertionFailed,
                                 "Unsupported field type!");
                        break;
                }
            }

            // update DAT record buffer
            if (nStatus != 0 || poDATFile.CommitRecordToFile() != 0)
                return -1;

            return 0;
        }


        /// <summary>
        /// Writes nothing to the .MAP file for this class and returns 0.
        /// </summary>
        public virtual int WriteGeometryToMAPFile(TABMAPFile poMapFile,
                                          TABMAPObjHdr poObjHdr,
                                          bool bCoordDataOnly,
                                          ref TABMAPCoordBlock ppoCoordBlock)
        {
            return 0;
        }


        // Helper methods

        public bool ValidateCoordType(TABMAPFile poMapFile)
        {
            // Decides whether the coordinates can be stored compressed. That needs a geometry
            // whose integer extent is under 65535 on both axes. If UpdateMBR fails because there
            // is no geometry, bCompressed stays false and the stored origin is left as it was.
            bool bCompressed = false;

            /*-------------------------------------------------------------
             * Basic layer... see if we quantize a bound below resolution
             * Compressed layer gives us 16 bit of significant precision
             * Let's compare MAP value
             *------------------------------------------------------------*/
            if (UpdateMBR(poMapFile) == 0)
            {
                // Example: m_nXMin 100000 and m_nXMax 160000 give a span of 60000, which is under
                // 65535, so X qualifies; a span of exactly 65535 does not.
                if ((m_nXMax - m_nXMin) < 65535 && (m_nYMax - m_nYMin) < 65535)
                {
                    bCompressed = true;
                }

                // The origin is the integer midpoint, and integer division rounds it toward zero.
                // For 100000 and 160000 it is 130000, so offsets from it run from -30000 to 30000.
                m_nComprOrgX = (m_nXMin + m_nXMax) / 2;
                m_nComprOrgY = (m_nYMin + m_nYMax) / 2;
            }

            // The type code is moved to its compressed or regular partner to match the decision,
            // and codes with remainder 0 mod 3 are left alone. Example: when compressed, a code of
            // 5 (5 % 3 == 2) becomes 4; when not compressed, a code of 4 becomes 5.
            if (bCompressed && (m_nMapInfoType % 3) == 2)
                m_nMapInfoType--;  // switch to Compressed coord data type
            else if (!bCompressed && (m_nMapInfoType % 3) == 1)
                m_nMapInfoType++;  // switch back to regular coord data type

            return bCompressed;
        }

        /// <summary>
        /// Stores a type code, origin and integer rectangle that the caller has already computed,
        /// instead of deriving them from the geometry as ValidateCoordType does. bCompr adjusts
        /// nMapInfoType by the same remainder rule before it is kept. The layer-coordinate
        /// rectangle is not touched.
        /// </summary>
        public void ForceCoordTypeAndOrigin(int nMapInfoType, bool bCompr,
                                     int nComprOrgX, int nComprOrgY,
                                     int nXMin, int nYMin, int nXMax, int nYMax)
        {
            m_nComprOrgX = nComprOrgX;
            m_nComprOrgY = nComprOrgY;
            m_nMapInfoType = nMapInfoType;

            if (bCompr && (m_nMapInfoType % 3) == 2)
                m_nMapInfoType--;  // switch to Compressed coord data type
            else if (!bCompr && (m_nMapInfoType % 3) == 1)
                m_nMapInfoType++;  // switch back to regular coord data type

            m_nXMin = nXMin;
            m_nYMin = nYMin;
            m_nXMax = nXMax;
            m_nYMax = nYMax;
        }


        /// <summary>
        /// Parses the line the reader is currently on (GetLastLine) into the feature's fields, then
        /// advances with GetLine so the next record starts on the following line. Returns -1 at end
        /// of file or when the line splits into fewer values than the feature has fields; extra
        /// values are ignored. Each value goes to SetField as a string, whatever the field's type.
        /// </summary>
        public virtual int ReadRecordFromMIDFile(MIDDATAFile fp)
        {
            string pszLine;
            List<string> papszFields2 = null;
            int numFields = this.GetFieldCount();

            pszLine = fp.GetLastLine();

            if (pszLine == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)TABErrorNumber.TAB_FileIOError,
                     "Unexpected EOF while reading attribute record from MID file.");
                return -1;
            }

            // Each character of the delimiter string acts as a separator on its own, except inside
            // double quotes, which are taken off the value. The delimiter added at the end keeps
            // an empty last value, which the tokenizer would otherwise drop.
            papszFields2 = CPLString.CSLTokenizeStringComplex(pszLine + fp.GetDelimiter(), fp.GetDelimiter(), true, true);

            /* We are here if file has MIF header (not MID) and this is the first
                 * record we read. The only field of the base OGRFeature
                 * is then the Feature Name, and we can have a null line that
                 * should be interpretted as one null feature attribute.
                 */
            if (numFields == 1 && CPLString.CSLCount(papszFields2) == 0 && pszLine[0] == 0)
                papszFields2 = CPLString.CSLAddString(papszFields2, "");

            // A short line fails before GetLine is called, so the same line is still current for
            // the caller afterwards.
            if (CPLString.CSLCount(papszFields2) < numFields)
            {
                papszFields2 = null;
                return -1;
            }

            for (int igField = 0; igField < numFields; igField++)
            {
                SetField(igField, papszFields2[igField]);
            }
            fp.GetLine();
            papszFields2 = null;
            return 0;
        }

        /// <summary>
        /// There is no geometry to parse here. It reads and drops lines until IsValidFeature
        /// accepts one, which leaves the reader on the next feature's header, or until end of file.
        /// Returns 0 in both cases.
        /// </summary>
        public virtual int ReadGeometryFromMIFFile(MIDDATAFile fp)
        {
            // Skip lines until we find a valid geometry type
            string pszLine;
            do
            {
                pszLine = fp.GetLine();
            } while (pszLine != null && !fp.IsValidFeature(pszLine));

            return 0;
        }


        /// <summary>
        /// Writes the field values on one MID line, separated by the file's delimiter, then ends
        /// the line. String fields are wrapped in double quotes; every other type is written as its
        /// string form.
        /// </summary>
        public virtual int WriteRecordToMIDFile(MIDDATAFile fp)
        {
            int iField, numFields;
            OGRFieldDefn poFieldDefn = null;

            if (fp == null)
            {
                DalreNia.CalteTo.Core.CPLErrorClass._CPLAssert("fp!=null", DalreNia.CalteTo.Core.CPLErrorClass.sf.GetFileName(), DalreNia.CalteTo.Core.CPLErrorClass.sf.GetFileLineNumber());
            }

            string pszDelimiter = fp.GetDelimiter();

            numFields = this.GetFieldCount();

            for (iField = 0; iField < numFields; iField++)
            {
                // The delimiter goes before every field but the first, so n fields yield n - 1
                // delimiters.
                if (iField != 0)
                    fp.WriteLine(pszDelimiter);
                poFieldDefn = GetFieldDefnRef(iField);

                switch (poFieldDefn.GetType())
                {
                    case OGRFieldType.OFTString:
                        fp.WriteLine("\"%s\"", GetFieldAsString(iField));
                        break;
                    default:
                        fp.WriteLine("%s", GetFieldAsString(iField));
                        break;
                }
            }

            fp.WriteLine("\n"); /* Write an empty line */

            return 0;
        }


        /// <summary>
        /// A feature with no geometry is written as the NONE keyword on a line of its own.
        /// </summary>
        public virtual int WriteGeometryToMIFFile(MIDDATAFile fp)
        {
            fp.WriteLine("NONE\n");
            return 0;
        }


        /* -------------------------------------------------------------------- */
        /*      Geometry-like methods                                           */
        /* -------------------------------------------------------------------- */
        public void SetMBR(double dXMin, double dYMin, double dXMax, double dYMax)
        {
            // Each axis is put in order, so the corners may be given either way round: SetMBR(5,
            // 2, 1, 8) stores X from 1 to 5 and Y from 2 to 8.
            m_dXMin = dXMin < dXMax ? dXMin : dXMax;
            m_dYMin = dYMin < dYMax ? dYMin : dYMax;
            m_dXMax = dXMin > dXMax ? dXMin : dXMax;
            m_dYMax = dYMin > dYMax ? dYMin : dYMax;
        }

        /// <summary>
        /// Returns the rectangle from the last SetMBR or UpdateMBR call; it is not recomputed from
        /// the geometry.
        /// </summary>
        public void GetMBR(ref double dXMin, ref double dYMin, ref double dXMax, ref double dYMax)
        {
            dXMin = m_dXMin;
            dYMin = m_dYMin;
            dXMax = m_dXMax;
            dYMax = m_dYMax;
        }

        /// <summary>
        /// Stores the integer rectangle as given, without the reordering SetMBR applies.
        /// </summary>
        public void SetIntMBR(int nXMin, int nYMin, int nXMax, int nYMax)
        {
            m_nXMin = nXMin;
            m_nYMin = nYMin;
            m_nXMax = nXMax;
            m_nYMax = nYMax;
        }

        /// <summary>
        /// Returns stored values, which no longer match the geometry if it changed after the last
        /// UpdateMBR with a map file.
        /// </summary>
        public void GetIntMBR(ref int nXMin, ref int nYMin, ref int nXMax, ref int nYMax)
        {
            nXMin = m_nXMin;
            nYMin = m_nYMin;
            nXMax = m_nXMax;
            nYMax = m_nYMax;
        }


        /* -------------------------------------------------------------------- */
        /*      For debugging                                                   */
        /* -------------------------------------------------------------------- */
        public virtual void DumpMID(System.IO.Stream fsOut)
        {
            // Flushing the writer leaves the stream passed in open, or standard output when none is
            // given.
            OGRFeatureDefn poDefn = this.GetDefnRef();
            System.IO.StreamWriter w;

            if (fsOut == null)
            {
                w = new System.IO.StreamWriter(Console.OpenStandardOutput());
            }
            else
            {
                w = new System.IO.StreamWriter(fsOut);
            }

            // Writes one line per field with its name, type name and value as a string, indented
            // by two spaces.
            for (int iField = 0; iField < this.GetFieldCount(); iField++)
            {
                OGRFieldDefn poFDefn = poDefn.GetFieldDefn(iField);

                w.Write("  {0} ({1}) = {2}\n",
                          poFDefn.GetNameRef(),
                          OGRFieldDefn.GetFieldTypeName(poFDefn.GetType()),
                          this.GetFieldAsString(iField));
            }
            w.Flush();
        }


        /// <summary>
        /// Writes the same NONE keyword that WriteGeometryToMIFFile uses. As with DumpMID, the
        /// target stream is left open.
        /// </summary>
        public virtual void DumpMIF(System.IO.Stream fsOut)
        {
            System.IO.StreamWriter w;
            if (fsOut == null)
            {
                // With no stream given, the keyword goes to standard output.
                w = new System.IO.StreamWriter(Console.OpenStandardOutput());
            }
            else
            {
                w = new System.IO.StreamWriter(fsOut);
            }

            w.Write("NONE\n");
            w.Flush();
        }
    }
}
