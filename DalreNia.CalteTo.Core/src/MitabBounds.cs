/*
 * Provides XY bounds for MapInfo-style coordinate systems from two static lists. When the class is
 * first used, the static constructor decompresses a gzip resource and turns each of its lines into
 * an entry of gasBoundsList. MITABLoadCoordSysTable can also read a text file of coordinate-system
 * lines into gpapsExtBoundsList, first discarding any list loaded earlier through
 * MITABFreeCoordSysTable. MITABLookupCoordSysBounds searches the loaded list first and the
 * built-in list second. It copies out the bounds of the first entry whose projection, units,
 * ellipsoid, datum and projection parameters match the query within TAB_EQUAL's tolerance.
 */
#region using ...
using System;
using System.IO;
using System.Text;
using System.IO.Compression;
using System.Globalization;
using System.Collections.Generic; 
#endregion

namespace DalreNia.CalteTo.Core    
{
    #region class MitabBounds
    /// <summary>
    /// Class for Mitab Coordinate bounds calculation
    /// </summary>
    internal static class MitabBounds
    {
        #region Public Vars

        /// <summary>
        /// 静态XY边界集合
        /// </summary>
        public static readonly List<MapInfoBoundsInfo> gasBoundsList;

        /// <summary>
        /// 动态XY边界的集合
        /// </summary>
        public static List<MapInfoBoundsInfo> gpapsExtBoundsList = null;

        #endregion

        /// <summary>
        /// Runs once, before the first access to any member, and fills gasBoundsList from the
        /// resource. If parsing throws here, the type fails to initialize and every later access to
        /// MitabBounds throws TypeInitializationException.
        /// </summary>
        static MitabBounds()
        {
            gpapsExtBoundsList = null;
            gasBoundsList = new List<MapInfoBoundsInfo>();
            InitGasBoundsList();
        }
      
        /// <summary>
        /// Appends to gasBoundsList without clearing it first.
        /// </summary>
        public static void InitGasBoundsList()
        {
            ExtractProjDataFromResourceFile();
        }

