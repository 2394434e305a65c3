/*
 * Builds a binary region file. It starts with a header length and a placeholder for the total data
 * length, followed by subdivision records. Each subdivision is buffered in memory between
 * StartOneSubdivision and EndOneSubdivision and then copied to the file, recording its offset and
 * a type code. The expected order is: constructor, WriteHeader, then Start, writes and End for
 * each subdivision, then Close to patch the length, and finally AddLastBytes, which pads and
 * closes the file.
 */
using System.IO;
using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    internal class LorroTroRGNWriter
    {
        ExpandBinaryWriter rgnWriter;
        ExpandBinaryWriter SubdivisionWriter;
        /// <summary>
        /// File position of the length placeholder, which Close later overwrites.
        /// </summary>
        uint dataLengthOffset;
        /// <summary>
        /// Running byte count of all finished subdivisions, excluding the header.
        /// </summary>
        int dataLength;
        int headerLength;

        public List<int> RGNOffsets { get; private set; }
        public List<byte> ObjType { get; private set; }

        public LorroTroRGNWriter(string output)
        {
            FileStream rgnFile = new FileStream(output, FileMode.Create);
            rgnWriter = new ExpandBinaryWriter(rgnFile);
            RGNOffsets = new List<int>();
            ObjType = new List<byte>();
        }

        public void WriteHeader()
        {
            headerLength = 8;
            rgnWriter.Write(headerLength);
            dataLengthOffset = (uint)rgnWriter.BaseStream.Position;
            rgnWriter.Write((int)0);
            // Offsets recorded before this call are discarded, but ObjType is not reset.
            RGNOffsets = new List<int>();
            dataLength = 0;
        }

        MemoryStream tempSubdivision;
        public void StartOneSubdivision()
        {
            try
            {
                tempSubdivision = new MemoryStream();
                SubdivisionWriter = new ExpandBinaryWriter(tempSubdivision);
            }
            catch
            {
                throw new System.SystemException("Create data Obj File Failed");
            }
            hasPoint = false;
            hasPolyline = false;
            hasPolygon = false;
            // Each offset is the total size of the earlier subdivisions, measured from the end of
            // the header; after subdivisions of 40 and 24 bytes, the third is recorded at 64.
            RGNOffsets.Add(dataLength);
        }

        bool hasPolyline;
        bool hasPolygon;
        bool hasPoint;

        public void WritePoint(ShifterRGNPoint rgnPoint)
        {
            hasPoint = true;
            SubdivisionWriter.Write(rgnPoint.LabelOffset);
            SubdivisionWriter.Write(rgnPoint.LongitudeDelta);
            SubdivisionWriter.Write(rgnPoint.LatitutdeDelta);
        }

        public void WritePolyline(ShifterRGNPolyLine rgnLine)
        {
            hasPolyline = true;
            SubdivisionWriter.Write(rgnLine.PolyLineInfo);
            SubdivisionWriter.Write(rgnLine.LabelOffset);
            SubdivisionWriter.Write(rgnLine.LongitudeDelta);
            SubdivisionWriter.Write(rgnLine.LatitutdeDelta);
            // When bit 0x80 of the info byte is clear, the length is truncated to one byte;
            // otherwise it is written at the width of its own type.
            if ((rgnLine.PolyLineInfo & 0x80) == 0)
            {
                SubdivisionWriter.Write((byte)(rgnLine.BitStreamLen));
            }
            else
            {
                SubdivisionWriter.Write(rgnLine.BitStreamLen);
            }
            SubdivisionWriter.Write(rgnLine.BitStreamInfo);
            SubdivisionWriter.Write(rgnLine.BitStream.ByteList.ToArray());
        }

        public void WritePolyGon(ShifterRGNPolyGon rgnGon)
        {
            hasPolygon = true;
            SubdivisionWriter.Write(rgnGon.PolyGonInfo);
            SubdivisionWriter.Write(rgnGon.LabelOffset);
            SubdivisionWriter.Write(rgnGon.LongitudeDelta);
            SubdivisionWriter.Write(rgnGon.LatitutdeDelta);
            if ((rgnGon.PolyGonInfo & 0x80) == 0)
            {
                SubdivisionWriter.Write((byte)(rgnGon.BitStreamLen));
            }
            else
            {
                SubdivisionWriter.Write(rgnGon.BitStreamLen);
            }
            SubdivisionWriter.Write(rgnGon.BitStreamInfo);
            for (int i = 0; i < rgnGon.BitStream.ByteList.Count; i++)
            {
                SubdivisionWriter.Write(rgnGon.BitStream.ByteList[i]);
            }
        }

        public void EndOneSubdivision()
        {
            // Points take precedence over polylines, and polylines over polygons, so a subdivision
            // holding points and polygons gets 1; an empty one gets 0.
            byte objTypeNow = 0;
            if (hasPoint)
            {
                objTypeNow = 1;
            }
            else if (hasPolyline)
            {
                objTypeNow = 2;
            }
            else if (hasPolygon)
            {
                objTypeNow = 3;
            }
            ObjType.Add(objTypeNow);
            // Position is a long, so this sum is computed in long arithmetic and cannot wrap
            // before the comparison.
            if (dataLength + SubdivisionWriter.BaseStream.Position > int.MaxValue)
            {
                throw new System.Exception("All subdivisions are larger than 2147483647 bytes!");
            }
            dataLength = dataLength + (int)SubdivisionWriter.BaseStream.Position;

            BinaryReader subdivisionReader;
            try
            {
                subdivisionReader = new BinaryReader(tempSubdivision);
            }
            catch
            {
                throw new System.Exception("Open data Obj File Failed");
            }
            // Seeks backwards by the current position to rewind the buffer to its start before
            // copying.
            tempSubdivision.Seek(-tempSubdivision.Position, SeekOrigin.Current);
            while (subdivisionReader.BaseStream.Position < subdivisionReader.BaseStream.Length)
            {
                rgnWriter.Write(subdivisionReader.ReadByte());
            }
            // Closing the reader also closes the buffer, so the next subdivision needs
            // StartOneSubdivision to create a fresh one.
            subdivisionReader.Close();
        }

        public void Close()
        {
            // Seeks relative to the current position so the write lands on the placeholder at
            // dataLengthOffset.
            rgnWriter.BaseStream.Seek(dataLengthOffset - rgnWriter.BaseStream.Position, System.IO.SeekOrigin.Current);
            rgnWriter.Write((uint)dataLength);
        }

        public void AddLastBytes()
        {
            // Returns to the end of the file after Close moved the position back to the header.
            rgnWriter.BaseStream.Seek(rgnWriter.BaseStream.Length - rgnWriter.BaseStream.Position, System.IO.SeekOrigin.Current);
            // Pads the file to a multiple of 512 bytes: with 1000 data bytes plus the 8-byte
            // header, 1008 % 512 is 496, so 16 zero bytes bring the total to 1024. An exact
            // multiple yields 512, which is skipped.
            int rgnRestLength = 512 - (dataLength + headerLength) % 512;
            if (rgnRestLength != 512)
            {
                rgnWriter.WriteBytes(0, rgnRestLength);
            }
            rgnWriter.Close();
        }
    }

    internal class ExpandBinaryWriter : BinaryWriter
    {
        public ExpandBinaryWriter(Stream output)
            : base(output)
        {

        }

        /// <summary>
        /// Writes Value length times; a length of zero writes nothing.
        /// </summary>
        public void WriteBytes(byte Value, int length)
        {
            if (length < 0)
            {
                throw new System.Exception("length must be larger than 0!");
            }
            for (int i = 0; i < length; i++)
            {
                base.Write(Value);
            }
        }
    }
}
