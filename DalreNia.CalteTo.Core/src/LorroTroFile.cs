/*
 * Reads a tiled geographic binary file made of a 512-byte header, column-name blocks, a FAT
 * listing subfiles (each with TRE, label and RGN sections) and an R-tree index stored after the
 * last subfile. Open decodes these in order into shared state: the header and FAT, then subfile
 * objects and the overall bounding box, then the R-tree nodes. Box queries walk the R-tree from
 * node 0 to leaf nodes, each naming a subfile and subdivision that the matching LorroTroSubFile
 * decodes into features. Encrypt and Decrypt reuse the loaded offsets to copy each section,
 * transformed, into an existing target file. CreateRtree builds the index from subdivision boxes
 * and appends it to the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Policy;
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Holds one open stream plus the decoded header, FAT, subfiles and R-tree; most public methods
    /// need Open (or CreateRtree) to have run first.
    /// </summary>
    internal class LorroTroFile
    {
        /// <summary>
        /// Degrees per integer coordinate unit, set from the header's extent width; it converts
        /// stored integer boundaries to and from degrees.
        /// </summary>
        private double degree;
        private double northBoundary;
        private double southBoundary;
        private double eastBoundary;
        private double westBoundary;
        /// <summary>
        /// Integer bounding box over all subfiles, in file units; the double fields above hold the
        /// same box multiplied by degree.
        /// </summary>
        private long nBoundary;
        private long sBoundary;
        private long eBoundary;
        private long wBoundary;
        private string lorroTroFilePathName;
        /// <summary>
        /// Flat list of R-tree nodes; index 0 is the root, and entries point to children by their
        /// position in this list.
        /// </summary>
        private List<LorroTroCRnode> rtree;
        /// <summary>
        /// Decoded subfiles; each one's Index is its position in the FAT, which is what R-tree
        /// leaves and feature ids refer to.
        /// </summary>
        private List<LorroTroSubFile> subFiles;
        private LorroTroFileHeader header;
        private LorroTroFileFAT fat;
        /// <summary>
        /// Shared by every read; Close closes it, and WriteRtree's writer closes it too.
        /// </summary>
        private Stream stream;
        /// <summary>
        /// Set only during Encrypt or Decrypt and used by all of their section helpers.
        /// </summary>
        private BinaryReader encryptReader;
        private double extentWidthLimitation;
        private string password;
        /// <summary>
        /// Lets a handler supply an AlternateStream before Open falls back to opening the file from
        /// disk.
        /// </summary>
        public event EventHandler<StreamLoadingEventArgs> StreamLoading;

        public LorroTroFile(string lorroTroFilePathName)
        {
            this.lorroTroFilePathName = lorroTroFilePathName;
            this.fat = new LorroTroFileFAT();
            this.header = new LorroTroFileHeader();
            this.subFiles = new List<LorroTroSubFile>();
            // Start at the opposite extremes so the first subfile's boundaries replace them in
            // GenerateBoundingBox; with no subfiles they stay at these extremes.
            this.eBoundary = long.MinValue;
            this.wBoundary = long.MaxValue;
            this.nBoundary = long.MinValue;
            this.sBoundary = long.MaxValue;
        }

        /// <summary>
        /// The order matters: the header gives the FAT position, the FAT gives the subfile offsets,
        /// and the header gives the R-tree offset that ReadRtree seeks to.
        /// </summary>
        public void Open(bool isEncrypted, string password)
        {
            StreamLoadingEventArgs args = new StreamLoadingEventArgs(lorroTroFilePathName, @"LorroTro"); 
            this.OnStreamLoading(args);
            this.stream = args.AlternateStream;
            this.password = password;
            // With no handler, or a handler that leaves AlternateStream null, the file is opened
            // read-only.
            if (stream == null)
            {
                this.stream = new FileStream(lorroTroFilePathName, FileMode.Open, FileAccess.Read);
            }
            this.DecodeFAT(isEncrypted);
            this.DecodeSubfiles(isEncrypted);
            this.ReadRtree();
        }

        public TinyGeoFileType GetTinyGeoFileType()
        {
            return this.header.TinyGeoFileType;
        }

        /// <summary>
        /// Reads the header, then derives degree, then reads the FAT that starts after the header
        /// and column-name blocks; the returned names are ignored by both callers.
        /// </summary>
        private string[] DecodeFAT(bool isEncrypted)
        {
            this.header.Read(stream, isEncrypted, password);
            this.extentWidthLimitation = this.header.ExtentWidthLimitation;
            // The extent is split into 2^24 units; for example an extent of 360 gives about
            // 2.1458e-5 degrees per unit.
            this.degree = this.extentWidthLimitation / Math.Pow(2, 24);
            return this.ReadFAT(isEncrypted);
        }

        /// <summary>
        /// Must run after the FAT is read, since the subfiles are built from its entries.
        /// </summary>
        public void DecodeSubfiles(bool isEncrypted)
        {
            this.CreatSubfile(isEncrypted);
            this.GenerateBoundingBox();
        }

        /// <summary>
        /// Takes the largest east and north and the smallest west and south over every subfile's
        /// TRE header, then scales all four to degrees.
        /// </summary>
        private void GenerateBoundingBox()
        {
            for (int i = 0; i < subFiles.Count; i++)
            {
                eBoundary = subFiles[i].TREHeader.EastBoundary >= eBoundary ? subFiles[i].TREHeader.EastBoundary : eBoundary;
                wBoundary = subFiles[i].TREHeader.WestBoundary >= wBoundary ? wBoundary : subFiles[i].TREHeader.WestBoundary;
                nBoundary = subFiles[i].TREHeader.NorthBoundary >= nBoundary ? subFiles[i].TREHeader.NorthBoundary : nBoundary;
                sBoundary = subFiles[i].TREHeader.SouthBoundary >= sBoundary ? sBoundary : subFiles[i].TREHeader.SouthBoundary;
            }

            this.eastBoundary = this.eBoundary * this.degree;
            this.westBoundary = this.wBoundary * this.degree;
            this.northBoundary = this.nBoundary * this.degree;
            this.southBoundary = this.sBoundary * this.degree;
        }

        /// <summary>
        /// The rectangle is built from the upper-left (west, north) and lower-right (east, south)
        /// corners.
        /// </summary>
        public RectangleShape GetBoundingBox()
        {
            return new RectangleShape(this.westBoundary, this.northBoundary, this.eastBoundary, this.southBoundary);
        }

        public Collection<FeatureSourceColumn> GetColumns()
        {
            Collection<FeatureSourceColumn> columns = new Collection<FeatureSourceColumn>();
            foreach (string column in this.header.ColumnNames)
            {
                // Every column is reported as a string of width 50, whatever its contents.
                columns.Add(new FeatureSourceColumn(column, @"String", 50));
            }
            return columns;
        }

        /// <summary>
        /// Needs a prior Open, since it uses the header, FAT and R-tree; the target must already
        /// exist (each helper opens it with FileMode.Open) and is overwritten section by section at
        /// the same offsets as the source.
        /// </summary>
        public void Encrypt(string targetFile)
        {
            encryptReader = new BinaryReader(stream);
            EncryptHeader(targetFile);
            EncryptColumnNames(targetFile);
            EncryptFAT(targetFile);
            EncryptTRE(targetFile);
            EncryptOrDecryptRGN(targetFile, EncryptMode.Encrypt);
            EncryptLabel(targetFile);
            encryptReader.Close();
        }

        /// <summary>
        /// Same layout walk as Encrypt but without the header step, so the first 512 bytes of the
        /// target are left as they are.
        /// </summary>
        public void Decrypt(string targetFile)
        {
            encryptReader = new BinaryReader(stream);
            DecryptColumnNames(targetFile);
            DecryptFAT(targetFile);
            DecryptTRE(targetFile);
            EncryptOrDecryptRGN(targetFile, EncryptMode.Decrypt);
            DecryptLabel(targetFile);
            encryptReader.Close();
        }

        private void EncryptFAT(string targetFile)
        {
            TinyGeoFileEncryptor encryptor = new TinyGeoFileEncryptor(password);
            // The FAT starts after the 512-byte header and the column-name blocks; with 2 blocks
            // it starts at 1536 and runs up to FirstSubFileOffset.
            this.encryptReader.BaseStream.Seek(512 + this.header.ColumnNameBlockCount * 512, SeekOrigin.Begin);
            byte[] fatBytes = this.encryptReader.ReadBytes(this.header.FirstSubFileOffset - 512 * (this.header.ColumnNameBlockCount + 1));
            byte[] encryptedBytes = encryptor.GetEncryptedBytes(fatBytes);
            // Each section opens its own writer on the target and closes it, so the sections can
            // be written in any order without sharing a stream position.
            BinaryWriter writer = new BinaryWriter(new FileStream(targetFile, FileMode.Open, FileAccess.Write));
            writer.Seek(512 + this.header.ColumnNameBlockCount * 512, SeekOrigin.Begin);
            writer.Write(encryptedBytes);
            writer.Close();
        }

        private void DecryptFAT(string targetFile)
        {
            TinyGeoFileEncryptor encryptor = new TinyGeoFileEncryptor(password);
            this.encryptReader.BaseStream.Seek(512 + this.header.ColumnNameBlockCount * 512, SeekOrigin.Begin);
            byte[] fatBytes = this.encryptReader.ReadBytes(this.header.FirstSubFileOffset - 512 * (this.header.ColumnNameBlockCount + 1));
            byte[] encryptedBytes = encryptor.GetDecryptedBytes(fatBytes, 0, fatBytes.Length);
            BinaryWriter writer = new BinaryWriter(new FileStream(targetFile, FileMode.Open, FileAccess.Write));
            writer.Seek(512 + this.header.ColumnNameBlockCount * 512, SeekOrigin.Begin);
            writer.Write(encryptedBytes);
            writer.Close();
        }

        /// <summary>
        /// Column names occupy ColumnNameBlockCount blocks of 512 bytes right after the header.
        /// </summary>
        private void EncryptColumnNames(string targetFile)
        {
            TinyGeoFileEncryptor encryptor = new TinyGeoFileEncryptor(password);
            this.encryptReader.BaseStream.Seek(512, SeekOrigin.Begin);
            byte[] columnNameBytes = this.encryptReader.ReadBytes(this.header.ColumnNameBlockCount * 512);
            byte[] encryptedBytes = encryptor.GetEncryptedBytes(columnNameBytes);
            BinaryWriter writer = new BinaryWriter(new FileStream(targetFile, FileMode.Open, FileAccess.Write));
            writer.Seek(512, SeekOrigin.Begin);
            writer.Write(encryptedBytes);
            writer.Close();
        }

        private void DecryptColumnNames(string targetFile)
        {
            TinyGeoFileEncryptor encryptor = new TinyGeoFileEncryptor(password);
            this.encryptReader.BaseStream.Seek(512, SeekOrigin.Begin);
            byte[] columnNameBytes = this.encryptReader.ReadBytes(this.header.ColumnNameBlockCount * 512);
            byte[] encryptedBytes = encryptor.GetDecryptedBytes(columnNameBytes, 0, columnNameBytes.Length);
            BinaryWriter writer = new BinaryWriter(new FileStream(targetFile, FileMode.Open, FileAccess.Write));
            writer.Seek(512, SeekOrigin.Begin);
            writer.Write(encryptedBytes);
            writer.Close();
        }

        /// <summary>
        /// A subfile's TRE section runs from its TREOffset up to its LabelOffset; a fresh encryptor
        /// is made for each subfile.
        /// </summary>
        private void DecryptTRE(string targetFile)
        {
            foreach (SubFileInfo subFile in this.fat.SubFileInfos)
            {
                TinyGeoFileEncryptor encryptor = new TinyGeoFileEncryptor(password);
                this.encryptReader.BaseStream.Seek(subFile.TREOffset, SeekOrigin.Begin);
                byte[] treBytes = this.encryptReader.ReadBytes(subFile.LabelOffset - subFile.TREOffset);
                byte[] encryptedBytes = encryptor.GetDecryptedBytes(treBytes, 0, treBytes.Length);
                BinaryWriter writer = new BinaryWriter(new FileStream(targetFile, FileMode.Open, FileAccess.Write));
                writer.Seek(subFile.TREOffset, SeekOrigin.Begin);
                writer.Write(encryptedBytes);
                writer.Close();
            }
        }

        private void EncryptTRE(string targetFile)
        {
            foreach (SubFileInfo subFile in this.fat.SubFileInfos)
            {
                TinyGeoFileEncryptor encryptor = new TinyGeoFileEncryptor(password);
                this.encryptReader.BaseStream.Seek(subFile.TREOffset, SeekOrigin.Begin);
                byte[] treBytes = this.encryptReader.ReadBytes(subFile.LabelOffset - subFile.TREOffset);
                byte[] encryptedBytes = encryptor.GetEncryptedBytes(treBytes);
                BinaryWriter writer = new BinaryWriter(new FileStream(targetFile, FileMode.Open, FileAccess.Write));
                writer.Seek(subFile.TREOffset, SeekOrigin.Begin);
                writer.Write(encryptedBytes);
                writer.Close();
            }
        }

        /// <summary>
        /// The header uses the encryptor built without the password and is written at offset 0,
        /// where the new stream starts.
        /// </summary>
        private void EncryptHeader(string targetFile)
        {
            TinyGeoFileEncryptor encryptor = new TinyGeoFileEncryptor();
            this.encryptReader.BaseStream.Seek(0, SeekOrigin.Begin);
            byte[] headerBytes = this.encryptReader.ReadBytes(512);
            byte[] encryptedBytes = encryptor.GetEncryptedBytes(headerBytes);
            BinaryWriter writer = new BinaryWriter(new FileStream(targetFile, FileMode.Open, FileAccess.Write));
            writer.Write(encryptedBytes);
            writer.Close();
        }

        /// <summary>
        /// A label section runs from its LabelOffset to the next subfile's RGNOffset, or to the
        /// R-tree offset for the last subfile.
        /// </summary>
        private void DecryptLabel(string targetFile)
        {
            for (int i = 0; i < fat.SubFileInfos.Count; i++)
            {
                encryptReader.BaseStream.Seek(fat.SubFileInfos[i].LabelOffset, SeekOrigin.Begin);
                // The last subfile's labels are bounded by where the R-tree begins, since the tree
                // follows the final subfile.
                int nextOffset = header.RTreeOffset;
                if (i < (fat.SubFileInfos.Count - 1))
                {
                    nextOffset = fat.SubFileInfos[i + 1].RGNOffset;
                }
                TinyGeoFileEncryptor encryptor = new TinyGeoFileEncryptor(password);
                byte[] labelsBytes = encryptReader.ReadBytes(nextOffset - fat.SubFileInfos[i].LabelOffset);
                byte[] encryptedBytes = encryptor.GetDecryptedBytes(labelsBytes, 0, labelsBytes.Length);
                BinaryWriter writer = new BinaryWriter(new FileStream(targetFile, FileMode.Open, FileAccess.Write));
                writer.Seek(fat.SubFileInfos[i].LabelOffset, SeekOrigin.Begin);
                writer.Write(encryptedBytes);
                writer.Close();
            }
        }

        private void EncryptLabel(string targetFile)
        {
            for (int i = 0; i < fat.SubFileInfos.Count; i++)
            {
                this.encryptReader.BaseStream.Seek(fat.SubFileInfos[i].LabelOffset, SeekOrigin.Begin);
                int nextOffset = header.RTreeOffset;
                if (i < (fat.SubFileInfos.Count - 1))
                {
                    nextOffset = fat.SubFileInfos[i + 1].RGNOffset;
                }
                TinyGeoFileEncryptor encryptor = new TinyGeoFileEncryptor(password);
                byte[] labelsBytes = encryptReader.ReadBytes(nextOffset - fat.SubFileInfos[i].LabelOffset);
                byte[] encryptedBytes = encryptor.GetEncryptedBytes(labelsBytes);
                BinaryWriter writer = new BinaryWriter(new FileStream(targetFile, FileMode.Open, FileAccess.Write));
                writer.Seek(fat.SubFileInfos[i].LabelOffset, SeekOrigin.Begin);
                writer.Write(encryptedBytes);
                writer.Close();
            }
        }

        /// <summary>
        /// RGN data is handled per subdivision through the R-tree leaves, so every leaf's
        /// subdivision is passed once to the owning subfile's RGN body with the shared writer.
        /// </summary>
        private void EncryptOrDecryptRGN(string targetFile , EncryptMode encryptMode)
        {
            // Requires the R-tree from Open; rtree[0] is the root.
            List<LorroTroCRnode> leadIndecies = this.GetLeafIndecies(this.rtree[0]);
            BinaryWriter writer = new BinaryWriter(new FileStream(targetFile, FileMode.Open, FileAccess.ReadWrite));

            for (int i = 0; i < leadIndecies.Count; i++)
            {
                LorroTroSubFile subfile = this.subFiles.Find(p => p.Index == leadIndecies[i].SubFileIndex );
                // Leaves whose subfile index is not among the loaded subfiles are skipped.
                if(subfile==null)continue;
                subfile.RGNBody.EncryptOrDecrypt(leadIndecies[i].SubdivisionIndex, writer, this.password, encryptMode);
            }
            writer.Close();
        }

        /// <summary>
        /// Depth-first walk from the given node; nodes of type 0 are leaves and are collected, and
        /// every entry's child is visited recursively.
        /// </summary>
        private List<LorroTroCRnode> GetLeafIndecies(LorroTroCRnode node)
        {
            List<LorroTroCRnode> leafIndices = new List<LorroTroCRnode>();
            if (node.Type == 0)
            {
                leafIndices.Add(node);
            }
            foreach (LorroTroREntry entry in node.HomeEntrys)
            {
                leafIndices.AddRange(GetLeafIndecies(this.rtree[entry.ChildIndex]));
            }
            return leafIndices;
        }

        /// <summary>
        /// Like GetLeafIndecies but only descends into entries whose box is not out of range of the
        /// query box, so whole branches are pruned.
        /// </summary>
        private List<LorroTroCRnode> GetQueryIndices(RectangleShape box, LorroTroCRnode node)
        {
            List<LorroTroCRnode> queryIndices = new List<LorroTroCRnode>();
            if (node.Type == 0)
            {
                queryIndices.Add(node);
            }
            foreach (LorroTroREntry entry in node.HomeEntrys)
            {
                if (!entry.IsOutOfRange(box))
                {
                    queryIndices.AddRange(this.GetQueryIndices(box, this.rtree[entry.ChildIndex]));
                }
            }
            return queryIndices;
        }

        /// <summary>
        /// Layout per node: a type byte, for leaves (type 0) two UInt16 values for subfile and
        /// subdivision index, then an Int32 entry count and per entry an Int32 child index and four
        /// doubles west, south, east, north.
        /// </summary>
        public void ReadRtree()
        {
            this.rtree = new List<LorroTroCRnode>();
            BinaryReader reader = new BinaryReader(this.stream);
            int offset = header.RTreeOffset;
            reader.BaseStream.Seek(offset, SeekOrigin.Begin);
            // The first Int32 at RTreeOffset is the number of nodes.
            int Count = reader.ReadInt32();
            for (int i = 0; i < Count; i++)
            {
                byte type = reader.ReadByte();
                int subfileIndex = -1;
                int subdivisionIndex = -1;
                // Inner nodes store no indices and keep -1 for both.
                if (type == 0)
                {
                    subfileIndex = reader.ReadUInt16();
                    subdivisionIndex = reader.ReadUInt16();
                }
                LorroTroCRnode node = new LorroTroCRnode(type, subfileIndex, subdivisionIndex);
                int count = reader.ReadInt32();
                for (int j = 0; j < count; j++)
                {
                    int ChildIndex = reader.ReadInt32();
                    double west = reader.ReadDouble();
                    double south = reader.ReadDouble();
                    double east = reader.ReadDouble();
                    double north = reader.ReadDouble();
                    LorroTroREntry entry = new LorroTroREntry(ChildIndex, west, south, east, north);
                    node.HomeEntrys.Add(entry);
                }
                rtree.Add(node);
            }
            // The reader is not disposed, so the shared stream stays open for later queries.
            reader = null;
        }

        /// <summary>
        /// Returns null when no R-tree has been loaded.
        /// </summary>
        public List<Feature> Query(IEnumerable<string> ids, IEnumerable<string> returningColumnNames)
        {
            if (this.rtree == null)
            {
                return null;
            }
            Dictionary<string,int> returningColumnIndex= this.GetReturningColumns(returningColumnNames);
            List<Feature> features = this.DecodeByQueryIndex( ids, returningColumnIndex);
            return features;
        }

        /// <summary>
        /// Collects matching leaves first, then turns the box into integer file units so subfiles
        /// can filter their contents by the same range.
        /// </summary>
        public List<Feature> Query(RectangleShape box, IEnumerable<string> returningColumnNames)
        {
            if (this.rtree == null)
            {
                return null;
            }            
            List<LorroTroCRnode> queryIndeces = this.GetQueryIndices(box, this.rtree[0]);
            Dictionary<string,int> returningColumnIndex = this.GetReturningColumns(returningColumnNames);
            BoundaryRange queryBorderRange = this.GetQueryBoundaryRange(box);
            List<Feature> features = this.DecodeByQueryIndex(queryBorderRange, queryIndeces, returningColumnIndex);
            return features;
        }

        /// <summary>
        /// Each side outside the file's bounding box is clamped to the stored integer boundary;
        /// otherwise degrees are divided by degree and rounded by Convert.ToInt32, so with an
        /// extent of 360 a west of 10.0 gives 466033.78, which rounds to 466034.
        /// </summary>
        private BoundaryRange GetQueryBoundaryRange(RectangleShape rect)
        {
            BoundaryRange bRange = new BoundaryRange();
            if (rect.UpperLeftPoint.X < westBoundary)
            {
                bRange.WBoundary = (int)wBoundary;
            }
            else
            {
                bRange.WBoundary = Convert.ToInt32(rect.UpperLeftPoint.X / degree);
            }
            if (rect.LowerRightPoint.X > eastBoundary)
            {
                bRange.EBoundary = (int)eBoundary;
            }
            else
            {
                bRange.EBoundary = Convert.ToInt32(rect.LowerRightPoint.X / degree);
            }
            if (rect.UpperLeftPoint.Y > northBoundary)
            {
                bRange.NBoundary = (int)nBoundary;
            }
            else
            {
                bRange.NBoundary = Convert.ToInt32(rect.UpperLeftPoint.Y / degree);
            }
            if (rect.LowerRightPoint.Y < southBoundary)
            {
                bRange.SBoundary = (int)sBoundary;
            }
            else
            {
                bRange.SBoundary = Convert.ToInt32(rect.LowerRightPoint.Y / degree);
            }
            return bRange;
        }

        /// <summary>
        /// Maps each requested column to its position in the header's column list; names not found
        /// there are left out.
        /// </summary>
        private Dictionary<string, int> GetReturningColumns(IEnumerable<string> returningColumnNames)
        {
            Dictionary<string, int> returningColumnIndices = new Dictionary<string, int>();
            foreach (string returningColumnName in returningColumnNames)
            {
                    // Names are upper-cased before matching, so lookup depends on header names
                    // being stored upper-case; asking for "name" and "NAME" together makes Add
                    // throw on the duplicate key.
                    string columnName = returningColumnName.ToUpper();
                    if (this.header.ColumnNames.Contains(columnName))
                    { 
                        returningColumnIndices.Add(columnName, this.header.ColumnNames.IndexOf(columnName));
                    }   
            }
            return returningColumnIndices;
        }

        public void OnStreamLoading(StreamLoadingEventArgs e)
        {
            // Copied to a local so the null check and the call use the same delegate.
            EventHandler<StreamLoadingEventArgs> handler = this.StreamLoading;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Writes the R-tree in the layout ReadRtree expects and closes the writer, which also
        /// closes the shared stream.
        /// </summary>
        private void WriteRtree(List<CreaterRNode> rtree)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            // The current stream length is stored as an Int32 at offset 2, marking where the
            // appended tree will start.
            writer.BaseStream.Seek(2, SeekOrigin.Begin);
            writer.Write((int)writer.BaseStream.Length);
            writer.BaseStream.Seek(0, SeekOrigin.End);
            writer.Write(rtree.Count);
            for (int i = 0; i < rtree.Count; i++)
            {
                // The builder's type 0 is written as 1 (inner node); any other type is written as
                // 0 (leaf).
                byte type = (byte)(rtree[i].Type == (byte)0 ? 1 : 0);//0:leaf
                writer.Write(type);
                if (type == 0)//0:leaf
                {
                    // A leaf is written with its first entry's subfile and subdivision index
                    // followed by an entry count of zero.
                    writer.Write(rtree[i].HomeREntrys[0].SubfileIndex);
                    writer.Write(rtree[i].HomeREntrys[0].SubdivisionIndex);
                    writer.Write((int)0);
                }
                else
                {
                    writer.Write(rtree[i].HomeREntrys.Count);
                    foreach (CreaterREntry entry in rtree[i].HomeREntrys)
                    {
                        writer.Write(entry.ChildIndex);
                        // Written as west, south, east, north to match the read order in
                        // ReadRtree.
                        writer.Write(entry.EntrySaver.EntryBox.UpperLeftPoint.X);
                        writer.Write(entry.EntrySaver.EntryBox.LowerRightPoint.Y);
                        writer.Write(entry.EntrySaver.EntryBox.LowerRightPoint.X);
                        writer.Write(entry.EntrySaver.EntryBox.UpperLeftPoint.Y);
                    }
                }
            }
            writer.Close();
        }

        /// <summary>
        /// Any exception while copying the subfile names is replaced by a generic exception.
        /// </summary>
        public string[] ReadFAT(bool isEncrypted)
        {
            this.fat.Read(this.stream, this.header.FirstSubFileOffset, isEncrypted, this.header.Encoding, this.header.ColumnNameBlockCount,password);
            string[] fileNames = new string[this.fat.SubFileInfos.Count];
            try
            {
                for (int i = 0; i < this.fat.SubFileInfos.Count; i++)
                {
                    fileNames[i] = this.fat.SubFileInfos[i].SubFileName;
                }
            }
            catch (Exception)
            {
                throw new Exception("The File is incorrect!");
            }
            return fileNames;
        }

        /// <summary>
        /// Opens the file read-write, decodes it unencrypted, inserts one entry per subdivision and
        /// appends the resulting tree, closing the stream when done.
        /// </summary>
        public void CreateRtree()
        {
            this.stream = new FileStream(this.lorroTroFilePathName, FileMode.Open, FileAccess.ReadWrite);
            this.DecodeFAT(false);
            this.DecodeSubfiles(false);
            CreaterRTree tree = new CreaterRTree(10, 2, 0, this.extentWidthLimitation);
            // With MaxLeaves set to 1 each leaf holds one subdivision, which fits WriteRtree
            // writing only a leaf's first entry.
            tree.MaxLeaves = 1;
            for (int i = 0; i < subFiles.Count; i++)
            {
                for (int j = 0; j < subFiles[i].TREBody.SubdivisionDefines.Count; j++)
                {
                    CreaterREntry rEntry = new CreaterREntry();
                    rEntry.SubfileIndex = (ushort)subFiles[i].Index;
                    // Subdivision indices are 1-based: the first subdivision define of a subfile
                    // is stored as 1.
                    rEntry.SubdivisionIndex = (ushort)(j + 1);
                    rEntry.EntrySaver.EntryBox = new RectangleShape(subFiles[i].TREBody.SubdivisionDefines[j].WBoundary * degree,
                        subFiles[i].TREBody.SubdivisionDefines[j].NBoundary * degree,
                        subFiles[i].TREBody.SubdivisionDefines[j].EBoundary * degree,
                        subFiles[i].TREBody.SubdivisionDefines[j].SBoundary * degree);
                    tree.Insert(rEntry);
                }
            }
            // Boxes are in degrees here because each boundary was multiplied by degree above.
            WriteRtree(tree.RTree);
        }

        /// <summary>
        /// Each entry of select is a FAT position; the subfile keeps it as Index so R-tree leaves
        /// and ids can find it.
        /// </summary>
        public void CreatSubfile(int[] select, bool isEncrypted)
        {
            for (int i = 0; i < select.Length; i++)
            {
                LorroTroSubFile subFile = new LorroTroSubFile(this.fat.SubFileInfos[select[i]],this.stream,this.password,extentWidthLimitation);
                subFile.Index = select[i];
                this.subFiles.Add(subFile);
            }
            // Decodes headers for every subfile in the list, so a second call would append
            // duplicates and decode the earlier ones again.
            this.DecodeSubfileHeaders(isEncrypted);
        }

        /// <summary>
        /// Selects every FAT entry, in FAT order.
        /// </summary>
        public void CreatSubfile(bool isEncrypted)
        {
            int[] select = new int[this.fat.SubFileInfos.Count];
            for (int i = 0; i < select.Length; i++)
            {
                select[i] = i;
            }
            this.CreatSubfile(select, isEncrypted);
        }

        /// <summary>
        /// For each subfile the TRE is decoded first, then the label header with the file's
        /// encoding, then the RGN header.
        /// </summary>
        private void DecodeSubfileHeaders(bool isEncrypted)
        {
            for (int i = 0; i < this.subFiles.Count; i++)
            {
                this.subFiles[i].DecodeTRE(isEncrypted);
                this.subFiles[i].DecodeLBLHeader(this.header.Encoding);
                this.subFiles[i].DecodeRGNHeader();
            }
        }


        /// <summary>
        /// One encryptor is shared by all subfiles in the query; leaves naming a subfile that was
        /// not loaded are skipped.
        /// </summary>
        public List<Feature> DecodeByQueryIndex(BoundaryRange range,List<LorroTroCRnode> queryIndeces, Dictionary<string, int> returningColumns)
        {
            List<Feature> featureList = new List<Feature>();
            TinyGeoFileEncryptor encryptor = new TinyGeoFileEncryptor(password);

            for (int i = 0; i < queryIndeces.Count; i++)
            {
                LorroTroSubFile subFile = subFiles.Find(p => p.Index == queryIndeces[i].SubFileIndex);
                if (subFile == null) continue;
                var temp =
                    subFile.DecodeByQuery(range, queryIndeces[i].SubdivisionIndex, returningColumns, encryptor);
                foreach (Feature feature in temp)
                {
                    // Ids are prefixed with the subfile index, so for subfile 2 an Id X becomes
                    // "2-X"; the id-based overload reads this prefix back.
                    feature.Id = subFile.Index + "-" + feature.Id;
                    featureList.Add(feature);
                }
            }
            return featureList;
        }

        /// <summary>
        /// Groups the ids by subfile prefix and lets each subfile decode its own group, passing the
        /// full ids unchanged.
        /// </summary>
        public List<Feature> DecodeByQueryIndex(IEnumerable<string> ids, Dictionary<string,int> returningColumns)
        {
            List<Feature> featureList = new List<Feature>();
            TinyGeoFileEncryptor encryptor = new TinyGeoFileEncryptor(password);
            // An id with three dash-separated parts is grouped under its first part; for example
            // "2-4-7" goes to group "2".
            var idGrouping = ids.GroupBy(id =>
            {
                var keys = id.Split('-');
                if (keys.Length == 3)
                {
                    return keys[0];
                }
                // Ids with any other number of parts fall into this group, which fails
                // int.TryParse below and is skipped.
                return "a";//unused key
            });
            LorroTroSubFile subFile;
            foreach (var group in idGrouping)
            {
                int subFileIndex = 0;
                // Groups whose key names no loaded subfile return nothing.
                if (int.TryParse(group.Key, out subFileIndex))
                {
                    subFile = subFiles.Find(p => p.Index == subFileIndex);
                    if (subFile != null)
                    {
                        var temp =
                            subFile.DecodeByQuery(group.ToArray(), returningColumns, encryptor);
                         
                        foreach (Feature feature in temp)
                        {
                            feature.Id = subFile.Index + "-" + feature.Id;
                            featureList.Add(feature);
                        }

                    }
                }
            }
            var  waitingList=featureList ;
            return waitingList;
        }

        /// <summary>
        /// Closes the shared stream; the object cannot be queried afterwards.
        /// </summary>
        public void Close()
        {
            this.stream.Close();
        }
    }
}
