using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Writes a sub-file's TRE temp file: the header (north, east, south and west boundaries in
    /// 24-bit units, the accuracy and the subdivision count, 19 bytes), then the subdivision table
    /// that LorroTroTREBody reads, padded to 512-byte blocks.
    /// </summary>
    internal class LorroTroTREWriter
    {
        private ExpandBinaryWriter treWriter;
        private MemoryStream tempSubdivisions;
        private ExpandBinaryWriter subdivisionWriter;

        public LorroTroTREWriter(string output)
        {
            FileStream treFile = new FileStream(output, FileMode.Create);
            treWriter = new ExpandBinaryWriter(treFile);
            tempSubdivisions = new MemoryStream();
            subdivisionWriter = new ExpandBinaryWriter(tempSubdivisions);
        }

        public void WriteHeader(ShifterTREHeader treHeader, int subdivisionCount, byte accuracy)
        {
            treWriter.Write(treHeader.NorthBoundary);
            treWriter.Write(treHeader.EastBoundary);
            treWriter.Write(treHeader.SouthBoundary);
            treWriter.Write(treHeader.WestBoundary);
            treWriter.Write(accuracy);
            treWriter.Write((ushort)subdivisionCount);
        }

        /// <summary>
        /// Copies the shifter's current values, so one shifter can be reused for every subdivision.
        /// The records wait in memory until EndSub.
        /// </summary>
        public void WriteSubdivision(ShifterTRESubdivision subdivision)
        {
            subdivisionWriter.Write(subdivision.FeatureDataOffset);
            subdivisionWriter.Write(subdivision.ObjectType);
            subdivisionWriter.Write(subdivision.LongitudeCenter);
            subdivisionWriter.Write(subdivision.LatitudeCenter);
            subdivisionWriter.Write(subdivision.Width);
            subdivisionWriter.Write(subdivision.Height);
        }

        /// <summary>
        /// Ends the subdivision table: the buffered records follow the header.
        /// </summary>
        public void EndSub()
        {
            subdivisionWriter.Flush();
            tempSubdivisions.WriteTo(treWriter.BaseStream);
            subdivisionWriter.Close();
        }

        public void Close()
        {
            treWriter.Flush();
        }

        /// <summary>
        /// Pads the file to whole 512-byte blocks and closes it.
        /// </summary>
        public void AddLastBytes()
        {
            treWriter.BaseStream.Seek(0, SeekOrigin.End);
            int restLength = (int)(512 - treWriter.BaseStream.Length % 512);
            if (restLength != 512)
            {
                treWriter.WriteBytes(0, restLength);
            }
            treWriter.Close();
        }
    }
}