        private static void ExtractProjDataFromResourceFile()
        {
            // An empty resource leaves gasBoundsList empty.
            byte[] compressedByte = Resources.ProjInfoData_txt;
            if (0 < compressedByte.Length)
            {
                using (MemoryStream compressedStream = new MemoryStream(compressedByte))
                {
                    using (GZipStream gZipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
                    {
                        using (MemoryStream deCompressedStream = new MemoryStream())
                        {
                            // The decompressed bytes are copied in chunks of up to 1024 bytes
                            // until Read returns 0.
                            byte[] quartetBuffer = new byte[1024];
                            try
                            {
                                int count;
                                while (0 != (count = gZipStream.Read(quartetBuffer, 0, quartetBuffer.Length)))
                                {
                                    deCompressedStream.Write(quartetBuffer, 0, count);
                                }
                            }
                            catch(Exception e)
                            {
                                throw e;
                            }
                            // After the copy loop, deCompressedStream's position is at its end.
                            // ExtractDecompressedStream deals with this by rewinding.
                            ExtractDecompressedStream(deCompressedStream);
                        }
                    }
                }
            }
        }

        private static void ExtractDecompressedStream(Stream deCompressedStream)
        {
            if (null != deCompressedStream && 0 < deCompressedStream.Length)
            {
                StreamReader streamReader = new StreamReader(deCompressedStream);
                string tempString = "";
                // The stream was just written, so the reader first reports end of stream. Seeking
                // the base stream back to 0 lets the loop start reading from the first line.
                if (streamReader.EndOfStream)
                    streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
                while (!streamReader.EndOfStream)
                {
                    // Every line must parse. A blank or short line makes ExtractDataInTxt throw,
                    // which aborts the whole load.
                    tempString = streamReader.ReadLine();
                    MapInfoBoundsInfo singleInfoBounds = ExtractDataInTxt(tempString);
                    gasBoundsList.Add(singleInfoBounds);
                }
                // Closing the reader also closes deCompressedStream.
                streamReader.Close();
            }
        }

        /// <summary>
        /// Expects at least 22 comma-separated fields in this order: projection, units and datum
        /// ids; 6 datum params; ellipsoid id; shift X, Y, Z; 5 projection params; then XMin, YMin,
        /// XMax, YMax. Extra fields are ignored. Decimal fields are parsed with the invariant culture.
        /// </summary>
        private static MapInfoBoundsInfo ExtractDataInTxt(string wholeData)
        {
            string[] datasToString = wholeData.Split(',');
            if (22 > datasToString.Length)
                throw new Exception("Params is not enough");
            // The three ids go through ExtractByte, so each may be written either in decimal or as
            // a 0x-prefixed hex value.
            byte projId = ExtractByte(datasToString[0]);
            byte unitsId = ExtractByte(datasToString[1]);
            byte datumId = ExtractByte(datasToString[2]);
            double[] datumParams = new double[6];
            datumParams[0] = double.Parse(datasToString[3], CultureInfo.InvariantCulture);
            datumParams[1] = double.Parse(datasToString[4], CultureInfo.InvariantCulture);
            datumParams[2] = double.Parse(datasToString[5], CultureInfo.InvariantCulture);
            datumParams[3] = double.Parse(datasToString[6], CultureInfo.InvariantCulture);
            datumParams[4] = double.Parse(datasToString[7], CultureInfo.InvariantCulture);
            datumParams[5] = double.Parse(datasToString[8], CultureInfo.InvariantCulture);
            // The ellipsoid id is parsed as a short, not a byte.
            short ellipsoidId = short.Parse(datasToString[9], CultureInfo.InvariantCulture);
            double datumShiftX = double.Parse(datasToString[10], CultureInfo.InvariantCulture);
            double datumShiftY = double.Parse(datasToString[11], CultureInfo.InvariantCulture);
            double datumShiftZ = double.Parse(datasToString[12], CultureInfo.InvariantCulture);
            double[] projParams = new double[5];
            projParams[0] = double.Parse(datasToString[13], CultureInfo.InvariantCulture);
            projParams[1] = double.Parse(datasToString[14], CultureInfo.InvariantCulture);
            projParams[2] = double.Parse(datasToString[15], CultureInfo.InvariantCulture);
            projParams[3] = double.Parse(datasToString[16], CultureInfo.InvariantCulture);
            projParams[4] = double.Parse(datasToString[17], CultureInfo.InvariantCulture);
            double dXMin = double.Parse(datasToString[18], CultureInfo.InvariantCulture);
            double dYMin = double.Parse(datasToString[19], CultureInfo.InvariantCulture);
            double dXMax = double.Parse(datasToString[20], CultureInfo.InvariantCulture);
            double dYMax = double.Parse(datasToString[21], CultureInfo.InvariantCulture);
            // The bounds are passed in the order XMin, XMax, YMin, YMax, which differs from their
            // order in the line (XMin, YMin, XMax, YMax).
            MapInfoBoundsInfo mapInfoBoundsInfo = new MapInfoBoundsInfo(
                new TABProjInfo(projId, unitsId, datumId, datumParams, ellipsoidId, datumShiftX, datumShiftY, datumShiftZ,
                    projParams), dXMin, dXMax, dYMin, dYMax);
            return mapInfoBoundsInfo;
        }

        /// <summary>
        /// 方法：检查给定值是否近似，容度为epsilon
        /// </summary>
        public static bool TAB_EQUAL(double a, double b)
        {
            // The test is strict. For example, 1.0000005 against 1.0 differs by 5e-7 and gives
            // true, while a difference of 1e-6 or more gives false. A NaN on either side fails
            // both comparisons, so the result is false.
            double epsilon = 1e-06; // epsilon in decimal degrees
            if (a < b)
                return (b - a < epsilon) ? true : false;
            return (a - b < epsilon) ? true : false;
        }

        private static byte ExtractByte(string byteStr)
        {
            // The first two characters are compared case-insensitively, so both "0x" and "0X" take
            // the hex path. For example, "0x1F" gives 31, while "31" is parsed as decimal. Any
            // value above 255 throws.
            if (0 == String.Compare(byteStr, 0, "0x", 0, 2, true))
            {
                return Convert.ToByte(byteStr, 16);
            }
            else
                return byte.Parse(byteStr);
        }

        /// <summary>
        /// 坐标系比对，返回XY边界值
        /// </summary>
        public static bool MITABLookupCoordSysBounds(TABProjInfo psCS, ref double dXMin, ref double dYMin, ref double dXMax,
                ref double dYMax)
        {
            bool bFound = false;
            MapInfoBoundsInfo pasBounds=null;
            List<MapInfoBoundsInfo> gpapsExtBoundsCopy =null;
            gpapsExtBoundsCopy = gpapsExtBoundsList;
            // The loop ends at the first match, at the end of the list, or at the first null
            // entry. If no file is loaded, the list is null and this scan is skipped.
            for (int i = 0; gpapsExtBoundsCopy != null && i < gpapsExtBoundsCopy.Count && !bFound && gpapsExtBoundsCopy[i]!=null; i++)
            {
                TABProjInfo psProj = gpapsExtBoundsCopy[i].sProj;
                // An entry matches when ProjId is equal; units are equal or the entry's units are
                // 255; and the entry's ellipsoid is 255, or the ellipsoid is equal and the datum
                // check passes. The datum check passes if both datum ids are equal and the entry's
                // id is positive, or if either id is 0 or less and the shifts and
                // DatumParams[0..4] agree. ProjParams[0..5] must also agree. For example, entry
                // datum 0 against query datum 33 compares the parameters; 33 against 33 matches
                // without them; 33 against 34 fails.
                if (psProj.ProjId == psCS.ProjId &&
                    (psProj.UnitsId == 255 || psProj.UnitsId == psCS.UnitsId) &&
                    (psProj.EllipsoidId == 255 ||
                    (psProj.EllipsoidId == psCS.EllipsoidId &&
                        (psProj.DatumId > 0 && psProj.DatumId == psCS.DatumId ||
                        (0 >= psProj.DatumId || 0 >= psCS.DatumId) &&
                        TAB_EQUAL(psProj.DatumShiftX, psCS.DatumShiftX) &&
                        TAB_EQUAL(psProj.DatumShiftY, psCS.DatumShiftY) &&
                        TAB_EQUAL(psProj.DatumShiftZ, psCS.DatumShiftZ) &&
                        TAB_EQUAL(psProj.DatumParams[0], psCS.DatumParams[0]) &&
                        TAB_EQUAL(psProj.DatumParams[1], psCS.DatumParams[1]) &&
                        TAB_EQUAL(psProj.DatumParams[2], psCS.DatumParams[2]) &&
                        TAB_EQUAL(psProj.DatumParams[3], psCS.DatumParams[3]) &&
                        TAB_EQUAL(psProj.DatumParams[4], psCS.DatumParams[4]))
                                )
                            ) &&
                    ((TAB_EQUAL(psProj.ProjParams[0], psCS.ProjParams[0]) &&
                    TAB_EQUAL(psProj.ProjParams[1], psCS.ProjParams[1]) &&
                    TAB_EQUAL(psProj.ProjParams[2], psCS.ProjParams[2]) &&
                    TAB_EQUAL(psProj.ProjParams[3], psCS.ProjParams[3]) &&
                    TAB_EQUAL(psProj.ProjParams[4], psCS.ProjParams[4])) &&
                    TAB_EQUAL(psProj.ProjParams[5], psCS.ProjParams[5])
                    )
                    )
                {
                    dXMin = gpapsExtBoundsCopy[i].dXMin;
                    dYMin = gpapsExtBoundsCopy[i].dYMin;
                    dXMax = gpapsExtBoundsCopy[i].dXMax;
                    dYMax = gpapsExtBoundsCopy[i].dYMax;
                    bFound = true;
                }
            }
            // Requires gasBoundsList to hold at least one entry. It is indexed here even when the
            // loaded list has already produced a match.
            pasBounds = gasBoundsList[0];

            int nIndex = 0;
            // An entry whose ProjId is 255 ends the scan of the built-in list as if it were the
            // last one.
            while (!bFound && pasBounds.sProj.ProjId != 255)
            {
                TABProjInfo psProj = pasBounds.sProj;
                // This is the same matching rule as for the loaded list, applied to the built-in
                // entries.
                if (psProj.ProjId == psCS.ProjId &&
                    (psProj.UnitsId == 255 || psProj.UnitsId == psCS.UnitsId) &&
                    (psProj.EllipsoidId == 255 ||
                   (psProj.EllipsoidId == psCS.EllipsoidId &&
                        (psProj.DatumId > 0 && (psProj.DatumId == psCS.DatumId) ||
                        (0 >= psProj.DatumId || 0 >= psCS.DatumId) &&
                        TAB_EQUAL(psProj.DatumShiftX, psCS.DatumShiftX) &&
                        TAB_EQUAL(psProj.DatumShiftY, psCS.DatumShiftY) &&
                        TAB_EQUAL(psProj.DatumShiftZ, psCS.DatumShiftZ) &&
                        TAB_EQUAL(psProj.DatumParams[0], psCS.DatumParams[0]) &&
                        TAB_EQUAL(psProj.DatumParams[1], psCS.DatumParams[1]) &&
                        TAB_EQUAL(psProj.DatumParams[2], psCS.DatumParams[2]) &&
                        TAB_EQUAL(psProj.DatumParams[3], psCS.DatumParams[3]) &&
                        TAB_EQUAL(psProj.DatumParams[4], psCS.DatumParams[4])))) &&
                    ((TAB_EQUAL(psProj.ProjParams[0], psCS.ProjParams[0]) &&
                    TAB_EQUAL(psProj.ProjParams[1], psCS.ProjParams[1]) &&
                    TAB_EQUAL(psProj.ProjParams[2], psCS.ProjParams[2]) &&
                    TAB_EQUAL(psProj.ProjParams[3], psCS.ProjParams[3]) &&
                    TAB_EQUAL(psProj.ProjParams[4], psCS.ProjParams[4])) &&
                    TAB_EQUAL(psProj.ProjParams[5], psCS.ProjParams[5])
                    )
                    )
                {
                    dXMin = pasBounds.dXMin;
                    dYMin = pasBounds.dYMin;
                    dXMax = pasBounds.dXMax;
                    dYMax = pasBounds.dYMax;
                    bFound = true;
                }
                nIndex++;
                // The scan also ends at the end of the list or at a null entry.
                if (nIndex >= gasBoundsList.Count || gasBoundsList[nIndex] == null)
                    break;
                pasBounds = gasBoundsList[nIndex];
            }
            // When nothing matches, the four ref arguments keep the values the caller passed in.
            return bFound;
        }

        /// <summary>
        /// 装载坐标系表
        /// </summary>
        public static int MITABLoadCoordSysTable(String pszFname)
        {
            // Reads the file with Encoding.Default.
            return MITABLoadCoordSysTable(pszFname, Encoding.Default);
        }

        public static int MITABLoadCoordSysTable(String pszFname, Encoding encoding)
        {
            FileStream fp;
            int ret = 0;
            int lineNumber = 0;
            // The old table is always freed first. If the file cannot be opened,
            // gpapsExtBoundsList stays null and the method returns 0.
            MITABFreeCoordSysTable();
            if ((fp = CPLVSISimple.VSIFOpen(pszFname, FileAccess.Read, FileShare.Read)) != null)
            {
                String currentLine;
                gpapsExtBoundsList = new List<MapInfoBoundsInfo>();
                while ((currentLine = CplConv.CPLReadLine(fp, encoding)) != null)
                {
                    //
                    // Extract projection and ellipsoid
                    //
                    double dXMin = 0.0;
                    double dYMin = 0.0;
                    double dXMax = 0.0;
                    double dYMax = 0.0;
                    // A new TABProjInfo is made for each line, so stored entries never share one
                    // projection object.
                    TABProjInfo sProj = new TABProjInfo();
                    // The counter includes skipped lines, so warning messages give the 1-based
                    // line number in the file.
                    lineNumber++;
                    // Lines shorter than 10 characters, and lines starting with '#', are treated
                    // as comments.
                    if (currentLine.Length < 10 || currentLine[0] == '#')
                        continue;
                    // A nonzero result stops reading and is returned. Entries added before that
                    // line stay in the table.
                    if ((ret = MitabUtils.MITABCoordSys2TABProjInfo(currentLine, sProj)) != 0)
                        break;
                    //
                    // Extract bounds
                    //
                    if (!MitabUtils.MITABExtractCoordSysBounds(currentLine, ref dXMin, ref dYMin, ref dXMax, ref dYMax))
                    {
                        // A line without bounds produces a warning and is skipped, and loading
                        // continues.
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Warning, 5,
                                 String.Format("Missing Bounds parameters in line {0} of {1}", lineNumber, pszFname));
                        continue;
                    }
                    //
                    // Save the entry in our table
                    //
                    MapInfoBoundsInfo boundsInfo = new MapInfoBoundsInfo(null, 0.0, 0.0, 0.0, 0.0);
                    // The entry is built with empty values and then filled field by field from
                    // this line's results.
                    boundsInfo.sProj = sProj;
                    boundsInfo.dXMin = dXMin;
                    boundsInfo.dYMin = dYMin;
                    boundsInfo.dXMax = dXMax;
                    boundsInfo.dYMax = dYMax;
                    gpapsExtBoundsList.Add(boundsInfo);
                }
                // The file is closed both after the last line and after an early break.
                CPLVSISimple.VSIFClose(fp);
            }
            return ret;
        }

        public static void MITABFreeCoordSysTable()
        {
            /*
             * First, free the Bounds entries
             */
            if (gpapsExtBoundsList != null)
            {
                List<MapInfoBoundsInfo> boundsTemp = gpapsExtBoundsList;
                // Clear empties the list object itself, so any other reference to this same list
                // also sees it empty. Setting the field to null makes lookups skip the loaded
                // table.
                boundsTemp.Clear();
                gpapsExtBoundsList = null;
            }
        }
    }
    #endregion

}
