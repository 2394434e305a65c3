using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// One sub-file of a LorroTro file: its TRE section (header and subdivision table), its RGN
    /// section (records) and its label section, found through the FAT entry. The header decoders
    /// run in the order TRE, label, RGN, because the RGN body needs the other two.
    /// </summary>
    internal class LorroTroSubFile
    {
        private SubFileInfo subFileInfo;
        private Stream stream;
        private string password;
        private double extentWidthLimitation;
        private LorroTroLabelBody lblBody;
        private LorroTroRGNHeader rgnHeader;

        /// <summary>
        /// The sub-file's position in the FAT, which the spatial index and the feature ids use.
        /// </summary>
        public int Index { get; set; }
        public LorroTroTREHeader TREHeader { get; private set; }
        public LorroTroTREBody TREBody { get; private set; }
        public LorroTroRGNBody RGNBody { get; private set; }

        public LorroTroSubFile(SubFileInfo subFileInfo, Stream stream, string password, double extentWidthLimitation)
        {
            this.subFileInfo = subFileInfo;
            this.stream = stream;
            this.password = password;
            this.extentWidthLimitation = extentWidthLimitation;
        }

        /// <summary>
        /// The TRE section runs up to the label section. An encrypted one is decrypted whole with
        /// the password before its header and table are read.
        /// </summary>
        public void DecodeTRE(bool isEncrypted)
        {
            stream.Seek(subFileInfo.TREOffset, SeekOrigin.Begin);
            BinaryReader reader = new BinaryReader(stream);
            byte[] treBytes = reader.ReadBytes(subFileInfo.LabelOffset - subFileInfo.TREOffset);
            if (isEncrypted)
            {
                TinyGeoFileEncryptor encryptor = new TinyGeoFileEncryptor(password);
                treBytes = encryptor.GetDecryptedBytes(treBytes, 0, treBytes.Length);
            }

            MemoryStream treStream = new MemoryStream(treBytes);
            TREHeader = new LorroTroTREHeader();
            TREHeader.Read(treStream, subFileInfo.TREOffset);
            TREBody = new LorroTroTREBody();
            TREBody.Read(treStream, TREHeader);
        }

        /// <summary>
        /// The label section's own header is read with the first label, through the encryptor of
        /// that query.
        /// </summary>
        public void DecodeLBLHeader(Encoding encoding)
        {
            lblBody = new LorroTroLabelBody(stream, subFileInfo.LabelOffset, encoding);
        }

        /// <summary>
        /// The RGN header is never encrypted. Its data length ends the last subdivision.
        /// </summary>
        public void DecodeRGNHeader()
        {
            rgnHeader = new LorroTroRGNHeader();
            rgnHeader.Read(stream, subFileInfo.RGNOffset);
            if (TREBody.SubdivisionDefines.Count > 0)
            {
                TREBody.SubdivisionDefines[TREBody.SubdivisionDefines.Count - 1].NextRGNDataOffset = rgnHeader.DataLength;
            }
            RGNBody = new LorroTroRGNBody(stream, TREBody, rgnHeader, lblBody, extentWidthLimitation);
        }

        /// <summary>
        /// subdivisionIndex is 1-based. Ids come back as "subdivision-shape".
        /// </summary>
        public List<Feature> DecodeByQuery(BoundaryRange range, int subdivisionIndex, Dictionary<string, int> returningColumns, TinyGeoFileEncryptor encryptor)
        {
            return RGNBody.DecodeSubdivisionByQuery(range, subdivisionIndex, returningColumns, encryptor);
        }

        /// <summary>
        /// Ids have the form "subfile-subdivision-shape". Ids come back as "subdivision-shape".
        /// </summary>
        public List<Feature> DecodeByQuery(IEnumerable<string> featureIds, Dictionary<string, int> returningColumns, TinyGeoFileEncryptor encryptor)
        {
            return RGNBody.DecodeSubdivisionByQuery(featureIds, returningColumns, encryptor);
        }
    }
}
