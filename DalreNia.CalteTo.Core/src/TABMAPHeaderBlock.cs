/*
 * Reads, writes and interprets the fixed header block of a map file. InitBlockFromData checks a
 * cookie at byte 256 and unpacks fields from fixed offsets, and the version number decides which
 * of those fields are kept. CommitToFile packs the same fields back at the same offsets, while the
 * constructor and InitNewBlock fill in defaults. The scale, displacement and quadrant fields then
 * drive conversions between double coordinates and integers within ±1,000,000,000, and
 * SetCoordsysBounds recomputes them from an extent. The conversion, object-table and projection
 * methods return an error value while the inherited buffer m_pabyBuf is null, and that is also how
 * a failed cookie check disables them.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Runtime;
using System.Security.Permissions;
using SysMath = System.Math;

namespace DalreNia.CalteTo.Core
{
    internal class TABMAPHeaderBlock : TABRawBinBlock
    {
        /* File version and size */
        public Int16 m_nMAPVersionNumber;

        /* Coordinates setup info */
        public double m_dCoordsys2DistUnits;
        /// <summary>
        /// These are the integer coordinate bounds; the defaults and SetCoordsysBounds set them to
        /// -1,000,000,000 and 1,000,000,000, the same limits Coordsys2Int clamps to.
        /// </summary>
        public int m_nXMin, m_nYMin, m_nXMax, m_nYMax;
        /// <summary>
        /// Coordsys2Int sets this when it had to clamp a value and the caller did not ask to ignore
        /// overflow; nothing in this class clears it after construction.
        /// </summary>
        public bool m_bIntBoundsOverflow;

        /* Pointers to other known blocks */
        public int m_nFirstIndexBlock;
        public int m_nFirstGarbageBlock;
        public int m_nFirstToolBlock;

        /* Some summary info on the file's contents */
        public int m_numPointObjects;
        public int m_numLineObjects;
        public int m_numRegionObjects;
        public int m_numTextObjects;
        public int m_nMaxCoordBufSize;

        /* Map objects defs table (a byte for each object type up to 0xFF max!) */
        public byte m_nMaxObjLenArrayId;

        /* Misc defaults */
        public byte m_nDistUnitsCode;
        public byte m_nMaxSpIndexDepth;
        public byte m_nCoordPrecision;

        /* version 100 introduced the X axis reflection and quadrant 
         * declaration values */
        public byte m_nCoordOriginQuadrant;
        public byte m_nReflectXAxisCoord;

        /* Map file Appearance params */
        public byte m_numPenDefs;
        public byte m_numBrushDefs;
        public byte m_numSymbolDefs;
        public byte m_numFontDefs;
        public Int16 m_numMapToolBlocks;

        /* Coord system setup */
        public double m_XScale;       /* To convert int to coordsys */
        public double m_YScale;
        /// <summary>
        /// The displacements are added after scaling in Coordsys2Int and subtracted before dividing
        /// in Int2Coordsys, so they are measured in integer units, not coordsys units.
        /// </summary>
        public double m_XDispl;
        public double m_YDispl;

        /* Projection/datum/units */
        protected TABProjInfo m_sProj;

       /**********************************************************************
         *                     TABMAPHeaderBlock::TABMAPHeaderBlock()
         *
         * Constructor.
         **********************************************************************/
        public TABMAPHeaderBlock(TABAccess eAccessMode)
            : base(eAccessMode, true)
        {
            /* File version and size */
            m_nMAPVersionNumber = HDR_VERSION_NUMBER;
            // The block size starts at the fixed header size, and CommitToFile refuses to write
            // unless it still equals that size.
            m_nBlockSize = HDR_DATA_BLOCK_SIZE;

            /* Coordinates setup info */
            m_dCoordsys2DistUnits = 1.0;
            m_nXMin = m_nYMin = -1000000000;
            m_nXMax = m_nYMax = 1000000000;
            m_bIntBoundsOverflow = false;

            /* Pointers to other known blocks */
            m_nFirstIndexBlock = 0;
            m_nFirstGarbageBlock = 0;
            m_nFirstToolBlock = 0;

            /* Some summary info on the file's contents */
            m_numPointObjects = m_numLineObjects = m_numRegionObjects =
                m_numTextObjects = 0;
            m_nMaxCoordBufSize = 0;

            /* Misc defaults */
            m_nDistUnitsCode = (byte)TABUnits.TABU_METER;
            m_nMaxSpIndexDepth = 0;
            // Precision 3 matches the default scale of 1000 below (10^3), which is the same scale
            // InitBlockFromData derives from the precision for version 100 files.
            m_nCoordPrecision = 3;
            m_nCoordOriginQuadrant = (byte)TABQuadrant.TABQ_NE;
            m_nReflectXAxisCoord = (byte)TABReflection.TABD_AUTO;

            // 72 is the highest index of the 73-byte object length table that CommitToFile and
            // InitNewBlock write at offset 0.
            m_nMaxObjLenArrayId = 72;

            /* Map file Appearance params */
            m_numPenDefs = m_numBrushDefs = m_numSymbolDefs = m_numFontDefs = 0;
            m_numMapToolBlocks = 0;

            /* Coord system setup */
            m_sProj = new TABProjInfo();
            m_sProj.ProjId = 0;
            m_sProj.EllipsoidId = 0;
            m_sProj.UnitsId = (byte)TABUnits.TABU_METER;
            // With a scale of 1000 and no displacement, the coordinate 12.345 becomes the integer
            // 12345 in the NE quadrant.
            m_XScale = m_YScale = 1000.0;
            m_XDispl = m_YDispl = 0.0;

            for (int i = 0; i < 6; i++)
                m_sProj.ProjParams[i] = 0.0;
            m_sProj.DatumShiftX = 0.0;
            m_sProj.DatumShiftY = 0.0;
            m_sProj.DatumShiftZ = 0.0;
            for (int i = 0; i < 5; i++)
                m_sProj.DatumParams[i] = 0.0;
            m_sProj.AffineFlag = 0;
            m_sProj.AffineUnits = (byte)TABUnits.TABU_METER;
            m_sProj.AffineParamA = 0.0;
            m_sProj.AffineParamB = 0.0;
            m_sProj.AffineParamC = 0.0;
            m_sProj.AffineParamD = 0.0;
            m_sProj.AffineParamE = 0.0;
            m_sProj.AffineParamF = 0.0;

        }

        /**********************************************************************
         *                     TABMAPHeaderBlock::CommitToFile()
         *
         * Commit latest block changes to disk.
         **********************************************************************/
        public override int CommitToFile()
        {
            int i;

            // The fixed offsets below assume that layout, so the method writes nothing unless a
            // buffer exists and the block size is exactly the header size.
            if (m_pabyBuf == null ||
                m_nBlockSize != HDR_DATA_BLOCK_SIZE)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_AssertionFailed,
                         "TABRawBinBlock::CommitToFile(): Block has not been initialized yet!");
                return -1;
            }

            // The object length table goes at offset 0, and GetMapObjectSize and
            // MapObjectUsesCoordBlock later read one byte per object type from this region.
            GotoByteInBlock(0);
            WriteBytes(73, gabyObjLenArray);
            // This keeps the stored highest index consistent with the 73 bytes just written.
            m_nMaxObjLenArrayId = 73 - 1;

            /* writes the magic cookie */
            GotoByteInBlock(256);
            // InitBlockFromData rejects a block that lacks this value at byte 256, and then reads
            // the version at 260, where the writes below begin.
            WriteInt32(HDR_MAGIC_COOKIE);

            // The table and cookie are already in the buffer when this check runs, so a failure
            // here leaves those bytes changed but returns before the inherited commit.
            if (m_sProj.AffineFlag != 0 && m_nMAPVersionNumber < HDR_VERSION_NUMBER)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_AssertionFailed,
                         "TABRawBinBlock::CommitToFile(): .MAP version 500 or more is required for affine projection parameter support.");
                return -1;
            }

            // From here the writes are sequential, and the runs of reserved zeros keep them on the
            // offsets InitBlockFromData seeks to: 4+2+2+8+16+16 bytes from 256 lands on 304, and
            // eight 4-byte counts plus 14 zeros land on 350.
            WriteInt16(m_nMAPVersionNumber);
            WriteInt16(HDR_DATA_BLOCK_SIZE);
            WriteDouble(m_dCoordsys2DistUnits);
            WriteInt32(m_nXMin);
            WriteInt32(m_nYMin);
            WriteInt32(m_nXMax);
            WriteInt32(m_nYMax);

            WriteZeros(16);                           /* skip 16 bytes (rserved) */

            WriteInt32(m_nFirstIndexBlock);
            WriteInt32(m_nFirstGarbageBlock);
            WriteInt32(m_nFirstToolBlock);
            WriteInt32(m_numPointObjects);
            WriteInt32(m_numLineObjects);
            WriteInt32(m_numRegionObjects);
            WriteInt32(m_numTextObjects);
            WriteInt32(m_nMaxCoordBufSize);

            WriteZeros(14);                           /* skip 14 bytes (reserved) */

            WriteByte(m_nDistUnitsCode);
            WriteByte(m_nMaxSpIndexDepth);
            WriteByte(m_nCoordPrecision);
            WriteByte(m_nCoordOriginQuadrant);
            WriteByte(m_nReflectXAxisCoord);
            WriteByte(m_nMaxObjLenArrayId);
            WriteByte(m_numPenDefs);
            WriteByte(m_numBrushDefs);
            WriteByte(m_numSymbolDefs);
            WriteByte(m_numFontDefs);
            WriteInt16(m_numMapToolBlocks);

            // Bytes 362 to 367 hold the datum id, one reserved byte, then the projection,
            // ellipsoid and units ids, and the eighteen doubles after them fill bytes 368 to 511.
            WriteInt16(m_sProj.DatumId);
            WriteZeros(1);                           /* skip 1 byte (reserved) */
            WriteByte(m_sProj.ProjId);
            WriteByte(m_sProj.EllipsoidId);
            WriteByte(m_sProj.UnitsId);

            WriteDouble(m_XScale);
            WriteDouble(m_YScale);
            WriteDouble(m_XDispl);
            WriteDouble(m_YDispl);
            for (i = 0; i < 6; i++)
                WriteDouble(m_sProj.ProjParams[i]);
            WriteDouble(m_sProj.DatumShiftX);
            WriteDouble(m_sProj.DatumShiftY);
            WriteDouble(m_sProj.DatumShiftZ);
            for (i = 0; i < 5; i++)
                WriteDouble(m_sProj.DatumParams[i]);

            // The affine section starts at 512 with a marker byte of 1 and the units byte. Six
            // zeros reach 520, where InitBlockFromData seeks, the six doubles end at 568, and 456
            // zeros pad it to byte 1024.
            if (m_sProj.AffineFlag != 0)
            {
                WriteByte(1);
                WriteByte(m_sProj.AffineUnits);
                WriteZeros(6);

                WriteDouble(m_sProj.AffineParamA);
                WriteDouble(m_sProj.AffineParamB);
                WriteDouble(m_sProj.AffineParamC);
                WriteDouble(m_sProj.AffineParamD);
                WriteDouble(m_sProj.AffineParamE);
                WriteDouble(m_sProj.AffineParamF);
                WriteZeros(456);
            }
            // The caller receives the status of the inherited commit, which runs only after every
            // field above is in the buffer.
            int nStatus = 0;
            if (nStatus == 0)
                nStatus = base.CommitToFile();

            return nStatus;
        }

        /**********************************************************************
         *                     TABMAPHeaderBlock::InitBlockFromData()
         *
         * Fill this block object with data passed to us:
         *  - pabyBuf:      data buffer to use for block contents
         *
         * If bMakeCopy==TRUE then pabyBuf is first copied into a new buffer,
         * otherwise the TABRawBinBlock object will reference and use the buffer
         * that was passed in.
         *
         * nBlockSize is the size of pabyBuf.
         *
         * Returns 0 on success, -1 on error.
         *
         * Currently supports reading older version 100 and 200 headers as well 
         * as the new header introduced in version 500.  Some features (such as
         * coordinate origin quadrant, reflected X axis, and affine parameters)
         * may not be entirely functional.
         **********************************************************************/
        public override int InitBlockFromData(byte[] pabyBuf, int nBlockSize,
        int nSizeUsed, bool bMakeCopy,
        FileStream fsSrc, int nOffset)
        {
            int i;

            // The base call sets up the buffer, and its failure is returned unchanged before any
            // header field is touched.
            int nStatus = base.InitBlockFromData(pabyBuf, nBlockSize, nSizeUsed,
                    bMakeCopy, fsSrc, nOffset);
            if (nStatus != 0)
                return nStatus;

            GotoByteInBlock(256);
            int nMagicCookie = ReadInt32();
            if (nMagicCookie != HDR_MAGIC_COOKIE)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_FileIO,
                         "ReadFromFile(): Invalid Magic Cookie: got {0} expected {1}",
                         nMagicCookie, HDR_MAGIC_COOKIE);
                // Dropping the buffer here makes the conversion, object-table and projection
                // methods return their error values instead of reading a block with a bad cookie.
                m_pabyBuf = null;
                return -1;
            }

            GotoByteInBlock(260);

            m_nMAPVersionNumber = ReadInt16();
            // The block size now comes from the file and overwrites the earlier value; if it
            // differs from the header size, CommitToFile will refuse to write.
            m_nBlockSize = ReadInt16();
            m_dCoordsys2DistUnits = ReadDouble();
            m_nXMin = ReadInt32();
            m_nYMin = ReadInt32();
            m_nXMax = ReadInt32();
            m_nYMax = ReadInt32();

            // Seeking skips the 16 reserved bytes before 304, just as the seek to 350 skips 14,
            // instead of reading them.
            GotoByteInBlock(304);
            m_nFirstIndexBlock = ReadInt32();
            m_nFirstGarbageBlock = ReadInt32();
            m_nFirstToolBlock = ReadInt32();
            m_numPointObjects = ReadInt32();
            m_numLineObjects = ReadInt32();
            m_numRegionObjects = ReadInt32();
            m_numTextObjects = ReadInt32();
            m_nMaxCoordBufSize = ReadInt32();

            GotoByteInBlock(350);
            m_nDistUnitsCode = ReadByte();
            m_nMaxSpIndexDepth = ReadByte();
            m_nCoordPrecision = ReadByte();
            m_nCoordOriginQuadrant = ReadByte();
            m_nReflectXAxisCoord = ReadByte();
            m_nMaxObjLenArrayId = ReadByte();
            m_numPenDefs = ReadByte();
            m_numBrushDefs = ReadByte();
            m_numSymbolDefs = ReadByte();
            m_numFontDefs = ReadByte();
            m_numMapToolBlocks = ReadInt16();

            // Older versions still have these two bytes, but their value is not used as the datum
            // id, so they are read only to keep the position and the id is set to 0.
            if (m_nMAPVersionNumber >= HDR_VERSION_NUMBER)
                m_sProj.DatumId = ReadInt16();
            else
            {
                ReadInt16();
                m_sProj.DatumId = 0;
            }
            // This skips the reserved byte at 364, so the three ids are read from 365 to 367.
            ReadByte();
            m_sProj.ProjId = ReadByte();
            m_sProj.EllipsoidId = ReadByte();
            m_sProj.UnitsId = ReadByte();

            m_XScale = ReadDouble();
            m_YScale = ReadDouble();


            m_XDispl = ReadDouble();
            m_YDispl = ReadDouble();
            // For version 100 and below, the stored scale and displacement are still read to
            // advance the position and then replaced: a precision of 3 gives a scale of 10^3 =
            // 1000 on both axes, with no displacement.
            if (m_nMAPVersionNumber <= 100)
            {
                /* Version 100 did not have the CoordPrecision set in the header */
                m_YScale = m_XScale = SysMath.Pow(10, m_nCoordPrecision);
                m_YDispl = m_XDispl = 0.0;
            }

            for (i = 0; i < 6; i++)
                m_sProj.ProjParams[i] = ReadDouble();
            m_sProj.DatumShiftX = ReadDouble();
            m_sProj.DatumShiftY = ReadDouble();
            m_sProj.DatumShiftZ = ReadDouble();
            for (i = 0; i < 5; i++)
            {
                m_sProj.DatumParams[i] = ReadDouble();
                // Each value is read before it is zeroed, so the position still moves 8 bytes per
                // parameter and reaches the affine marker at 512.
                if (m_nMAPVersionNumber <= 200) /* zero these if reading an old version */
                    m_sProj.DatumParams[i] = 0;
            }

            // The flag is reset first, so reusing the object for a block without an affine section
            // does not keep a flag set from an earlier block.
            m_sProj.AffineFlag = 0;
            // The affine section is read only when the version is at least the current one and
            // more than the header size of the buffer is in use.
            if (m_nMAPVersionNumber >= HDR_VERSION_NUMBER && m_nSizeUsed > HDR_DATA_BLOCK_SIZE)
            {
                int nVal = ReadByte();
                // A nonzero marker byte means the affine flag is set and the parameters follow.
                if (nVal != 0)
                {
                    m_sProj.AffineFlag = 1;
                    m_sProj.AffineUnits = ReadByte();

                    // This jumps over the six padding bytes at 514 to 519 that CommitToFile
                    // writes.
                    GotoByteInBlock(520);
                    m_sProj.AffineParamA = ReadDouble();
                    m_sProj.AffineParamB = ReadDouble();
                    m_sProj.AffineParamC = ReadDouble();
                    m_sProj.AffineParamD = ReadDouble();
                    m_sProj.AffineParamE = ReadDouble();
                    m_sProj.AffineParamF = ReadDouble();
                }
            }
            return 0;
        }

        /**********************************************************************
         *                     TABMAPHeaderBlock::InitNewBlock()
         *
         * Initialize a new block that was just created.
         *
         * This method will mostly be useful when creating new files.
         *
         * Returns 0 on success, -1 on error.
         **********************************************************************/
        public override int InitNewBlock(FileStream fsSrc, int nBlockSize,
                                       int nFileOffset)
        {
            // If the base block cannot be set up, the method fails before touching any field.
            if (base.InitNewBlock(fsSrc, nBlockSize, nFileOffset) != 0)
                return -1;

            /* File version and size */
            m_nMAPVersionNumber = HDR_VERSION_NUMBER;
            m_nBlockSize = HDR_DATA_BLOCK_SIZE;

            /* Coordinates setup info */
            m_dCoordsys2DistUnits = 1.0;
            m_nXMin = m_nYMin = -1000000000;
            m_nXMax = m_nYMax = 1000000000;

            /* Pointers to other known blocks */
            m_nFirstIndexBlock = 0;
            m_nFirstGarbageBlock = 0;
            m_nFirstToolBlock = 0;

            /* Some summary info on the file's contents */
            m_numPointObjects = m_numLineObjects = m_numRegionObjects =
                m_numTextObjects = 0;
            m_nMaxCoordBufSize = 0;

            /* Misc defaults */
            m_nDistUnitsCode = (byte)TABUnits.TABU_METER;
            m_nMaxSpIndexDepth = 0;
            m_nCoordPrecision = 3;
            m_nCoordOriginQuadrant = (byte)TABQuadrant.TABQ_NE;
            m_nReflectXAxisCoord = (byte)TABReflection.TABD_AUTO;

            m_nMaxObjLenArrayId = 72;

            /* Map file Appearance params */
            m_numPenDefs = m_numBrushDefs = m_numSymbolDefs = m_numFontDefs = 0;
            m_numMapToolBlocks = 0;

            /* Coordsys setup */
            m_sProj.ProjId = 0;
            m_sProj.EllipsoidId = 0;
            m_sProj.UnitsId = (byte)TABUnits.TABU_METER;
            // Unlike the constructor, this also resets the datum id.
            m_sProj.DatumId = 0;

            m_XScale = m_YScale = 1000.0;
            m_XDispl = m_YDispl = 0.0;

            for (int i = 0; i < 6; i++)
                m_sProj.ProjParams[i] = 0.0;
            m_sProj.DatumShiftX = 0.0;
            m_sProj.DatumShiftY = 0.0;
            m_sProj.DatumShiftZ = 0.0;
            for (int i = 0; i < 5; i++)
                m_sProj.DatumParams[i] = 0.0;

            // Only the flag is cleared and the affine parameters keep their old values, but
            // CommitToFile writes them only when the flag is set.
            m_sProj.AffineFlag = 0;

            // A read-only block gets no object length table; otherwise the 73 bytes go to offset
            // 0, as in CommitToFile.
            if (m_eAccess != TABAccess.TABRead)
            {
                GotoByteInBlock(0);
                WriteBytes(73, gabyObjLenArray);
            }

            // The method reports failure whenever the last recorded error number is nonzero at
            // this point, even though every field above has been set.
            if (CPLErrorClass.CPLGetLastErrorNo() != 0)
                return -1;

            return 0;
        }

        /**********************************************************************
         *                     TABMAPHeaderBlock::GetBlockClass()
         *
         * For internal use.  To allow auto-instanciation of TABRawBinBlock's
         * the TABBinBlockManager needs to know the size and type of objects
         * to create... The functions GetSize() and GetBlockClass() are used
         * to get that info.
         *
         * Note: this function should never be called since the Header block is
         *       the first one to will be read...
         **********************************************************************/
        public override int GetBlockClass()
        {
            // The constant 0 is returned whatever the block holds.
            return 0;
        }

        /**********************************************************************
         *                     TABMAPHeaderBlock::Int2Coordsys()
         *
         * Convert coordinates from internal int to external coordsys doubles.
         **********************************************************************/
        public int Int2Coordsys(int nX, int nY, ref double dX, ref double dY)
        {
            // A block without a buffer returns -1 and leaves dX and dY untouched.
            if (m_pabyBuf == null)
                return -1;

            // For the NW, SW and unset quadrants, X is mirrored: the displacement is added and the
            // sign flipped, the exact inverse of Coordsys2Int. With scale 1000, displacement 0 and
            // nX 1234, this gives -1.234, against 1.234 in NE or SE.
            if (m_nCoordOriginQuadrant == (byte)TABQuadrant.TABQ_NW ||
                m_nCoordOriginQuadrant == (byte)TABQuadrant.TABQ_SW ||
                m_nCoordOriginQuadrant == (byte)TABQuadrant.TABQ_UNSET)
                dX = -1.0 * (nX + m_XDispl) / m_XScale;
            else
                dX = (nX - m_XDispl) / m_XScale;

            // Y is mirrored for SW, SE and unset, so an unset quadrant flips both axes.
            if (m_nCoordOriginQuadrant == (byte)TABQuadrant.TABQ_SW ||
                m_nCoordOriginQuadrant == (byte)TABQuadrant.TABQ_SE ||
                m_nCoordOriginQuadrant == (byte)TABQuadrant.TABQ_UNSET)
                dY = -1.0 * (nY + m_YDispl) / m_YScale;
            else
                dY = (nY - m_YDispl) / m_YScale;

            return 0;
        }

        /**********************************************************************
         *                     TABMAPHeaderBlock::Coordsys2Int()
         *
         * Convert coordinates from external coordsys doubles to internal int.
         *
         * Returns 0 on success, -1 on error.
         **********************************************************************/
        public int Coordsys2Int(double dX, double dY, ref Int32 nX, ref Int32 nY,
                              bool bIgnoreOverflow)
        {
            double dNewX, dNewY;
            bool bOverflow = false;

            if (m_pabyBuf == null)
                return -1;

            // In the NE quadrant, with scale 1000 and displacement 0, dX 1.2345 gives 1234.5
            // before rounding.
            if (m_nCoordOriginQuadrant == (byte)TABQuadrant.TABQ_NW ||
                m_nCoordOriginQuadrant == (byte)TABQuadrant.TABQ_SW ||
                m_nCoordOriginQuadrant == (byte)TABQuadrant.TABQ_UNSET)
                dNewX = (-1.0 * dX * m_XScale - m_XDispl);
            else
                dNewX = (dX * m_XScale + m_XDispl);

            if (m_nCoordOriginQuadrant == (byte)TABQuadrant.TABQ_SW ||
                m_nCoordOriginQuadrant == (byte)TABQuadrant.TABQ_SE ||
                m_nCoordOriginQuadrant == (byte)TABQuadrant.TABQ_UNSET)
                dNewY = (-1.0 * dY * m_YScale - m_YDispl);
            else
                dNewY = (dY * m_YScale + m_YDispl);

            // Results are clamped to ±1,000,000,000: dX 2,000,000 at scale 1000 gives
            // 2,000,000,000, which is cut to 1,000,000,000 and marked as overflow.
            if (dNewX < -1000000000.0)
            {
                dNewX = -1000000000.0;
                bOverflow = true;
            }
            if (dNewX > 1000000000.0)
            {
                dNewX = 1000000000.0;
                bOverflow = true;
            }
            if (dNewY < -1000000000.0)
            {
                dNewY = -1000000000.0;
                bOverflow = true;
            }
            if (dNewY > 1000000000.0)
            {
                dNewY = 1000000000.0;
                bOverflow = true;
            }


            // After clamping, every value lies within ±1,000,000,000.5, so each cast fits in an
            // Int32.
            unchecked
            {
                // Because the cast truncates toward zero, adding or subtracting 0.5 rounds halves
                // away from zero: 1234.5 becomes 1235 and -1234.5 becomes -1235.
                if (dNewX >= 0.0)
                {
                    nX = (Int32)(dNewX + 0.5);
                }
                else
                {
                    nX = (Int32)(dNewX - 0.5);
                }
                if (dNewY >= 0.0)
                {
                    nY = (Int32)(dNewY + 0.5);
                }
                else
                {
                    nY = (Int32)(dNewY - 0.5);
                }
            }

            // The clamped integers are returned either way with a result of 0; an overflow is only
            // recorded in m_bIntBoundsOverflow, and only when the caller did not ask to ignore it.
            if (bOverflow && !bIgnoreOverflow)
            {
                m_bIntBoundsOverflow = true;
            }
            return 0;
        }

        /**********************************************************************
         *                     TABMAPHeaderBlock::Int2CoordsysDist()
         *
         * Convert distances from internal int to external coordsys doubles.
         **********************************************************************/
        public int Int2CoordsysDist(int nX, int nY, ref double dX, ref double dY)
        {
            if (m_pabyBuf == null)
                return -1;

            // Distances use only the scale, with no displacement and no quadrant sign, so 500
            // units at scale 1000 gives 0.5 whatever the origin.
            dX = nX / m_XScale;
            dY = nY / m_YScale;

            return 0;
        }

        /**********************************************************************
         *                     TABMAPHeaderBlock::Coordsys2IntDist()
         *
         * Convert distances from external coordsys doubles to internal int.
         *
         * Returns 0 on success, -1 on error.
         **********************************************************************/
        public int Coordsys2IntDist(double dX, double dY, ref int nX, ref int nY)
        {
            if (m_pabyBuf == null)
                return -1;

            // The cast truncates toward zero, with no rounding or clamping: 0.0019 at scale 1000
            // gives 1.9, which becomes 1.
            nX = (int)(dX * m_XScale);
            nY = (int)(dY * m_YScale);

            return 0;
        }

        /**********************************************************************
          *                     TABMAPHeaderBlock::SetCoordsysBounds()
         *
         * Work the coordsys translation values from map file header with 
         * values for Xmin/max and Ymin/max values in the header.
         *
         * Returns 0 on success, -1 on error.
         **********************************************************************/
        public int SetCoordsysBounds(double dXMin, double dYMin,
                                         double dXMax, double dYMax)
        {
            // A range of zero width would divide by zero below, so it is widened by one on each
            // side: 5 to 5 becomes 4 to 6.
            if (dXMax == dXMin)
            {
                dXMin--;
                dXMax++;
            }
            if (dYMax == dYMin)
            {
                dYMin--;
                dYMax++;
            }

            // The scale spreads the range over 2,000,000,000 integer units, so X from 0 to 100
            // gives 20,000,000 per coordsys unit.
            m_XScale = 2000000000.0 / (dXMax - dXMin);
            m_YScale = 2000000000.0 / (dYMax - dYMin);

            // The displacement moves the centre of the range to integer 0. In that example it is
            // -20,000,000 * 50 = -1,000,000,000, so in the NE quadrant Coordsys2Int sends 0 to
            // -1,000,000,000 and 100 to 1,000,000,000.
            m_XDispl = -1.0 * m_XScale * (dXMax + dXMin) / 2.0;
            m_YDispl = -1.0 * m_YScale * (dYMax + dYMin) / 2.0;

            // The integer bounds are reset to the full range that this mapping fills.
            m_nXMin = -1000000000;
            m_nYMin = -1000000000;
            m_nXMax = 1000000000;
            m_nYMax = 1000000000;

            return 0;
        }

        /**********************************************************************
         *                     TABFile::GetMapObjectSize()
         *
         * Return the size in byte of the map object at address nObjId, or
         * -1 on error.
         **********************************************************************/
        public int GetMapObjectSize(Int32 nObjType)
        {
            if (m_pabyBuf == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_AssertionFailed, "Block has not been initialized yet!");
                return -1;
            }

            // Object types index the first 256 bytes of the buffer, one byte per type.
            if (nObjType < 0 || nObjType > 255)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_IllegalArg, "Invalid object type {0}", nObjType);
                return -1;
            }

            // The low seven bits hold the size, and the high bit belongs to
            // MapObjectUsesCoordBlock: a byte of 0x8C means a size of 12 with a separate coord
            // block.
            return m_pabyBuf[(ushort)nObjType] & 0x7f;
        }

        /**********************************************************************
         *                     TABMAPHeaderBlock::MapObjectUsesCoordBlock()
         *
         * Returns TRUE if map object's coordinate data is actually stored in
         * a separate coord block, or FALSE if coord data immediately follows
         * the map object in the object block.
         **********************************************************************/
        public bool MapObjectUsesCoordBlock(Int32 nObjType)
        {
            // An uninitialized block or a type outside 0 to 255 returns false after raising an
            // error, so false alone does not tell an error apart from a type without a coord
            // block.
            if (m_pabyBuf == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_AssertionFailed,
                         "Block has not been initialized yet!");
                return false;
            }

            if (nObjType < 0 || nObjType > 255)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_IllegalArg,
                         "Invalid object type {0}", nObjType);
                return false;
            }

            int useCoordBlock;

            // This tests the high bit of the same table byte whose low seven bits GetMapObjectSize
            // returns.
            if ((m_pabyBuf[nObjType] & 0x80) == 0)
                useCoordBlock = 0;
            else
                useCoordBlock = 1;

            bool retvatl = useCoordBlock == 1;
            return retvatl;
        }

        /**********************************************************************
         *                     TABMAPHeaderBlock::GetProjInfo()
         *
         * Get projection info stored in this file object.
         *
         * Returns 0 on success, -1 on error.
         **********************************************************************/
        public int GetProjInfo(TABProjInfo psProjInfo)
        {
            if (m_pabyBuf == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_AssertionFailed,
                         "Block has not been initialized yet!");
                return -1;
            }

            // A null argument is accepted, and the call still returns 0 without copying anything.
            if (psProjInfo != null)
            {
                // ProjParams and DatumParams are handed over as references, not copied element by
                // element, so later changes to their elements through either object are seen by
                // both.
                psProjInfo.ProjParams = m_sProj.ProjParams;

                psProjInfo.DatumShiftX = m_sProj.DatumShiftX;
                psProjInfo.DatumShiftY = m_sProj.DatumShiftY;
                psProjInfo.DatumShiftZ = m_sProj.DatumShiftZ;
                psProjInfo.DatumParams = m_sProj.DatumParams;

                psProjInfo.AffineFlag = m_sProj.AffineFlag;
                psProjInfo.AffineUnits = m_sProj.AffineUnits;
                psProjInfo.AffineParamA = m_sProj.AffineParamA;
                psProjInfo.AffineParamB = m_sProj.AffineParamB;
                psProjInfo.AffineParamC = m_sProj.AffineParamC;
                psProjInfo.AffineParamD = m_sProj.AffineParamD;
                psProjInfo.AffineParamE = m_sProj.AffineParamE;
                psProjInfo.AffineParamF = m_sProj.AffineParamF;

                psProjInfo.DatumId = m_sProj.DatumId;
                psProjInfo.EllipsoidId = m_sProj.EllipsoidId;
                psProjInfo.ProjId = m_sProj.ProjId;
                psProjInfo.UnitsId = m_sProj.UnitsId;
            }
            return 0;
        }

        /**********************************************************************
         *                     TABMAPHeaderBlock::SetProjInfo()
         *
         * Store projection info in file object.
         *
         * Returns 0 on success, -1 on error.
         **********************************************************************/
        public int SetProjInfo(TABProjInfo psProjInfo)
        {
            if (m_pabyBuf == null)
            {
                CPLErrorClass.CPLError(CPLErrEnum.CE_Failure, CPLError.CPLE_AssertionFailed,
                         "Block has not been initialized yet!");
                return -1;
            }

            // The caller's object is kept by reference, so later changes to it show up in what
            // CommitToFile writes; a null argument leaves the current info in place and still
            // returns 0.
            if (psProjInfo != null)
                m_sProj = psProjInfo;

            return 0;
        }
    }
}
