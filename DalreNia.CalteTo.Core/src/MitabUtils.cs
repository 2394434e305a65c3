/*
 * Static helpers for TAB data: building arc vertices and closing rings on OGRLineString, finding a
 * file whose extension differs only in case, taking a base name, loading a text file as lines,
 * escaping and unescaping newlines and backslashes, sanitising field names, and mapping unit ids
 * to abbreviations. The CoordSys parsers tokenize with CPLString helpers and read numbers with the
 * invariant culture. MITABCoordSys2TABProjInfo consumes its tokens strictly left to right
 * (projection, datum, units, parameters) and looks up units through TABUnitIdFromString and datums
 * in the global datum table. Both lookup tables end with a -1 sentinel entry that stops each scan.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;

namespace DalreNia.CalteTo.Core
{
    //http://www.gdal.org/ogr/ogr_mitab.html

    internal class MitabUtils
    {
        /// <summary>
        /// Value of pi used to wrap arc angles.
        /// </summary>
        public const double PI = 3.14159265358979323846;

        /************************************************************************/
        /*                           TABGenerateArc()                           */
        /************************************************************************/

        public static int TABGenerateArc(OGRLineString poLine, int numPoints, double dCenterX, double dCenterY, double dXRadius, double dYRadius, double dStartAngle, double dEndAngle)
        {
            // Appends points of an elliptical arc in radians, with separate X and Y radii, going
            // counter-clockwise from the start angle to the end angle; it always returns 0.
            double dX, dY, dAngle = 0;

            // An end angle below the start is taken to mean the arc crosses angle 0, so one full
            // turn is added, e.g. start 3π/2 and end π/2 becomes end 5π/2.
            if (dEndAngle < dStartAngle)
                dEndAngle += 2 * PI;

            // Spreads numPoints points evenly so the first lands on the start angle and the last
            // on the end angle, e.g. 0 to π/2 with 3 points gives steps of π/4.
            double dIncrAngle = (dEndAngle - dStartAngle) / (numPoints - 1);
            for (int i = 0; i < numPoints; i++)
            {
                dAngle = dStartAngle + i * dIncrAngle;

                dX = dCenterX + dXRadius * Math.Cos(dAngle);
                dY = dCenterY + dYRadius * Math.Sin(dAngle);
                poLine.addPoint(dX, dY);
            }
            // Adds the point at the last angle once more after the loop; if numPoints is 0 or less
            // the loop adds nothing and this adds only the point at angle 0.
            dX = dCenterX + dXRadius * Math.Cos(dAngle);
            dY = dCenterY + dYRadius * Math.Sin(dAngle);
            poLine.addPoint(dX, dY);

            return 0;
        }

        /**********************************************************************
        *                   TABCloseRing()
        *
        * Close a polyline/Region boundary if it's not already closed.
        **********************************************************************/

        public static int TABCloseRing(OGRLineString poRing)
        {
            // Appends a copy of the first vertex only when the ring has points and reports itself
            // as not closed; it always returns 0.
            if (poRing.getNumPoints() > 0 && poRing.get_IsClosed() == 0)
            {
                poRing.addPoint(poRing.getX(0), poRing.getY(0));
            }

            return 0;
        }

        /*=====================================================================
                        TABAdjustFilenameExtension()

          If the supplied filename doesn't exist as supplied attempt to find
          it with extensions of various case.  Always returns TRUE.
        =====================================================================*/

        public static bool TABAdjustFilenameExtension(ref string pszFname)
        {
            // Tries the name as given, then with an upper-case extension, then with a lower-case
            // one, stopping at the first whose VSIStat result equals FileAttributes.Device; e.g.
            // "roads.Tab" tries "roads.Tab", "roads.TAB" and "roads.tab".
            if (CPLVSISimple.VSIStat(pszFname) == FileAttributes.Device)
                return true;

            int nDotPos = pszFname.LastIndexOf('.');
            // --------------------------------------------------------------
            //      Deal with the extension being in the wrong case.
            // --------------------------------------------------------------
            if (nDotPos != -1)
            {
                // Only the text after the last dot changes case; the part up to and including the
                // dot is kept.
                pszFname = pszFname.Substring(0, nDotPos + 1) + pszFname.Substring(nDotPos + 1).ToUpper();
            }

            if (CPLVSISimple.VSIStat(pszFname) == FileAttributes.Device)
                return true;

            nDotPos = pszFname.LastIndexOf('.');
            if (nDotPos != -1)
            {
                // Because the name is passed by ref, the caller keeps this lower-case form when no
                // variant matched.
                pszFname = pszFname.Substring(0, nDotPos + 1) + pszFname.Substring(nDotPos + 1).ToLower();
            }
            if (CPLVSISimple.VSIStat(pszFname) == FileAttributes.Device)
                return true;

            // Every path returns true, so the result does not say whether a file was found.
            return true;
        }

        /************************************************************************/
        /*                         TABGetBasename()                             */
        /************************************************************************/

        public static string TABGetBasename(string pszFname)
        {
            // Returns the file name without directories and without everything from its first dot,
            // e.g. "C:\data\roads.v2.tab" gives "roads".
            int i = 0;

            i = pszFname.Length - 1;
            // Walks back from the last character to the nearest '/' or '\', stopping at index 0.
            while (i != 0 && pszFname[i] != '/' && pszFname[i] != '\\')
                i--;

            // Skips past the separator that was found; when the scan reached index 0, the name
            // starts at index 0.
            if (i != 0)
                i++;

            string pszBasename = pszFname.Substring(i);
            // Cuts at the first dot, not the last, so multi-dot names lose every extension.
            for (i = 0; i < pszBasename.Length; i++)
            {
                if (pszBasename[i] == '.')
                {
                    pszBasename = pszBasename.Substring(0, i);
                    break;
                }
            }
            return pszBasename;
        }

        // CSLLoad() is already in MITAB and does similar work, but also
        // accepts files where lines (records) may be delimited by <CR><LF>.
        // CSLLoad() will accept either variation.

        public static List<string> TAB_CSLLoad(string pszFname, Encoding encoding)
        {
            // Reads a whole file as a list of lines in the given encoding, starting from a null
            // list passed to CSLAddString.
            FileStream fpPtr;
            string pszLine;
            List<string> papszStrList = null;

            fpPtr = CPLVSISimple.VSIFOpen(pszFname, FileAccess.Read, FileShare.Read);

            // A file that cannot be opened makes the method return null.
            if (fpPtr != null)
            {
                while (!CPLVSISimple.VSIFEof(fpPtr))
                {
                    pszLine = CplConv.CPLReadLine(fpPtr, encoding);
                    // Null lines from CPLReadLine are skipped; if no line is added the result
                    // stays null, so an empty file also yields null.
                    if (pszLine != null)
                        papszStrList = CPLString.CSLAddString(papszStrList, pszLine);
                }

                CPLVSISimple.VSIFClose(fpPtr);
            }

            return papszStrList;
        }

        /************************************************************************/
        /*                         TABUnEscapeString()                          */
        /*                                                                      */
        /*      If this is mapinfo unescaping \n -> \\n, \\ -> \\\\             */
        /************************************************************************/

        public static string TABUnEscapeString(ref string pszString, bool bSrcIsConst)
        {
            /* Nothing to do if the string does not contains any \n */

            if (pszString == null || pszString.IndexOf("\\n", StringComparison.Ordinal) == -1)
            {
                // Fast path: null, or any string without a backslash followed by n, comes back
                // unchanged, so a double backslash in such a string is not collapsed.
                return pszString;
            }
            else
            {
                // Decodes two-character escapes left to right: backslash-n becomes a newline and
                // backslash-backslash becomes one backslash.
                StringBuilder pszNewString = new StringBuilder(pszString.Length);

                int i = 0;
                while (i < pszString.Length)
                {
                    // Pairs are consumed as they appear, e.g. the three characters \, \, n decode
                    // to \ and n, not to \ and a newline, because the first pair is the double
                    // backslash.
                    if (pszString[i] == '\\' && i + 1 < pszString.Length && pszString[i + 1] == 'n')
                    {
                        pszNewString.Append('\n');
                        i += 2;
                    }
                    else if (pszString[i] == '\\' && i + 1 < pszString.Length && pszString[i + 1] == '\\')
                    {
                        pszNewString.Append('\\');
                        i += 2;
                    }
                    else
                    {
                        pszNewString.Append(pszString[i++]);
                    }
                }

                // When bSrcIsConst is false the decoded text also replaces the caller's string
                // through the ref parameter.
                if (!bSrcIsConst)
                {
                    pszString = pszNewString.ToString();
                }

                return pszNewString.ToString();
            }
        }

        /************************************************************************/
        /*                         TABEscapeString()                            */
        /*                                                                      */
        /*      If this is mapinfo escaping \n -> \\n, \\ -> \\\\               */
        /************************************************************************/

        public static string TABEscapeString(string pszString)
        {
            // Strings without a newline, including null, are returned as they are, so their
            // backslashes are not doubled.
            if (pszString == null || pszString.IndexOf('\n') == -1)
            {
                return pszString;
            }
            else
            {
                // Capacity is twice the length, the size reached when every character is escaped.
                StringBuilder pszNewString = new StringBuilder(2 * pszString.Length);

                int i = 0;
                while (i < pszString.Length)
                {
                    // Each newline becomes backslash-n and each backslash becomes two; for strings
                    // holding a newline, TABUnEscapeString reverses this exactly.
                    if (pszString[i] == '\n')
                    {
                        pszNewString.Append('\\');
                        pszNewString.Append('n');
                        i++;
                    }
                    else if (pszString[i] == '\\')
                    {
                        pszNewString.Append('\\');
                        pszNewString.Append('\\');
                        i++;
                    }
                    else
                    {
                        pszNewString.Append(pszString[i++]);
                    }
                }

                return pszNewString.ToString();
            }
        }

        /**********************************************************************
         *                   TABCleanFieldName()
         *
         * Create a clean, not too long, field name based on pszSrcName.
         *
         * This function doesn't check if the new name is unique or not.
         * The calling code must take care of this.
         **********************************************************************/

        public static string TABCleanFieldName(string pszSrcName)
        {
            StringBuilder pszNewName = null;
            int i, numbad;

            // A null source gives an empty builder, so the method returns an empty string.
            pszNewName = new StringBuilder(pszSrcName);

            // Names over 31 characters keep their first 31 and trigger a warning with code 502.
            if (pszNewName.Length > 31)
            {
                pszNewName = new StringBuilder(pszSrcName.Substring(0, 31));

                CPLErrorClass.CPLError(CPLErrEnum.CE_Warning, 502, "Field name '{0}' is longer than the max of 31 characters. '{1}' will be used instead.", pszSrcName, pszNewName.ToString());
            }

            numbad = 0;
            // Tests characters of the source name but writes into the new name; the indices line
            // up because truncation keeps the prefix.
            for (i = 0; pszSrcName != null && i < pszNewName.Length; i++)
            {
                // Keeps underscore, ASCII digits and letters, and any character at or above 0xC0;
                // every other character becomes '_', e.g. "road name-2" gives "road_name_2" and
                // one warning.
                if (pszSrcName[i] != '_' &&
                    (pszSrcName[i] < '0' || pszSrcName[i] > '9') &&
                    (pszSrcName[i] < 'a' || pszSrcName[i] > 'z') &&
                    (pszSrcName[i] < 'A' || pszSrcName[i] > 'Z') &&
                    (ushort)pszSrcName[i] < 0xC0)
                {
                    pszNewName[i] = '_';
                    numbad++;
                }
            }

            if (numbad > 0)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Warning, 502, "Field name '{0}' contains invalid characters. '{1}' will be used instead.", pszSrcName, pszNewName.ToString());
            }

            return pszNewName.ToString();
        }

        /**********************************************************************
                            TABUnitIdToString()
         **********************************************************************/

        internal struct MapInfoUnitsInfo
        {
            public MapInfoUnitsInfo(int nUnitId, string pszAbbrev)
            {
                this.nUnitId = nUnitId;
                this.pszAbbrev = pszAbbrev;
            }

            /// <summary>
            /// Pairs a numeric unit id with its abbreviation.
            /// </summary>
            public int nUnitId;
            public string pszAbbrev;
        };

        /// <summary>
        /// Unit table ending with a -1 sentinel; both unit lookups stop there.
        /// </summary>
        public static MapInfoUnitsInfo[] gasUnitsList = new MapInfoUnitsInfo[]{
    new MapInfoUnitsInfo(0, "mi"),
    new MapInfoUnitsInfo(1, "km"),
    new MapInfoUnitsInfo(2, "in"),
    new MapInfoUnitsInfo(3, "ft"),
    new MapInfoUnitsInfo(4, "yd"),
    new MapInfoUnitsInfo(5, "mm"),
    new MapInfoUnitsInfo(6, "cm"),
    new MapInfoUnitsInfo(7, "m"),
    new MapInfoUnitsInfo(8, "survey ft"),
    new MapInfoUnitsInfo(9, "nmi"),
    new MapInfoUnitsInfo(30, "li"),
    new MapInfoUnitsInfo(31, "ch"),
    new MapInfoUnitsInfo(32, "rd"),
    new MapInfoUnitsInfo(-1, null) };


        /// <summary>
        /// Linear scan for the id, e.g. 7 gives "m"; an unknown id gives an empty string.
        /// </summary>
        public static string TABUnitIdToString(int nId)
        {
            MapInfoUnitsInfo[] mapinfoinfo;
            int i = 0;
            mapinfoinfo = gasUnitsList;
            while (mapinfoinfo[i].nUnitId != -1)
            {
                if (mapinfoinfo[i].nUnitId == nId)
                    return mapinfoinfo[i].pszAbbrev;
                i++;
            }

            return "";
        }
        /**********************************************************************
                            TABUnitIdFromString()
         **********************************************************************/
        public static int TABUnitIdFromString(string pszName)
        {
            MapInfoUnitsInfo[] mapinfoinfo;
            int i = 0;
            mapinfoinfo = gasUnitsList;
            while (mapinfoinfo[i].nUnitId != -1)
            {
                // The name match ignores case, e.g. "KM" gives 1; an unknown name returns -1,
                // which the byte cast in MITABCoordSys2TABProjInfo turns into 255 in the default
                // unchecked context.
                if (String.Compare(mapinfoinfo[i].pszAbbrev, pszName, true) == 0)
                    return mapinfoinfo[i].nUnitId;
                i++;
            }

            return -1;
        }

        /**********************************************************************
                        MITABExtractCoordSysBounds()
         **********************************************************************/
        public static bool MITABExtractCoordSysBounds(string pszCoordSys, ref double dXMin, ref double dYMin,
                                               ref double dXMax, ref double dYMax)
        {
            // Reads the four numbers after the "Bounds" keyword into the ref arguments; on false
            // they are left untouched.
            List<string> papszToken = null;
            // CoordSys Earth Projection 8, 62, "m", 1.90763804649398, 46.6545623472794, 0.999603174603174, 0.6096, 0
            // Bounds (33554432, 33554432) (133554432, 133554432)

            if (pszCoordSys == null)
                return false;


            // Spaces, commas and parentheses all separate tokens, so "Bounds (1, 2) (3, 4)" yields
            // Bounds followed by four number tokens.
            papszToken = CPLString.CSLTokenizeStringComplex(pszCoordSys, " ,()",
                                                     true, false);
            int i = CPLString.CSLFindString(papszToken, "Bounds");
            // Requires four tokens after "Bounds"; the order read is XMin, YMin, XMax, YMax, e.g.
            // the sample line gives 33554432, 33554432, 133554432, 133554432.
            if (i >= 0 && i + 4 < CPLString.CSLCount(papszToken))
            {
                // Values are parsed as double with the invariant culture.
                dXMin = Convert.ToDouble(papszToken[i = i + 1], CultureInfo.InvariantCulture);
                dYMin = Convert.ToDouble(papszToken[i = i + 1], CultureInfo.InvariantCulture);
                dXMax = Convert.ToDouble(papszToken[i = i + 1], CultureInfo.InvariantCulture);
                dYMax = Convert.ToDouble(papszToken[i = i + 1], CultureInfo.InvariantCulture);

                return true;
            }
            else
            {
                return false;
            }
        }

        /**********************************************************************
                           MITABCoordSys2TABProjInfo()
         **********************************************************************/
        public static int MITABCoordSys2TABProjInfo(string pszCoordSys, TABProjInfo psProj)
        {
            // Reset runs before any check, so psProj is cleared even when the method returns -1.
            psProj.Reset();

            if (pszCoordSys == null)
                return -1;

            /*-----------------------------------------------------------------
             * Trim leading blanks.
             *----------------------------------------------------------------*/
            pszCoordSys = pszCoordSys.TrimStart();
            // Drops the "CoordSys" keyword and the one character after it.
            if (string.Compare(pszCoordSys, 0, "CoordSys", 0, 8) == 0 && pszCoordSys.Length >= 9)
                pszCoordSys = pszCoordSys.Substring(9);

            /*-----------------------------------------------------------------
             * Tokenize the keywords
             *----------------------------------------------------------------*/
            List<string> papszArgs = CPLString.CSLTokenizeStringComplex(pszCoordSys, " ,", true, false);

            /*-----------------------------------------------------------------
             * Coord sys must start with "Earth Projection", or "NonEarth Units"
             *----------------------------------------------------------------*/
            List<string> papszArgs2;
            // Earth form: token 2 is the projection id and everything after it feeds the datum,
            // units and parameter steps.
            if (CPLString.CSLCount(papszArgs) >= 3 &&
                String.Compare(papszArgs[0], "Earth") == 0 &&
                String.Compare(papszArgs[1], "Projection") == 0)
            {
                /*-------------------------------------------------------------
                 * Style info:
                 * "CoordSys Earth Projection <proj_id>[, <datum_id>
                 *              [, "<units>"[,<affine_params>]]]"
                 * <affine_params> can be a 6 first-degree transfo param list,
                 *  or a 10 total non-singular 2nd degree param list.
                 *  (See TABProjInfo struct)
                 *------------------------------------------------------------*/
                papszArgs2 = papszArgs.GetRange(3, papszArgs.Count - 3);
                // The id is parsed with the current culture and narrowed to a byte.
                psProj.ProjId = (byte)Convert.ToInt32(papszArgs[2]);
            }
            else if (CPLString.CSLCount(papszArgs) >= 2 &&
                     String.Compare(papszArgs[0], "NonEarth") == 0)
            {
                /*-------------------------------------------------------------
                 * Style info:
                 * "CoordSys NonEarth [Units "<units>" | Nonearth]">
                 * Under MIF 110, the "Units "<units>"" is optionnal;
                 *------------------------------------------------------------*/
                psProj.ProjId = 0;
                // NonEarth form: projection 0; the two leading tokens are skipped and a following
                // "Units" keyword is dropped as well, leaving the units token first.
                papszArgs2 = papszArgs.GetRange(2, papszArgs.Count - 2);

                if (papszArgs2.Count > 0 && papszArgs2[0] != null &&
                    String.Compare(papszArgs2[0], "Units") == 0)
                    papszArgs2.RemoveAt(0);

            }
            else
            {
                /*-------------------------------------------------------------
                 *  Coordsys invalid!
                 *------------------------------------------------------------*/
                if (CPLString.CSLCount(papszArgs) > 0)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Warning, 5,
                              "Failed parsing CoordSys: '{0}'",
                              pszCoordSys);
                }

                // Any other form is rejected with -1; the warning is issued only when there was at
                // least one token.
                papszArgs.Clear();
                return -1;
            }

            /*-----------------------------------------------------------------
             * Datum
             *----------------------------------------------------------------*/
            int nDatum = 0;
            // Only Earth projections carry a datum; for NonEarth nDatum stays 0, so the table
            // lookup below still runs with id 0.
            if (psProj.ProjId != 0 &&
                CPLString.CSLCount(papszArgs2) > 0)
            {
                nDatum = Convert.ToInt32(papszArgs2[0]);
                papszArgs2.RemoveAt(0);
            }

            // Datums 999 and 9999 are custom: the next four tokens give the ellipsoid id and the
            // X, Y and Z shifts. With fewer than four tokens neither branch runs and the datum
            // fields keep their reset values.
            if ((nDatum == 999 || nDatum == 9999) &&
                CPLString.CSLCount(papszArgs2) >= 4)
            {
                //Custom datum
                psProj.EllipsoidId = (byte)Convert.ToUInt32(papszArgs2[0]);

                psProj.DatumShiftX = Convert.ToDouble(papszArgs2[1], CultureInfo.InvariantCulture);
                psProj.DatumShiftY = Convert.ToDouble(papszArgs2[2], CultureInfo.InvariantCulture);
                psProj.DatumShiftZ = Convert.ToDouble(papszArgs2[3], CultureInfo.InvariantCulture);

                papszArgs2.RemoveRange(0, 4);

                // Datum 9999 additionally takes five datum parameters when at least five tokens
                // remain.
                if (nDatum == 9999 && CPLString.CSLCount(papszArgs2) >= 5)
                {
                    psProj.DatumParams[0] = Convert.ToDouble(papszArgs2[0], CultureInfo.InvariantCulture);
                    psProj.DatumParams[1] = Convert.ToDouble(papszArgs2[1], CultureInfo.InvariantCulture);
                    psProj.DatumParams[2] = Convert.ToDouble(papszArgs2[2], CultureInfo.InvariantCulture);
                    psProj.DatumParams[3] = Convert.ToDouble(papszArgs2[3], CultureInfo.InvariantCulture);
                    psProj.DatumParams[4] = Convert.ToDouble(papszArgs2[4], CultureInfo.InvariantCulture);
                    papszArgs2.RemoveRange(0, 5);
                }
            }
            else if (nDatum != 999 && nDatum != 9999)
            {
                /*-----------------------------------------------------------------
                 * Use datum Id to assign values to the psProj->Ellipsoid struct
                 * Lookup in TAB file 'MapInfo/tables/per_coordsys.dat'
                 *----------------------------------------------------------------*/
                MapInfoDatumInfo sDatum;

                int i = 0;
                sDatum = null;
                // Searches the global datum table up to its -1 sentinel for the requested id.
                while (TABGlobalStrClass.asDatumInfoList[i].nMapInfoDatumID != -1)
                {
                    if (TABGlobalStrClass.asDatumInfoList[i].nMapInfoDatumID == nDatum)
                    {
                        sDatum = TABGlobalStrClass.asDatumInfoList[i];
                        break;
                    }

                    i++;
                }

                // An id not in the table falls back to the table's first entry, so sDatum is
                // always set when this branch runs.
                if (TABGlobalStrClass.asDatumInfoList[i].nMapInfoDatumID == -1 && nDatum != 999
                                                         && nDatum != 9999)
                {
                    sDatum = TABGlobalStrClass.asDatumInfoList[0];
                }


                if (sDatum != null)
                {
                    psProj.EllipsoidId = (byte)sDatum.nEllipsoid;
                    psProj.DatumId = (byte)sDatum.nMapInfoDatumID;
                    psProj.DatumShiftX = sDatum.dfShiftX;
                    psProj.DatumShiftY = sDatum.dfShiftY;
                    psProj.DatumShiftZ = sDatum.dfShiftZ;
                    psProj.DatumParams[0] = sDatum.dfDatumParm0;
                    psProj.DatumParams[1] = sDatum.dfDatumParm1;
                    psProj.DatumParams[2] = sDatum.dfDatumParm2;
                    psProj.DatumParams[3] = sDatum.dfDatumParm3;
                    psProj.DatumParams[4] = sDatum.dfDatumParm4;
                }

            }

            /*-----------------------------------------------------------------
             *  Units
             *----------------------------------------------------------------*/
            if (CPLString.CSLCount(papszArgs2) > 0)
            {
                // The next token names the units, e.g. "m" gives 7.
                psProj.UnitsId = (byte)TABUnitIdFromString(papszArgs2[0]);
                papszArgs2.RemoveAt(0);
            }

            /*-----------------------------------------------------------------
             *  Proj parameters... Fill as many of the 6 params as available
             *----------------------------------------------------------------*/
            for (int i = 0; i < 6 && CPLString.CSLCount(papszArgs2) > 0; i++)
            {
                // Up to six projection parameters are read in order; e.g. the sample Earth line
                // with projection 8 and datum 62 fills ProjParams 0 to 4 and leaves index 5 at its
                // reset value, and any tokens beyond six are ignored.
                psProj.ProjParams[i] = Convert.ToDouble(papszArgs2[0], CultureInfo.InvariantCulture);
                papszArgs2.RemoveAt(0);
            }

            // 0 means psProj was filled; -1 is returned only for a null or unrecognised CoordSys.
            return 0;
        }
    }
}
