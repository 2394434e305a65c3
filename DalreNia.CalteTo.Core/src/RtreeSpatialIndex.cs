using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// An R-tree spatial index kept in two files: the .idx file holds the tree pages, and the
    /// .ids file beside it holds the feature ids, whose block numbers the tree records carry.
    /// </summary>
    [Serializable]
    public class RtreeSpatialIndex : SpatialIndex
    {
        /// <summary>
        /// Share of a page's capacity that each half of a split must reach.
        /// </summary>
        internal static double m_FillFactor = 0.4;

        [Obfuscation(Exclude = true)]
        private string pathFileName;
        [Obfuscation(Exclude = true)]
        private RtreeSpatialIndexReadWriteMode readWriteMode;
        [NonSerialized]
        private RtreeFile rtreeFile;
        [NonSerialized]
        private IdsEngine idsEngine;
        [NonSerialized]
        private bool hasIdx;

        internal delegate void OpenStreamLoadingDelegate(StreamLoadingEventArgs e);

        public event EventHandler<StreamLoadingEventArgs> StreamLoading;

        public RtreeSpatialIndex(string pathFileName, RtreeSpatialIndexReadWriteMode readWriteMode)
        {
            this.pathFileName = pathFileName;
            this.readWriteMode = readWriteMode;
            CanDelete = true;
        }

        /// <summary>
        /// Whether the index files were found and opened by the last Open.
        /// </summary>
        public bool HasIdx
        {
            get { return hasIdx; }
        }

        public static void CreatePointSpatialIndex(string pathFileName, RtreeSpatialIndexPageSize pageSize, RtreeSpatialIndexDataFormat dataFormat)
        {
            Create(pathFileName, Gist_Ext_Id.rt_point_ext_id, pageSize, dataFormat);
        }

        public static void CreateRectangleSpatialIndex(string pathFileName)
        {
            CreateRectangleSpatialIndex(pathFileName, RtreeSpatialIndexPageSize.EightKilobytes, RtreeSpatialIndexDataFormat.Float);
        }

        public static void CreateRectangleSpatialIndex(string pathFileName, RtreeSpatialIndexPageSize pageSize, RtreeSpatialIndexDataFormat dataFormat)
        {
            Create(pathFileName, Gist_Ext_Id.rt_rect_ext_id, pageSize, dataFormat);
        }

        /// <summary>
        /// Writes an empty tree (header page and one empty leaf) and an empty id file.
        /// </summary>
        private static void Create(string pathFileName, Gist_Ext_Id extId, RtreeSpatialIndexPageSize pageSize, RtreeSpatialIndexDataFormat dataFormat)
        {
            Validators.CheckParameterIsNotNullOrEmpty(pathFileName, "pathFileName");

            RtreeFile file = new RtreeFile();
            file.PageSize = 4096 << (int)pageSize;
            file.Create(pathFileName, extId, delegate(StreamLoadingEventArgs e) { }, dataFormat == RtreeSpatialIndexDataFormat.Float);
            file.Close();

            IdsEngine.Create(Path.ChangeExtension(pathFileName, ".ids"));
        }

        protected virtual void OnStreamLoading(StreamLoadingEventArgs e)
        {
            EventHandler<StreamLoadingEventArgs> handler = StreamLoading;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Missing files are not an error here: the index then reports HasIdx as false.
        /// </summary>
        protected override void OpenCore()
        {
            bool isReadOnly = readWriteMode != RtreeSpatialIndexReadWriteMode.ReadWrite;

            rtreeFile = new RtreeFile();
            bool treeOpened = rtreeFile.Open(pathFileName, isReadOnly, OnStreamLoading);

            bool idsOpened = false;
            if (treeOpened)
            {
                idsEngine = new IdsEngine();
                idsEngine.StreamLoading += (sender, e) => OnStreamLoading(e);
                idsOpened = idsEngine.Open(Path.ChangeExtension(pathFileName, ".ids"), readWriteMode);
            }

            hasIdx = treeOpened && idsOpened;
            if (!hasIdx)
            {
                CloseFiles();
            }
        }

        protected override void CloseCore()
        {
            CloseFiles();
        }

        public void Flush()
        {
            if (rtreeFile != null)
            {
                rtreeFile.Flush();
            }
            if (idsEngine != null)
            {
                idsEngine.Flush();
            }
        }

        /// <summary>
        /// Rereads the cached window of ids after writes.
        /// </summary>
        public void RefreashCache()
        {
            if (idsEngine != null)
            {
                idsEngine.RefreashCache();
            }
        }

        internal Node GetRoot()
        {
            CheckIndexIsOpen();
            return Node.CreateBytype(rtreeFile.GetRootNodePage());
        }

        protected override void AddCore(Feature feature)
        {
            CheckIndexIsOpen();
            Validators.CheckParameterIsNotNull(feature, "feature");

            int block = idsEngine.WriteId(feature.Id ?? string.Empty);
            Record record = CreateRecord(feature, block);
            Node[] nodes = new Node[0];
            GetRoot().InsertRecord(record, ref nodes);
        }

        /// <summary>
        /// Removes the record stored for the feature's box (or point). Among several records with
        /// that same box the one with the feature's id goes, else the first one found; a feature
        /// with no such record is ignored.
        /// </summary>
        protected override void DeleteCore(Feature feature)
        {
            CheckIndexIsOpen();
            Validators.CheckParameterIsNotNull(feature, "feature");

            Node root = GetRoot();
            Record record = CreateRecord(feature, 0);
            RECTANGLE_D rectangle = record.GetRectangle();
            ArrayList inside = new ArrayList();
            ArrayList around = new ArrayList();
            root.Contained(rectangle, ref inside);
            root.Contains(rectangle, ref around);

            int? found = null;
            foreach (int block in inside)
            {
                if (around.Contains(block))
                {
                    if (found == null)
                    {
                        found = block;
                    }
                    if (idsEngine.GetId(block) == feature.Id)
                    {
                        found = block;
                        break;
                    }
                }
            }

            if (found != null)
            {
                record.Data = (uint)found.Value;
                root.Delete(record);
            }
        }

        protected override Collection<string> GetFeatureIdsIntersectingBoundingBoxCore(RectangleShape boundingBox)
        {
            CheckIndexIsOpen();
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");

            ArrayList blocks = new ArrayList();
            GetRoot().Overlaps(ToRectangle(boundingBox), ref blocks);
            return GetIds(blocks);
        }

        /// <summary>
        /// The ids of the features whose boxes lie wholly inside the bounding box.
        /// </summary>
        public Collection<string> GetFeatureIdsWithinBoundingBox(RectangleShape boundingBox)
        {
            CheckIndexIsOpen();
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");

            ArrayList blocks = new ArrayList();
            GetRoot().Contained(ToRectangle(boundingBox), ref blocks);
            return GetIds(blocks);
        }

        /// <summary>
        /// The ids of the features meeting the rectangle given by its upper left and lower right
        /// corners. Features that would be drawn smaller than simplifyPixelBufferSize pixels
        /// across and down on a screen of the given size are left out, and their boxes go to
        /// smallBoxes instead.
        /// </summary>
        internal Collection<string> GetRecordIndexesInsideRectangle(double upperLeftX, double upperLeftY, double lowerRightX, double lowerRightY, double screenWidth, double screenHeight, int simplifyPixelBufferSize, Collection<RectangleShape> smallBoxes)
        {
            CheckIndexIsOpen();

            double resolution = Math.Max(Math.Abs(lowerRightX - upperLeftX) / screenWidth, Math.Abs(upperLeftY - lowerRightY) / screenHeight);
            ArrayList blocks = new ArrayList();
            GetRoot().Overlaps(new RECTANGLE_D(upperLeftX, lowerRightY, lowerRightX, upperLeftY), ref blocks, resolution, simplifyPixelBufferSize, smallBoxes);
            return GetIds(blocks);
        }

        /// <summary>
        /// A point index stores the feature's point (its box's center for other shapes), a
        /// rectangle index the feature's box. Coordinates are rounded as the file stores them, so
        /// the record matches what was written.
        /// </summary>
        private Record CreateRecord(Feature feature, int block)
        {
            RectangleShape box = feature.GetBoundingBox();
            RecordHeader header = new RecordHeader();
            header.elementLength = sizeof(uint);

            if (rtreeFile.GetFileType() == Gist_Ext_Id.rt_point_ext_id)
            {
                PointShape center = box.GetCenterPoint();
                header.keyLength = (ushort)RTreePoint.GetSize(rtreeFile.IsFloat);
                return new PointRecord(header, new RTreePoint(Round(center.X), Round(center.Y)), block);
            }

            header.keyLength = (ushort)RECTANGLE_D.GetSize(rtreeFile.IsFloat);
            RECTANGLE_D rectangle = new RECTANGLE_D(Round(box.UpperLeftPoint.X), Round(box.LowerRightPoint.Y), Round(box.LowerRightPoint.X), Round(box.UpperLeftPoint.Y));
            return new RectangleRecord(header, rectangle, block);
        }

        private double Round(double value)
        {
            return rtreeFile.IsFloat ? (double)(float)value : value;
        }

        private static RECTANGLE_D ToRectangle(RectangleShape boundingBox)
        {
            return new RECTANGLE_D(boundingBox.UpperLeftPoint.X, boundingBox.LowerRightPoint.Y, boundingBox.LowerRightPoint.X, boundingBox.UpperLeftPoint.Y);
        }

        private Collection<string> GetIds(ArrayList blocks)
        {
            Collection<string> ids = new Collection<string>();
            foreach (int block in blocks)
            {
                ids.Add(idsEngine.GetId(block));
            }
            return ids;
        }

        private void CheckIndexIsOpen()
        {
            if (!hasIdx)
            {
                throw new InvalidOperationException(ExceptionDescription.RtreeSpatialIndexIsNotOpen);
            }
        }

        private void CloseFiles()
        {
            if (rtreeFile != null)
            {
                rtreeFile.Close();
                rtreeFile = null;
            }
            if (idsEngine != null)
            {
                idsEngine.Close();
                idsEngine = null;
            }
            hasIdx = false;
        }
    }
}
