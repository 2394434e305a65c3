using System;
using System.IO;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The 100-byte header that starts both the .shp and the .shx file: the file code 9994 and
    /// the file length in 16-bit words (big-endian), then the version 1000, the shape type and
    /// the X, Y, Z and M ranges (little-endian).
    /// </summary>
    [Serializable]
    internal class ShapeFileHeader
    {
        internal const int HeaderLength = 100;
        private const int fileCode = 9994;
        private const int version = 1000;

        public ShapeFileHeader()
        {
            BoundingBox = new ShapeFileBoundingBox();
        }

        public ShapeFileType ShapeFileType { get; set; }

        public ShapeFileBoundingBox BoundingBox { get; set; }

        public double MinZ { get; set; }

        public double MaxZ { get; set; }

        public double MinM { get; set; }

        public double MaxM { get; set; }

        /// <summary>
        /// Reads the header at the start of the stream; a stream that is not a shape file throws.
        /// </summary>
        public void Read(Stream stream)
        {
            byte[] bytes = new byte[HeaderLength];
            stream.Seek(0, SeekOrigin.Begin);
            if (stream.Read(bytes, 0, HeaderLength) != HeaderLength || ShapeFileRecordReader.ReadBigEndianInt32(bytes, 0) != fileCode)
            {
                throw new FileLoadException(ExceptionDescription.FileFormatIsWrong);
            }

            ShapeFileType = (ShapeFileType)BitConverter.ToInt32(bytes, 32);
            BoundingBox = new ShapeFileBoundingBox
            {
                MinX = BitConverter.ToDouble(bytes, 36),
                MinY = BitConverter.ToDouble(bytes, 44),
                MaxX = BitConverter.ToDouble(bytes, 52),
                MaxY = BitConverter.ToDouble(bytes, 60)
            };
            MinZ = BitConverter.ToDouble(bytes, 68);
            MaxZ = BitConverter.ToDouble(bytes, 76);
            MinM = BitConverter.ToDouble(bytes, 84);
            MaxM = BitConverter.ToDouble(bytes, 92);
        }

        /// <summary>
        /// Writes the header at the start of the stream, with the stream's length as file length.
        /// </summary>
        public void Write(Stream stream)
        {
            long fileLength = Math.Max(stream.Length, HeaderLength);
            using (MemoryStream memory = new MemoryStream(HeaderLength))
            using (BinaryWriter writer = new BinaryWriter(memory))
            {
                ShapeFileRecordWriter.WriteBigEndian(writer, fileCode);
                for (int i = 0; i < 5; i++)
                {
                    writer.Write(0);
                }
                ShapeFileRecordWriter.WriteBigEndian(writer, (int)(fileLength / 2));
                writer.Write(version);
                writer.Write((int)ShapeFileType);
                writer.Write(BoundingBox.MinX);
                writer.Write(BoundingBox.MinY);
                writer.Write(BoundingBox.MaxX);
                writer.Write(BoundingBox.MaxY);
                writer.Write(MinZ);
                writer.Write(MaxZ);
                writer.Write(MinM);
                writer.Write(MaxM);
                writer.Flush();

                stream.Seek(0, SeekOrigin.Begin);
                stream.Write(memory.ToArray(), 0, HeaderLength);
            }
        }
    }
}
