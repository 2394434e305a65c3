/*
 * Reads the region records of a map file through one shared BinaryReader and either turns them
 * into WKB features with attribute values from a label body, or writes the same records back
 * encrypted or decrypted through a BinaryWriter. Both paths start from a 1-based subdivision
 * index: they look up its define in the TRE body, make its start and end offsets absolute with the
 * RGN header, seek the reader there and read records until the next subdivision's data or the end
 * of the RGN data. Parsing fills one shape list per subdivision. DecodeLBL then pairs each chosen
 * shape with its label fields and turns its delta-coded coordinates into WKB scaled by degree.
 * Every path moves the same reader, so calls on one instance have to run one at a time.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Holds the reader and the TRE, RGN header and label parts needed to find and read one file's
    /// region records; all coordinate output is scaled by one factor set at construction.
    /// </summary>
    internal class LorroTroRGNBody
    {
        /// <summary>
        /// The only cursor over the region stream: each parse or encrypt pass seeks it to an
        /// absolute offset and then advances it one record at a time, so its position decides where
        /// every record loop stops.
        /// </summary>
        private BinaryReader reader;
        /// <summary>
        /// Supplies the subdivision defines (data offsets, center, size, shape type, shift bits),
        /// indexed by the 1-based subdivision number minus one.
        /// </summary>
        private LorroTroTREBody treBody;
        /// <summary>
        /// RGNOffset plus DataOffset is the absolute start of region data, and adding DataLength
        /// gives its end, which bounds every record loop.
        /// </summary>
        private LorroTroRGNHeader rgnHeader;
        /// <summary>
        /// Can be null; both DecodeLBL overloads then return an empty list, with no geometry
        /// either.
        /// </summary>
        private LorroTroLabelBody lblBody;
        /// <summary>
        /// Factor applied to every integer coordinate when WKB is written.
        /// </summary>
        private double degree;

        /// <summary>
        /// The reader wraps the given stream, which must be seekable because parsing and encryption
        /// both seek to absolute offsets.
        /// </summary>
        public LorroTroRGNBody(Stream stream, LorroTroTREBody trebody, LorroTroRGNHeader header, LorroTroLabelBody lblBody, double extentWidthLimitation)
        {
            treBody = trebody;
            rgnHeader = header;
            this.lblBody = lblBody;
            reader = new BinaryReader(stream);
            // extentWidthLimitation divided by 2^24; for 360 this gives about 0.000021457672 per
            // unit, so a coordinate of 4194304 is written as 90.
            degree = extentWidthLimitation / 16777216.0;
        }

        /// <summary>
        /// Builds features for the shapes named by ids of the form part-part-index, using the third
        /// '-' part as the position in this subdivision's shape list. Ids with another part count,
        /// a non-numeric index or an index outside the list are skipped. Every id is tried against
        /// each non-null list, so duplicate ids give duplicate features. Feature ids are the bare
        /// shape position; the public caller adds the subdivision prefix.
        /// </summary>
        private List<Feature> DecodeLBL(LorroTroSubdivision subdivision, IEnumerable<string> recordIndexes, Dictionary<string, int> returningColumns, TinyGeoFileEncryptor encryptor)
        {
            List<Feature> features = new List<Feature>();
            if (lblBody == null)
            {
                return features;
            }

            // ParseSubdivision creates only the list that matches the subdivision's shape type, so
            // for a parsed subdivision one of these three blocks does the work.
            if (subdivision.Points != null)
            {
                foreach (var item in recordIndexes)
                {
                    string bigindex = item;
                    int index = 0;
                    string[] indexes = bigindex.Split('-');
                    if (indexes.Length == 3 && int.TryParse(indexes[2], out index) && index >= 0 && index < subdivision.Points.Count)
                    {
                        List<string> columnValues = new List<string>();
                        // Labels are decoded only when columns are requested, and the text is also
                        // kept on the shape. Fields are split on '|' and the part after the last
                        // separator is dropped, so "A|B|" gives ["A","B"].
                        if (returningColumns.Count != 0)
                        {
                            subdivision.Points[index].Text = DecodeDataInLBL(subdivision.Points[index].LabelOffset, encryptor);
                            columnValues = new List<string>(subdivision.Points[index].Text.Split('|'));
                            columnValues.RemoveAt(columnValues.Count - 1);
                        }

                        Dictionary<string, string> columnNameValues = new Dictionary<string, string>();
                        // Each requested name maps to a position in the split fields; a position
                        // at or past the field count makes the list indexer throw
                        // ArgumentOutOfRangeException.
                        foreach (var tempKey in returningColumns.Keys)
                        {
                            string key = tempKey;
                            columnNameValues.Add(key, columnValues[returningColumns[key]]);
                        }
                        // Centers were copied from the subdivision define in ParseSubdivision;
                        // every stored delta is relative to them.
                        int longitudeCenter = subdivision.LongitudeCenter;
                        int latitudeCenter = subdivision.LatitudeCenter;
                        // A point shape holds a single point, and its delta is added straight to
                        // the center.
                        byte[] wkb = GetPointShapeWKB(subdivision.Points[index].Points[0], longitudeCenter, latitudeCenter);
                        Feature feature = new Feature(wkb, index.ToString(), columnNameValues);
                        features.Add(feature);
                    }
                }
            }

            if (subdivision.Polylines != null)
            {
                foreach (var item in recordIndexes)
                {
                    string bigindex = item;
                    int index = 0;
                    string[] indexes = bigindex.Split('-');
                    if (indexes.Length == 3 && int.TryParse(indexes[2], out index) && index >= 0 && index < subdivision.Polylines.Count)
                    {
                        List<string> columnValues = new List<string>();
                        if (returningColumns.Count != 0)
                        {
                            // Same label handling as for points: the text is cached, split on '|',
                            // and the trailing field is removed.
                            subdivision.Polylines[index].Text = DecodeDataInLBL(subdivision.Polylines[index].LabelOffset, encryptor);
                            columnValues = new List<string>(subdivision.Polylines[index].Text.Split('|'));
                            columnValues.RemoveAt(columnValues.Count - 1);
                        }

                        Dictionary<string, string> columnNameValues = new Dictionary<string, string>();
                        foreach (var tempKey in returningColumns.Keys)
                        {
                            string key = tempKey;
                            columnNameValues.Add(key, columnValues[returningColumns[key]]);
                        }
                        int longitudeCenter = subdivision.LongitudeCenter;
                        int latitudeCenter = subdivision.LatitudeCenter;
                        // Polyline points are chained deltas that GetLineShapeWKB adds up starting
                        // from the center.
                        var wkb = GetLineShapeWKB(subdivision.Polylines[index].Points, longitudeCenter, latitudeCenter);
                        Feature feature = new Feature(wkb, index.ToString(), columnNameValues);
                        features.Add(feature);
                    }
                }
            }

            if (subdivision.Polygons != null)
            {
                foreach (var item in recordIndexes)
                {
                    int index = 0;
                    string[] indexes = (item).Split('-');
                    if (indexes.Length == 3 && int.TryParse(indexes[2], out index) && index >= 0 && index < subdivision.Polygons.Count)
                    {
                        List<string> columnValues = new List<string>();
                        if (returningColumns.Count != 0)
                        {
                            subdivision.Polygons[index].Text = DecodeDataInLBL(subdivision.Polygons[index].LabelOffset, encryptor);
                            columnValues = new List<string>(subdivision.Polygons[index].Text.Split('|'));
                            columnValues.RemoveAt(columnValues.Count - 1);
                        }

                        Dictionary<string, string> columnNameValues = new Dictionary<string, string>();
                        foreach (var tempKey in returningColumns.Keys)
                        {
                            string key = tempKey;
                            columnNameValues.Add(key, columnValues[returningColumns[key]]);
                        }

                        int longitudeCenter = subdivision.LongitudeCenter;
                        int latitudeCenter = subdivision.LatitudeCenter;
                        // Polygons with fewer than four stored points are written as LineString
                        // WKB. A single point gets a zero delta appended, so the result is a
                        // two-point line whose two coordinates are equal.
                        if (subdivision.Polygons[index].Points.Count < 4)
                        {
                            if (subdivision.Polygons[index].Points.Count == 1)
                            {
                                subdivision.Polygons[index].Points.Add(new EachPoint(0, 0));
                            }
                            var wkb = GetLineShapeWKB(subdivision.Polygons[index].Points, longitudeCenter, latitudeCenter);
                            Feature feature = new Feature(wkb, index.ToString(), columnNameValues);
                            features.Add(feature);
                        }
                        else
                        {
                            // Four or more points go to GetPolygonShapeWKB, which closes the ring
                            // when the last point does not return to the first.
                            var wkb = GetPolygonShapeWKB(subdivision.Polygons[index].Points, longitudeCenter, latitudeCenter);
                            Feature feature = new Feature(wkb, index.ToString(), columnNameValues);
                            features.Add(feature);
                        }
                    }
                }
            }

            return features;
        }

        /// <summary>
        /// Builds features for every shape in the subdivision, with ids set to each shape's
        /// position in its list. The range test checks the whole subdivision rather than each
        /// shape, so one call returns either every shape or none. Without a label body nothing is
        /// returned.
        /// </summary>
        private List<Feature> DecodeLBL(LorroTroSubdivision subdivision, BoundaryRange range, Dictionary<string, int> returningColumns, TinyGeoFileEncryptor encryptor)
        {
            List<Feature> features = new List<Feature>();

            if (lblBody == null)
            {
                return features;
            }

            if (subdivision.Points != null)
            {
                for (int i = 0; i < subdivision.Points.Count; i++)
                {
                    if (subdivision.IsOutOfRange(range))
                    {
                        continue;
                    }
                    else
                    {
                        List<string> columnValues = new List<string>();
                        if (returningColumns.Count != 0)
                        {
                            // Same label rules as the id-based overload: decoded only when columns
                            // are requested, cached on the shape, trailing field dropped, columns
                            // picked by position.
                            subdivision.Points[i].Text = DecodeDataInLBL(subdivision.Points[i].LabelOffset, encryptor);
                            columnValues = new List<string>(subdivision.Points[i].Text.Split('|'));
                            columnValues.RemoveAt(columnValues.Count - 1);
                        }

                        Dictionary<string, string> columnNameValues = new Dictionary<string, string>();
                        foreach (var tempKey in returningColumns.Keys)
                        {
                            string key = tempKey;
                            columnNameValues.Add(key, columnValues[returningColumns[key]]);
                        }
                        int longitudeCenter = subdivision.LongitudeCenter;
                        int latitudeCenter = subdivision.LatitudeCenter;
                        // A point's single delta is taken from the center; for polylines and
                        // polygons below, the deltas are chained.
                        var wkb = GetPointShapeWKB(subdivision.Points[i].Points[0], longitudeCenter, latitudeCenter);
                        Feature feature = new Feature(wkb, i.ToString(), columnNameValues);
                        features.Add(feature);
                    }
                }
            }

            if (subdivision.Polylines != null)
            {
                for (int i = 0; i < subdivision.Polylines.Count; i++)
                {
                    if (subdivision.IsOutOfRange(range))
                    {
                        continue;
                    }
                    else
                    {
                        List<string> columnValues = new List<string>();
                        if (returningColumns.Count != 0)
                        {
                            subdivision.Polylines[i].Text = DecodeDataInLBL(subdivision.Polylines[i].LabelOffset, encryptor);
                            columnValues = new List<string>(subdivision.Polylines[i].Text.Split('|'));
                            columnValues.RemoveAt(columnValues.Count - 1);
                        }

                        Dictionary<string, string> columnNameValues = new Dictionary<string, string>();
                        foreach (var tempKey in returningColumns.Keys)
                        {
                            string key = tempKey;
                            columnNameValues.Add(key, columnValues[returningColumns[key]]);
                        }
                        int longitudeCenter = subdivision.LongitudeCenter;
                        int latitudeCenter = subdivision.LatitudeCenter;
                        // The polyline's first point comes from its record header and the later
                        // points come from its bitstream, all as deltas.
                        var wkb = GetLineShapeWKB(subdivision.Polylines[i].Points, longitudeCenter, latitudeCenter);
                        Feature feature = new Feature(wkb, i.ToString(), columnNameValues);
                        features.Add(feature);
                    }
                }
            }

            if (subdivision.Polygons != null)
            {
                for (int i = 0; i < subdivision.Polygons.Count; i++)
                {
                    if (subdivision.IsOutOfRange(range))
                    {
                        continue;
                    }
                    else
                    {
                        List<string> columnValues = new List<string>();
                        if (returningColumns.Count != 0)
                        {
                            subdivision.Polygons[i].Text = DecodeDataInLBL(subdivision.Polygons[i].LabelOffset, encryptor);
                            columnValues = new List<string>(subdivision.Polygons[i].Text.Split('|'));
                            columnValues.RemoveAt(columnValues.Count - 1);
                        }

                        Dictionary<string, string> columnNameValues = new Dictionary<string, string>();
                        foreach (var tempKey in returningColumns.Keys)
                        {
                            string key = tempKey;
                            columnNameValues.Add(key, columnValues[returningColumns[key]]);
                        }
                        int longitudeCenter = subdivision.LongitudeCenter;
                        int latitudeCenter = subdivision.LatitudeCenter;
                        // Same split as the id-based overload: under four points gives a
                        // LineString, padded with a zero delta when there is only one.
                        if (subdivision.Polygons[i].Points.Count < 4)
                        {
                            if (subdivision.Polygons[i].Points.Count == 1)
                            {
                                subdivision.Polygons[i].Points.Add(new EachPoint(0, 0));
                            }
                            var wkb = GetLineShapeWKB(subdivision.Polygons[i].Points, longitudeCenter, latitudeCenter);
                            Feature feature = new Feature(wkb, i.ToString(), columnNameValues);
                            features.Add(feature);
                        }
                        else
                        {
                            var wkb = GetPolygonShapeWKB(subdivision.Polygons[i].Points, longitudeCenter, latitudeCenter);
                            Feature feature = new Feature(wkb, i.ToString(), columnNameValues);
                            features.Add(feature);
                        }
                    }
                }
            }

            return features;
        }

        /// <summary>
        /// Point WKB takes 21 bytes: byte-order flag 1 at 0, type 1 at 1 (bytes 2 to 4 stay zero
        /// from array creation), then X and Y doubles from offset 5. With center 1000, delta 24 and
        /// degree 0.001, X is written as 1.024.
        /// </summary>
        private byte[] GetPointShapeWKB(EachPoint point, int longitude, int latitutde)
        {
            byte[] wkb = new byte[21];
            wkb[0] = 0x01;//byteOrder
            wkb[1] = 0x01;//geometryType
            WritePointWKB((point.XDelta + longitude) * degree, (point.YDelta + latitutde) * degree, wkb, 5, 0);
            return wkb;
        }

        /// <summary>
        /// LineString WKB has 1 byte order, 4 bytes of type, a 4-byte point count at offset 5, then
        /// 16 bytes per point from offset 9; three points need 9 + 48 = 57 bytes.
        /// </summary>
        private byte[] GetLineShapeWKB(List<EachPoint> points, int longitude, int latitutde)
        {
            // Pads the caller's list in place with a zero delta, so a one-point line repeats its
            // only coordinate and the list the caller holds grows by one.
            if (points.Count == 1)
            {
                points.Add(new EachPoint(0, 0));
            }
            byte[] wkb = new byte[9 + points.Count * 16];
            wkb[0] = 0x01;//byteOrder
            wkb[1] = 0x02;//geometryType
            Array.Copy(BitConverter.GetBytes(points.Count), 0, wkb, 5, 4);
            WritePointsWKB(points, ref longitude, ref latitutde, wkb, 9);
            return wkb;
        }

        private byte[] GetPolygonShapeWKB(List<EachPoint> points, int longitude, int latitutde)
        {
            // The first point's absolute position is kept so it can be compared with the last
            // point after the deltas are added up.
            double originalLongitude = (points[0].XDelta + longitude) * degree;
            double originalLatitude = (points[0].YDelta + latitutde) * degree;
            // Single-ring polygon: 1 byte order, 4 bytes of type, ring count at 5, point count at
            // 9, then points from 13, with room for one extra closing point.
            byte[] wkb = new byte[13 + (points.Count + 1) * 16];
            wkb[0] = 0x01;//byteOrder
            wkb[1] = 0x03;//geometryType
            // Ring count of 1, written as the low byte of a 4-byte integer whose other bytes are
            // zero.
            wkb[5] = 0x01;
            // After this call, longitude and latitude hold the last point's absolute values
            // because they are passed by ref.
            WritePointsWKB(points, ref longitude, ref latitutde, wkb, 13);
            int pointCount = points.Count;
            // Appends the first point when the ring is open. With center 100 and X deltas 5, 10,
            // -15, the points are 105, 115, 100; 100 differs from 105, so 105 is added and the
            // count becomes 4. Deltas 5, 10, -10 end at 105, so the count stays 3.
            if ((longitude * degree != originalLongitude) || (latitutde * degree != originalLatitude))
            {
                WritePointWKB(originalLongitude, originalLatitude, wkb, 13, pointCount++);
            }
            // The point count is written last because the closing point may have been added.
            Array.Copy(BitConverter.GetBytes(pointCount), 0, wkb, 9, 4);
            return wkb;
        }

        /// <summary>
        /// Turns deltas into coordinates by adding each one to the running longitude and latitude.
        /// Start 100 with deltas 5, 10, -10 writes X values 105, 115 and 105, each times degree.
        /// </summary>
        private void WritePointsWKB(List<EachPoint> points, ref int longitude, ref int latitutde, byte[] wkb, int startPosition)
        {
            int i = 0;
            foreach (var point in points)
            {
                longitude += point.XDelta;
                latitutde += point.YDelta;

                WritePointWKB(longitude * degree, latitutde * degree, wkb, startPosition, i);
                i++;
            }
        }

        /// <summary>
        /// Writes one point as two 8-byte doubles at startPosition + i*16, X first and then Y, in
        /// the byte order that BitConverter uses.
        /// </summary>
        private static void WritePointWKB(double longitude, double latitutde, byte[] wkb, int startPosition, int i)
        {
            Array.Copy(BitConverter.GetBytes(longitude), 0, wkb, startPosition + i * 16, 8);
            Array.Copy(BitConverter.GetBytes(latitutde), 0, wkb, startPosition + 8 + i * 16, 8);
        }

        /// <summary>
        /// Gets label text at the given offset from the label body and passes the encryptor through
        /// to it.
        /// </summary>
        private string DecodeDataInLBL(int offset, TinyGeoFileEncryptor encryptor)
        {
            return lblBody.DecodeDataArea(offset, encryptor);
        }

        /// <summary>
        /// Encrypts or decrypts all region records of one subdivision, writing each one back
        /// through bw; index is 1-based.
        /// </summary>
        public void EncryptOrDecrypt(int index, BinaryWriter bw, string password, EncryptMode encryptMode)
        {
            int sundivisionIndex = index - 1;
            LorroTroSubdivisionDefine subDefine = treBody.SubdivisionDefines[sundivisionIndex];

            // The end bound is the next subdivision's relative data offset, made absolute the same
            // way as the start.
            int nextSubAbsSubOffset = treBody.SubdivisionDefines[sundivisionIndex].NextRGNDataOffset + rgnHeader.RGNOffset + rgnHeader.DataOffset;
            EncryptOrDecryptData(subDefine, nextSubAbsSubOffset, bw, password, encryptMode);
        }

        private void EncryptOrDecryptData(LorroTroSubdivisionDefine subDefine, int nextSubAbsSubOffset, BinaryWriter bw, string password, EncryptMode encryptMode)
        {
            int rgnAbsOffset = rgnHeader.RGNOffset + rgnHeader.DataOffset + subDefine.RGNDataOffset;
            // Seeks by the distance from the current position, which reaches the same absolute
            // offset that SeekOrigin.Begin would.
            if (rgnAbsOffset - reader.BaseStream.Position != 0)
            {
                reader.BaseStream.Seek(rgnAbsOffset - reader.BaseStream.Position, SeekOrigin.Current);
            }
            // Absolute end of all region data; the record loop also stops here when the next
            // subdivision's offset lies further on.
            int rgnEndOffset = rgnHeader.DataOffset + rgnHeader.RGNOffset + rgnHeader.DataLength;
            EncryptOrDecrypt((Types)subDefine.ShapeType, nextSubAbsSubOffset, rgnEndOffset, bw, password, encryptMode);
        }

        /// <summary>
        /// Creates one encryptor per pass and handles whole records until the reader reaches either
        /// bound. A shape type other than these three writes nothing. Each handler must consume
        /// exactly one record, or the loop stops in the middle of a record.
        /// </summary>
        private void EncryptOrDecrypt(Types shapeType, int nextSubAbsSubOffset, int rgnEndOffset, BinaryWriter bw, string password, EncryptMode encryptMode)
        {
            TinyGeoFileEncryptor encryptor = null;
            switch (shapeType)
            {
                case Types.Point:
                    encryptor = new TinyGeoFileEncryptor(password);
                    while ((reader.BaseStream.Position < nextSubAbsSubOffset) && (reader.BaseStream.Position < rgnEndOffset))
                    {
                        if (encryptMode == EncryptMode.Encrypt)
                        {
                            EncryptPoint(bw, encryptor);
                        }
                        else
                        {
                            DecryptPoint(bw, encryptor);
                        }
                    }
                    break;

                case Types.Polyline:
                    encryptor = new TinyGeoFileEncryptor(password);
                    while ((reader.BaseStream.Position < nextSubAbsSubOffset) && (reader.BaseStream.Position < rgnEndOffset))
                    {
                        if (encryptMode == EncryptMode.Encrypt)
                        {
                            EncryptLine(bw, encryptor);
                        }
                        else
                        {
                            DecryptLine(bw, encryptor);
                        }
                    }
                    break;

                case Types.Polygon:
                    encryptor = new TinyGeoFileEncryptor(password);
                    while ((reader.BaseStream.Position < nextSubAbsSubOffset) && (reader.BaseStream.Position < rgnEndOffset))
                    {
                        if (encryptMode == EncryptMode.Encrypt)
                        {
                            EncryptPolygon(bw, encryptor);
                        }
                        else
                        {
                            DecryptPolygon(bw, encryptor);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Undoes EncryptPolygon. The 9-byte header is decrypted before its high bit is read,
        /// because both directions take the flag from plain bytes. The length after it is copied as
        /// is, and then the info byte and bitstream are decrypted together.
        /// </summary>
        private void DecryptPolygon(BinaryWriter bw, TinyGeoFileEncryptor encryptor)
        {
            // Places the writer at the reader's offset, so the record is written back at the place
            // it was read from.
            bw.BaseStream.Seek(reader.BaseStream.Position, SeekOrigin.Begin);
            var decrypteds = Decrypt(reader.ReadBytes(9), encryptor);
            var direction = decrypteds[0] >> 7;
            bw.Write(decrypteds);
            int count = 0;
            if (direction == 1)
            {
                count = reader.ReadInt32();
                bw.Write(BitConverter.GetBytes(count));
            }
            else
            {
                count = reader.ReadByte();
                bw.Write((byte)count);
            }
            var decrypted = Decrypt(GetBytes(count), encryptor);
            bw.Write(decrypted);
        }

        /// <summary>
        /// The flag bit is read from the plain header before encryption. Only the header's first 8
        /// bytes change, because Encrypt copies a trailing partial block unchanged.
        /// </summary>
        private void EncryptPolygon(BinaryWriter bw, TinyGeoFileEncryptor encryptor)
        {
            bw.BaseStream.Seek(reader.BaseStream.Position, SeekOrigin.Begin);
            var sources = reader.ReadBytes(9);
            var direction = sources[0] >> 7;
            var encrypted = Encrypt(sources, encryptor);
            bw.Write(encrypted);
            int count = 0;
            // A set high bit means a 4-byte length follows, otherwise a 1-byte one. The length is
            // written in plain form, matching ParseSubdivision, which reads it before decrypting
            // the bitstream.
            if (direction == 1)
            {
                count = reader.ReadInt32();
                bw.Write(BitConverter.GetBytes(count));
            }
            else
            {
                count = reader.ReadByte();
                bw.Write((byte)count);
            }
            var sourceBytes = Encrypt(GetBytes(count), encryptor);
            bw.Write(sourceBytes);
        }

        /// <summary>
        /// Uses the same record layout as polygons: decrypted 9-byte header, plain length, then
        /// decrypted info byte plus bitstream.
        /// </summary>
        private void DecryptLine(BinaryWriter bw, TinyGeoFileEncryptor encryptor)
        {
            bw.BaseStream.Seek(reader.BaseStream.Position, SeekOrigin.Begin);
            var decrypteds = Decrypt(reader.ReadBytes(9), encryptor);
            var direction = decrypteds[0] >> 7;
            bw.Write(decrypteds);

            int count = 0;
            if (direction == 1)
            {
                count = reader.ReadInt32();
                bw.Write(BitConverter.GetBytes(count));
            }
            else
            {
                count = reader.ReadByte();
                bw.Write((byte)count);
            }

            var decrypted = Decrypt(GetBytes(count), encryptor);
            bw.Write(decrypted);
        }

        /// <summary>
        /// Mirror of DecryptLine: the flag is read from the plain header, the length is copied, and
        /// the info byte and bitstream are encrypted as one buffer.
        /// </summary>
        private void EncryptLine(BinaryWriter bw, TinyGeoFileEncryptor encryptor)
        {
            bw.BaseStream.Seek(reader.BaseStream.Position, SeekOrigin.Begin);
            var sources = reader.ReadBytes(9);
            var direction = sources[0] >> 7;
            var encrypted = Encrypt(sources, encryptor);
            bw.Write(encrypted);

            int count = 0;
            if (direction == 1)
            {
                count = reader.ReadInt32();
                bw.Write(BitConverter.GetBytes(count));
            }
            else
            {
                count = reader.ReadByte();
                bw.Write((byte)count);
            }
            var sourceBytes = Encrypt(GetBytes(count), encryptor);
            bw.Write(sourceBytes);
        }

        /// <summary>
        /// A point record is exactly 8 bytes, one whole block, so all of it goes through the
        /// encryptor.
        /// </summary>
        private void EncryptPoint(BinaryWriter bw, TinyGeoFileEncryptor encryptor)
        {
            bw.BaseStream.Seek(reader.BaseStream.Position, SeekOrigin.Begin);
            var source = reader.ReadBytes(8);
            bw.Write(Encrypt(source, encryptor));
        }

        private void DecryptPoint(BinaryWriter bw, TinyGeoFileEncryptor encryptor)
        {
            // The writer follows the reader's position so the decrypted bytes replace the record
            // where it was read.
            bw.BaseStream.Seek(reader.BaseStream.Position, SeekOrigin.Begin);
            var encrypted = reader.ReadBytes(8);
            bw.Write(Decrypt(encrypted, encryptor));
        }

        /// <summary>
        /// Encrypts only whole 8-byte blocks and appends any leftover bytes unchanged; input under
        /// 8 bytes is returned as is. For a 9-byte header, bytes 0 to 7 are encrypted and byte 8 is
        /// copied; for an info byte plus 20 bitstream bytes (21 in all), 16 are encrypted and 5 are
        /// copied.
        /// </summary>
        private static byte[] Encrypt(byte[] inputBytes, TinyGeoFileEncryptor encryptor)
        {
            var encrptedBytes = new List<byte>();
            var sourceBytes = new List<byte>();
            sourceBytes.AddRange(inputBytes);
            int count = inputBytes.Length / 8;

            if (count < 1)
            {
                return inputBytes;
            }

            sourceBytes.RemoveRange(count * 8, inputBytes.Length - count * 8);
            encrptedBytes.AddRange(encryptor.GetEncryptedBytes(sourceBytes.ToArray()));

            for (int i = count * 8; i < inputBytes.Length; i++)
            {
                encrptedBytes.Add(inputBytes[i]);
            }

            return encrptedBytes.ToArray();
        }

        /// <summary>
        /// Uses the same block split as Encrypt. It also returns the input unchanged when the
        /// encryptor's password is null or empty, so parsing then reads the bytes as they are
        /// stored.
        /// </summary>
        private static byte[] Decrypt(byte[] inputBytes, TinyGeoFileEncryptor encryptor)
        {
            int count = inputBytes.Length / 8;
            if (count < 1 || string.IsNullOrEmpty(encryptor.Password))
            {
                return inputBytes;
            }

            var decrptedBytes = new List<byte>();
            var orignalBytes = new List<byte>();
            orignalBytes.AddRange(inputBytes);
            orignalBytes.RemoveRange(count * 8, inputBytes.Length - count * 8);

            decrptedBytes.AddRange(encryptor.GetDecryptedBytes(orignalBytes.ToArray(), 0, orignalBytes.Count));

            for (int i = count * 8; i < inputBytes.Length; i++)
            {
                decrptedBytes.Add(inputBytes[i]);
            }

            return decrptedBytes.ToArray();
        }

        /// <summary>
        /// Reads the info byte and then the bitstream of the given length, and returns them as one
        /// array so that they are encrypted or decrypted as a unit.
        /// </summary>
        private byte[] GetBytes(int bitstreamLength)
        {
            List<byte> bytes = new List<byte>();
            byte bitstreamInfo = reader.ReadByte();
            byte[] bitstream = ReadBitstream(bitstreamLength);
            bytes.Add(bitstreamInfo);
            bytes.AddRange(bitstream);
            return bytes.ToArray();
        }

        /// <summary>
        /// Rejects a negative length, which a 4-byte length field can hold, and limits the read to
        /// the bytes left in the stream.
        /// </summary>
        private byte[] ReadBitstream(int length)
        {
            if (length < 0)
            {
                throw new InvalidDataException("Invalid bitstream length.");
            }
            long remaining = Math.Max(reader.BaseStream.Length - reader.BaseStream.Position, 0);
            return reader.ReadBytes((int)Math.Min(length, remaining));
        }

        /// <summary>
        /// Decodes one 1-based subdivision when its define lies within range and prefixes each
        /// feature id with the subdivision number, so shape 4 of subdivision 7 becomes "7-4". A
        /// subdivision outside the range is never read.
        /// </summary>
        public List<Feature> DecodeSubdivisionByQuery(BoundaryRange range, int subdivisionIndex, Dictionary<string, int> returningColumns, TinyGeoFileEncryptor encryptor)
        {
            int i = 0;
            List<Feature> features = new List<Feature>();
            if (!treBody.SubdivisionDefines[subdivisionIndex - 1].IsOutOfRange(range))
            {
                i = subdivisionIndex - 1;
                LorroTroSubdivisionDefine subDefine = treBody.SubdivisionDefines[i];

                int nextSubAbsSubOffset = treBody.SubdivisionDefines[i].NextRGNDataOffset + rgnHeader.RGNOffset + rgnHeader.DataOffset;
                LorroTroSubdivision subdivision = ParseSubdivision(subDefine, nextSubAbsSubOffset, encryptor);
                foreach (var feature in DecodeLBL(subdivision, range, returningColumns, encryptor))
                {
                    feature.Id = subdivisionIndex.ToString() + "-" + feature.Id;
                    features.Add(feature);
                }
            }
            return features;
        }

        /// <summary>
        /// Decodes features by id and parses each subdivision once for all the ids that name it. An
        /// id needs three '-' parts, with the second being the 1-based subdivision number. Other
        /// ids fall into group "a", which fails the number parse and is skipped. Returned ids have
        /// the form subdivision-position.
        /// </summary>
        public List<Feature> DecodeSubdivisionByQuery(IEnumerable<string> featureIds, Dictionary<string, int> returningColumns, TinyGeoFileEncryptor encryptor)
        {
            var features = new List<Feature>();
            int subIndex = 0;
            var groupIds = featureIds.GroupBy((id) =>
            {
                string[] indexes = id.Split('-');
                if (indexes.Length == 3)
                {
                    return indexes[1];
                }
                else
                    return "a";
            });
            foreach (var group in groupIds)
            {
                if (int.TryParse(group.Key, out subIndex))
                {
                    int i = 0;
                    i = subIndex - 1;
                    LorroTroSubdivisionDefine subDefine = treBody.SubdivisionDefines[i];
                    int nextSubAbsSubOffset = treBody.SubdivisionDefines[i].NextRGNDataOffset + rgnHeader.RGNOffset + rgnHeader.DataOffset;
                    LorroTroSubdivision subdivision = ParseSubdivision(subDefine, nextSubAbsSubOffset, encryptor);
                    // The whole group is passed on, so DecodeLBL sees the full three-part ids and
                    // reads the shape position from the third part.
                    foreach (var feature in DecodeLBL(subdivision, group.ToArray(), returningColumns, encryptor))
                    {
                        feature.Id = subIndex.ToString() + "-" + feature.Id;
                        features.Add(feature);
                    }
                }
            }
            return features;
        }

        /// <summary>
        /// Seeks to the subdivision's absolute region offset and copies its center and bounds from
        /// the define. Each boundary is the center plus or minus Width or Height, so a center of
        /// 500 with Width 20 gives east 520 and west 480.
        /// </summary>
        private LorroTroSubdivision ParseSubdivision(LorroTroSubdivisionDefine subDefine, int nextSubAbsSubOffset, TinyGeoFileEncryptor encryptor)
        {
            int rgnAbsOffset = rgnHeader.RGNOffset + rgnHeader.DataOffset + subDefine.RGNDataOffset;
            if (rgnAbsOffset - reader.BaseStream.Position != 0)
            {
                reader.BaseStream.Seek(rgnAbsOffset - reader.BaseStream.Position, SeekOrigin.Current);
            }
            LorroTroSubdivision subdivision = new LorroTroSubdivision();
            byte shfitBits = subDefine.ShfitBits;
            int rgnEndOffset = rgnHeader.DataOffset + rgnHeader.RGNOffset + rgnHeader.DataLength;
            subdivision.LongitudeCenter = subDefine.LongitudeCenter;
            subdivision.LatitudeCenter = subDefine.LatitudeCenter;
            subdivision.NBoundary = (int)(subDefine.LatitudeCenter + subDefine.Height);
            subdivision.SBoundary = (int)(subDefine.LatitudeCenter - subDefine.Height);
            subdivision.EBoundary = (int)(subDefine.LongitudeCenter + subDefine.Width);
            subdivision.WBoundary = (int)(subDefine.LongitudeCenter - subDefine.Width);
            ParseSubdivision((Types)subDefine.ShapeType, subdivision, nextSubAbsSubOffset, rgnEndOffset, shfitBits, encryptor);
            return subdivision;
        }

        /// <summary>
        /// Reads records until the next subdivision or the end of the region data and fills only
        /// the list for the shape type. Each record's first point is a header delta shifted left by
        /// the subdivision's shift bits; any later points are further deltas decoded from the
        /// bitstream.
        /// </summary>
        private void ParseSubdivision(Types shapeType, LorroTroSubdivision subdivision, int nextSubAbsSubOffset, int rgnEndOffset, byte shfitBits, TinyGeoFileEncryptor encryptor)
        {
            byte[] sources;
            LorroTroShape subShape;
            EachPoint eachPoint;
            LorroTroShape shape;
            byte[] eachLineBase;
            byte directLength;
            List<byte> sourceBytes;
            byte direction;
            int length;

            byte bitstreamInfo;
            byte[] bits = null;
            switch (shapeType)
            {
                case Types.Point:
                    subdivision.Points = new List<LorroTroShape>();
                    while ((reader.BaseStream.Position < nextSubAbsSubOffset) && (reader.BaseStream.Position < rgnEndOffset))
                    {
                        // An 8-byte point record holds the label offset as Int32 at 0 and the X
                        // and Y deltas as Int16 at 4 and 6, all read after decryption; with a
                        // shift of 2, a stored 3 becomes 12.
                        sources = reader.ReadBytes(8);
                        sources = Decrypt(sources, encryptor);
                        subShape = new LorroTroShape();
                        subShape.LabelOffset = BitConverter.ToInt32(sources, 0);
                        eachPoint = new EachPoint();
                        eachPoint.XDelta = BitConverter.ToInt16(sources, 4) << shfitBits;
                        eachPoint.YDelta = BitConverter.ToInt16(sources, 6) << shfitBits;
                        subShape.Points = new List<EachPoint>();
                        subShape.Points.Add(eachPoint);
                        subdivision.Points.Add(subShape);
                    }
                    break;

                case Types.Polyline:
                    subdivision.Polylines = new List<LorroTroShape>();
                    while ((reader.BaseStream.Position < nextSubAbsSubOffset) && (reader.BaseStream.Position < rgnEndOffset))
                    {
                        shape = new LorroTroShape();
                        // The 9-byte header has a flag byte whose high bit selects a 4-byte or a
                        // 1-byte length, the label offset at 1, and the first X and Y deltas at 5
                        // and 7.
                        sources = reader.ReadBytes(9);
                        eachLineBase = Decrypt(sources, encryptor);
                        directLength = eachLineBase[0];
                        shape.LabelOffset = BitConverter.ToInt32(eachLineBase, 1);
                        shape.Points = new List<EachPoint>();
                        eachPoint = new EachPoint();
                        eachPoint.XDelta = BitConverter.ToInt16(eachLineBase, 5) << shfitBits;
                        eachPoint.YDelta = BitConverter.ToInt16(eachLineBase, 7) << shfitBits;
                        shape.Points.Add(eachPoint);

                        sourceBytes = new List<byte>();
                        direction = (byte)(directLength >> 7);
                        if (direction == 1)
                        {
                            length = reader.ReadInt32();
                        }
                        else
                        {
                            length = reader.ReadByte();
                        }
                        // The info byte and the bitstream are decrypted as one buffer, the same
                        // unit that EncryptLine encrypts, and then split apart again.
                        bitstreamInfo = reader.ReadByte();
                        bits = ReadBitstream(length);
                        sourceBytes.Add(bitstreamInfo);
                        sourceBytes.AddRange(bits);
                        var decryped = new List<byte>(Decrypt(sourceBytes.ToArray(), encryptor));
                        bitstreamInfo = decryped[0];
                        decryped.RemoveAt(0);
                        bits = decryped.ToArray();
                        ParseBitstream(bitstreamInfo, bits, shfitBits, shape.Points);
                        subdivision.Polylines.Add(shape);
                    }
                    break;

                case Types.Polygon:
                    subdivision.Polygons = new List<LorroTroShape>();
                    while ((reader.BaseStream.Position < nextSubAbsSubOffset) && (reader.BaseStream.Position < rgnEndOffset))
                    {
                        LorroTroShape eachPolygon = new LorroTroShape();
                        // Same layout as a polyline record: decrypted header, plain length, then
                        // decrypted info byte plus bitstream.
                        sources = Decrypt(reader.ReadBytes(9), encryptor);
                        directLength = sources[0];
                        int offset = BitConverter.ToInt32(sources, 1);

                        eachPolygon.LabelOffset = offset;
                        eachPolygon.Points = new List<EachPoint>();
                        eachPoint = new EachPoint();
                        eachPoint.XDelta = BitConverter.ToInt16(sources, 5) << shfitBits;
                        eachPoint.YDelta = BitConverter.ToInt16(sources, 7) << shfitBits;
                        eachPolygon.Points.Add(eachPoint);

                        sourceBytes = new List<byte>();
                        direction = (byte)(directLength >> 7);
                        if (direction == 1)
                        {
                            length = reader.ReadInt32();
                        }
                        else
                        {
                            length = reader.ReadByte();
                        }
                        bitstreamInfo = reader.ReadByte();
                        bits = ReadBitstream(length);
                        sourceBytes.Add(bitstreamInfo);
                        sourceBytes.AddRange(bits);
                        var decryped = new List<byte>(Decrypt(sourceBytes.ToArray(), encryptor));
                        bitstreamInfo = decryped[0];
                        decryped.RemoveAt(0);
                        bits = decryped.ToArray();
                        ParseBitstream(bitstreamInfo, bits, shfitBits, eachPolygon.Points);
                        subdivision.Polygons.Add(eachPolygon);
                    }
                    break;
            }
        }

        /// <summary>
        /// Decodes a packed stream of signed X,Y delta pairs. The low nibble of the info byte sets
        /// the X width and the high nibble the Y width: 3 + v bits for v up to 9, otherwise 3 + 2v
        /// - 9, so v = 3 gives 6 bits and v = 10 gives 14.
        /// </summary>
        private static void ParseBitstream(byte bitstreamInfo, byte[] bitstream, byte shiftbits, List<EachPoint> points)
        {
            int xOrignalValue;
            int yOrignalValue;
            int xAllBits;
            int yAllBits;
            int xValue = 0;
            int yValue = 0;
            xOrignalValue = bitstreamInfo & Convert.ToInt32(Math.Pow(2, 4) - 1);
            yOrignalValue = bitstreamInfo >> 4;
            xAllBits = 2 + (xOrignalValue > 9 ? 2 * xOrignalValue - 9 : xOrignalValue) + 1;
            yAllBits = 2 + (yOrignalValue > 9 ? 2 * yOrignalValue - 9 : yOrignalValue) + 1;
            int oneEachDelta = xAllBits + yAllBits;

            // i is the index of the last bit consumed and is incremented before each read, so
            // reading starts at bit 2 of the first byte, taking bits least significant first in
            // each byte. With 3 bytes and 6+6-bit pairs, i = 1 allows one pair (bits 2 to 13);
            // then i = 13 is past 24 - 1 - 12 = 11 and the loop ends.
            int i = 1;
            while (!(i > bitstream.Length * 8 - 1 - oneEachDelta))
            {
                EachPoint point = new EachPoint();
                xValue = 0;
                yValue = 0;
                int b = 0;
                for (int j = 0; j < xAllBits; j++)
                {
                    i++;
                    b = (bitstream[i / 8] >> (i % 8) & 0x01);
                    xValue += (b << j);
                }
                // The top bit of a field is its sign: when it is set, 2^width is subtracted, so
                // the 6-bit pattern 111110 (62) becomes -2.
                if (b == 1)
                {
                    xValue -= (1 << xAllBits);
                }
                for (int j = 0; j < yAllBits; j++)
                {
                    i++;
                    b = (bitstream[i / 8] >> (i % 8) & 0x01);
                    yValue += (b << j);
                }
                if (b == 1)
                {
                    yValue -= (1 << yAllBits);
                }

                // The deltas are scaled by the shift in the same way as the header point and
                // appended; the WKB writers add them up into coordinates.
                point.XDelta = (xValue << shiftbits);
                point.YDelta = (yValue << shiftbits);

                points.Add(point);
            }
        }
    }
}
