/*
 * Reads and writes the .MAP file of a table together with its .ID file, which maps each feature id
 * to the file address of its object. Reading goes Open, then MoveToObjId for each feature, after
 * which the caller reads the object from GetCurObjBlock and its coordinates through GetCoordBlock.
 * Writing goes Open, then for each feature PrepareNewObj, the feature's own writes to
 * GetCurCoordBlock, and CommitNewObj, and finally Close. One block manager allocates every new
 * block in call order, so the tool and spatial index blocks that Close builds are allocated after
 * all object and coordinate blocks. The header is written last because it records where those
 * later blocks start, the object counts and the overall MBR.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The .MAP file of a MapInfo table with its .ID file: the header block (coordinate system,
    /// integer to ground transform, object counts), the object and coordinate blocks, the drawing
    /// tools and the spatial index.
    ///
    /// In read mode an object is found through the .ID file (MoveToObjId) and read from its object
    /// block. In write mode objects are appended: PrepareNewObj reserves room for an object in the
    /// current object block (a new block is started when it is full) and records its address in
    /// the .ID file, the feature writes its coordinates to the current coordinate block, and
    /// CommitNewObj writes the object itself. Close then writes the drawing tools, builds the
    /// spatial index over the object blocks and writes the header.
    /// </summary>
    internal class TABMAPFile : GlobalFunction
    {
        /// <summary>
        /// Size of every block read or written; the block holding a file offset is found by
        /// rounding the offset down to a multiple of this size.
        /// </summary>
        private const int BLOCK_SIZE = 512;

        private string m_pszFname;
        private FileStream m_fs;
        private TABAccess m_eAccessMode;
        private TABMAPHeaderBlock m_poHeader;
        private TABIDFile m_poIdIndex;
        /// <summary>
        /// Hands out the address of each new block in write mode; Open resets it, every block
        /// created in this class takes its address from it, and coordinate and tool blocks are
        /// given a reference to it.
        /// </summary>
        private TABBinBlockManager m_oBlockManager = new TABBinBlockManager();

        /// <summary>
        /// The object block and coordinate block in use: in read mode the last ones loaded, in
        /// write mode the ones new objects go to. Both are null until first needed and again after
        /// each commit.
        /// </summary>
        private TABMAPObjectBlock m_poCurObjBlock;
        private TABMAPCoordBlock m_poCurCoordBlock;

        /// <summary>
        /// State of the current object: -1 in all three means no object is current, and a pointer
        /// of 0 with type TAB_GEOM_NONE marks a feature without geometry.
        /// </summary>
        private int m_nCurObjPtr;
        private int m_nCurObjType;
        private int m_nCurObjId;

        // The drawing tools, numbered from 1 in the order of the lists.
        private List<TABPenDef> m_apsPen = new List<TABPenDef>();
        private List<TABBrushDef> m_apsBrush = new List<TABBrushDef>();
        private List<TABFontDef> m_apsFont = new List<TABFontDef>();
        private List<TABSymbolDef> m_apsSymbol = new List<TABSymbolDef>();

        // Write mode: the MBR and address of each object block written, for the spatial index,
        // and the MBR of all objects.
        private List<int[]> m_aoObjBlockEntries = new List<int[]>();
        /// <summary>
        /// Running MBR of all objects written, in integer coordinates; m_bObjMBRSet tells whether
        /// the first object has set it, and Close copies it into the header only then.
        /// </summary>
        private int m_nObjXMin, m_nObjYMin, m_nObjXMax, m_nObjYMax;
        private bool m_bObjMBRSet;

        /// <summary>
        /// Lowest table version the written objects need; UpdateMapHeaderInfo only ever raises it.
        /// </summary>
        private int m_nMinTABVersion;

        // The character set of the text strings and font names.
        private System.Text.Encoding m_oEncoding = System.Text.Encoding.Default;

        /// <summary>
        /// -1 marks that no object is current; the version starts at 300, the lowest value
        /// UpdateMapHeaderInfo deals with.
        /// </summary>
        public TABMAPFile()
        {
            m_nCurObjPtr = -1;
            m_nCurObjType = -1;
            m_nCurObjId = -1;
            m_nMinTABVersion = 300;
        }

        /// <summary>
        /// Opens a .MAP file and its .ID file for reading, or creates both for writing. A missing
        /// .MAP file in read mode is no error when bNoErrorMsg is set: the table then has no
        /// geometry, and 1 is returned.
        /// </summary>
        public int Open(string pszFname, TABAccess eAccess, bool bNoErrorMsg)
        {
            // One instance holds one file at a time; a second Open fails before any field changes.
            if (m_fs != null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Open() failed: object already contains an open file");
                return -1;
            }

            m_pszFname = pszFname;
            m_eAccessMode = eAccess;
            m_nCurObjPtr = m_nCurObjType = m_nCurObjId = -1;

            // The .ID name follows the case of the extension: a.MAP gives a.ID, and any other
            // extension, such as a.map, gives a.id.
            string pszIdFname = Path.ChangeExtension(pszFname,
                Path.GetExtension(pszFname) == ".MAP" ? ".ID" : ".id");

            if (eAccess == TABAccess.TABRead)
            {
                // With bNoErrorMsg a missing .MAP becomes a table without geometry: m_fs and
                // m_poIdIndex stay null, and MoveToObjId then reports every feature as
                // TAB_GEOM_NONE.
                if (!File.Exists(pszFname))
                {
                    if (bNoErrorMsg)
                    {
                        m_poHeader = null;
                        return 1;
                    }
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                             "Open() failed for {0}", pszFname);
                    return -1;
                }

                m_fs = new FileStream(pszFname, FileMode.Open, FileAccess.Read, FileShare.Read);

                // The first block must be the header; a block of any other kind fails the cast and
                // the file is rejected.
                TABRawBinBlock poBlock = TABCreateMAPBlockFromFile(m_fs, 0, BLOCK_SIZE, true, TABAccess.TABRead);
                m_poHeader = poBlock as TABMAPHeaderBlock;
                if (m_poHeader == null)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                             "Open() failed: {0} does not appear to be a valid .MAP file", pszFname);
                    // Each failure path calls Close, which in read mode only closes the .ID file
                    // and the stream.
                    Close();
                    return -1;
                }

                // The header layouts known here go up to version 500.
                if (m_poHeader.m_nMAPVersionNumber > HDR_VERSION_NUMBER || m_poHeader.m_nMAPVersionNumber < 0)
                {
                    CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                             "Open() failed: {0} is a .MAP file of version {1}, which is not supported.",
                             pszFname, m_poHeader.m_nMAPVersionNumber);
                    Close();
                    return -1;
                }

                m_poIdIndex = new TABIDFile();
                // The field is nulled before Close, so Close does not try to close an .ID file
                // that failed to open.
                if (m_poIdIndex.Open(pszIdFname, TABAccess.TABRead) != 0)
                {
                    m_poIdIndex = null;
                    Close();
                    return -1;
                }

                // The tools are read once here and kept in the lists, so ReadPenDef and the other
                // readers need no file access.
                if (ReadDrawingTools() != 0)
                {
                    Close();
                    return -1;
                }
            }
            else
            {
                try
                {
                    // FileMode.Create empties an existing file of the same name.
                    m_fs = new FileStream(pszFname, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                }
                catch (Exception e)
                {
                    // Only I/O and permission errors become a -1 with a CPLError; any other
                    // exception is rethrown unchanged.
                    if (e is IOException || e is UnauthorizedAccessException)
                    {
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                                 "Open() failed for {0}", pszFname);
                        return -1;
                    }
                    throw;
                }

                // Reset comes before the header's allocation, so the header takes the first block
                // the manager hands out.
                m_oBlockManager.Reset();
                m_poHeader = new TABMAPHeaderBlock(TABAccess.TABReadWrite);
                m_poHeader.InitNewBlock(m_fs, BLOCK_SIZE, m_oBlockManager.AllocNewBlock());

                m_poIdIndex = new TABIDFile();
                if (m_poIdIndex.Open(pszIdFname, TABAccess.TABWrite) != 0)
                {
                    m_poIdIndex = null;
                    Close();
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// In write mode, writes what is left: the last object and coordinate blocks, the drawing
        /// tools, the spatial index and the header.
        /// </summary>
        public int Close()
        {
            int nStatus = 0;

            // Nothing is written in read mode or without a header. The object and coordinate
            // blocks go first because committing them fills m_aoObjBlockEntries, which
            // CommitSpatialIndex reads; the || chain skips the later steps once one fails, but the
            // header is still written.
            if (m_fs != null && m_eAccessMode != TABAccess.TABRead && m_poHeader != null)
            {
                if (CommitObjAndCoordBlocks() != 0 ||
                    CommitDrawingTools() != 0 ||
                    CommitSpatialIndex() != 0)
                {
                    nStatus = -1;
                }

                // Only set when at least one object was written; otherwise the header keeps the
                // MBR it already has.
                if (m_bObjMBRSet)
                {
                    m_poHeader.m_nXMin = m_nObjXMin;
                    m_poHeader.m_nYMin = m_nObjYMin;
                    m_poHeader.m_nXMax = m_nObjXMax;
                    m_poHeader.m_nYMax = m_nObjYMax;
                }

                // The header goes last, after the tool and index steps have set its first-block
                // addresses and counts.
                if (m_poHeader.CommitToFile() != 0)
                    nStatus = -1;
            }

            if (m_poIdIndex != null)
            {
                if (m_poIdIndex.Close() != 0)
                    nStatus = -1;
                m_poIdIndex = null;
            }

            if (m_fs != null)
            {
                m_fs.Close();
                m_fs = null;
            }

            // Dropping the block references means a later Open starts without blocks from this
            // file; a second Close finds m_fs and m_poIdIndex null and writes nothing.
            m_poCurObjBlock = null;
            m_poCurCoordBlock = null;
            return nStatus;
        }

        public System.Text.Encoding GetEncoding()
        {
            return m_oEncoding;
        }

        public void SetEncoding(System.Text.Encoding oEncoding)
        {
            // A null encoding falls back to the platform default, so m_oEncoding never becomes
            // null through this setter.
            m_oEncoding = oEncoding ?? System.Text.Encoding.Default;
        }

        public TABMAPHeaderBlock GetHeaderBlock()
        {
            return m_poHeader;
        }

        /// <summary>
        /// The table version that the objects written so far need (300, 450, 650 or 800).
        /// </summary>
        public int GetMinTABFileVersion()
        {
            return m_nMinTABVersion;
        }

        public int GetProjInfo(TABProjInfo poPI)
        {
            if (m_poHeader == null)
                return -1;
            return m_poHeader.GetProjInfo(poPI);
        }

        public int SetProjInfo(TABProjInfo poPI)
        {
            if (m_eAccessMode == TABAccess.TABRead || m_poHeader == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "SetProjInfo() can be used only with Write access.");
                return -1;
            }
            // The header's distance units code is taken from the projection's units before the
            // rest of the projection is stored.
            m_poHeader.m_nDistUnitsCode = poPI.UnitsId;
            return m_poHeader.SetProjInfo(poPI);
        }

        public int SetCoordsysBounds(double dXMin, double dYMin, double dXMax, double dYMax)
        {
            if (m_poHeader == null)
                return -1;
            return m_poHeader.SetCoordsysBounds(dXMin, dYMin, dXMax, dYMax);
        }

        /// <summary>
        /// The MBR of all objects in ground coordinates, as the header holds it.
        /// </summary>
        public int GetMBR(ref double dXMin, ref double dYMin, ref double dXMax, ref double dYMax)
        {
            if (m_poHeader == null)
                return -1;

            // Both corners are converted and then ordered, so min is below max even when the
            // integer to ground transform reverses an axis.
            double dX1 = 0, dY1 = 0, dX2 = 0, dY2 = 0;
            m_poHeader.Int2Coordsys(m_poHeader.m_nXMin, m_poHeader.m_nYMin, ref dX1, ref dY1);
            m_poHeader.Int2Coordsys(m_poHeader.m_nXMax, m_poHeader.m_nYMax, ref dX2, ref dY2);
            dXMin = Math.Min(dX1, dX2);
            dXMax = Math.Max(dX1, dX2);
            dYMin = Math.Min(dY1, dY2);
            dYMax = Math.Max(dY1, dY2);
            return 0;
        }

        /// <summary>
        /// This and the three conversions below delegate to the header, which holds the transform;
        /// each returns -1 while no header is loaded, as after Open of a missing file with
        /// bNoErrorMsg.
        /// </summary>
        public int Int2Coordsys(int nX, int nY, ref double dX, ref double dY)
        {
            if (m_poHeader == null)
                return -1;
            return m_poHeader.Int2Coordsys(nX, nY, ref dX, ref dY);
        }

        public int Coordsys2Int(double dX, double dY, ref int nX, ref int nY, bool bIgnoreOverflow = false)
        {
            if (m_poHeader == null)
                return -1;
            return m_poHeader.Coordsys2Int(dX, dY, ref nX, ref nY, bIgnoreOverflow);
        }

        public int Int2CoordsysDist(int nX, int nY, ref double dX, ref double dY)
        {
            if (m_poHeader == null)
                return -1;
            return m_poHeader.Int2CoordsysDist(nX, nY, ref dX, ref dY);
        }

        public int Coordsys2IntDist(double dX, double dY, ref int nX, ref int nY)
        {
            if (m_poHeader == null)
                return -1;
            return m_poHeader.Coordsys2IntDist(dX, dY, ref nX, ref nY);
        }

        /// <summary>
        /// Positions the file on the object of a feature. An id whose .ID entry is 0 has no
        /// geometry: its type becomes TAB_GEOM_NONE.
        /// </summary>
        public int MoveToObjId(int nObjId)
        {
            // Cleared first, so a failed call leaves no object current.
            m_nCurObjPtr = m_nCurObjType = m_nCurObjId = -1;

            if (m_poIdIndex == null)
            {
                // A table without a .MAP file: every feature is without geometry.
                m_nCurObjPtr = 0;
                m_nCurObjType = TAB_GEOM_NONE;
                m_nCurObjId = nObjId;
                return 0;
            }

            // A negative pointer from the .ID file is an error; 0 means the feature has no
            // geometry.
            int nFileOffset = m_poIdIndex.GetObjPtr(nObjId);
            if (nFileOffset < 0)
                return -1;

            if (nFileOffset == 0)
            {
                m_nCurObjPtr = 0;
                m_nCurObjType = TAB_GEOM_NONE;
                m_nCurObjId = nObjId;
                return 0;
            }

            // Only the first move reads a block from the file here; the block holding the offset
            // is found by rounding down, e.g. offset 1300 gives (1300 / 512) * 512 = 1024. Later
            // moves reuse the block object and go through GotoByteInFile only.
            if (m_poCurObjBlock == null)
            {
                m_poCurObjBlock = new TABMAPObjectBlock(TABAccess.TABRead);
                if (m_poCurObjBlock.ReadFromFile(m_fs, (nFileOffset / BLOCK_SIZE) * BLOCK_SIZE, BLOCK_SIZE) != 0)
                {
                    m_poCurObjBlock = null;
                    return -1;
                }
            }

            if (m_poCurObjBlock.GotoByteInFile(nFileOffset, true, false) != 0)
            {
                m_poCurObjBlock = null;
                return -1;
            }

            // Each object starts with a type byte and its 32-bit feature id, read here to check
            // against the id asked for.
            m_nCurObjPtr = nFileOffset;
            m_nCurObjType = m_poCurObjBlock.ReadByte();
            m_nCurObjId = m_poCurObjBlock.ReadInt32();

            if (m_nCurObjId != nObjId)
            {
                // A deleted object carries its id with bit 0x40000000 set, e.g. id 5 is stored as
                // 0x40000005; its pointer stays set but its type reads as no geometry.
                if (m_nCurObjId == (nObjId | 0x40000000))
                {
                    // The object was deleted.
                    m_nCurObjType = TAB_GEOM_NONE;
                    m_nCurObjId = nObjId;
                    return 0;
                }

                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_FileIO,
                         "Object ID from the .ID file ({0}) differs from the value in the .MAP file ({1}).  File may be corrupt.",
                         nObjId, m_nCurObjId);
                m_nCurObjPtr = m_nCurObjType = m_nCurObjId = -1;
                return -1;
            }

            return 0;
        }

        public int GetCurObjType()
        {
            return m_nCurObjType;
        }

        public int GetCurObjId()
        {
            return m_nCurObjId;
        }

        public TABMAPObjectBlock GetCurObjBlock()
        {
            return m_poCurObjBlock;
        }

        /// <summary>
        /// The coordinate block that holds a file address, positioned on it.
        /// </summary>
        public TABMAPCoordBlock GetCoordBlock(int nFileOffset)
        {
            // Returns null while no file is open.
            if (m_fs == null)
                return null;

            // The block object is created once and reused. In write mode TABWrite is widened to
            // TABReadWrite, and only read mode loads the block holding the offset, e.g. offset
            // 2100 loads the block at 2048.
            if (m_poCurCoordBlock == null)
            {
                m_poCurCoordBlock = new TABMAPCoordBlock(m_eAccessMode == TABAccess.TABWrite ? TABAccess.TABReadWrite : m_eAccessMode);
                m_poCurCoordBlock.InitNewBlock(m_fs, BLOCK_SIZE, 0);
                m_poCurCoordBlock.SetMAPBlockManagerRef(m_oBlockManager);
                if (m_eAccessMode == TABAccess.TABRead &&
                    m_poCurCoordBlock.ReadFromFile(m_fs, (nFileOffset / BLOCK_SIZE) * BLOCK_SIZE, BLOCK_SIZE) != 0)
                {
                    m_poCurCoordBlock = null;
                    return null;
                }
            }

            // On a failed move the block is dropped, so the next call creates and loads a fresh
            // one.
            if (m_poCurCoordBlock.GotoByteInFile(nFileOffset, true, false) != 0)
            {
                m_poCurCoordBlock = null;
                return null;
            }

            return m_poCurCoordBlock;
        }

        /// <summary>
        /// The coordinate block that a new object writes its coordinates to.
        /// </summary>
        public TABMAPCoordBlock GetCurCoordBlock()
        {
            return m_poCurCoordBlock;
        }

        /// <summary>
        /// Counts an object written under its kind in the header, and raises the table version when
        /// the object type needs it.
        /// </summary>
        public void UpdateMapHeaderInfo(byte nObjType)
        {
            // Types not listed, among them the multipoint and collection kinds, change no count.
            switch (nObjType)
            {
                case TAB_GEOM_SYMBOL_C:
                case TAB_GEOM_SYMBOL:
                case TAB_GEOM_FONTSYMBOL_C:
                case TAB_GEOM_FONTSYMBOL:
                case TAB_GEOM_CUSTOMSYMBOL_C:
                case TAB_GEOM_CUSTOMSYMBOL:
                    m_poHeader.m_numPointObjects++;
                    break;
                case TAB_GEOM_LINE_C:
                case TAB_GEOM_LINE:
                case TAB_GEOM_PLINE_C:
                case TAB_GEOM_PLINE:
                case TAB_GEOM_MULTIPLINE_C:
                case TAB_GEOM_MULTIPLINE:
                case TAB_GEOM_V450_MULTIPLINE_C:
                case TAB_GEOM_V450_MULTIPLINE:
                case TAB_GEOM_V800_MULTIPLINE_C:
                case TAB_GEOM_V800_MULTIPLINE:
                case TAB_GEOM_ARC_C:
                case TAB_GEOM_ARC:
                    m_poHeader.m_numLineObjects++;
                    break;
                case TAB_GEOM_REGION_C:
                case TAB_GEOM_REGION:
                case TAB_GEOM_V450_REGION_C:
                case TAB_GEOM_V450_REGION:
                case TAB_GEOM_V800_REGION_C:
                case TAB_GEOM_V800_REGION:
                case TAB_GEOM_RECT_C:
                case TAB_GEOM_RECT:
                case TAB_GEOM_ROUNDRECT_C:
                case TAB_GEOM_ROUNDRECT:
                case TAB_GEOM_ELLIPSE_C:
                case TAB_GEOM_ELLIPSE:
                    m_poHeader.m_numRegionObjects++;
                    break;
                case TAB_GEOM_TEXT_C:
                case TAB_GEOM_TEXT:
                    m_poHeader.m_numTextObjects++;
                    break;
            }

            // The range tests depend on the numeric order of the TAB_GEOM constants. A multipoint
            // or collection passes the first two tests in one call, so a version of 300 goes to
            // 450 and then to 650; a later type that needs less leaves the version as it is.
            if (m_nMinTABVersion < 450 &&
                ((nObjType >= TAB_GEOM_V450_REGION_C && nObjType <= TAB_GEOM_V450_MULTIPLINE) ||
                 (nObjType >= TAB_GEOM_MULTIPOINT_C && nObjType <= TAB_GEOM_COLLECTION)))
                m_nMinTABVersion = 450;

            if (m_nMinTABVersion < 650 && nObjType >= TAB_GEOM_MULTIPOINT_C && nObjType <= TAB_GEOM_COLLECTION)
                m_nMinTABVersion = 650;

            if (m_nMinTABVersion < 800 && nObjType >= TAB_GEOM_V800_REGION_C && nObjType <= TAB_GEOM_V800_COLLECTION)
                m_nMinTABVersion = 800;
        }

        /// <summary>
        /// Compressed objects of these kinds store their coordinates relative to the centre of
        /// their object block; the other compressed kinds carry their own origin.
        /// </summary>
        private static bool UsesBlockCenter(int nObjType)
        {
            switch (nObjType)
            {
                case TAB_GEOM_SYMBOL_C:
                case TAB_GEOM_FONTSYMBOL_C:
                case TAB_GEOM_CUSTOMSYMBOL_C:
                case TAB_GEOM_LINE_C:
                case TAB_GEOM_ARC_C:
                case TAB_GEOM_TEXT_C:
                case TAB_GEOM_RECT_C:
                case TAB_GEOM_ROUNDRECT_C:
                case TAB_GEOM_ELLIPSE_C:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Makes room for a new object (its MBR must be set) and records it in the .ID file; a
        /// feature without geometry only gets a 0 in the .ID file. Objects that keep their
        /// coordinates in coordinate blocks find a current coordinate block ready afterwards.
        /// </summary>
        public int PrepareNewObj(TABMAPObjHdr poObjHdr)
        {
            // Cleared first, so a failed call leaves no object current.
            m_nCurObjPtr = m_nCurObjType = m_nCurObjId = -1;

            if (m_eAccessMode == TABAccess.TABRead || m_poIdIndex == null || m_poHeader == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "PrepareNewObj() failed: file not opened for write access.");
                return -1;
            }

            // A feature without geometry only gets 0 in the .ID file; nothing is counted or placed
            // in a block, and CommitNewObj returns at once for it.
            if (poObjHdr.m_nType == TAB_GEOM_NONE)
            {
                m_nCurObjType = poObjHdr.m_nType;
                m_nCurObjId = poObjHdr.m_nId;
                m_nCurObjPtr = 0;
                return m_poIdIndex.SetObjPtr(m_nCurObjId, 0);
            }

            // Header counts and the minimum version are updated here, once per object, not in
            // CommitNewObj.
            UpdateMapHeaderInfo((byte)poObjHdr.m_nType);

            // The object's fixed size in its block comes from its type; bCenter marks compressed
            // kinds whose coordinates are stored relative to the block centre.
            int nObjSize = m_poHeader.GetMapObjectSize(poObjHdr.m_nType);
            bool bCenter = poObjHdr.IsCompressedType() && UsesBlockCenter(poObjHdr.m_nType);

            // A new block is needed when none is current or the current one has fewer unused bytes
            // than the object needs.
            bool bNewBlock = m_poCurObjBlock == null || m_poCurObjBlock.GetNumUnusedBytes() < nObjSize;
            if (!bNewBlock && bCenter && m_poCurObjBlock.IsCenterLocked() &&
                (!m_poCurObjBlock.FitsCompressed(poObjHdr.m_nMinX, poObjHdr.m_nMinY) ||
                 !m_poCurObjBlock.FitsCompressed(poObjHdr.m_nMaxX, poObjHdr.m_nMaxY)))
            {
                // The object is too far from the centre that earlier objects use.
                bNewBlock = true;
            }

            if (bNewBlock)
            {
                // Committing writes the full object block and its coordinate block and nulls both,
                // so the new object block also gets a new coordinate block below.
                if (CommitObjAndCoordBlocks() != 0)
                    return -1;

                m_poCurObjBlock = new TABMAPObjectBlock(TABAccess.TABReadWrite);
                m_poCurObjBlock.InitNewBlock(m_fs, BLOCK_SIZE, m_oBlockManager.AllocNewBlock());
            }

            // The first centred object of a block fixes the centre at its MBR midpoint. The sum is
            // done in long so large coordinates do not overflow: 2,000,000,000 + 2,000,000,000 =
            // 4,000,000,000 exceeds int, but halves to 2,000,000,000, which fits.
            if (bCenter && !m_poCurObjBlock.IsCenterLocked())
            {
                m_poCurObjBlock.LockCenterAt((int)(((long)poObjHdr.m_nMinX + poObjHdr.m_nMaxX) / 2),
                                             (int)(((long)poObjHdr.m_nMinY + poObjHdr.m_nMaxY) / 2));
            }

            // PrepareNewObject returns the file address reserved for the object, which the .ID
            // file then stores for this feature id.
            m_nCurObjPtr = m_poCurObjBlock.PrepareNewObject(poObjHdr, nObjSize);
            m_nCurObjType = poObjHdr.m_nType;
            m_nCurObjId = poObjHdr.m_nId;
            m_poIdIndex.SetObjPtr(m_nCurObjId, m_nCurObjPtr);

            // The object's MBR is merged here and again in CommitNewObj.
            UpdateObjMBR(poObjHdr);

            // Only types that keep coordinates in coordinate blocks need one; the first such
            // object in an object block creates a coordinate block and registers its address with
            // the object block.
            if (m_poHeader.MapObjectUsesCoordBlock(m_nCurObjType))
            {
                if (m_poCurCoordBlock == null)
                {
                    m_poCurCoordBlock = new TABMAPCoordBlock(TABAccess.TABReadWrite);
                    m_poCurCoordBlock.InitNewBlock(m_fs, BLOCK_SIZE, m_oBlockManager.AllocNewBlock());
                    m_poCurCoordBlock.SetMAPBlockManagerRef(m_oBlockManager);
                    m_poCurObjBlock.AddCoordBlockRef(m_poCurCoordBlock.GetStartAddress());
                }

                // With fewer than 4 bytes free, the current coordinate block is chained to a newly
                // allocated one and written, and the same block object is re-initialised at the
                // new address, which the object block also records.
                if (m_poCurCoordBlock.GetNumUnusedBytes() < 4)
                {
                    int nNewBlockOffset = m_oBlockManager.AllocNewBlock();
                    m_poCurCoordBlock.SetNextCoordBlock(nNewBlockOffset);
                    m_poCurCoordBlock.CommitToFile();
                    m_poCurCoordBlock.InitNewBlock(m_fs, BLOCK_SIZE, nNewBlockOffset);
                    m_poCurObjBlock.AddCoordBlockRef(nNewBlockOffset);
                }
            }

            // Several calls above return no status, so an error they reported through CPLError is
            // caught here.
            if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                return -1;

            return 0;
        }

        /// <summary>
        /// Writes the object that PrepareNewObj made room for, once the feature has filled it.
        /// </summary>
        public int CommitNewObj(TABMAPObjHdr poObjHdr)
        {
            if (poObjHdr.m_nType == TAB_GEOM_NONE)
                return 0;

            // The header must be the one PrepareNewObj handled last: the ids must match and an
            // object block must be current.
            if (m_poCurObjBlock == null || poObjHdr.m_nId != m_nCurObjId)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_AssertionFailed,
                         "CommitNewObj() failed: object {0} was not prepared.", poObjHdr.m_nId);
                return -1;
            }

            // Keeps the header's largest coordinate data size over all objects written.
            TABMAPObjHdrWithCoord poObjHdrCoord = poObjHdr as TABMAPObjHdrWithCoord;
            if (poObjHdrCoord != null)
                m_poHeader.m_nMaxCoordBufSize = Math.Max(m_poHeader.m_nMaxCoordBufSize, poObjHdrCoord.m_nCoordDataSize);

            // The feature may have set a finer MBR than the one used to place the object.
            m_poCurObjBlock.UpdateMBR(poObjHdr.m_nMinX, poObjHdr.m_nMinY);
            m_poCurObjBlock.UpdateMBR(poObjHdr.m_nMaxX, poObjHdr.m_nMaxY);
            UpdateObjMBR(poObjHdr);

            return m_poCurObjBlock.CommitNewObject(poObjHdr);
        }

        private void UpdateObjMBR(TABMAPObjHdr poObjHdr)
        {
            // The first object sets the MBR outright, so the fields' zero start values never enter
            // the min and max.
            if (!m_bObjMBRSet)
            {
                m_nObjXMin = poObjHdr.m_nMinX;
                m_nObjYMin = poObjHdr.m_nMinY;
                m_nObjXMax = poObjHdr.m_nMaxX;
                m_nObjYMax = poObjHdr.m_nMaxY;
                m_bObjMBRSet = true;
            }
            else
            {
                m_nObjXMin = Math.Min(m_nObjXMin, poObjHdr.m_nMinX);
                m_nObjYMin = Math.Min(m_nObjYMin, poObjHdr.m_nMinY);
                m_nObjXMax = Math.Max(m_nObjXMax, poObjHdr.m_nMaxX);
                m_nObjYMax = Math.Max(m_nObjYMax, poObjHdr.m_nMaxY);
            }
        }

        /// <summary>
        /// Writes the current object block (keeping its MBR for the spatial index) and the current
        /// coordinate block, after which new objects go to new blocks.
        /// </summary>
        private int CommitObjAndCoordBlocks()
        {
            int nStatus = 0;

            // The coordinate block is written before the object block, and its start address is
            // recorded in the object block first so that it is saved with it.
            if (m_poCurCoordBlock != null && m_eAccessMode != TABAccess.TABRead)
            {
                if (m_poCurObjBlock != null)
                    m_poCurObjBlock.AddCoordBlockRef(m_poCurCoordBlock.GetStartAddress());
                if (m_poCurCoordBlock.CommitToFile() != 0)
                    nStatus = -1;
                m_poCurCoordBlock = null;
            }

            if (m_poCurObjBlock != null && m_eAccessMode != TABAccess.TABRead)
            {
                int nXMin = 0, nYMin = 0, nXMax = 0, nYMax = 0;
                m_poCurObjBlock.GetMBR(ref nXMin, ref nYMin, ref nXMax, ref nYMax);
                // Each entry is {xmin, ymin, xmax, ymax, block address}, the layout
                // CommitSpatialIndex both reads and produces.
                m_aoObjBlockEntries.Add(new int[] { nXMin, nYMin, nXMax, nYMax, m_poCurObjBlock.GetStartAddress() });

                if (m_poCurObjBlock.CommitToFile() != 0)
                    nStatus = -1;
                // Nulling both blocks makes the next PrepareNewObj allocate new ones.
                m_poCurObjBlock = null;
            }

            return nStatus;
        }

        /// <summary>
        /// Builds the spatial index bottom up: the object blocks are grouped 25 to an index block,
        /// those index blocks again, until one block, the root, is left.
        /// </summary>
        private int CommitSpatialIndex()
        {
            List<int[]> aoLevel = m_aoObjBlockEntries;
            int nDepth = 0;

            // No object blocks means no index: the header gets 0 for the first index block and for
            // the depth.
            if (aoLevel.Count == 0)
            {
                m_poHeader.m_nFirstIndexBlock = 0;
                m_poHeader.m_nMaxSpIndexDepth = 0;
                return 0;
            }

            // The loop runs at least once, so even a single object block gets one index block as
            // root and depth 1. Each pass packs the current level MAX_ENTRIES at a time into new
            // index blocks, e.g. 3 * MAX_ENTRIES + 1 object blocks give four index blocks, then
            // one root, depth 2 (with MAX_ENTRIES at least 4).
            do
            {
                List<int[]> aoNextLevel = new List<int[]>();
                for (int iFirst = 0; iFirst < aoLevel.Count; iFirst += TABMAPIndexBlock.MAX_ENTRIES)
                {
                    TABMAPIndexBlock poIndex = new TABMAPIndexBlock(TABAccess.TABReadWrite);
                    poIndex.InitNewBlock(m_fs, BLOCK_SIZE, m_oBlockManager.AllocNewBlock());
                    for (int i = iFirst; i < aoLevel.Count && i < iFirst + TABMAPIndexBlock.MAX_ENTRIES; i++)
                    {
                        int[] anEntry = aoLevel[i];
                        poIndex.AddEntry(anEntry[0], anEntry[1], anEntry[2], anEntry[3], anEntry[4]);
                    }

                    int nXMin = 0, nYMin = 0, nXMax = 0, nYMax = 0;
                    // RecomputeMBR gives the union of the entries just added; it becomes this
                    // block's entry one level up.
                    poIndex.RecomputeMBR(ref nXMin, ref nYMin, ref nXMax, ref nYMax);
                    aoNextLevel.Add(new int[] { nXMin, nYMin, nXMax, nYMax, poIndex.GetStartAddress() });

                    if (poIndex.CommitToFile() != 0)
                        return -1;
                }

                aoLevel = aoNextLevel;
                nDepth++;
            }
            while (aoLevel.Count > 1);

            // The last level holds a single entry, the root, whose address is its fifth value.
            m_poHeader.m_nFirstIndexBlock = aoLevel[0][4];
            m_poHeader.m_nMaxSpIndexDepth = (byte)nDepth;
            return 0;
        }

        #region Drawing tools

        /// <summary>
        /// Reads every pen, brush, font and symbol from the chain of tool blocks.
        /// </summary>
        private int ReadDrawingTools()
        {
            // The lists are cleared first, so reading again does not append to earlier tools.
            m_apsPen.Clear();
            m_apsBrush.Clear();
            m_apsFont.Clear();
            m_apsSymbol.Clear();

            // A first tool block of 0 means the file has no drawing tools.
            if (m_poHeader.m_nFirstToolBlock == 0)
                return 0;

            TABMAPToolBlock poBlock = new TABMAPToolBlock(TABAccess.TABRead);
            if (poBlock.ReadFromFile(m_fs, m_poHeader.m_nFirstToolBlock, BLOCK_SIZE) != 0)
                return -1;

            // The error state is reset so the check after each definition sees only failures from
            // this loop.
            CPLErrorClass.CPLErrorReset();
            while (!poBlock.EndOfChain())
            {
                // Each definition starts with a type byte that decides its layout.
                int nDefType = poBlock.ReadByte();
                switch (nDefType)
                {
                    case TABMAP_TOOL_PEN:
                        {
                            TABPenDef psPen = new TABPenDef();
                            psPen.nRefCount = poBlock.ReadInt32();
                            psPen.nPixelWidth = poBlock.ReadByte();
                            psPen.nLinePattern = poBlock.ReadByte();
                            psPen.nPointWidth = poBlock.ReadByte();
                            psPen.rgbColor = ReadColor(poBlock);
                            // Point widths above 255 keep their high bits in the pixel width byte.
                            if (psPen.nPixelWidth > 7)
                            {
                                // E.g. a stored pixel byte of 9 and point byte of 44 give point
                                // width 44 + (9 - 8) * 256 = 300 and pixel width 1.
                                psPen.nPointWidth += (psPen.nPixelWidth - 8) * 0x100;
                                psPen.nPixelWidth = 1;
                            }
                            m_apsPen.Add(psPen);
                        }
                        break;
                    case TABMAP_TOOL_BRUSH:
                        {
                            TABBrushDef psBrush = new TABBrushDef();
                            psBrush.nRefCount = poBlock.ReadInt32();
                            psBrush.nFillPattern = poBlock.ReadByte();
                            psBrush.bTransparentFill = poBlock.ReadByte();
                            psBrush.rgbFGColor = ReadColor(poBlock);
                            psBrush.rgbBGColor = ReadColor(poBlock);
                            m_apsBrush.Add(psBrush);
                        }
                        break;
                    case TABMAP_TOOL_FONT:
                        {
                            TABFontDef psFont = new TABFontDef();
                            psFont.nRefCount = poBlock.ReadInt32();
                            byte[] abyName = new byte[32];
                            poBlock.ReadBytes(32, abyName);
                            // The name field is 32 bytes, zero-terminated when shorter; with no
                            // zero byte all 32 bytes are the name.
                            int nLen = Array.IndexOf(abyName, (byte)0);
                            psFont.szFontName = m_oEncoding.GetString(abyName, 0, nLen < 0 ? 32 : nLen);
                            m_apsFont.Add(psFont);
                        }
                        break;
                    case TABMAP_TOOL_SYMBOL:
                        {
                            TABSymbolDef psSymbol = new TABSymbolDef();
                            psSymbol.nRefCount = poBlock.ReadInt32();
                            psSymbol.nSymbolNo = poBlock.ReadInt16();
                            psSymbol.nPointSize = poBlock.ReadInt16();
                            psSymbol._nUnknownValue_ = poBlock.ReadByte();
                            psSymbol.rgbColor = ReadColor(poBlock);
                            m_apsSymbol.Add(psSymbol);
                        }
                        break;
                    // The length of an unknown definition is not known, so nothing after it can be
                    // read.
                    default:
                        CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, (int)CPLErrDetailEnum.CPLE_NotSupported,
                                 "Unsupported drawing tool type: `{0}'", nDefType);
                        return -1;
                }

                if (CPLErrorClass.CPLGetLastErrorType() == CPLErrEnum.CE_Failure)
                    return -1;
            }

            return 0;
        }

        private static int ReadColor(TABRawBinBlock poBlock)
        {
            int nR = poBlock.ReadByte();
            int nG = poBlock.ReadByte();
            int nB = poBlock.ReadByte();
            // Three bytes in red, green, blue order are packed as R * 65536 + G * 256 + B, e.g. 1,
            // 2, 3 give 66051.
            return nR * 256 * 256 + nG * 256 + nB;
        }

        private static void WriteColor(TABRawBinBlock poBlock, int rgbColor)
        {
            // Writes the three bytes that COLOR_R, COLOR_G and COLOR_B take from the packed value,
            // in the order ReadColor reads them back.
            poBlock.WriteByte(COLOR_R(rgbColor));
            poBlock.WriteByte(COLOR_G(rgbColor));
            poBlock.WriteByte(COLOR_B(rgbColor));
        }

        /// <summary>
        /// Writes every drawing tool to a chain of tool blocks and counts them in the header.
        /// </summary>
        private int CommitDrawingTools()
        {
            // With no tools nothing is written and the header's first tool block is not set here.
            if (m_apsPen.Count + m_apsBrush.Count + m_apsFont.Count + m_apsSymbol.Count == 0)
                return 0;

            // The first tool block's address goes into the header before writing; the tool block
            // is given the block manager, and the header later records how many blocks its chain
            // ended up with.
            m_poHeader.m_nFirstToolBlock = m_oBlockManager.AllocNewBlock();

            TABMAPToolBlock poBlock = new TABMAPToolBlock(TABAccess.TABReadWrite);
            poBlock.InitNewBlock(m_fs, BLOCK_SIZE, m_poHeader.m_nFirstToolBlock);
            poBlock.SetMAPBlockManagerRef(m_oBlockManager);

            foreach (TABPenDef psPen in m_apsPen)
            {
                // The point width goes over two bytes: its high bits ride in the pixel width byte.
                byte byPixelWidth = 1, byPointWidth = 0;
                // E.g. point width 300: the low byte is 300 & 0xff = 44 and the pixel byte 8 + 300
                // / 256 = 9, which ReadDrawingTools turns back into 300. A point width from 1 to
                // 255 keeps pixel byte 1; without a point width the pixel width is clamped to 1..7
                // so it is never taken for high bits.
                if (psPen.nPointWidth > 0)
                {
                    byPointWidth = (byte)(psPen.nPointWidth & 0xff);
                    if (psPen.nPointWidth > 255)
                        byPixelWidth = (byte)(8 + psPen.nPointWidth / 0x100);
                }
                else
                {
                    byPixelWidth = (byte)Math.Min(Math.Max((int)psPen.nPixelWidth, 1), 7);
                }

                // Each CheckAvailableSpace asks for one definition's full size: a pen is 1 type +
                // 4 count + 3 bytes + 3 colour = 11, a brush 1 + 4 + 2 + 3 + 3 = 13, a font 1 + 4
                // + 32 = 37, a symbol 1 + 4 + 2 + 2 + 1 + 3 = 13.
                poBlock.CheckAvailableSpace(11);
                poBlock.WriteByte(TABMAP_TOOL_PEN);
                poBlock.WriteInt32(psPen.nRefCount);
                poBlock.WriteByte(byPixelWidth);
                poBlock.WriteByte(psPen.nLinePattern);
                poBlock.WriteByte(byPointWidth);
                WriteColor(poBlock, psPen.rgbColor);
            }

            foreach (TABBrushDef psBrush in m_apsBrush)
            {
                poBlock.CheckAvailableSpace(13);
                poBlock.WriteByte(TABMAP_TOOL_BRUSH);
                poBlock.WriteInt32(psBrush.nRefCount);
                poBlock.WriteByte(psBrush.nFillPattern);
                poBlock.WriteByte(psBrush.bTransparentFill);
                WriteColor(poBlock, psBrush.rgbFGColor);
                WriteColor(poBlock, psBrush.rgbBGColor);
            }

            foreach (TABFontDef psFont in m_apsFont)
            {
                byte[] abyName = new byte[32];
                byte[] abySrc = m_oEncoding.GetBytes(psFont.szFontName ?? "");
                // At most 31 bytes are copied into the zeroed 32-byte field, so a zero byte always
                // ends the name for ReadDrawingTools.
                Array.Copy(abySrc, abyName, Math.Min(31, abySrc.Length));

                poBlock.CheckAvailableSpace(37);
                poBlock.WriteByte(TABMAP_TOOL_FONT);
                poBlock.WriteInt32(psFont.nRefCount);
                poBlock.WriteBytes(32, abyName);
            }

            foreach (TABSymbolDef psSymbol in m_apsSymbol)
            {
                poBlock.CheckAvailableSpace(13);
                poBlock.WriteByte(TABMAP_TOOL_SYMBOL);
                poBlock.WriteInt32(psSymbol.nRefCount);
                poBlock.WriteInt16(psSymbol.nSymbolNo);
                poBlock.WriteInt16(psSymbol.nPointSize);
                poBlock.WriteByte(psSymbol._nUnknownValue_);
                WriteColor(poBlock, psSymbol.rgbColor);
            }

            // A tool's position in its list, from 1, is the number the objects refer to; the
            // counts are stored in the header's byte fields.
            m_poHeader.m_numPenDefs = (byte)m_apsPen.Count;
            m_poHeader.m_numBrushDefs = (byte)m_apsBrush.Count;
            m_poHeader.m_numFontDefs = (byte)m_apsFont.Count;
            m_poHeader.m_numSymbolDefs = (byte)m_apsSymbol.Count;
            m_poHeader.m_numMapToolBlocks = (short)poBlock.GetNumBlocksInChain();

            return poBlock.CommitToFile();
        }

        /// <summary>
        /// Copies pen number nPenIndex (from 1) into psDef; an unknown number gives the default
        /// pen.
        /// </summary>
        public int ReadPenDef(int nPenIndex, TABPenDef psDef)
        {
            if (psDef == null)
                return -1;

            // Numbers start at 1; 0, negatives and numbers past the list give the default pen.
            // Only the style fields are copied, not the reference count.
            TABPenDef psSrc = (nPenIndex > 0 && nPenIndex <= m_apsPen.Count) ? m_apsPen[nPenIndex - 1] : MITAB_PEN_DEFAULT;
            psDef.nPixelWidth = psSrc.nPixelWidth;
            psDef.nLinePattern = psSrc.nLinePattern;
            psDef.nPointWidth = psSrc.nPointWidth;
            psDef.rgbColor = psSrc.rgbColor;
            return 0;
        }

        public int ReadBrushDef(int nBrushIndex, TABBrushDef psDef)
        {
            if (psDef == null)
                return -1;

            // Same rule as for pens: numbers outside 1..count give the default brush.
            TABBrushDef psSrc = (nBrushIndex > 0 && nBrushIndex <= m_apsBrush.Count) ? m_apsBrush[nBrushIndex - 1] : MITAB_BRUSH_DEFAULT;
            psDef.nFillPattern = psSrc.nFillPattern;
            psDef.bTransparentFill = psSrc.bTransparentFill;
            psDef.rgbFGColor = psSrc.rgbFGColor;
            psDef.rgbBGColor = psSrc.rgbBGColor;
            return 0;
        }

        public int ReadFontDef(int nFontIndex, TABFontDef psDef)
        {
            if (psDef == null)
                return -1;

            // Same rule again; only the name is copied.
            TABFontDef psSrc = (nFontIndex > 0 && nFontIndex <= m_apsFont.Count) ? m_apsFont[nFontIndex - 1] : MITAB_FONT_DEFAULT;
            psDef.szFontName = psSrc.szFontName;
            return 0;
        }

        public int ReadSymbolDef(int nSymbolIndex, TABSymbolDef psDef)
        {
            if (psDef == null)
                return -1;

            // Same rule again; numbers outside 1..count give the default symbol.
            TABSymbolDef psSrc = (nSymbolIndex > 0 && nSymbolIndex <= m_apsSymbol.Count) ? m_apsSymbol[nSymbolIndex - 1] : MITAB_SYMBOL_DEFAULT;
            psDef.nSymbolNo = psSrc.nSymbolNo;
            psDef.nPointSize = psSrc.nPointSize;
            psDef._nUnknownValue_ = psSrc._nUnknownValue_;
            psDef.rgbColor = psSrc.rgbColor;
            return 0;
        }

        /// <summary>
        /// The number (from 1) of a pen equal to psDef, added to the tools when there is none yet;
        /// 0 for no pen (pattern 0).
        /// </summary>
        public int WritePenDef(TABPenDef psDef)
        {
            // A pattern below 1, or no definition, means no pen and gives 0 without adding an
            // entry.
            if (psDef == null || psDef.nLinePattern < 1)
                return 0;

            // A linear search for an equal pen; a match only raises its reference count, so equal
            // styles share one number, e.g. writing the same pen twice returns 1 both times and
            // leaves its count at 2.
            for (int i = 0; i < m_apsPen.Count; i++)
            {
                TABPenDef psPen = m_apsPen[i];
                if (psPen.nPixelWidth == psDef.nPixelWidth && psPen.nLinePattern == psDef.nLinePattern &&
                    psPen.nPointWidth == psDef.nPointWidth && psPen.rgbColor == psDef.rgbColor)
                {
                    psPen.nRefCount++;
                    return i + 1;
                }
            }

            // A new pen starts at count 1 and its number is the new list length.
            m_apsPen.Add(new TABPenDef(1, psDef.nPixelWidth, psDef.nLinePattern, psDef.nPointWidth, psDef.rgbColor));
            return m_apsPen.Count;
        }

        public int WriteBrushDef(TABBrushDef psDef)
        {
            // A fill pattern below 1, or no definition, means no brush and gives 0.
            if (psDef == null || psDef.nFillPattern < 1)
                return 0;

            for (int i = 0; i < m_apsBrush.Count; i++)
            {
                TABBrushDef psBrush = m_apsBrush[i];
                if (psBrush.nFillPattern == psDef.nFillPattern && psBrush.bTransparentFill == psDef.bTransparentFill &&
                    psBrush.rgbFGColor == psDef.rgbFGColor && psBrush.rgbBGColor == psDef.rgbBGColor)
                {
                    psBrush.nRefCount++;
                    return i + 1;
                }
            }

            m_apsBrush.Add(new TABBrushDef(1, psDef.nFillPattern, psDef.bTransparentFill, psDef.rgbFGColor, psDef.rgbBGColor));
            return m_apsBrush.Count;
        }

        public int WriteFontDef(TABFontDef psDef)
        {
            // Unlike pens and brushes, a null font or symbol gives -1, and every font name, even
            // an empty one, gets an entry.
            if (psDef == null)
                return -1;

            for (int i = 0; i < m_apsFont.Count; i++)
            {
                // Names are compared ignoring case, so names that differ only in case share one
                // number.
                if (string.Compare(m_apsFont[i].szFontName, psDef.szFontName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    m_apsFont[i].nRefCount++;
                    return i + 1;
                }
            }

            m_apsFont.Add(new TABFontDef(1, psDef.szFontName));
            return m_apsFont.Count;
        }

        public int WriteSymbolDef(TABSymbolDef psDef)
        {
            if (psDef == null)
                return -1;

            for (int i = 0; i < m_apsSymbol.Count; i++)
            {
                TABSymbolDef psSymbol = m_apsSymbol[i];
                // All four style fields must match for a symbol to be shared.
                if (psSymbol.nSymbolNo == psDef.nSymbolNo && psSymbol.nPointSize == psDef.nPointSize &&
                    psSymbol._nUnknownValue_ == psDef._nUnknownValue_ && psSymbol.rgbColor == psDef.rgbColor)
                {
                    psSymbol.nRefCount++;
                    return i + 1;
                }
            }

            m_apsSymbol.Add(new TABSymbolDef(1, psDef.nSymbolNo, psDef.nPointSize, psDef._nUnknownValue_, psDef.rgbColor));
            return m_apsSymbol.Count;
        }

        #endregion
    }
}
