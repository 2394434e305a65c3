/*
 * Reads and writes a MapInfo native table spread over a .TAB header, a .DAT attribute file, a .MAP
 * geometry file and an optional .IND index file that share one base name. In read mode Open parses
 * the .TAB lines twice. The first pass takes the version, charset and table type. The second takes
 * field definitions that must match the .DAT header; reads then pair record n of the .DAT file
 * with object n of the .MAP file. In write mode, fields, projection and bounds are set before the
 * first SetFeature, each feature is appended at the next id, and Close writes the .TAB text from
 * the .DAT field list before closing the data files. m_nLastFeatureId and m_panIndexNo are shared
 * by both paths: the first holds the record count or the last written id, the second one index
 * number per field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A native MapInfo table: the .TAB text file that declares the fields, the .DAT file of the
    /// records, the .MAP and .ID files of the geometry, and a .IND file when fields are indexed.
    /// Feature n is record n of the .DAT file with object n of the .MAP file. A table is opened
    /// either for reading or to be written from scratch: fields first (AddFieldNative), then
    /// features appended with SetFeature, and Close writes the .TAB file.
    /// </summary>
    internal class TABFile : IMapInfoFile
    {
        /// <summary>
        /// Path of the .TAB file as passed to Open; the companion file names come from swapping its
        /// last four characters.
        /// </summary>
        private string m_pszFname;
        /// <summary>
        /// Set by Open; the write-only methods refuse to run unless it is TABWrite, and the read
        /// accessors refuse unless it is TABRead.
        /// </summary>
        private TABAccess m_eAccessMode;
        /// <summary>
        /// Version written after "!version". It starts at 300, is replaced by the file's own value
        /// on read, and in Close is raised to at least what the .MAP contents need.
        /// </summary>
        private int m_nVersion;
        /// <summary>
        /// Lines of the .TAB file loaded in read mode; both parse passes walk this list, and Close
        /// drops it.
        /// </summary>
        private List<string> m_papszTABFile;

        /// <summary>
        /// Attribute records (.DAT), geometry objects (.MAP) and field indexes (.IND); each is null
        /// when not open, and Close closes and clears every one of them that is set.
        /// </summary>
        private TABDATFile m_poDATFile;
        private TABMAPFile m_poMAPFile;
        private TABINDFile m_poINDFile;

        private OGRFeatureDefn m_poDefn;
        private OGRSpatialReference m_poSpatialRef;
        /// <summary>
        /// One index number per field of m_poDefn in field order, 0 meaning not indexed. ParseField
        /// and AddFieldNative append an entry for each field they add, so entry i belongs to field
        /// i.
        /// </summary>
        private List<int> m_panIndexNo = new List<int>();
        /// <summary>
        /// In read mode this is the .DAT record count, so valid ids run from 1 to this value. In
        /// write mode it is the id of the last appended feature, 0 before the first; several
        /// setters refuse to run once it is above 0.
        /// </summary>
        private int m_nLastFeatureId;
        /// <summary>
        /// True once table bounds were applied by SetBounds or SetDefaultBounds; while false,
        /// SetFeature applies default bounds before writing.
        /// </summary>
        private bool m_bBoundsSet;

        public TABFile()
        {
            // Defaults kept unless the .TAB lines give other values, or, for the version, Close
            // raises it.
            m_nVersion = 300;
            characterSet = "Neutral";
        }

        public override TABFileClass GetFileClass()
        {
            return TABFileClass.TABFC_TABFile;
        }

        /// <summary>
        /// Opens a table for reading, or creates one (FileAccess.Write). The files beside the .TAB
        /// file have the same name with their own extension, upper case when the .TAB extension is.
        /// A missing .DAT file is an error; a missing .MAP file makes a table without geometry.
        /// </summary>
        public override int Open(string pszFname, FileAccess pszAccess, bool bTestOpenNoError)
        {
            // Reset so the caller sees only errors raised by this call.
            CPLErrorClass.CPLErrorReset();

            // One instance holds one table; a second Open without Close is refused.
            if (m_poDATFile != null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Open() failed: object already contains an open file");
                return -1;
            }

            // Only plain Read and Write are mapped, so ReadWrite fails. With bTestOpenNoError set
            // the failures below return -1 without reporting, which lets a caller probe a file
            // quietly.
            if (pszAccess == FileAccess.Read)
                m_eAccessMode = TABAccess.TABRead;
            else if (pszAccess == FileAccess.Write)
                m_eAccessMode = TABAccess.TABWrite;
            else
            {
                if (!bTestOpenNoError)
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                             "Open() failed: access mode \"{0}\" not supported", pszAccess);
                return -1;
            }

            // Worked example: "roads.TAB" gives ".TAB"; a name of four characters or fewer gives
            // "" and fails the test below.
            string pszExt = pszFname.Length > 4 ? pszFname.Substring(pszFname.Length - 4) : "";
            if (string.Compare(pszExt, ".TAB", StringComparison.OrdinalIgnoreCase) != 0)
            {
                if (!bTestOpenNoError)
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                             "Open() failed for {0}: invalid filename extension", pszFname);
                return -1;
            }

            m_pszFname = pszFname;
            // This compare is case-sensitive, unlike the check above. "roads.TAB" gives bUpper
            // true and the companions roads.DAT and roads.MAP; "roads.Tab" passes the check but
            // gives roads.dat and roads.map.
            bool bUpper = pszExt == ".TAB";
            string pszDATFname = CompanionFile(bUpper ? ".DAT" : ".dat");
            string pszMAPFname = CompanionFile(bUpper ? ".MAP" : ".map");

            if (m_eAccessMode == TABAccess.TABRead)
            {
                if (!File.Exists(m_pszFname))
                {
                    if (!bTestOpenNoError)
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                                 "Failed opening {0}.", m_pszFname);
                    return -1;
                }

                // Lines are read with the table encoding. A null result becomes an empty list,
                // which the first pass then rejects for having no Fields line.
                m_papszTABFile = MitabUtils.TAB_CSLLoad(m_pszFname, Encoding) ?? new List<string>();
                // The first pass runs before any data file is opened, so an unsupported table type
                // is refused before the .DAT file is touched.
                if (ParseTABFileFirstPass(bTestOpenNoError) != 0)
                {
                    Close();
                    return -1;
                }

                if (!File.Exists(pszDATFname))
                {
                    if (!bTestOpenNoError)
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                                 "Open() failed: {0} has no .DAT file ({1} not found).", m_pszFname, pszDATFname);
                    Close();
                    return -1;
                }

                // The .DAT file must be open before ParseTABFileFields, which checks each declared
                // field against the .DAT header.
                m_poDATFile = new TABDATFile();
                if (m_poDATFile.Open(pszDATFname, TABAccess.TABRead, Encoding) != 0)
                {
                    // Cleared before Close so Close does not try to close a .DAT file whose Open
                    // failed.
                    m_poDATFile = null;
                    Close();
                    return -1;
                }

                if (ParseTABFileFields() != 0)
                {
                    Close();
                    return -1;
                }

                m_poMAPFile = new TABMAPFile();
                m_poMAPFile.SetEncoding(Encoding);
                // A negative status is a failure; a positive one is handled just below as a table
                // without geometry.
                int nStatus = m_poMAPFile.Open(pszMAPFname, TABAccess.TABRead, true);
                if (nStatus < 0)
                {
                    Close();
                    return -1;
                }
                if (nStatus > 0)
                {
                    // No .MAP file: a table without geometry.
                    m_poMAPFile = null;
                }

                // The record count becomes the highest feature id; deleted records still count
                // here.
                m_nLastFeatureId = m_poDATFile.GetNumRecords();

                // The .IND file is opened only when some field declares an index. If it fails to
                // open, m_poINDFile stays null and the table still opens.
                if (m_panIndexNo.Exists(n => n > 0))
                {
                    m_poINDFile = new TABINDFile();
                    if (m_poINDFile.Open(CompanionFile(bUpper ? ".IND" : ".ind"), FileAccess.Read, true) != 0)
                        m_poINDFile = null;
                }
            }
            else
            {
                // Write mode creates the .DAT and .MAP files now; the .TAB file is not written
                // until Close.
                m_poDATFile = new TABDATFile();
                if (m_poDATFile.Open(pszDATFname, TABAccess.TABWrite, Encoding) != 0)
                {
                    m_poDATFile = null;
                    Close();
                    return -1;
                }

                m_poMAPFile = new TABMAPFile();
                m_poMAPFile.SetEncoding(Encoding);
                if (m_poMAPFile.Open(pszMAPFname, TABAccess.TABWrite, false) != 0)
                {
                    m_poMAPFile = null;
                    Close();
                    return -1;
                }

                // The reference taken here is released through Dereference in Close.
                m_poDefn = new OGRFeatureDefn(MitabUtils.TABGetBasename(m_pszFname));
                m_poDefn.Reference();
                m_nLastFeatureId = 0;
                m_bBoundsSet = false;
            }

            return 0;
        }

        /// <summary>
        /// Replaces the last four characters, the extension that Open checked: "roads.TAB" with
        /// ".DAT" gives "roads.DAT".
        /// </summary>
        private string CompanionFile(string pszExt)
        {
            return m_pszFname.Substring(0, m_pszFname.Length - 4) + pszExt;
        }

        /// <summary>
        /// Reads the version, the character set and the table type from the .TAB lines.
        /// </summary>
        private int ParseTABFileFirstPass(bool bTestOpenNoError)
        {
            bool bInsideTableDef = false;
            bool bFoundTableFields = false;

            // Each line is split on spaces, tabs, parentheses, commas and semicolons, so "!version
            // 300" gives the tokens "!version" and "300".
            for (int iLine = 0; iLine < m_papszTABFile.Count; iLine++)
            {
                List<string> papszTok = CPLString.CSLTokenizeStringComplex(m_papszTABFile[iLine], " \t(),;", true, false);
                if (papszTok.Count < 1)
                    continue;

                string pszKey = papszTok[0];
                if (string.Compare(pszKey, "!version", StringComparison.OrdinalIgnoreCase) == 0 && papszTok.Count >= 2)
                {
                    // If the value is not a number, TryParse stores 0 in m_nVersion.
                    int.TryParse(papszTok[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out m_nVersion);
                }
                else if (string.Compare(pszKey, "!charset", StringComparison.OrdinalIgnoreCase) == 0 && papszTok.Count >= 2)
                {
                    characterSet = papszTok[1];
                }
                else if (string.Compare(pszKey, "Definition", StringComparison.OrdinalIgnoreCase) == 0 &&
                         papszTok.Count >= 2 && string.Compare(papszTok[1], "Table", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Type and Fields lines count only after a "Definition Table" line.
                    bInsideTableDef = true;
                }
                else if (bInsideTableDef && string.Compare(pszKey, "Type", StringComparison.OrdinalIgnoreCase) == 0 && papszTok.Count >= 2)
                {
                    // Only NATIVE and LINKED types pass; any other Type value aborts the open.
                    if (string.Compare(papszTok[1], "NATIVE", StringComparison.OrdinalIgnoreCase) != 0 &&
                        string.Compare(papszTok[1], "LINKED", StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        if (!bTestOpenNoError)
                            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                                     "Unsupported table type '{0}' in file {1}.  This type of .TAB file can be read only by MapInfo.",
                                     papszTok[1], m_pszFname);
                        return -1;
                    }
                }
                else if (bInsideTableDef && (string.Compare(pszKey, "Fields", StringComparison.OrdinalIgnoreCase) == 0 ||
                                             string.Compare(pszKey, "FIELDS:", StringComparison.OrdinalIgnoreCase) == 0))
                {
                    bFoundTableFields = true;
                }
            }

            // A .TAB file with no Fields line inside the definition is refused, since the second
            // pass would find no fields to build.
            if (!bFoundTableFields)
            {
                if (!bTestOpenNoError)
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                             "{0} contains no table field definition.  This type of .TAB file cannot be read by this library.",
                             m_pszFname);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Builds the field definitions from the "Fields n" section, each line "name Type [(width[,
        /// decimals])] [Index n] ;", and checks each one against the .DAT header.
        /// </summary>
        private int ParseTABFileFields()
        {
            // A fresh definition replaces any earlier one, and the index list restarts, so both
            // match only the fields parsed below.
            m_poDefn = new OGRFeatureDefn(MitabUtils.TABGetBasename(m_pszFname));
            m_poDefn.Reference();
            m_panIndexNo.Clear();

            bool bInsideTableDef = false;
            for (int iLine = 0; iLine < m_papszTABFile.Count; iLine++)
            {
                List<string> papszTok = CPLString.CSLTokenizeStringComplex(m_papszTABFile[iLine], " \t(),;", true, false);
                if (papszTok.Count < 1)
                    continue;

                // Unlike the first pass, any line that starts with Definition opens the section
                // here.
                if (string.Compare(papszTok[0], "Definition", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    bInsideTableDef = true;
                    continue;
                }

                if (!bInsideTableDef || papszTok.Count < 2 ||
                    (string.Compare(papszTok[0], "Fields", StringComparison.OrdinalIgnoreCase) != 0 &&
                     string.Compare(papszTok[0], "FIELDS:", StringComparison.OrdinalIgnoreCase) != 0))
                    continue;

                int numFields;
                if (!int.TryParse(papszTok[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out numFields) ||
                    numFields < 1 || iLine + numFields >= m_papszTABFile.Count)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                             "Invalid number of fields ({0}) in file {1}", papszTok[1], m_pszFname);
                    return -1;
                }

                for (int iField = 0; iField < numFields; iField++)
                {
                    List<string> papszField = CPLString.CSLTokenizeStringComplex(m_papszTABFile[iLine + 1 + iField], " \t(),;", true, false);
                    if (ParseField(iField, papszField) != 0)
                        return -1;
                }
                // Only the first Fields section is read.
                break;
            }

            // A count mismatch would pair record columns with the wrong definitions, so the open
            // fails.
            if (m_poDefn.GetFieldCount() != m_poDATFile.GetNumFields())
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "{0} declares {1} fields but the .DAT file has {2}.", m_pszFname, m_poDefn.GetFieldCount(), m_poDATFile.GetNumFields());
                return -1;
            }

            return 0;
        }

        private int ParseField(int iField, List<string> papszTok)
        {
            // The tokens of "Name Char (20) ;" are Name, Char and 20; those of "Value Decimal (12,
            // 3) ;" are Value, Decimal, 12 and 3.
            int numTok = papszTok.Count;
            if (numTok < 2)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Failed parsing field definition {0} in {1}", iField + 1, m_pszFname);
                return -1;
            }

            // Type names match in any letter case.
            string pszType = papszTok[1].ToLowerInvariant();
            TABFieldType eType;
            int nWidth = 0, nPrecision = 0;

            switch (pszType)
            {
                case "char":
                    eType = TABFieldType.TABFChar;
                    // Char needs its width token. Without one, or with a non-number, the type
                    // becomes unknown and is refused below.
                    if (numTok < 3 || !int.TryParse(papszTok[2], out nWidth))
                        eType = TABFieldType.TABFUnknown;
                    break;
                case "integer":
                    eType = TABFieldType.TABFInteger;
                    break;
                case "smallint":
                    eType = TABFieldType.TABFSmallInt;
                    break;
                case "decimal":
                    eType = TABFieldType.TABFDecimal;
                    // Decimal needs both the width and the decimals token, as in Value Decimal 12
                    // 3.
                    if (numTok < 4 || !int.TryParse(papszTok[2], out nWidth) || !int.TryParse(papszTok[3], out nPrecision))
                        eType = TABFieldType.TABFUnknown;
                    break;
                case "float":
                    eType = TABFieldType.TABFFloat;
                    break;
                case "date":
                    eType = TABFieldType.TABFDate;
                    break;
                case "logical":
                    eType = TABFieldType.TABFLogical;
                    break;
                case "time":
                    eType = TABFieldType.TABFTime;
                    break;
                case "datetime":
                    eType = TABFieldType.TABFDateTime;
                    break;
                default:
                    eType = TABFieldType.TABFUnknown;
                    break;
            }

            if (eType == TABFieldType.TABFUnknown)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                         "Unsupported field type '{0}' for field {1} in {2}", papszTok[1], papszTok[0], m_pszFname);
                return -1;
            }

            // The .DAT header must agree with the name, type and sizes before the field joins the
            // definition.
            if (m_poDATFile.ValidateFieldInfoFromTAB(iField, papszTok[0], eType, nWidth, nPrecision) != 0)
                return -1;

            OGRFieldDefn poFieldDefn = NewFieldDefn(papszTok[0], eType, nWidth, nPrecision);
            m_poDefn.AddFieldDefn(poFieldDefn);

            int nIndexNo = 0;
            // The index number is the last token when the one before it is "Index". "Code Integer
            // Index 1 ;" gives Code, Integer, Index and 1, so nIndexNo is 1. A missing or
            // non-numeric value leaves 0, meaning not indexed.
            if (numTok >= 4 && string.Compare(papszTok[numTok - 2], "index", StringComparison.OrdinalIgnoreCase) == 0)
                int.TryParse(papszTok[numTok - 1], out nIndexNo);
            m_panIndexNo.Add(nIndexNo);

            return 0;
        }

        /// <summary>
        /// The OGR field for a native type, as MIFFile makes them: numbers as integer or real,
        /// dates, times and logicals as strings of their text width.
        /// </summary>
        private static OGRFieldDefn NewFieldDefn(string pszName, TABFieldType eType, int nWidth, int nPrecision)
        {
            OGRFieldDefn poFieldDefn;
            // Logical has no case here, so it falls to the default and becomes a one-character
            // string.
            switch (eType)
            {
                case TABFieldType.TABFChar:
                    poFieldDefn = new OGRFieldDefn(pszName, OGRFieldType.OFTString);
                    poFieldDefn.SetWidth(nWidth);
                    break;
                case TABFieldType.TABFInteger:
                case TABFieldType.TABFSmallInt:
                    poFieldDefn = new OGRFieldDefn(pszName, OGRFieldType.OFTInteger);
                    break;
                case TABFieldType.TABFDecimal:
                    poFieldDefn = new OGRFieldDefn(pszName, OGRFieldType.OFTReal);
                    poFieldDefn.SetWidth(nWidth);
                    poFieldDefn.SetPrecision(nPrecision);
                    break;
                case TABFieldType.TABFFloat:
                    poFieldDefn = new OGRFieldDefn(pszName, OGRFieldType.OFTReal);
                    break;
                // Dates, times and datetimes become strings of 10, 9 and 19 characters.
                case TABFieldType.TABFDate:
                    poFieldDefn = new OGRFieldDefn(pszName, OGRFieldType.OFTString);
                    poFieldDefn.SetWidth(10);
                    break;
                case TABFieldType.TABFTime:
                    poFieldDefn = new OGRFieldDefn(pszName, OGRFieldType.OFTString);
                    poFieldDefn.SetWidth(9);
                    break;
                case TABFieldType.TABFDateTime:
                    poFieldDefn = new OGRFieldDefn(pszName, OGRFieldType.OFTString);
                    poFieldDefn.SetWidth(19);
                    break;
                default:
                    poFieldDefn = new OGRFieldDefn(pszName, OGRFieldType.OFTString);
                    poFieldDefn.SetWidth(1);
                    break;
            }
            return poFieldDefn;
        }

        /// <summary>
        /// In write mode the remaining .MAP, .DAT and .IND data and the .TAB file are written.
        /// </summary>
        public override int Close()
        {
            int nStatus = 0;

            // Only a table opened for writing, with both data files still open, writes its .TAB
            // text. That happens here, before the data files are closed.
            if (m_eAccessMode == TABAccess.TABWrite && m_poDATFile != null && m_poMAPFile != null)
            {
                // A table needs at least one field. When none was declared, an integer FID of
                // width 10 is added to the .DAT file only, and WriteTABFile names it by its
                // fallback.
                if (m_poDATFile.GetNumFields() == 0)
                    m_poDATFile.AddField("FID", TABFieldType.TABFInteger, 10, 0);

                // For example, a version of 300 stays 300 unless the .MAP file reports a higher
                // minimum, which then wins.
                m_nVersion = Math.Max(m_nVersion, m_poMAPFile.GetMinTABFileVersion());
                if (WriteTABFile() != 0)
                    nStatus = -1;
            }

            // Every remaining file is closed even after an earlier failure; any failure makes the
            // result -1.
            if (m_poMAPFile != null)
            {
                if (m_poMAPFile.Close() != 0)
                    nStatus = -1;
                m_poMAPFile = null;
            }

            if (m_poDATFile != null)
            {
                if (m_poDATFile.Close() != 0)
                    nStatus = -1;
                m_poDATFile = null;
            }

            if (m_poINDFile != null)
            {
                m_poINDFile.Close();
                m_poINDFile = null;
            }

            // The definition and the spatial reference are cleared only when their reference count
            // drops to 0.
            if (m_poDefn != null && m_poDefn.Dereference() == 0)
                m_poDefn = null;
            if (m_poSpatialRef != null && m_poSpatialRef.Dereference() == 0)
                m_poSpatialRef = null;

            // Resets the per-table state so a later Open starts with no current feature, no index
            // entries and id 0.
            currentTabFeature = null;
            currentFeatureId = 0;
            m_papszTABFile = null;
            m_panIndexNo.Clear();
            m_nLastFeatureId = 0;
            return nStatus;
        }

        private int WriteTABFile()
        {
            StringBuilder sb = new StringBuilder();
            // For one Char(20) field named Name and charset Neutral, the text is "!table",
            // "!version 300", "!charset Neutral", a blank line, "Definition Table", "  Type NATIVE
            // Charset" with the quoted charset, "  Fields 1" and "    Name Char (20) ;", each
            // ended by "\n".
            sb.Append("!table\n");
            sb.AppendFormat(CultureInfo.InvariantCulture, "!version {0}\n", m_nVersion);
            sb.AppendFormat("!charset {0}\n", characterSet);
            sb.Append("\n");
            sb.Append("Definition Table\n");
            sb.AppendFormat("  Type NATIVE Charset \"{0}\"\n", characterSet);

            // The field list comes from the .DAT file. It can hold one field more than m_poDefn
            // when the dummy FID was added.
            int numFields = m_poDATFile.GetNumFields();
            sb.AppendFormat(CultureInfo.InvariantCulture, "  Fields {0}\n", numFields);
            for (int iField = 0; iField < numFields; iField++)
            {
                // Any field past the end of m_poDefn, such as the dummy one, is written with the
                // name FID.
                string pszName = iField < m_poDefn.GetFieldCount() ? m_poDefn.GetFieldDefn(iField).GetNameRef() : "FID";
                string pszFieldType;
                switch (m_poDATFile.GetFieldType(iField))
                {
                    case TABFieldType.TABFChar:
                        pszFieldType = string.Format(CultureInfo.InvariantCulture, "Char ({0})", m_poDATFile.GetFieldWidth(iField));
                        break;
                    case TABFieldType.TABFDecimal:
                        pszFieldType = string.Format(CultureInfo.InvariantCulture, "Decimal ({0}, {1})",
                                                     m_poDATFile.GetFieldWidth(iField), m_poDATFile.GetFieldPrecision(iField));
                        break;
                    case TABFieldType.TABFInteger:
                        pszFieldType = "Integer";
                        break;
                    case TABFieldType.TABFSmallInt:
                        pszFieldType = "SmallInt";
                        break;
                    case TABFieldType.TABFFloat:
                        pszFieldType = "Float";
                        break;
                    case TABFieldType.TABFLogical:
                        pszFieldType = "Logical";
                        break;
                    case TABFieldType.TABFDate:
                        pszFieldType = "Date";
                        break;
                    case TABFieldType.TABFTime:
                        pszFieldType = "Time";
                        break;
                    case TABFieldType.TABFDateTime:
                        pszFieldType = "DateTime";
                        break;
                    // A type outside this list stops the write with -1, and no .TAB file is
                    // created.
                    default:
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                                 "WriteTABFile(): Unsupported field type");
                        return -1;
                }

                // A field without an index entry, such as the dummy FID, is written as not
                // indexed.
                int nIndexNo = iField < m_panIndexNo.Count ? m_panIndexNo[iField] : 0;
                if (nIndexNo > 0)
                    sb.AppendFormat(CultureInfo.InvariantCulture, "    {0} {1} Index {2} ;\n", pszName, pszFieldType, nIndexNo);
                else
                    sb.AppendFormat("    {0} {1} ;\n", pszName, pszFieldType);
            }

            try
            {
                // The whole text is encoded with the table encoding and replaces any existing file
                // at that path.
                File.WriteAllBytes(m_pszFname, Encoding.GetBytes(sb.ToString()));
            }
            catch (Exception e)
            {
                // Only I/O and permission errors become a -1 status; any other exception passes on
                // to the caller.
                if (!(e is IOException || e is UnauthorizedAccessException))
                    throw;
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Failed to create file `{0}'", m_pszFname);
                return -1;
            }
            return 0;
        }

        public override string GetTableName()
        {
            // The name is the base name set when the definition was built; it is "" after Close
            // has dropped the definition.
            return m_poDefn != null ? m_poDefn.GetName() : "";
        }

        public override bool TestCapability(string pszCap)
        {
            // Random reads by id are reported whatever the access mode.
            if (string.Compare(pszCap, "RandomRead", StringComparison.OrdinalIgnoreCase) == 0)
                return true;
            if (string.Compare(pszCap, "SequentialWrite", StringComparison.OrdinalIgnoreCase) == 0)
                return m_eAccessMode == TABAccess.TABWrite;
            // The count and extent are read straight from m_nLastFeatureId and the .MAP header
            // only while ogrGeometry is null. Otherwise GetFeatureCount hands the count to the
            // base class.
            if (string.Compare(pszCap, "FastFeatureCount", StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(pszCap, "FastGetExtent", StringComparison.OrdinalIgnoreCase) == 0)
                return ogrGeometry == null;
            return false;
        }

        public override void ResetReading()
        {
            // Dropping the current feature makes sequential reading start again from the first id.
            currentTabFeature = null;
            currentFeatureId = 0;
        }

        public override int GetFeatureCount(bool bForce)
        {
            // With ogrGeometry set, the count cannot come from the record total, so the base class
            // computes it.
            if (ogrGeometry != null)
                return base.GetFeatureCount(bForce);
            // Counts every record slot, deleted ones included.
            return m_nLastFeatureId;
        }

        /// <summary>
        /// The MBR of all objects as the .MAP header holds it.
        /// </summary>
        public override OGRErr GetExtent(OGREnvelope psExtent, bool bForce)
        {
            // Without a .MAP header there is no stored extent to report.
            if (m_poMAPFile == null || m_poMAPFile.GetHeaderBlock() == null)
                return OGRErr.OGRERR_FAILURE;

            double dXMin = 0, dYMin = 0, dXMax = 0, dYMax = 0;
            // psExtent is written only when GetMBR succeeds; on failure it is left as passed in.
            if (m_poMAPFile.GetMBR(ref dXMin, ref dYMin, ref dXMax, ref dYMax) != 0)
                return OGRErr.OGRERR_FAILURE;

            psExtent.MinX = dXMin;
            psExtent.MinY = dYMin;
            psExtent.MaxX = dXMax;
            psExtent.MaxY = dYMax;
            return OGRErr.OGRERR_NONE;
        }

        /// <summary>
        /// Ids run from 1 to the record count; deleted records are passed over.
        /// </summary>
        public override int GetNextFeatureId(int nPrevId)
        {
            if (m_eAccessMode != TABAccess.TABRead || m_poDATFile == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                         "GetNextFeatureId() can be used only with Read access.");
                return -1;
            }

            // Worked example: an nPrevId of 0 or below starts at 1, and 5 starts at 6. Unreadable
            // or deleted records are skipped; past m_nLastFeatureId the result is -1.
            int nFeatureId = nPrevId <= 0 ? 1 : nPrevId + 1;
            while (nFeatureId <= m_nLastFeatureId)
            {
                // GetRecordBlock also makes this the current record, which IsCurrentRecordDeleted
                // then tests.
                if (m_poDATFile.GetRecordBlock(nFeatureId) && !m_poDATFile.IsCurrentRecordDeleted())
                    return nFeatureId;
                nFeatureId++;
            }
            return -1;
        }

        /// <summary>
        /// Reads feature nFeatureId: its record and its object, as the feature class that the
        /// object type calls for. Returns null for an id that does not exist or a deleted record.
        /// </summary>
        public override TABFeature GetFeatureRef(int nFeatureId)
        {
            CPLErrorClass.CPLErrorReset();

            if (m_eAccessMode != TABAccess.TABRead || m_poDATFile == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                         "GetFeatureRef() can be used only with Read access.");
                return null;
            }

            // Both cursors are positioned here, the .MAP file on the object and the .DAT file on
            // the record, and the reads below depend on both positions.
            if (nFeatureId < 1 || nFeatureId > m_nLastFeatureId ||
                (m_poMAPFile != null && m_poMAPFile.MoveToObjId(nFeatureId) != 0) ||
                !m_poDATFile.GetRecordBlock(nFeatureId))
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_IllegalArg,
                         "GetFeatureRef() failed: feature id {0} does not exist", nFeatureId);
                return null;
            }

            // A deleted record gives null without raising an error, unlike a missing id.
            if (m_poDATFile.IsCurrentRecordDeleted())
                return null;

            // Without a .MAP file every feature is read as having no geometry.
            int nObjType = m_poMAPFile != null ? m_poMAPFile.GetCurObjType() : GlobalVariable.TAB_GEOM_NONE;
            TABFeature poFeature = TABFeature.CreateFromMapInfoType(nObjType, m_poDefn);

            TABMAPObjHdr poObjHdr = null;
            if (nObjType != GlobalVariable.TAB_GEOM_NONE)
            {
                // Builds the object header for this type and fills it from the current object
                // block.
                poObjHdr = TABMAPObjHdr.NewObj((byte)nObjType, m_poMAPFile.GetCurObjId());
                if (poObjHdr == null || poObjHdr.ReadObj(m_poMAPFile.GetCurObjBlock()) != 0)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                             "Error loading object {0} of {1}", nFeatureId, m_pszFname);
                    return null;
                }
            }

            // The FID is set before reading so the feature carries its id whatever the reads do.
            poFeature.SetFID(nFeatureId);
            TABMAPCoordBlock poCoordBlock = null;
            if (poFeature.ReadRecordFromDATFile(m_poDATFile) != 0 ||
                (poObjHdr != null && poFeature.ReadGeometryFromMAPFile(m_poMAPFile, poObjHdr, false, ref poCoordBlock) != 0))
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Error reading feature {0} of {1}", nFeatureId, m_pszFname);
                return null;
            }

            // Stored as the current feature in base-class state, which ResetReading and Close
            // clear.
            currentFeatureId = nFeatureId;
            currentTabFeature = poFeature;
            return poFeature;
        }

        /// <summary>
        /// Field nField (from 0) of record nRecord (from 0) as text, read straight from the .DAT file.
        /// </summary>
        public string ReadFieldAsString(int nField, int nRecord)
        {
            if (m_poDATFile == null)
                return "";
            // .DAT record numbers start at 1, so an nRecord of 0 reads record 1.
            return m_poDATFile.ReadFieldAsString(nField, nRecord + 1);
        }

        public override OGRFeatureDefn GetLayerDefn()
        {
            return m_poDefn;
        }

        public override TABFieldType GetNativeFieldType(int nFieldId)
        {
            // Without an open .DAT file no field type is known.
            if (m_poDATFile == null)
                return TABFieldType.TABFUnknown;
            return m_poDATFile.GetFieldType(nFieldId);
        }

        /// <summary>
        /// The ground range that the integer coordinates of the .MAP file can hold.
        /// </summary>
        public override int GetBounds(ref double dXMin, ref double dYMin, ref double dXMax, ref double dYMax, bool bForce)
        {
            TABMAPHeaderBlock poHeader = m_poMAPFile != null ? m_poMAPFile.GetHeaderBlock() : null;
            if (poHeader == null)
                return -1;

            double dX0 = 0, dY0 = 0, dX1 = 0, dY1 = 0;
            // Converts the extreme integer corners, -1000000000 and 1000000000 on both axes, to
            // ground coordinates. Min and Max keep the result ordered however the conversion maps
            // the axes.
            poHeader.Int2Coordsys(-1000000000, -1000000000, ref dX0, ref dY0);
            poHeader.Int2Coordsys(1000000000, 1000000000, ref dX1, ref dY1);
            dXMin = Math.Min(dX0, dX1);
            dXMax = Math.Max(dX0, dX1);
            dYMin = Math.Min(dY0, dY1);
            dYMax = Math.Max(dY0, dY1);
            return 0;
        }

        public override OGRSpatialReference GetSpatialRef()
        {
            // Built once from the .MAP projection and cached. If GetProjInfo fails the cache stays
            // null and the next call tries again; SetProjInfo and Close drop the cache.
            if (m_poSpatialRef == null && m_poMAPFile != null && m_poMAPFile.GetHeaderBlock() != null)
            {
                TABProjInfo sProjInfo = new TABProjInfo();
                if (m_poMAPFile.GetProjInfo(sProjInfo) == 0)
                    m_poSpatialRef = MitabCoordsys.MITABTABProjInfo2SpatialRef(sProjInfo);
            }
            return m_poSpatialRef;
        }

        public override int GetFeatureCountByType(ref int numPoints, ref int numLines, ref int numRegions, ref int numTexts, bool bForce)
        {
            TABMAPHeaderBlock poHeader = m_poMAPFile != null ? m_poMAPFile.GetHeaderBlock() : null;
            // A table without geometry reports zero of each kind, with success.
            if (poHeader == null)
            {
                numPoints = numLines = numRegions = numTexts = 0;
                return 0;
            }

            // The counts are the totals kept in the .MAP header.
            numPoints = poHeader.m_numPointObjects;
            numLines = poHeader.m_numLineObjects;
            numRegions = poHeader.m_numRegionObjects;
            numTexts = poHeader.m_numTextObjects;
            return 0;
        }

        public override bool IsFieldIndexed(int nFieldId)
        {
            // Ids outside the index list are reported as not indexed.
            return nFieldId >= 0 && nFieldId < m_panIndexNo.Count && m_panIndexNo[nFieldId] > 0;
        }

        /// <summary>
        /// Native tables keep no unique flag.
        /// </summary>
        public override bool IsFieldUnique(int nFieldId)
        {
            return false;
        }

        /// <summary>
        /// Sets the ground range of the integer coordinates; only before features are written.
        /// </summary>
        public override int SetBounds(double dXMin, double dYMin, double dXMax, double dYMax)
        {
            if (m_eAccessMode != TABAccess.TABWrite || m_poMAPFile == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                         "SetBounds() can be used only with Write access.");
                return -1;
            }

            // Refused after the first feature, because by then SetFeature has fixed the bounds.
            if (m_nLastFeatureId > 0)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                         "SetBounds() can be called only before writing the first feature.");
                return -1;
            }

            m_poMAPFile.SetCoordsysBounds(dXMin, dYMin, dXMax, dYMax);
            // The flag stops SetFeature from replacing these bounds with the defaults.
            m_bBoundsSet = true;
            return 0;
        }

        public override int SetFeatureDefn(OGRFeatureDefn poFeatureDefn, List<TABFieldType> paeMapInfoNativeFieldTypes)
        {
            // Accepted only on a new write table that has neither fields nor features yet.
            if (m_eAccessMode != TABAccess.TABWrite || m_nLastFeatureId > 0 ||
                (m_poDATFile != null && m_poDATFile.GetNumFields() > 0))
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "SetFeatureDefn() can be used only with a newly created dataset.");
                return -1;
            }

            int nStatus = 0;
            // The loop condition stops at the first field that fails, and its status is returned.
            for (int i = 0; nStatus == 0 && i < poFeatureDefn.GetFieldCount(); i++)
            {
                OGRFieldDefn poFieldDefn = poFeatureDefn.GetFieldDefn(i);
                TABFieldType eType;
                // A given native type list is read by field position, so it needs an entry for
                // each field. Without one, Integer maps to Integer, Real with a width to Decimal,
                // Real without a width to Float, and any other type to Char; for example, Real
                // width 12 precision 3 becomes Decimal(12,3).
                if (paeMapInfoNativeFieldTypes != null)
                    eType = paeMapInfoNativeFieldTypes[i];
                else if (poFieldDefn.GetType() == OGRFieldType.OFTInteger)
                    eType = TABFieldType.TABFInteger;
                else if (poFieldDefn.GetType() == OGRFieldType.OFTReal)
                    eType = poFieldDefn.GetWidth() > 0 ? TABFieldType.TABFDecimal : TABFieldType.TABFFloat;
                else
                    eType = TABFieldType.TABFChar;

                // Fields are added without an index and without the unique flag.
                nStatus = AddFieldNative(poFieldDefn.GetNameRef(), eType, poFieldDefn.GetWidth(), poFieldDefn.GetPrecision(), false, false);
            }
            return nStatus;
        }

        /// <summary>
        /// Adds a field before the first feature is written. Widths above 254 are cut to 254; a
        /// Char field without width gets 254 and a Decimal field 20. Names are cleaned to letters,
        /// digits and '_'.
        /// </summary>
        public override int AddFieldNative(string pszName, TABFieldType eMapInfoType, int nWidth, int nPrecision, bool bIndexed, bool bUnique)
        {
            if (m_eAccessMode != TABAccess.TABWrite || m_poDATFile == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                         "AddFieldNative() can be used only with Write access.");
                return -1;
            }

            if (m_nLastFeatureId > 0)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                         "AddFieldNative() must be called after opening a new dataset, but before writing the first feature to it.");
                return -1;
            }

            // Worked example: a width of 300 raises a warning and becomes 254. Then a Decimal
            // field of width 0 gets 20, and any other type with width 0 gets 254.
            if (nWidth > 254)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Warning, (int)CPLErrDetailEnum.CPLE_IllegalArg,
                         "Invalid size ({0}) for field '{1}'.  Size must be 254 or less.", nWidth, pszName);
                nWidth = 254;
            }
            if (eMapInfoType == TABFieldType.TABFDecimal && nWidth == 0)
                nWidth = 20;
            else if (nWidth == 0)
                nWidth = 254;

            // The cleaned name goes to both the .DAT file and the definition, so the two agree.
            string pszCleanName = MitabUtils.TABCleanFieldName(pszName);

            // The .DAT file is updated first; if that fails, m_poDefn and m_panIndexNo are left
            // unchanged.
            if (m_poDATFile.AddField(pszCleanName, eMapInfoType, nWidth, nPrecision) != 0)
                return -1;

            m_poDefn.AddFieldDefn(NewFieldDefn(pszCleanName, eMapInfoType, nWidth, nPrecision));
            // Keeps the index list matching the fields; SetFieldIndexed replaces this 0 with the
            // created index number.
            m_panIndexNo.Add(0);

            // The new field is the last in the definition, so its id is the count minus 1.
            if (bIndexed && SetFieldIndexed(m_poDefn.GetFieldCount() - 1) != 0)
                return -1;

            return 0;
        }

        public override int SetSpatialRef(OGRSpatialReference poSpatialRef)
        {
            // The reference is turned into a CoordSys clause and then handled as SetMIFCoordSys
            // handles one. A null clause returns -1.
            string pszCoordSys = MitabCoordsys.MITABSpatialRef2CoordSys(poSpatialRef);
            if (pszCoordSys == null)
                return -1;
            return SetMIFCoordSys(pszCoordSys);
        }

        /// <summary>
        /// Appends a feature (nFeatureId -1, or the next id): its record goes to the .DAT file and
        /// its object to the .MAP file. Tables need at least one field, so a dummy FID integer
        /// field is added when none was declared. Returns the feature id, or -1.
        /// </summary>
        public override int SetFeature(TABFeature poFeature, int nFeatureId)
        {
            CPLErrorClass.CPLErrorReset();

            if (m_eAccessMode != TABAccess.TABWrite || m_poDATFile == null || m_poMAPFile == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                         "SetFeature() can be used only with Write access.");
                return -1;
            }

            // Only appending is supported, with -1 or exactly the next id. After 4 features, 5 or
            // -1 is accepted and any other id is refused.
            if (nFeatureId != -1 && nFeatureId != m_nLastFeatureId + 1)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                         "SetFeature(): random access not implemented yet.");
                return -1;
            }

            if (poFeature == null)
                return -1;

            // The dummy field goes to the .DAT file only; m_poDefn keeps no fields.
            if (m_poDATFile.GetNumFields() == 0)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Warning, (int)CPLErrDetailEnum.CPLE_IllegalArg,
                         "MapInfo tables must contain at least 1 column, adding dummy FID column.");
                m_poDATFile.AddField("FID", TABFieldType.TABFInteger, 10, 0);
            }

            // The first feature written without explicit bounds fixes the default bounds.
            if (!m_bBoundsSet)
                SetDefaultBounds();

            // A -1 is replaced by the next id here.
            nFeatureId = m_nLastFeatureId + 1;
            poFeature.SetFID(nFeatureId);

            // GetRecordBlock selects the new record. The write gets the .IND file, null when no
            // field is indexed, and the index numbers so indexed values can be added.
            if (!m_poDATFile.GetRecordBlock(nFeatureId) ||
                poFeature.WriteRecordToDATFile(m_poDATFile, m_poINDFile, m_panIndexNo.ToArray()) != 0)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Failed writing attributes for feature id {0} in {1}", nFeatureId, m_pszFname);
                return -1;
            }

            // The object type comes from the feature checked against the .MAP file. A no-geometry
            // type is accepted only for a feature of the no-geometry class.
            int nMapInfoType = poFeature.ValidateMapInfoType(m_poMAPFile);
            TABMAPObjHdr poObjHdr = TABMAPObjHdr.NewObj((byte)nMapInfoType, nFeatureId);
            if (poObjHdr == null ||
                (poObjHdr.m_nType == GlobalVariable.TAB_GEOM_NONE && poFeature.GetFeatureClass() != TABFeatureClass.TABFCNoGeomFeature))
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Invalid geometry for feature id {0} in {1}", nFeatureId, m_pszFname);
                return -1;
            }

            // The object MBR is stored in integer coordinates before PrepareNewObj.
            if (poObjHdr.m_nType != GlobalVariable.TAB_GEOM_NONE)
            {
                int nXMin = 0, nYMin = 0, nXMax = 0, nYMax = 0;
                poFeature.GetIntMBR(ref nXMin, ref nYMin, ref nXMax, ref nYMax);
                poObjHdr.SetMBR(nXMin, nYMin, nXMax, nYMax);
            }

            TABMAPCoordBlock poCoordBlock = null;
            // The three steps run in order and stop at the first failure. Objects without geometry
            // skip only the middle step and are still prepared and committed, so .MAP object n
            // stays paired with .DAT record n.
            if (m_poMAPFile.PrepareNewObj(poObjHdr) != 0 ||
                (poObjHdr.m_nType != GlobalVariable.TAB_GEOM_NONE &&
                 poFeature.WriteGeometryToMAPFile(m_poMAPFile, poObjHdr, false, ref poCoordBlock) != 0) ||
                m_poMAPFile.CommitNewObj(poObjHdr) != 0)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Failed writing geometry for feature id {0} in {1}", nFeatureId, m_pszFname);
                return -1;
            }

            // The last id advances only when both the record and the object were written.
            m_nLastFeatureId = nFeatureId;
            return nFeatureId;
        }

        /// <summary>
        /// Bounds for a table written without SetBounds: the bounds MapInfo uses with its
        /// projection, else -1000..1000 in latitude/longitude and -30000000..30000000 otherwise.
        /// </summary>
        private void SetDefaultBounds()
        {
            TABProjInfo sProjInfo = new TABProjInfo();
            // The status of GetProjInfo is not checked; the lookup below works on whatever
            // sProjInfo then holds.
            m_poMAPFile.GetProjInfo(sProjInfo);

            double dXMin = 0, dYMin = 0, dXMax = 0, dYMax = 0;
            // The bounds table for the projection is tried first.
            bool bFound = MitabBounds.MITABLookupCoordSysBounds(sProjInfo, ref dXMin, ref dYMin, ref dXMax, ref dYMax);

            if (!bFound)
            {
                // Worked example: ProjId 1 gives -1000 to 1000 on both axes; any other id gives
                // -30000000 to 30000000.
                double dRange = sProjInfo.ProjId == 1 ? 1000.0 : 30000000.0;
                dXMin = dYMin = -dRange;
                dXMax = dYMax = dRange;
            }

            m_poMAPFile.SetCoordsysBounds(dXMin, dYMin, dXMax, dYMax);
            m_bBoundsSet = true;
        }

        /// <summary>
        /// Creates the index of a field: the .IND file is created with the first one.
        /// </summary>
        public override int SetFieldIndexed(int nFieldId)
        {
            // The field id must lie within the fields of the .DAT file.
            if (m_eAccessMode != TABAccess.TABWrite || m_poDATFile == null ||
                nFieldId < 0 || nFieldId >= m_poDATFile.GetNumFields())
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "SetFieldIndexed(): invalid field {0}", nFieldId);
                return -1;
            }

            // A field that already has an index needs nothing more.
            if (m_panIndexNo[nFieldId] > 0)
                return 0;

            if (m_poINDFile == null)
            {
                m_poINDFile = new TABINDFile();
                // Same case rule as Open: an exact ".TAB" ending gives ".IND", any other letter
                // case gives ".ind".
                bool bUpper = m_pszFname.EndsWith(".TAB", StringComparison.Ordinal);
                if (m_poINDFile.Open(CompanionFile(bUpper ? ".IND" : ".ind"), FileAccess.Write, false) != 0)
                {
                    m_poINDFile = null;
                    return -1;
                }
            }

            int nNewIndexNo = m_poINDFile.CreateIndex(m_poDATFile.GetFieldType(nFieldId), m_poDATFile.GetFieldWidth(nFieldId));
            // Index numbers start at 1; a lower result is a failure, and the field stays
            // unindexed.
            if (nNewIndexNo < 1)
                return -1;

            m_panIndexNo[nFieldId] = nNewIndexNo;
            return 0;
        }

        public override int GetProjInfo(TABProjInfo poPI)
        {
            // Without a .MAP file there is no projection to copy.
            if (m_poMAPFile == null)
                return -1;
            return m_poMAPFile.GetProjInfo(poPI);
        }

        /// <summary>
        /// Sets the projection of a new table; unless bounds were given, the bounds of the
        /// projection follow.
        /// </summary>
        public override int SetProjInfo(TABProjInfo poPI)
        {
            if (m_eAccessMode != TABAccess.TABWrite || m_poMAPFile == null || m_nLastFeatureId > 0)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                         "SetProjInfo() can be used only with Write access, before the first feature.");
                return -1;
            }

            if (m_poMAPFile.SetProjInfo(poPI) != 0)
                return -1;

            // The cached spatial reference is released so GetSpatialRef rebuilds it from the new
            // projection.
            if (m_poSpatialRef != null && m_poSpatialRef.Dereference() == 0)
                m_poSpatialRef = null;
            m_poSpatialRef = null;

            // Default bounds for the new projection are applied now. The flag is then put back to
            // false, so unless SetBounds is called, the first SetFeature applies the defaults
            // again for the projection in force at that time.
            if (!m_bBoundsSet)
            {
                SetDefaultBounds();
                m_bBoundsSet = false;
            }
            return 0;
        }

        /// <summary>
        /// Sets the projection from a CoordSys clause; bounds in the clause are used as the table
        /// bounds.
        /// </summary>
        public override int SetMIFCoordSys(string pszMIFCoordSys)
        {
            TABProjInfo sProjInfo = new TABProjInfo();
            // The projection is set first, which applies default bounds. Bounds found in the
            // clause then replace them through SetBounds, whose status is not checked.
            if (MitabUtils.MITABCoordSys2TABProjInfo(pszMIFCoordSys, sProjInfo) != 0 || SetProjInfo(sProjInfo) != 0)
                return -1;

            double dXMin = 0, dYMin = 0, dXMax = 0, dYMax = 0;
            if (MitabUtils.MITABExtractCoordSysBounds(pszMIFCoordSys, ref dXMin, ref dYMin, ref dXMax, ref dYMax))
                SetBounds(dXMin, dYMin, dXMax, dYMax);

            return 0;
        }

        public override int SetQuickSpatialIndexMode(bool bQuickSpatialIndexMode)
        {
            // Only the write mode is checked; no other state changes.
            if (m_eAccessMode != TABAccess.TABWrite || m_poMAPFile == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "SetQuickSpatialIndexMode() failed: file not opened for write access.");
                return -1;
            }

            // Objects are always appended and the index built when the file closes, which is
            // the quick mode.
            return 0;
        }
    }
}
