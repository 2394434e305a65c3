/*
 * Reads the fixed 512-byte header at the stream's current position, then the column-name block
 * after it, decrypting both when asked. Read must be called before the properties are used; until
 * then they hold defaults and ColumnNames is null. The first two bytes identify the format, and
 * fixed offsets supply the other fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
	internal class LorroTroFileHeader
	{
		private List<string> columnNames;
		private int rtreeOffset;
		private int firstSubFileOffset;
		private double extentWidthLimitation;
		private Encoding encoding;
		private int columnNameLength;
		private TinyGeoFileType tinyGeoFileType;

		public List<string> ColumnNames
		{
			get { return columnNames; }
		}

		public int RTreeOffset
		{
			get { return rtreeOffset; }
		}

		public int FirstSubFileOffset
		{
			get { return firstSubFileOffset; }
		}

		public double ExtentWidthLimitation
		{
			get { return extentWidthLimitation; }
		}

		public int ColumnNameBlockCount
		{
			// One more than the whole-block quotient: 600 gives 2 blocks, 512 also gives 2, 0
			// gives 1.
			get { return columnNameLength / 512 + 1; }
		}

		public Encoding Encoding
		{
			get { return encoding; }
		}

		public TinyGeoFileType TinyGeoFileType
		{
			get { return tinyGeoFileType; }
		}

		public void Read(Stream stream, bool isEncrypted, string password)
		{
			BinaryReader reader = new BinaryReader(stream);
			byte[] headerByte = reader.ReadBytes(512);

			byte[] decryptedByte;
			TinyGeoFileEncryptor encryptor = new TinyGeoFileEncryptor();
			if (isEncrypted)
			{
				decryptedByte = encryptor.GetDecryptedBytes(headerByte, 0, headerByte.Length);
			}
			else
			{
				decryptedByte = headerByte;
			}

			byte type = decryptedByte[0];
			byte version = decryptedByte[1];
			// Only type 0 with version 5 is accepted.
			if (version != 5 || type != 0)
			{
				throw new Exception("The format of the file is error!");
			}

			// Fields sit at byte offsets 2, 6, 10, 18, 22 and 26 with no padding; the double
			// occupies 10 to 17.
			rtreeOffset = BitConverter.ToInt32(decryptedByte, 2);
			firstSubFileOffset = BitConverter.ToInt32(decryptedByte, 6);
			extentWidthLimitation = BitConverter.ToDouble(decryptedByte, 10);
			int encodingCodepage = BitConverter.ToInt32(decryptedByte, 18);

			encoding = Encoding.GetEncoding(encodingCodepage);
			columnNameLength = BitConverter.ToInt32(decryptedByte, 22);
			// Rejects negative lengths and lengths whose block rounding times 512 would overflow
			// int. On seekable streams it also rejects lengths beyond the remaining bytes.
			if (columnNameLength < 0 || columnNameLength > int.MaxValue - 512 || (stream.CanSeek && columnNameLength > stream.Length - stream.Position))
			{
				throw new Exception("The format of the file is error!");
			}
			// Parses the byte's decimal text, so the enum takes that numeric value.
			tinyGeoFileType = (TinyGeoFileType)Enum.Parse(typeof(TinyGeoFileType), decryptedByte[26].ToString());

			byte[] columnNamesByte;
			columnNamesByte = new byte[ColumnNameBlockCount * 512];

			// Encrypted names are read as whole blocks, plain ones as exactly columnNameLength
			// bytes; either way the buffer allocated above is replaced.
			if (isEncrypted)
			{
				TinyGeoFileEncryptor encryptor1 = new TinyGeoFileEncryptor(password);
				columnNamesByte = encryptor1.GetDecryptedBytes(reader.ReadBytes(columnNamesByte.Length), 0, columnNamesByte.Length);
			}
			else
			{
				columnNamesByte = reader.ReadBytes(columnNameLength);
			}

			string s = encoding.GetString(columnNamesByte);
			s = s.ToUpper();
			columnNames = new List<string>(s.Split('|'));
			// Drops whatever follows the last '|', so "NAME|AREA|" keeps NAME and AREA.
			columnNames.RemoveAt(columnNames.Count - 1);
		}
	}
}
