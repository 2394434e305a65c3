/*
 * Reads and writes a two-file text dataset: a .MIF file holding the header and each feature's
 * geometry, and a .MID file holding one attribute row per feature. Open picks read or write mode
 * and opens both files through MIDDATAFile readers. In read mode it parses the header into an
 * OGRFeatureDefn and three per-field lists (native type, indexed, unique). Reading moves forward
 * only: m_nPreloadedId records which feature both readers stand on, and GotoFeature, NextFeature
 * and ResetReading move them in step before GetFeatureRef builds a feature. In write mode the
 * schema must be set before the first SetFeature call, which writes the header once and then
 * appends geometry and attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Open refuses to run while the .MID reader exists, and Close sets both readers back to null,
    /// so an instance must be closed before it can be opened again.
    /// </summary>
    internal class MIFFile : IMapInfoFile,IDisposable
{
    #region FIELDS

    /// <summary>
    /// Path of the .MIF side. Open sets it with the extension changed to .MIF or .mif, and the
    /// basename of this path becomes the name of the feature definition.
    /// </summary>
    private String m_pszFname;

    /// <summary>
    /// Only TABRead or TABWrite are ever assigned. Read-only and write-only methods check this
    /// field and fail with an error in the other mode.
    /// </summary>
    private TABAccess m_eAccessMode;
    /// <summary>
    /// The header Version number. It defaults to 300 and is parsed from the header in read mode.
    /// AddFieldNative raises it for date and time field types, and WriteMIFHeader writes it out.
    /// </summary>
    private int m_nVersion;
    /// <summary>
    /// Column separator for both files. It starts as a tab, becomes a comma in write mode and is
    /// read from the Delimiter line in read mode. Open passes it to both readers.
    /// </summary>
    private String m_pszDelimiter;
    /// <summary>
    /// Raw text after the UNIQUE keyword. After the header loop it is parsed as a list of 1-based
    /// field numbers, once all fields are known.
    /// </summary>
    private string m_pszUnique;
    /// <summary>
    /// Raw text after the INDEX keyword, parsed the same way as m_pszUnique.
    /// </summary>
    private string m_pszIndex;
    /// <summary>
    /// Coordinate-system text without its keyword. In read mode, continuation lines are appended to
    /// it and any Bounds clause stays inside. SetMIFCoordSys stores it with the Bounds clause
    /// removed.
    /// </summary>
    private String m_pszCoordSys;
    /// <summary>
    /// Native type of each field, indexed by 0-based field number and kept parallel to the fields
    /// of m_poDefn and to the two flag lists below.
    /// </summary>
    private List<TABFieldType> m_paeFieldType;
    /// <summary>
    /// Per-field index flag. Header INDEX numbers and SetFieldIndexed set entries, and
    /// WriteMIFHeader turns them into an Index line.
    /// </summary>
    private List<bool> m_pabFieldIndexed;
    /// <summary>
    /// Per-field unique flag, filled from the UNIQUE header list and written back as a Unique line.
    /// </summary>
    private List<bool> m_pabFieldUnique;
    /// <summary>
    /// Transform multipliers and displacements from the header. Open hands the same four values to
    /// both readers, and the readers' GetXTrans/GetYTrans calls use them while extents are
    /// gathered.
    /// </summary>
    private double m_dfXMultiplier;
    private double m_dfYMultiplier;
    private double m_dfXDisplacement;
    private double m_dfYDisplacement;
    /// <summary>
    /// Declared bounds from a CoordSys Bounds clause, SetBounds or SetMIFCoordSys. They are only
    /// meaningful while hasBoundingBox is true.
    /// </summary>
    private double m_dXMin;
    private double m_dYMin;
    private double m_dXMax;
    private double m_dYMax;
    /// <summary>
    /// Stays 0 until UpdateExtents receives its first point, which tells it to create m_sExtents
    /// instead of widening it.
    /// </summary>
    private int m_bExtentsSet;
    /// <summary>
    /// Envelope of the transformed coordinates that PreParseFile finds. It is separate from the
    /// declared m_dXMin..m_dYMax bounds.
    /// </summary>
    private OGREnvelope m_sExtents;
    /// <summary>
    /// Per-type counts found by PreParseFile. Rectangles, arcs, ellipses and polylines all count as
    /// lines, and texts are counted separately.
    /// </summary>
    private int m_nPoints;
    private int m_nLines;
    private int m_nRegions;
    private int m_nTexts;

    /// <summary>
    /// 1-based id of the feature whose keyword line the .MIF reader currently stands on, with the
    /// .MID reader at that feature's row. 0 means the readers hold no positioned feature.
    /// </summary>
    private int m_nPreloadedId;
    /// <summary>
    /// Reader for the attribute file. Methods use a null value here to mean that the dataset is not
    /// open.
    /// </summary>
    private MIDDATAFile m_poMIDFile;
    /// <summary>
    /// Reader for the geometry and header file, of the same MIDDATAFile type as the attribute
    /// reader.
    /// </summary>
    private MIDDATAFile m_poMIFFile;
    /// <summary>
    /// Reference-counted schema. It is created by ParseMIFHeader or AddFieldNative and released
    /// through Dereference in Close and SetFeatureDefn.
    /// </summary>
    private OGRFeatureDefn m_poDefn;
    /// <summary>
    /// Built lazily from m_pszCoordSys by GetSpatialRef and reused afterwards.
    /// </summary>
    private OGRSpatialReference m_poSpatialRef;
    /// <summary>
    /// Number of .MIF lines that IsValidFeature accepted during the pre-parse. It only means
    /// something once _bPreParsed is true.
    /// </summary>
    private int m_nFeatureCount;
    /// <summary>
    /// Id given to the last written feature, or -1 before the first one. SetFeature restarts it at
    /// 1 when it writes the header.
    /// </summary>
    private int m_nWriteFeatureId;
    /// <summary>
    /// Set at the end of PreParseFile. Later calls check it and return at once, so the full scan
    /// runs once.
    /// </summary>
    private bool _bPreParsed;

    /// <summary>
    /// Set by WriteMIFHeader. From then on SetFeatureDefn and AddFieldNative refuse changes,
    /// because the Columns list has already been written.
    /// </summary>
    private bool _bHeaderWrote;
    #endregion FIELDS
   
   #region helpers

    /// <summary>
    /// Returns 0 when the header was read up to the DATA keyword. It returns -1 when the mode is
    /// not read or no DATA line was found. On success the .MIF reader is left on the first line
    /// that IsValidFeature accepts.
    /// </summary>
    private int ParseMIFHeader()
    {
        // After "Columns n", the next n lines are field definitions. While bInCoordSys is set,
        // lines that match no keyword are appended to the coordinate-system text.
        bool bInColumns = false;
        int numColumns = 0;
        bool bInCoordSys = false;

        // Initialize our OGRFeatureDefn
        string class_name = MitabUtils.TABGetBasename(m_pszFname);
        // The definition is created before the mode check, so even a failed call leaves a
        // referenced definition for Close to release.
        m_poDefn = new OGRFeatureDefn(class_name);

        m_poDefn.Reference();

        if (m_eAccessMode != TABAccess.TABRead)
        {
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, "ParseMIDFile() can be used only with Read access.");
            return -1;
        }

        string pszLine = m_poMIFFile.GetLine();
        // The DATA test runs on the raw line before trimming, so an indented "data" line does not
        // end the header here.
        while (pszLine != null && !pszLine.StartsWith("data", StringComparison.OrdinalIgnoreCase))
        {
            // Left trim whitespace... that is whitespace means " \t" on the left.
            int trimLocation = 0;
            while (trimLocation < pszLine.Length && (pszLine[trimLocation] == ' ' || pszLine[trimLocation] == '\t'))
                trimLocation++;
            pszLine = pszLine.Substring(trimLocation);

            // The uppercase copy is used only to match keywords. Values are always taken from the
            // line in its original case.
            string pszLineUpper = pszLine.ToUpper();

            // Column lines are tested before any keyword, so a field named like a keyword is still
            // read as a field. Example: "Columns 2" followed by "Name Char(20)" and "Pop Integer"
            // counts 2 down to 1 and then 0, ending the block. A line that fails to parse ends the
            // block early, and the lines after it go through keyword matching instead.
            if (bInColumns && numColumns > 0)
            {
                if (numColumns > 0)
                {
                    if (AddFields(pszLine) == 0)
                    {
                        numColumns--;
                        if (numColumns == 0)
                            bInColumns = false;
                    }
                    else
                        bInColumns = false;
                }
                else // if the line is (0) blank
                    bInColumns = false;
            }
            else if (pszLineUpper.StartsWith("VERSION", StringComparison.Ordinal))
            {
                bInColumns = false;
                bInCoordSys = false;

                // Splitting on spaces, parentheses and tabs turns "Version 300" into two tokens.
                // Any other token count leaves the version unchanged.
                List<string> papszToken = CPLString.CSLTokenizeStringComplex(pszLine, " ()\t", true, false);
                if (papszToken.Count == 2)
                    m_nVersion = int.Parse(papszToken[1]);
            }
            else if (pszLineUpper.StartsWith("CHARSET", StringComparison.Ordinal))
            {
                bInColumns = false;
                bInCoordSys = false;

                // Only a two-token line such as a keyword followed by one name sets characterSet;
                // other shapes keep the previous value.
                List<string> papszToken = CPLString.CSLTokenizeStringComplex(pszLine, " ()\t", true, false);
                if (papszToken.Count == 2)
                {
                    characterSet = papszToken[1];
                }
            }
            else if (pszLineUpper.StartsWith("DELIMITER", StringComparison.Ordinal))
            {
                bInColumns = false;
                bInCoordSys = false;

                // The second token becomes the delimiter that Open later hands to both readers.
                List<string> papszToken = CPLString.CSLTokenizeStringComplex(pszLine, " ()\t", true, false);
                if (papszToken.Count == 2)
                {
                    m_pszDelimiter = papszToken[1];
                }
            }
            else if (pszLineUpper.StartsWith("UNIQUE", StringComparison.Ordinal))
            {
                bInColumns = false;
                bInCoordSys = false;
                // Substring(6) keeps everything after the six keyword letters, including the
                // separating space. The numbers are parsed after the loop, once the field count is
                // known.
                m_pszUnique = pszLine.Substring(6);
            }
            else if (pszLineUpper.StartsWith("INDEX", StringComparison.Ordinal))
            {
                bInColumns = false;
                bInCoordSys = false;
                // Substring(5) skips the five letters of INDEX. The rest is parsed together with
                // the unique list after the loop.
                m_pszIndex = pszLine.Substring(5);

            }
            else if (pszLineUpper.StartsWith("COORDSYS", StringComparison.Ordinal))
            {
                // bInColumns is not cleared in this branch. bInCoordSys stays set, so the
                // unmatched lines that follow are added to the projection text.
                bInCoordSys = true;

                // Substring(9) drops the eight keyword letters plus one separator character.
                m_pszCoordSys = pszLine.Substring(9);
                List<string> papszToken = CPLString.CSLTokenizeStringComplex(m_pszCoordSys, " ,()\t", true, false);
                // IndexOf matches "Bounds" exactly and is case-sensitive. Example: "Earth
                // Projection 1, 104 Bounds (-180, -90) (180, 90)" gives "Bounds" followed by -180,
                // -90, 180, 90. Since index bounds+4 exists, these are read in order as XMin,
                // YMin, XMax and YMax.
                int bounds = papszToken.IndexOf("Bounds");
                if (bounds >= 0 && (bounds + 4) < papszToken.Count)
                {
                    bounds = bounds + 1;
                    m_dXMin = double.Parse(papszToken[bounds++], System.Globalization.CultureInfo.InvariantCulture);
                    m_dYMin = double.Parse(papszToken[bounds++], System.Globalization.CultureInfo.InvariantCulture);
                    m_dXMax = double.Parse(papszToken[bounds++], System.Globalization.CultureInfo.InvariantCulture);
                    m_dYMax = double.Parse(papszToken[bounds++], System.Globalization.CultureInfo.InvariantCulture);
                    hasBoundingBox = true;
                }
            }
            else if (pszLineUpper.StartsWith("TRANSFORM", StringComparison.Ordinal))
            {
                bInColumns = false;
                bInCoordSys = false;

                // Example: "Transform 2, 2, 10, 20" splits into 5 tokens. A multiplier of 0 is
                // replaced by 1, so coordinates are never scaled to zero.
                List<string> papszToken = CPLString.CSLTokenizeStringComplex(pszLine, " ,\t", true, false);
                if (papszToken.Count == 5)
                {
                    m_dfXMultiplier = double.Parse(papszToken[1], System.Globalization.CultureInfo.InvariantCulture);
                    m_dfYMultiplier = double.Parse(papszToken[2], System.Globalization.CultureInfo.InvariantCulture);
                    m_dfXDisplacement = double.Parse(papszToken[3], System.Globalization.CultureInfo.InvariantCulture);
                    m_dfYDisplacement = double.Parse(papszToken[4], System.Globalization.CultureInfo.InvariantCulture);

                    if (m_dfXMultiplier == 0.0) m_dfXMultiplier = 1.0;
                    if (m_dfYMultiplier == 0.0) m_dfYMultiplier = 1.0;
                }
            }
            else if (pszLineUpper.StartsWith("COLUMNS", StringComparison.Ordinal))
            {
                // "Columns 3" gives two tokens and starts a three-line block. Any other shape
                // leaves the block closed.
                List<string> papszToken = CPLString.CSLTokenizeStringComplex(pszLine, " ()\t", true, false);
                bInCoordSys = false;
                bInColumns = true;
                if (papszToken.Count == 2)
                {
                    numColumns = int.Parse(papszToken[1]);
                }
                else
                {
                    bInColumns = false;
                }
            }
            else if (bInCoordSys)
            {
                // A continuation line is joined to the projection text with a single space.
                m_pszCoordSys =
                    string.Format("{0} {1}", m_pszCoordSys, pszLine);
            }

            pszLine = m_poMIFFile.GetLine();
        }

        // After the loop, the line GetLastLine reports must begin with DATA in any case. If the
        // loop stopped because the input ran out, this check fails.
        if ((pszLine = m_poMIFFile.GetLastLine()) == null ||
             !m_poMIFFile.GetLastLine().Substring(0, 4).ToUpper().Equals("DATA"))
        {
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, "DATA keyword not found in {0}.  File may be corrupt.", m_pszFname);
            return -1;
        }

        // Skip empty lines... loop on "data" just in case there are several
        // occurences of the "data" keyword (allowed by the spec)
        while ((pszLine = m_poMIFFile.GetLine()) != null && !m_poMIFFile.IsValidFeature(pszLine))
        {
        }

        // Header field numbers are 1-based. Example: "Index 1,3" with two fields marks entry 0,
        // and 3 is ignored because it is out of range.
        if (m_pszIndex != null)
        {
            List<string> papszToken = CPLString.CSLTokenizeStringComplex(m_pszIndex, " ,\t", true, false);
            for (int i = 0; papszToken != null && i < papszToken.Count; i++)
            {
                int fieldNum = int.Parse(papszToken[i]);
                if (fieldNum > 0 && fieldNum <= m_poDefn.GetFieldCount())
                    m_pabFieldIndexed[fieldNum - 1] = true;
            }
        }
        // Unique numbers follow the same 1-based rule and silently skip values out of range.
        if (m_pszUnique != null)
        {
            List<string> papszToken = CPLString.CSLTokenizeStringComplex(m_pszUnique, " ,\t", true, false);
            for (int i = 0; papszToken != null && i < papszToken.Count && papszToken[i] != null; i++)
            {
                int fieldNum = int.Parse(papszToken[i]);
                if (fieldNum > 0 && fieldNum <= m_poDefn.GetFieldCount())
                    m_pabFieldUnique[fieldNum - 1] = true;
            }
        }
        return 0;
    }
    /**********************************************************************
     *                   MIFFile::PreParseFile()
     *
     * This method will loop through all features in the .MIF side of the
     * file, updating our Extents along the way.  We need to do this to
     * support random access by Feature ID and to support GetFeatureCount()
     * and GetExtent() without having to read the whole file.
     **********************************************************************/
    private void PreParseFile()
    {
        List<string> papszToken = null;
        string pszLine;
        string pszLineUpper;
        // REGION and PLINE open a block in which two-number lines are vertices. TEXT opens a block
        // in which a four-number line is the label box. Every new valid feature line closes both
        // blocks.
        bool bInRegionData = false;
        bool bInTextData = false;
        // Check whether file was already parsed
        if (_bPreParsed) return;

        // Rewind files to start of features
        m_poMIFFile.Rewind();
        // This skips the header by scanning raw lines for a DATA prefix, without the trimming that
        // ParseMIFHeader does.
        while ((pszLine = m_poMIFFile.GetLine()) != null)
        {
            if (string.Compare(pszLine, 0, "DATA", 0, 4, true) == 0)
            {
                break;
            }
        }

        // Only the per-type counters are reset here. m_nFeatureCount relies on the _bPreParsed
        // guard so that it is counted once.
        m_nPoints = m_nLines = m_nRegions = m_nTexts = 0;

        // Now we're all set to loop through the features
        while ((pszLine = m_poMIFFile.GetLine()) != null)
        {
            // Update count of all valid features in file.  This is usually
            // equal to the number of lines in the .mid file, but it is possible
            // that a user may not have filled all the fields in a feature.
            if (m_poMIFFile.IsValidFeature(pszLine))
            {
                bInRegionData = false;
                bInTextData = false;
                // Keywords such as NONE, MULTIPOINT or COLLECTION raise this total but none of the
                // per-type counters.
                m_nFeatureCount++;
            }

            // Check current feature for extents
            papszToken = CPLString.CSLTokenizeString(pszLine);
            pszLineUpper = pszLine.ToUpper();

            // All comparisons use the uppercase copy. The "PLINE" prefix cannot match "POINT", so
            // the order of these tests does not matter for the two.
            if (string.Compare(pszLineUpper, 0, "POINT", 0, 5) == 0)
            {
                m_nPoints++;
                // Only "Point x y" on a single line adds to the extents, for example "Point 10
                // 20", which gives 3 tokens. A point whose coordinates sit elsewhere is counted
                // but not measured.
                if (papszToken.Count == 3)
                {
                    double x = double.Parse(papszToken[1], System.Globalization.CultureInfo.InvariantCulture);
                    double y = double.Parse(papszToken[2], System.Globalization.CultureInfo.InvariantCulture);
                    UpdateExtents(m_poMIFFile.GetXTrans(x), m_poMIFFile.GetYTrans(y));
                }
            }
            else if (string.Compare(pszLineUpper, 0, "LINE", 0, 4) == 0
                  || string.Compare(pszLineUpper, 0, "RECT", 0, 4) == 0
                  || string.Compare(pszLineUpper, 0, "ROUNDRECT", 0, 9) == 0
                  || string.Compare(pszLineUpper, 0, "ARC", 0, 3) == 0
                  || string.Compare(pszLineUpper, 0, "ELLIPSE", 0, 7) == 0)
            {

                if (papszToken.Count == 5)
                {
                    m_nLines++;
                    double x1 = double.Parse(papszToken[1], System.Globalization.CultureInfo.InvariantCulture);
                    double y1 = double.Parse(papszToken[2], System.Globalization.CultureInfo.InvariantCulture);
                    double x2 = double.Parse(papszToken[3], System.Globalization.CultureInfo.InvariantCulture);
                    double y2 = double.Parse(papszToken[4], System.Globalization.CultureInfo.InvariantCulture);
                    UpdateExtents(m_poMIFFile.GetXTrans(x1), m_poMIFFile.GetYTrans(y1));
                    UpdateExtents(m_poMIFFile.GetXTrans(x2), m_poMIFFile.GetYTrans(y2));
                }
            }
            else if (string.Compare(pszLineUpper, 0, "REGION", 0, 6) == 0)
            {
                // Only the keyword is counted here. The vertices on the following lines are
                // measured by the bInRegionData branch.
                m_nRegions++;
                bInRegionData = true;
            }
            else if (string.Compare(pszLineUpper, 0, "PLINE", 0, 5) == 0)
            {
                m_nLines++;
                bInRegionData = true;
            }
            else if (string.Compare(pszLineUpper, 0, "TEXT", 0, 4) == 0)
            {
                m_nTexts++;
                bInTextData = true;
            }
            else if (bInRegionData)
            {
                // We're in the middle of a region section, it's safe to LOOK for
                //  polygon vertex data.
                //
                // Vertices in a REGION and PLINE are pairs like:
                //       412 361
                string pszStr = "-.0123456789";

                // The first-character test accepts only tokens that start like a number. This
                // skips style lines whose first token starts with a letter, and the single-token
                // vertex-count lines fail the two-token rule.
                if (papszToken.Count == 2 && pszStr.IndexOf(papszToken[0][0]) != -1)
                {
                    double x = double.Parse(papszToken[0], System.Globalization.CultureInfo.InvariantCulture);
                    double y = double.Parse(papszToken[1], System.Globalization.CultureInfo.InvariantCulture);
                    UpdateExtents(m_poMIFFile.GetXTrans((x)), m_poMIFFile.GetYTrans(y));
                }
            }
            else if (bInTextData)
            {
                string pszStr = "-.0123456789";
                // TEXT have an extra pair corresponding to the label x,y pos:
                //     TEXT "blah"
                //     421 128  421 128
                if (papszToken.Count == 4 && pszStr.IndexOf(papszToken[0][0]) != -1)
                {
                    double x1, y1, x2, y2;
                    x1 = double.Parse(papszToken[0], System.Globalization.CultureInfo.InvariantCulture);
                    y1 = double.Parse(papszToken[1], System.Globalization.CultureInfo.InvariantCulture);
                    x2 = double.Parse(papszToken[2], System.Globalization.CultureInfo.InvariantCulture);
                    y2 = double.Parse(papszToken[3], System.Globalization.CultureInfo.InvariantCulture);
                    UpdateExtents(m_poMIFFile.GetXTrans(x1), m_poMIFFile.GetYTrans(y1));
                    UpdateExtents(m_poMIFFile.GetXTrans(x2), m_poMIFFile.GetYTrans(y2));
                }
            }
        }
        papszToken = null;

        // Rewind back to first feature and prime the pump
        m_poMIFFile.Rewind();
        while ((pszLine = m_poMIFFile.GetLine()) != null)
        {
            if (string.Compare(pszLine, 0, "DATA", 0, 4, true) == 0)
            {
                break;
            }
        }

        while ((pszLine = m_poMIFFile.GetLine()) != null)
        {
            if (m_poMIFFile.IsValidFeature(pszLine))
            {
                break;
            }
        }

        m_poMIDFile.Rewind();
        // Skip header line
        m_poMIDFile.GetLine();
        m_nPreloadedId = 1;
        _bPreParsed = true;
    }
	/**********************************************************************
     *                   AddFields()
     *
     * Parse and add field definition provided in pszLine.
     *
     * Returns 0 if field added correctly, or -1 if error.
     **********************************************************************/
    private int AddFields(string pszLine)
    { 
      // The line is split on spaces, parentheses, commas and tabs. Example: "Name Char(20)" gives
      // Name, Char, 20, and "Price Decimal(10,2)" gives Price, Decimal, 10, 2. The type word is
      // compared in lowercase.
      int numComponents = 0;

      if (_bHeaderWrote)
      {
          CPLErrorClass._CPLAssert("_bHeaderWrote == false", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
      }

      List<string> papszToken = CPLString.CSLTokenizeStringComplex(pszLine, " (,)\t", true, false);
      int numTokens = papszToken.Count;

      string token = papszToken[1].ToLower();

      // For Char the width comes from the third token. Decimal needs both width and precision, so
      // it requires four tokens.
      if(numTokens >= 3 && token.Equals("char"))
      {
          numComponents = AddFieldNative(papszToken[0], TABFieldType.TABFChar, int.Parse(papszToken[2]), 0, false, false);
      }
      else if(numTokens >= 2 && token.Equals("integer"))
      {
          numComponents = AddFieldNative(papszToken[0], TABFieldType.TABFInteger, 0, 0, false, false);
      }
      else if(numTokens >= 2 && token.Equals("smallint"))
      {
          numComponents = AddFieldNative(papszToken[0], TABFieldType.TABFSmallInt, 0, 0, false, false);
      }
      else if(numTokens >= 4 && token.Equals("decimal"))
      {
          numComponents =AddFieldNative(papszToken[0], TABFieldType.TABFDecimal, int.Parse(papszToken[2]), int.Parse(papszToken[3]), false, false);
      }
      else if(numTokens >= 2 && token.Equals("float"))
      {
          numComponents = AddFieldNative(papszToken[0], TABFieldType.TABFFloat, 0, 0, false, false);
      }
      else if(numTokens >= 2 && token.Equals("date"))
      {
          numComponents = AddFieldNative(papszToken[0], TABFieldType.TABFDate, 0, 0, false, false);
      }
      else if(numTokens >= 2 && token.Equals("time"))
      {
          numComponents = AddFieldNative(papszToken[0], TABFieldType.TABFTime, 0, 0, false, false);
      }
      else if(numTokens >= 2 && token.Equals("datetime"))
      {
          numComponents = AddFieldNative(papszToken[0], TABFieldType.TABFDateTime, 0, 0, false, false);
      }
      else if(numTokens >= 2 && token.Equals("logical"))
      {
          numComponents = AddFieldNative(papszToken[0], TABFieldType.TABFLogical, 0, 0, false, false);
      }
      else
      {
          // An unknown type word, or a type with too few tokens, falls here and is reported as a
          // parse failure.
          numComponents = -1;
      }

      // Any nonzero result, including a refusal from AddFieldNative, produces the same error and
      // returns -1. The header loop then leaves its column block.
      if (numComponents != 0)
      {
          CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 3,
                   "Failed to parse field definition in file {0}", m_pszFname);
          return -1;
      }
      else
      {
          return 0; // OK
      }
    }
    /**********************************************************************
     *                   MIFFile::GotoFeature()
     *
     * Move file pointer to specified feature id, parsing .MID/.MIF files
     * along the way as necessary.
     *
     * Example: GotoFeature(1) to go to the first feature.
     *
     * Returns 0 on success, -1 on error.
     **********************************************************************/
    private int GotoFeature(int nFeatureId)
    {
       // We base the Feature Id on the .MID feature sequence
        if (nFeatureId < 1)
            return -1;

        // When the readers already stand on the requested feature, nothing is read.
        if (nFeatureId == m_nPreloadedId)
		{
            return 0;
		}

        // Both readers only move forward, so going back to an earlier id, or reading while they
        // hold no feature (m_nPreloadedId is 0 before the first read and after the last),
        // starts again from the first feature. After ResetReading m_nPreloadedId is 1.
        if (nFeatureId < m_nPreloadedId || m_nPreloadedId == 0)
            ResetReading();

        // Each NextFeature call moves both readers one feature forward. Example: standing on 2 and
        // asking for 5 makes three calls.
        while (m_nPreloadedId < nFeatureId)
        {
            // The input ran out before the requested id was reached, so the id is reported as
            // invalid.
            if (NextFeature() == 0)
                return -1;
        }

        if (m_nPreloadedId != nFeatureId)
        {
            CPLErrorClass._CPLAssert("m_nPreloadedId == nFeatureId", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
        }

        return 0;

    }

    /**********************************************************************
     *                   NextFeature()
     *
     * Move forward to the next valid feature and with each not valid feature
     * increase m_nPreloadedId if it is valid.
     *
     * Returns 1 for success, or 0 if no more features available.
     **********************************************************************/
    private int NextFeature()
    {
        // Read next .MIF line... if valid, we can get fetch the
        // .MID aline too.
        string pszLine = null;
        // Lines of the current feature's geometry are skipped without parsing, up to the next line
        // that IsValidFeature accepts. Only then is one .MID row consumed, which keeps the two
        // files paired one to one.
        while ((pszLine=m_poMIFFile.GetLine()) != null)
        {
            if (m_poMIFFile.IsValidFeature(pszLine))
            {
                // Skip next line in .MID (it contains our feature)
                m_poMIDFile.GetLine();
                m_nPreloadedId++;
                return 1;
            }
        }

        return 0;
    }

    /**********************************************************************
     *                   MIFFile::WriteMIFHeader()
     *
     * Write the .MIF header... this method is called from SetFeature()
     * upon receiving the first feature.
     *
     * Returns 0 on success, -1 on error.
     **********************************************************************/
    private int WriteMIFHeader()
    {
        int i = 0;

        // The header can only be produced in write mode and needs at least one field, because it
        // always carries a Columns section.
        if (m_eAccessMode != TABAccess.TABWrite)
        {
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, "WriteMIFHeader() can be used only with Write access.");
            return -1;
        }

        if (m_poDefn == null || m_poDefn.GetFieldCount() == 0)
        {
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, "File {0} must contain at least 1 attribute field.", m_pszFname);
            return -1;
        }

        // The flag is set before anything is written, so after the first attempt the schema is
        // frozen even if writing stops partway.
        _bHeaderWrote = true;

        /*-------------------------------------------------------------
         * Now write the header part of the file...
         *------------------------------------------------------------*/
        m_poMIFFile.WriteLine("Version {0}", m_nVersion);
        // The character set is written in quotes. Open sets it to "Neutral" in write mode.
        m_poMIFFile.WriteLine("Charset \"{0}\"", characterSet);
        // No Delimiter line is written for the default tab. Write mode starts with a comma, so a
        // line is written unless the delimiter was changed back to a tab.
        if (!m_pszDelimiter.Equals("\t"))
        {
            m_poMIFFile.WriteLine("Delimiter \"{0}\"", m_pszDelimiter);
        }

        // bFirst records whether a number has already been written. Example: unique fields 0 and 2
        // write "Unique 1", then ",3", then the closing "\n".
        bool bFirst = false;
        for (i = 0; i < m_poDefn.GetFieldCount(); i++)
        {
            if (m_pabFieldUnique[i])
            {
                if (!bFirst)
                    m_poMIFFile.WriteLine("Unique {0}", (i) + 1);
                else
                    m_poMIFFile.WriteLine(",{0}", (i) + 1);
                bFirst = true;
            }
        }
        if (bFirst)
            m_poMIFFile.WriteLine("\n");

        bFirst = false;
        for (i = 0; i < m_poDefn.GetFieldCount(); i++)
        {
            if (m_pabFieldIndexed[i])
            {
                if (!bFirst)
                    m_poMIFFile.WriteLine("Index  {0}", (i) + 1);
                else
                    m_poMIFFile.WriteLine(",{0}", (i) + 1);
                bFirst = true;
            }
        }
        if (bFirst)
            m_poMIFFile.WriteLine("\n");

        // Bounds are appended only when both a coordinate system and declared bounds exist.
        // Without a coordinate system no CoordSys line is written at all.
        if (m_pszCoordSys != null && hasBoundingBox)
        {
            m_poMIFFile.WriteLine("CoordSys {0} Bounds ({1}, {2}) ({3}, {4})",
                              m_pszCoordSys,
                              m_dXMin, m_dYMin, m_dXMax, m_dYMax);
        }
        else if (m_pszCoordSys != null)
          m_poMIFFile.WriteLine("CoordSys {0}", m_pszCoordSys);

        if (null == m_paeFieldType)
        {
            CPLErrorClass._CPLAssert("null == m_paeFieldType", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
        }

        // The field count written here must match the number of m_paeFieldType entries read by
        // index in the loop below.
        m_poMIFFile.WriteLine("Columns {0}", m_poDefn.GetFieldCount());

        for (i = 0; i < m_poDefn.GetFieldCount(); i++)
        {
            OGRFieldDefn poFieldDefn = m_poDefn.GetFieldDefn(i);
            switch (m_paeFieldType[i])
            {
                case TABFieldType.TABFInteger:
                    m_poMIFFile.WriteLine("  {0} Integer", poFieldDefn.GetNameRef());
                    break;
                case TABFieldType.TABFSmallInt:
                    m_poMIFFile.WriteLine(" {0} SmallInt", poFieldDefn.GetNameRef());
                    break;
                case TABFieldType.TABFFloat:
                    m_poMIFFile.WriteLine("  {0} Float", poFieldDefn.GetNameRef());
                    break;
                case TABFieldType.TABFDecimal:
                    // Decimal width and precision are taken from the field definition that
                    // AddFieldNative configured.
                    m_poMIFFile.WriteLine("  {0} Decimal({1},{2})", poFieldDefn.GetNameRef(),
                                          poFieldDefn.GetWidth(), poFieldDefn.GetPrecision());
                    break;
                case TABFieldType.TABFLogical:
                    m_poMIFFile.WriteLine("  {0} Logical", poFieldDefn.GetNameRef());
                    break;
                case TABFieldType.TABFDate:
                    m_poMIFFile.WriteLine("  {0} Date", poFieldDefn.GetNameRef());
                    break;
                case TABFieldType.TABFTime:
                    m_poMIFFile.WriteLine("  {0} Time", poFieldDefn.GetNameRef());
                    break;
                case TABFieldType.TABFDateTime:
                    m_poMIFFile.WriteLine("  {0} DateTime", poFieldDefn.GetNameRef());
                    break;
                case TABFieldType.TABFChar:
                    m_poMIFFile.WriteLine("  {0} Char({1})", poFieldDefn.GetNameRef(), poFieldDefn.GetWidth());
                    break;
                // Any type not listed here is written as Char with the field's width.
                default:
                    m_poMIFFile.WriteLine("  {0} Char({1})", poFieldDefn.GetNameRef(), poFieldDefn.GetWidth());
                    break;
            }
        }

        // The Data keyword ends the header. Geometry for each feature follows it.
        m_poMIFFile.WriteLine("Data\n\n");

        return 0;
    }

    /**********************************************************************
     *                   MIFFile::UpdateExtents()
     *
     * Update the file extents with this object coords  ... called by
     * PreParseFile().
     **********************************************************************/
    private void UpdateExtents(double dfX, double dfY)
    {
        // The first point becomes a zero-size envelope, and later points widen it. Example: (5,2)
        // and then (1,7) give a minimum of (1,2) and a maximum of (5,7).
        if (m_bExtentsSet == 0)
        {
            // first point
            m_bExtentsSet = 1;
            m_sExtents = new OGREnvelope();
            m_sExtents.MinX = m_sExtents.MaxX = dfX;
            m_sExtents.MinY = m_sExtents.MaxY = dfY;
        }
        else
        {
            if (dfX < m_sExtents.MinX)  m_sExtents.MinX= dfX;
            if (dfX > m_sExtents.MaxX)  m_sExtents.MaxX= dfX;
            if (dfY < m_sExtents.MinY)  m_sExtents.MinY= dfY;
            if (dfY > m_sExtents.MaxY)  m_sExtents.MaxY= dfY;
        }
    }

    #endregion helpers
    #region IMapInfoFile overrides

    public MIFFile()
    {
        // Defaults are version 300, a tab delimiter and an identity transform (multipliers 1,
        // displacements 0).
        m_nVersion = 300;
        m_pszDelimiter = "\t";
        m_dfXMultiplier = 1.0;
        m_dfYMultiplier = 1.0;
        m_dfXDisplacement = 0.0;
        m_dfYDisplacement = 0.0;
        // -1 marks that no feature has been written yet.
        m_nWriteFeatureId = -1;

    }
    	
	
    /**********************************************************************
     *                   MIFFile::Close()
     *
     * Close dataset and free allocated memory.
     *
     * Returns 0 on success, -1 on error.
     **********************************************************************/
    public override int Close()
    {

        // A write-mode dataset that has a schema but received no features still gets its header
        // here.
        if (m_poDefn != null && _bHeaderWrote==false && m_eAccessMode != TABAccess.TABRead)
        {
            WriteMIFHeader();
        }

        // Each reader is set to null after closing, which is the state Open and Dispose test for.
        if (m_poMIDFile != null)
        {
            m_poMIDFile.Close();
            m_poMIDFile = null;
        }
        if (m_poMIFFile != null)
        {
            m_poMIFFile.Close();
            m_poMIFFile = null;
        }

        // The schema pointer is dropped only when Dereference returns 0. The spatial reference is
        // set to null just below in any case.
        if (m_poDefn != null && m_poDefn.Dereference() == 0)
            m_poDefn = null;

        if (m_poSpatialRef != null && m_poSpatialRef.Dereference() == 0)
            m_poSpatialRef = null;
        // Resetting these fields returns the object to a state Open accepts. m_nPreloadedId 0
        // means no feature is positioned.
        m_poSpatialRef = null;
        m_pszCoordSys = null;
        m_pszDelimiter = null;
        m_pszFname = null;
        characterSet = null;
        currentTabFeature = null;
        m_pabFieldIndexed = null;
        m_pabFieldUnique = null;
        m_pszIndex = null;
        m_paeFieldType = null;
        currentFeatureId = 0;
        m_nPreloadedId = 0;
        m_nFeatureCount = 0;
        m_nVersion = 0;
        hasBoundingBox = false;

        return 0;
    }
    /// <summary>
    /// A fixed value that marks this implementation as the .MIF/.MID file class.
    /// </summary>
    public override TABFileClass GetFileClass()
    {
        return TABFileClass.TABFC_MIFFile;
    }

    /**********************************************************************
     *                   MIFFile::Open()
     *
     * Open and initialize MIFFile object.
     *
     * Returns 0 on success, -1 on error.
     **********************************************************************/
    public override int Open(string pszFname, FileAccess pszAccess, bool bTestOpenNoError)
    {
        String pszTmpMIDFile = null;
        int nPathLen = 0;
        string pszExt;

        /*-------------------------------------------------------------
        * Detect access mode first.
        *------------------------------------------------------------*/
        CPLErrorClass.CPLErrorReset();

        // An attribute reader that still exists means an earlier Open was never closed.
        if (m_poMIDFile != null)
        {
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 3, "Open() failed: object already contains an open file");
            return -1;
        }

        // Only pure Read or pure Write is supported, so ReadWrite access fails. Write mode also
        // switches the delimiter to a comma.
        if (pszAccess == System.IO.FileAccess.Read)
            m_eAccessMode = TABAccess.TABRead;
        else if (pszAccess == System.IO.FileAccess.Write)
        {
            m_eAccessMode = TABAccess.TABWrite;
            m_pszDelimiter = ",";
        }
        else
        {
            // With bTestOpenNoError set, failures are silent: the error state is reset instead of
            // reported, and only -1 tells the caller.
            if (!bTestOpenNoError)
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 3,
                         "Open() failed: access mode \"{0}\" not supported", pszAccess);
            else
                CPLErrorClass.CPLErrorReset();

            return -1;
        }

        /*-------------------------------------------------------------
         * Validate filename without extension and remember it.
         *------------------------------------------------------------*/
        m_pszFname = pszFname;

        nPathLen = m_pszFname.Length; 
        // The last four characters are taken as the extension.
        pszExt = m_pszFname.Substring(nPathLen - 4); 

        // An exact uppercase extension maps to ".MIF", and any other spelling maps to ".mif".
        // Example: "roads.MID" becomes "roads.MIF", and "roads.Mid" becomes "roads.mif". Either
        // member of the pair therefore opens the same dataset.
        if ((nPathLen > 4) && (pszExt.Equals(".MID") || (pszExt.Equals(".MIF"))))
            m_pszFname = m_pszFname.Substring(0, (nPathLen - 4)) + ".MIF";
        else if ((nPathLen > 4) && (pszExt.ToLower().Equals(".mid") || (pszExt.ToLower().Equals(".mif"))))
            m_pszFname = m_pszFname.Substring(0, (nPathLen - 4)) + ".mif";
        else
        {
            if (!bTestOpenNoError)
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 3, "Open() failed for {0}: invalid filename extension", m_pszFname);
            else
                CPLErrorClass.CPLErrorReset();

            return -1;
        }

        /*-------------------------------------------------------------
         * Create and Open .MIF and .MID objects.   Error assumed to be
         * already reported in MIDDATAFile::Open() if something went
         * wrong there.
         *------------------------------------------------------------*/
        pszTmpMIDFile = m_pszFname;

        m_poMIFFile = new MIDDATAFile();

        // When opening fails, Close releases what was created so far, so the object can be opened
        // again.
        if (m_poMIFFile.Open(pszTmpMIDFile, pszAccess) != 0)
        {
            if (!bTestOpenNoError)
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, "Unable to open {0}.", pszTmpMIDFile);
            else
                CPLErrorClass.CPLErrorReset();

            Close();
            return -1;
        }
        // The .MID name uses the same case as the .MIF name. Example: "roads.MIF" gives
        // "roads.MID", and "roads.mif" gives "roads.mid".
        if (nPathLen > 4 && pszTmpMIDFile.Substring(nPathLen - 4).Equals(".MIF"))
            pszTmpMIDFile = pszTmpMIDFile.Substring(0, nPathLen - 4) + ".MID";
        else
            pszTmpMIDFile = pszTmpMIDFile.Substring(0, nPathLen - 4) + ".mid";

        m_poMIDFile = new MIDDATAFile();

        if (m_poMIDFile.Open(pszTmpMIDFile, pszAccess) != 0)
        {
            if (!bTestOpenNoError)
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, string.Format("Unable to open {0}.", pszTmpMIDFile));
            else
                CPLErrorClass.CPLErrorReset();

            Close();
            return -1;
        }
        pszTmpMIDFile = null;

        /*-------------------------------------------------------------
         *  In read mode, Open() should make sure that the header is
         * valid, and parse a couple of useful fields into local structures.
         *------------------------------------------------------------*/
        if (m_eAccessMode == TABAccess.TABRead && ParseMIFHeader() != 0)
        {
            Close();
            // Failed reading header... if we report an error, then
            // exit with an error.  Otherwise reset the error and continue.
            if (!bTestOpenNoError)
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, string.Format("Failed parsing header in {0}.", m_pszFname));
            else
                CPLErrorClass.CPLErrorReset();
            return -1;
        }
        // Write mode starts from version 300 and a neutral character set. AddFieldNative may raise
        // the version before the header is written.
        if (m_eAccessMode == TABAccess.TABWrite)
        {
            //   Probably defined later by SetCharset 
            m_nVersion = 300;
            characterSet = "Neutral";
        }

        /*-------------------------------------------------------------
         * In read mode, move to the first feature.
         *------------------------------------------------------------*/
        if (m_eAccessMode == TABAccess.TABRead && m_poMIDFile.GetLine() == null)
        {
            Close();
            if (bTestOpenNoError)
                CPLErrorClass.CPLErrorReset();
            return -1;
        }
        /*-------------------------------------------------------------
         * Give the same active translation for the .MIF and .MID File.
         *------------------------------------------------------------*/
        m_poMIFFile.SetTranslation(m_dfXMultiplier, m_dfYMultiplier,
                                   m_dfXDisplacement, m_dfYDisplacement);
        m_poMIDFile.SetTranslation(m_dfXMultiplier, m_dfYMultiplier,
                                   m_dfXDisplacement, m_dfYDisplacement);

        // Both readers split columns on the same delimiter, chosen above or read from the header.
        m_poMIFFile.SetDelimiter(m_pszDelimiter);
        m_poMIDFile.SetDelimiter(m_pszDelimiter);

        int numPoints = 0;
        int numRegions = 0;
        int numTexts = 0;
        int numLines = 0;
        // With bForce false this succeeds only when a pre-parse has already run. Otherwise the
        // geometry type is left as the definition has it.
        if (0==GetFeatureCountByType(ref numPoints, ref numLines, ref numRegions, ref numTexts, false))
        {
            // Texts count as points here. Example: 4 points and 2 texts with no lines or regions
            // give wkbPoint. Lines alone give wkbLineString, and any mix leaves the type
            // unchanged.
            numPoints += numTexts;

            if (numPoints > 0 && numLines == 0 && numRegions == 0)
                m_poDefn.SetGeomType(OGRwkbGeometryType.wkbPoint);
            else if (numPoints == 0 && numLines > 0 && numRegions == 0)
                    m_poDefn.SetGeomType(OGRwkbGeometryType.wkbLineString);
        }
        return 0;
    }
    public override string GetTableName()
    {
        // Returns the definition's name (the file basename), or an empty string before a
        // definition exists.
        return m_poDefn != null ? m_poDefn.GetName() : "";
    }
    /**********************************************************************
     *                   MIFFile::TestCapability()
     *
     * Test if capability is available.
     * capability = {RandomRead, SequentialWrite, SequentialWrite,
     *               FastSpatialFilter, FastGetExtent}.
     *
     * Returns TRUE if capability available otherwise FALSE.
     **********************************************************************/
    public override bool TestCapability(string pszCap)
    {
        // Names are compared without regard to case. The fast count and fast extent capabilities
        // become available only after a pre-parse.
        if (string.Compare(pszCap, "RandomRead", true) == 0)
            return true;
        else if (string.Compare(pszCap, "SequentialWrite", true) == 0)
            return true;
        else if (string.Compare(pszCap, "SequentialWrite", true) == 0)
            return false;
        else if (string.Compare(pszCap, "FastFeatureCount", true) == 0)
            return _bPreParsed;
        else if (string.Compare(pszCap, "FastSpatialFilter", true) == 0)
            return false;
        else if (string.Compare(pszCap, "FastGetExtent", true) == 0)
            return _bPreParsed;
        return false;
    }

    public override int GetFeatureCount(bool bForce)
    {
        // When ogrGeometry is set, counting is left to the base implementation.
        if (ogrGeometry != null)
            return base.GetFeatureCount(bForce); 
        // Only bForce triggers the full scan. Without it the count is unknown (-1) until some
        // earlier call has pre-parsed.
        if (bForce)
            PreParseFile();

        if (_bPreParsed)
            return m_nFeatureCount;
        return -1;
    }
    /**********************************************************************
     *                   MIFFile::ResetReading()
     *
     * Move file pointer to the first feature in the dataset.
     **********************************************************************/
    public override void ResetReading()
    {
        string pszLine = null;
        // This rewinds the .MIF reader, skips header lines up to the DATA prefix, then stops on
        // the first line IsValidFeature accepts. That line is the keyword line of feature 1.
        m_poMIFFile.Rewind();

        while ((pszLine = m_poMIFFile.GetLine()) != null)
        {
            if (string.Compare(pszLine, 0, "DATA", 0, 4, true)==0)
            {
                break;
            }
        }

        while ((pszLine = m_poMIFFile.GetLine()) != null)
        {
            if (m_poMIFFile.IsValidFeature(pszLine))
            {
                break;
            }
        }

        // The .MID reader restarts too, so its next row belongs to feature 1.
        m_poMIDFile.Rewind();
        // Skip header line
        m_poMIDFile.GetLine();

        // The cached feature is dropped and the id becomes 1, which means the readers stand on the
        // first feature.
        currentTabFeature = null;
        currentFeatureId = 0;
        m_nPreloadedId = 1;
    }
    /**********************************************************************
     *                   MIFFile::GetExtent()
     *
     * Fetch extents of the data.
     *
     * Returns OGRERR_NONE if the file was pre-parsed,
     * OGRERR_FAILURE otherwise.
	 */

    public override OGRErr GetExtent(OGREnvelope psExtent, bool bForce)
    {
        // bForce pre-parses when needed. Without a pre-parse there are no measured extents and the
        // call fails.
        if (bForce)
            PreParseFile();

        if (_bPreParsed)
        {
            // The values are copied into the caller's envelope. The stored envelope is not handed
            // out.
            psExtent.MaxX = m_sExtents.MaxX;
            psExtent.MaxY = m_sExtents.MaxY;
            psExtent.MinX = m_sExtents.MinX;
            psExtent.MinY = m_sExtents.MinY;

            return OGRErr.OGRERR_NONE;
        }
        else
        {
            return OGRErr.OGRERR_FAILURE;
        }
    }
    /**********************************************************************
     *                   MIFFile::GetNextFeatureId()
     *
     * Returns the feature id of the next feature matching current spatial
     * filters, given the id of the previous feature.  Pass a value of
     * nPrevId=-1 to fetch the id of the first feature.
     *
     * Returns the feature id, or -1 if failed or no more features available.
     **********************************************************************/
    public override int GetNextFeatureId(int nPrevId)
    {
        // Ids are only produced in read mode.
        if (m_eAccessMode != TABAccess.TABRead)
        {
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, "GetNextFeatureId() can be used only with Read access.");
            return -1;
        }

        // The next id is derived arithmetically: -1 or 0 gives 1, and 4 gives 5. Once GetLastLine
        // reports null, the reader is past the last feature and -1 ends the iteration.
        if (nPrevId <= 0 && this.m_poMIFFile.GetLastLine() != null)
            return 1;
        if (nPrevId > 0 && this.m_poMIFFile.GetLastLine() != null)
            return nPrevId + 1;

        return -1;
    }
    /**********************************************************************
     *                   MIFFile::GetFeatureRef()
     *
     * Fetch a feature give an id 
     * Returns a ref to a TABFeature on success, NULL on error or if no 
     * feature matching current spatial filter is available.
     **********************************************************************/
    public override TABFeature GetFeatureRef(int nFeatureId)
    {
        string pszLine = null;

        if (m_eAccessMode != TABAccess.TABRead)
        {
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, "GetFeatureRef() can be used only with Read access.");
            return null;
        }

        if (m_poMIDFile == null)
        {
            // File must not be open
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 5, "GetFeatureRef() failed: file is not opened!");
            return null;
        }

        // This positions both readers on the requested feature, rewinding if the id lies behind
        // the current one.
        if (GotoFeature(nFeatureId) != 0)
        {
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 5, "GetFeatureRef() failed: invalid feature id {0}", nFeatureId);
            return null;
        }

        // The line GetLastLine reports is the feature's keyword line, and it decides which
        // TABFeature subclass reads the rest.
        if ((pszLine = m_poMIFFile.GetLastLine())!=null)
        {
            currentTabFeature = null;

            // The id is captured before the readers advance, because m_nPreloadedId changes at the
            // end of this method.
            currentFeatureId = m_nPreloadedId;
            string pszLineUpper = pszLine.ToUpper();
            // NONE gives a plain TABFeature that carries attributes without geometry.
            if (string.Compare(pszLineUpper, 0, "NONE", 0, 4, true,System.Globalization.CultureInfo.CurrentCulture) == 0)
            {
                currentTabFeature = new TABFeature(m_poDefn);
            }
            else if (string.Compare(pszLineUpper, 0, "POINT", 0, 5, true, System.Globalization.CultureInfo.CurrentCulture) == 0)
            {
                // Coordinates can be on same line... if they are not on the
                // same line however they will be read later by ReadGeometryFromMIFFile()
                List<string> papszToken = CPLString.CSLTokenizeString(pszLine);
                // The keyword line of a point must hold both coordinates, as in "Point 10 20". Any
                // other form is an error.
                if (papszToken.Count != 3)
                {
                    papszToken = null;
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, "GetFeatureRef() failed: invalid point line: '{0}'",
                             pszLine);
                    return null;
                }

                // Check if next line contains SYMBOL information.
                m_poMIFFile.SaveLine(pszLine);
                if ((pszLine = m_poMIFFile.GetLine()) != null)
                {
                    papszToken = null;
                    // The token count includes the keyword, so "Symbol (35,255,9)" gives 4 tokens.
                    // The three accepted counts select the three point classes.
                    papszToken = CPLString.CSLTokenizeStringComplex(pszLine, " ,()\t", true, false);

                    if (papszToken.Count > 0 && papszToken[0].ToUpper().StartsWith("SYMBOL", StringComparison.Ordinal))
                    {
                        switch (papszToken.Count)
                        {
                            case 4:     //SYMBOL (35,255,9)
                                currentTabFeature = new TABPoint(m_poDefn);
                                break;
                            case 7:     // SYMBOL (31,0,44,"ESRI Cartographic",0,6)
                                currentTabFeature = new TABFontPoint(m_poDefn);
                                break;
                            case 5:     // SYMBOL (32,16711680,16,"MapInfo Miscellaneous",0)
                                currentTabFeature = new TABCustomPoint(m_poDefn);
                                break;
                            default:
                                papszToken = null;
                                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, "GetFeatureRef() failed: invalid symbol line: '{0}'",
                                         pszLine);
                                return null;
                        }
                    }
                }

                // If no SYMBOL clause is found, this is a regular TABPoint.
                papszToken = null;
                // A missing SYMBOL line, or the end of input, gives a plain point.
                if (currentTabFeature == null)
                {
                    currentTabFeature = new TABPoint(m_poDefn);
                }

            }
            else if (string.Compare(pszLineUpper, 0, "LINE", 0, 4, true) == 0
                  || string.Compare(pszLineUpper, 0, "PLINE", 0, 5, true) == 0)
            {
                currentTabFeature = new TABPolyline(m_poDefn);
            }
            else if (string.Compare(pszLineUpper, 0, "REGION", 0, 6, true) == 0)
            {
                currentTabFeature = new TABRegion(m_poDefn);
            }
            else if (string.Compare(pszLineUpper, 0, "ARC", 0, 3, true) == 0)
            {
                currentTabFeature = new TABArc(m_poDefn);
            }
            else if (string.Compare(pszLineUpper, 0, "TEXT", 0, 4, true) == 0)
            {
                currentTabFeature = new TABText(m_poDefn);
            }
            else if (string.Compare(pszLineUpper, 0, "RECT", 0, 4, true) == 0
                  || string.Compare(pszLineUpper, 0, "ROUNDRECT", 0, 9, true) == 0)
            {
                currentTabFeature = new TABRectangle(m_poDefn);
            }
            else if (string.Compare(pszLineUpper, 0, "ELLIPSE", 0, 7, true) == 0)
            {
                currentTabFeature = new TABEllipse(m_poDefn);
            }
            else if (string.Compare(pszLineUpper, 0, "MULTIPOINT", 0, 10, true) == 0)
            {
                currentTabFeature = new TABMultiPoint(m_poDefn);
            }
            else if (string.Compare(pszLineUpper, 0, "COLLECTION", 0, 10, true) == 0)
            {
                currentTabFeature = new TABCollection(m_poDefn);
            }
            else
            {

                // A blank keyword line returns null without an error. Any other unknown keyword is
                // reported.
                if (!pszLineUpper.Equals(""))
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6,
                             "Error during reading, unknown type {0}.", pszLine);
                }
                return null;
            }
        }
        if (currentTabFeature == null)
        {
            CPLErrorClass._CPLAssert("null != m_poCurFeature", CPLErrorClass.sf.GetFileName(), CPLErrorClass.sf.GetFileLineNumber());
            return null;
        }

        // Read record from .MID file
        if (currentTabFeature.ReadRecordFromMIDFile(m_poMIDFile) != 0)
        {
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, "Error during reading Record.");
            currentTabFeature = null;
            return null;
        }

        // Read geometry from .MIF file
        if (currentTabFeature.ReadGeometryFromMIFFile(m_poMIFFile) != 0)
        {
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, "Error during reading Geometry.");
            currentTabFeature = null;
            return null;
        }

        // Move on to the next pair of .MIF/.MID features
        if (this.m_poMIFFile.GetLastLine() != null)
            m_nPreloadedId++;
        else
            m_nPreloadedId = 0;

        currentTabFeature.SetFID(currentFeatureId);
        return currentTabFeature;
    }
    public override OGRFeatureDefn GetLayerDefn()
    {
        return m_poDefn;
    }
    /**********************************************************************
     *                   MIFFile::GetNativeFieldType()
     *
     * Fetch the native MapInfo field type for a given field id.
     * Returns a TABFieldType value, or TABFUnknown if the nFieldId is
     * invalid.
     **********************************************************************/
    public override TABFieldType GetNativeFieldType(int nFieldId)
    {
        // Field ids are 0-based here, unlike the 1-based numbers in the header text.
        if (m_poDefn == null || m_paeFieldType == null ||
            nFieldId < 0 || nFieldId >= m_poDefn.GetFieldCount())
        {
            return TABFieldType.TABFUnknown;
        }

        return m_paeFieldType[nFieldId];
    }
    public override int GetBounds(ref double dXMin, ref double dYMin, ref double dXMax, ref double dYMax, bool bForce)
    {
        // Bounds come only from the header, SetBounds or SetMIFCoordSys. PreParseFile fills
        // m_sExtents instead, so even a forced call still depends on hasBoundingBox.
        if (!hasBoundingBox && !bForce)
            return -1;
        if (!hasBoundingBox)
            PreParseFile();

        if (!hasBoundingBox)
            return -1;

        dXMin = m_dXMin;
        dXMax = m_dXMax;
        dYMin = m_dYMin;
        dYMax = m_dYMax;

        return 0;
    }
    public override OGRSpatialReference GetSpatialRef()
    {
        // The result is built once from the stored coordinate-system text and then cached. In read
        // mode that text still contains any Bounds clause.
        if (m_poSpatialRef == null)
            m_poSpatialRef = MitabCoordsys.MITABCoordSys2SpatialRef(m_pszCoordSys);

        return m_poSpatialRef;
    }
    /**********************************************************************
     *                   MIFFile::GetFeatureCountByType()
     *
     * Returns the number of points, lines, regions and texts found by
     * pre-parsing the .MIF file.
     *
     * If the file was not pre-parsed yet and bForce is FALSE, all counts
     * are set to 0 and -1 is returned.  Otherwise the file is pre-parsed
     * if needed and 0 is returned.
     **********************************************************************/
    public override int GetFeatureCountByType(ref int numPoints, ref int numLines, ref int numRegions, ref int numTexts, bool bForce)
    {
        // PreParseFile returns at once when it has already run, so repeated calls are cheap.
        if (_bPreParsed || bForce)
        {
            PreParseFile();
            numPoints = m_nPoints;
            numLines = m_nLines;
            numRegions = m_nRegions;
            numTexts = m_nTexts;
            return 0;
        }
        numPoints = numLines = numRegions = numTexts = 0;
        return -1;
    }
    /************************************************************************/
    /*                           IsFieldIndexed()                           */
    /*                                                                      */
    /************************************************************************/

    public override bool IsFieldIndexed(int nFieldId)
    {
        // A 0-based id outside the field range, or a missing list, reports false instead of
        // failing.
        if (m_poDefn == null || m_pabFieldIndexed == null ||
            nFieldId < 0 || nFieldId >= m_poDefn.GetFieldCount())
        {
            return false;
        }

        return m_pabFieldIndexed[nFieldId];
    }
    /// <summary>
    /// Same range rule as IsFieldIndexed, applied to the unique flags.
    /// </summary>
    public override bool IsFieldUnique(int nFieldId)
    {
        if (m_poDefn == null || m_pabFieldUnique == null ||
            nFieldId < 0 || nFieldId >= m_poDefn.GetFieldCount())
        {
            return false;
        }

        return m_pabFieldUnique[nFieldId];
    }
    public override int SetBounds(double dXMin, double dYMin, double dXMax, double dYMax)
    {
        // Bounds can only be declared in write mode. WriteMIFHeader writes them only when a
        // coordinate system is also set.
        if (m_eAccessMode != TABAccess.TABWrite)
        {
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, "SetBounds() can be used only with Write access.");
            return -1;
        }

        m_dXMin = dXMin;
        m_dXMax = dXMax;
        m_dYMin = dYMin;
        m_dYMax = dYMax;

        hasBoundingBox = true;

        return 0;
    }
    /**********************************************************************
     *                   MIFFile::SetFeatureDefn()
     *
     * Initialize feature defininition for this dataset... only called
     * after file is opened for write.
     * this should not be call differ than right after the open.
     * Returns 0 on success, -1 on error.
     **********************************************************************/
    public override int SetFeatureDefn(OGRFeatureDefn poFeatureDefn,List<TABFieldType> paeMapInfoNativeFieldTypes)
    {
        // The schema cannot change after the header is written, since the Columns section is
        // already in the file.
        if (m_eAccessMode == TABAccess.TABWrite && _bHeaderWrote == true)
        {
            // Too late... we have written one feature already...
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 7, "SetFeatureDefn() must be called after opening a new dataset, but before writing the first feature to it.");
            return -1;
        }

        // When other references remain, the same definition is kept and the new fields are
        // appended to it.
        if (m_poDefn != null && m_poDefn.Dereference() == 0)
        {
            m_poDefn = null;
        }

        int numFields = poFeatureDefn.GetFieldCount();
        int nRetVal = 0;

        for (int i = 0; i < numFields; i++)
        {
            OGRFieldDefn oFieldDefn = poFeatureDefn.GetFieldDefn(i);
            TABFieldType eType;

            // Caller-supplied native types are indexed in step with the fields, so the list needs
            // at least as many entries as there are fields.
            if (paeMapInfoNativeFieldTypes != null)
            {
                eType = paeMapInfoNativeFieldTypes[i];
            }
            else
            {
                // Without native types, integers become Integer, reals become Float, and every
                // other type becomes Char.
                switch (oFieldDefn.GetType())
                {
                    case OGRFieldType.OFTInteger:
                        eType = TABFieldType.TABFInteger;
                        break;
                    case OGRFieldType.OFTReal:
                        eType = TABFieldType.TABFFloat;
                        break;
                    case OGRFieldType.OFTString:
                        default:
                        eType = TABFieldType.TABFChar;
                        break;
                }
            }

            // nRetVal is overwritten on each pass, so the result reflects the last field added.
            nRetVal = AddFieldNative(oFieldDefn.GetNameRef(),
                                     eType,
                                     oFieldDefn.GetWidth(),
                                     oFieldDefn.GetPrecision(),
                                     false, false);
        }

        return nRetVal;
    }
    public override int AddFieldNative(string pszName, TABFieldType eMapInfoType,
        int nWidth,
        int nPrecision, 
        bool bIndexed,
        bool bUnique)
    {
        string pszClassName;
        OGRFieldDefn poFieldDefn = null;
        string pszTmpName = null;
        int nRetVal = 0;

        // Like SetFeatureDefn, this is refused once the header exists.
        if (m_eAccessMode == TABAccess.TABWrite && _bHeaderWrote == true)
        {
            // Too late... we've already written one feature...
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 7, "AddFieldNative() must be called after opening a new dataset, but before writing " +
                     "the first feature to it.");
            return -1;
        }

        // Widths above 254 are clamped with a warning. Example: 300 becomes 254.
        if (nWidth > 254)
        {
            //this is only when the function is called outside the gdal when the ogr is not doing the check
            CPLErrorClass.CPLError(CPLErrEnum.CE_Warning, 5,
                     "Invalid size ({0}) for field '{1}'." +
                     "Size must be 254 or less." , nWidth, pszName);
            nWidth = 254;
        }
        // A zero width means unspecified: Decimal gets 20 and every other type gets 254. Example:
        // Char with width 0 becomes Char(254).
        if (eMapInfoType == TABFieldType.TABFDecimal && nWidth == 0)
            nWidth = 20;
        else if (nWidth == 0)
        {
            nWidth = 254;
        }

        // The first field creates the definition, named after the file's basename.
        if (m_poDefn == null)
        {
            pszClassName = MitabUtils.TABGetBasename(m_pszFname);
            m_poDefn = new OGRFeatureDefn(pszClassName);
            m_poDefn.Reference();
        }

        // The cleaned name is what the definition stores and what WriteMIFHeader writes.
        pszTmpName = MitabUtils.TABCleanFieldName(pszName);

        switch (eMapInfoType)
        {
            case TABFieldType.TABFChar:
                poFieldDefn = new OGRFieldDefn(pszTmpName, OGRFieldType.OFTString);
                poFieldDefn.SetWidth(nWidth);             // Number of chars
                break;
            case TABFieldType.TABFInteger:
                poFieldDefn = new OGRFieldDefn(pszTmpName, OGRFieldType.OFTInteger);
                break;
            case TABFieldType.TABFSmallInt:
                poFieldDefn = new OGRFieldDefn(pszTmpName, OGRFieldType.OFTInteger);
                break;
            case TABFieldType.TABFDecimal:
                poFieldDefn = new OGRFieldDefn(pszTmpName, OGRFieldType.OFTReal);

                poFieldDefn.SetWidth(nWidth); // Field width
                poFieldDefn.SetPrecision(nPrecision);
                break;
            case TABFieldType.TABFFloat:
                poFieldDefn = new OGRFieldDefn(pszTmpName, OGRFieldType.OFTReal);
                break;
            // Date, time, datetime and logical values are held as fixed-width strings of 10, 9, 19
            // and 1 characters.
            case TABFieldType.TABFDate:
                poFieldDefn = new OGRFieldDefn(pszTmpName, OGRFieldType.OFTString);
                poFieldDefn.SetWidth(10);
                // The version only ever rises. Example: starting at 300, a Date field gives 450, a
                // later Time field gives 900, and another Date keeps 900.
                m_nVersion = m_nVersion > 450 ? m_nVersion : 450;
                break;
            case TABFieldType.TABFTime:
                // format is hh:mm:ss.deciseconds
                poFieldDefn = new OGRFieldDefn(pszTmpName, OGRFieldType.OFTString);
                poFieldDefn.SetWidth(9);
                m_nVersion = m_nVersion > 900 ? m_nVersion : 900;
                break;
            case TABFieldType.TABFDateTime:
                // format is: DD/MM/YYYY hh:mm:ss
                poFieldDefn = new OGRFieldDefn(pszTmpName, OGRFieldType.OFTString);
                poFieldDefn.SetWidth(19);
                m_nVersion = m_nVersion > 900 ? m_nVersion : 900;
                break;
            case TABFieldType.TABFLogical:
                poFieldDefn = new OGRFieldDefn(pszTmpName, OGRFieldType.OFTString);
                poFieldDefn.SetWidth(1);
                break;
            default:
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6,
                         "Unsupported type for field {0}", pszName);
                return -1;
        }

        // Add to the OGR feature defn which is the
        // general OGR representation of the feature
        m_poDefn.AddFieldDefn(poFieldDefn);
        poFieldDefn = null;

        /* -------------------------------------------------------------
         * Keep track of field definition.
         * ------------------------------------------------------------*/

        try
        {
            // If the list is still null, setting Capacity throws and the catch creates a list
            // sized to the field count. The three lists thus stay one entry per field, in field
            // order.
            m_paeFieldType.Capacity = (m_poDefn.GetFieldCount());
        }
        catch
        {
            m_paeFieldType = new List<TABFieldType>(m_poDefn.GetFieldCount());
        }
        m_paeFieldType.Add(eMapInfoType);
        try
        {
            m_pabFieldIndexed.Capacity = (m_poDefn.GetFieldCount());
        }
        catch
        {
            m_pabFieldIndexed = new List<bool>(m_poDefn.GetFieldCount());
        }
        m_pabFieldIndexed.Add(bIndexed);
        try
        {
            m_pabFieldUnique.Capacity = (m_poDefn.GetFieldCount());
        }
        catch
        {
            m_pabFieldUnique = new List<bool>(m_poDefn.GetFieldCount());
        }
        m_pabFieldUnique.Add(bUnique);

        return nRetVal;
    }
    /**********************************************************************
     *                   MIFFile::SetSpatialRef()
     *
     * Set spatial reference system and projection information.
     ***********************************************************************/
    public override int SetSpatialRef( OGRSpatialReference poSpatialRef)
    {
        // Translate value to a string
        m_pszCoordSys = MitabCoordsys.MITABSpatialRef2CoordSys(poSpatialRef);
        // Returns 1 when the spatial reference could be turned into coordinate-system text, and 0
        // when it could not.
        if (m_pszCoordSys != null)
            return 1;
        return 0;
    }
    /**********************************************************************
     *                   MIFFile::SetFeature()
     *
     * Write this feature out to .MIF/.MID files.
     *
     * Returns canonical feature id on success, or -1 on error.
     **********************************************************************/
    public override int SetFeature(TABFeature poFeature, int nFeatureId)
    {        
        if (m_eAccessMode != TABAccess.TABWrite)
        {
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, "SetFeature() can be used only with Write access.");
            return -1;
        }
        // Only -1, meaning append, is accepted. Features are written strictly in sequence.
        if (nFeatureId != -1)
        {
            // This means that we're doing random access to feature ids...
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 6, "SetFeature(): random access not implemented yet.");
            return -1;
        }

        if (m_poMIDFile == null)
        {
            // File must not be open
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 5, "SetFeature() failed: file is not opened!");
            return -1;
        }

        // The first feature writes the header and, if there is no schema yet, takes it from the
        // feature. It gets id 1, and each later feature the next id.
        if (_bHeaderWrote == false)
        {
            // With no schema yet, the first feature's definition is adopted using the default type
            // mapping.
            if (m_poDefn == null)
                SetFeatureDefn(poFeature.GetDefnRef(), null);

            if (WriteMIFHeader() != 0)
                return -1;
            // Ids count from 1 in writing order, starting when the header is written.
            nFeatureId = m_nWriteFeatureId = 1;
        }
        else
        {
            nFeatureId = m_nWriteFeatureId = (m_nWriteFeatureId + 1);
        }

        // Geometry goes to the .MIF first and the attribute row to the .MID second, so the two
        // files stay paired feature by feature.
        if (m_poMIFFile==null || poFeature.WriteGeometryToMIFFile(m_poMIFFile) != 0)
        {
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 3, "Failed writing geometry for feature id {0} in {1}",
                     nFeatureId, m_pszFname);
            return -1;
        }
        if (m_poMIDFile==null || poFeature.WriteRecordToMIDFile(m_poMIDFile) != 0)
        {
            CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, 3, "Failed writing attributes for feature id {0} in {1}",
                     nFeatureId, m_pszFname);
            return -1;
        }

        return nFeatureId;
    }

    /// <summary>
    /// The flag reaches the file only if it is set before WriteMIFHeader runs.
    /// </summary>
    public override int SetFieldIndexed(int nFieldId)
    {
        if (m_poDefn == null || m_pabFieldIndexed == null ||
            nFieldId < 0 || nFieldId >= m_poDefn.GetFieldCount())
        {
            return -1;
        }

        m_pabFieldIndexed[nFieldId] = true;

        return 0;
    }

    public override int GetProjInfo(TABProjInfo poPI)
    {
        // Projection details are not available through this class, so the call always returns -1.
        return -1;
    }

    /**********************************************************************
     *                   MIFFile::SetProjInfo()
     *
     * Projection information is not supported for MIF files; always
     * returns -1.
     **********************************************************************/
    public override int SetProjInfo(TABProjInfo poPI)
    {
        return (-1);
    }

    public override int SetMIFCoordSys(string pszMIFCoordSys)
    {

        // An optional leading "CoordSys" keyword, matched in any case, is removed together with
        // one separator character.
        string pszCoordSys = null;
        /*-------------------------------------------------------------
        * It would be tempting to simply copy the string into m_pszCoordSys,
        * but (a) we can't be sure that it is complete, and (b) we should
        * weed out the bounds from the projection information so that we
        * can specify our own bounds to fit the data.
        *------------------------------------------------------------*/
        if (pszMIFCoordSys.Substring(0, 8).ToUpper().Equals("COORDSYS"))
        {
            pszCoordSys = pszMIFCoordSys.Substring(9);
        }
        else
        {
            pszCoordSys = pszMIFCoordSys;
        }

        List<string> papszToken =
            CPLString.CSLTokenizeStringComplex(pszCoordSys, " ,()\t", true, false);
        // Example: "Earth Projection 1, 104 Bounds (-180, -90) (180, 90)" stores the four bounds
        // and cuts the text before "Bounds". WriteMIFHeader can then append its own Bounds clause.
        int numToks = papszToken.IndexOf("Bounds");
        if (numToks >= 0 && (numToks + 4) < papszToken.Count)
        {
            numToks++;
            m_dXMin = double.Parse(papszToken[numToks++], System.Globalization.CultureInfo.InvariantCulture);
            m_dYMin = double.Parse(papszToken[numToks++], System.Globalization.CultureInfo.InvariantCulture);
            m_dXMax = double.Parse(papszToken[numToks++], System.Globalization.CultureInfo.InvariantCulture);
            m_dYMax = double.Parse(papszToken[numToks++], System.Globalization.CultureInfo.InvariantCulture);
            hasBoundingBox = true;
            pszCoordSys = pszCoordSys.Substring(0, pszCoordSys.IndexOf("Bounds"));
        }

        papszToken = null;
        m_pszCoordSys = pszCoordSys;
        // As in SetSpatialRef, 1 means a coordinate system was stored.
        if (m_pszCoordSys != null)
        {
            return 1;
        }
        return 0;
    }

    #endregion IMapInfoFile overrides

    #region IDisposable Members

    /// <summary>
    /// Dispose only releases the readers. It does not write the pending header the way Close does.
    /// </summary>
    public void Dispose()
    {
        // After Close() or a failed Open() the readers are null, and there is nothing to release.
        if (m_poMIDFile != null)
            m_poMIDFile.Dispose();
        if (m_poMIFFile != null)
            m_poMIFFile.Dispose();
    }

    /// <summary>
    /// The explicit interface implementation forwards to the public Dispose, so both entry points
    /// release the same readers.
    /// </summary>
    void IDisposable.Dispose()
    {
        Dispose();
    }

    #endregion
}

}
