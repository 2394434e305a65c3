using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Serializable, but the engines marked NonSerialized (dBase, shape file, R-tree, encoding,
    /// mode) are not carried over; the plain fields such as paths, code page and simplification
    /// settings are, and CloneDeepCore and OnDeserialized rebuild the rest.
    /// </summary>
    [Serializable]
    public class ShapeFileFeatureSource : FeatureSource
    {
        private const int turnCount = 9;

        /// <summary>
        /// Reads and writes the .dbf attribute table; created in the constructor because the
        /// Encoding setter refuses to run while it is null.
        /// </summary>
        [NonSerialized]
        private GeoDbf dBaseEngine;

        /// <summary>
        /// Set by OpenCore from the read-write mode and passed to ShapeFile.Open; Read for
        /// ReadOnly, ReadWrite for ReadWrite.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private FileAccess fileAccess;

        /// <summary>
        /// Path of the R-tree .idx file; the matching .ids file is found by changing its extension.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private string indexPathFileName;

        /// <summary>
        /// When true (the default), OpenRtree opens the index and throws if it has no index data;
        /// the static helpers set it false so they can open files that have no index yet.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private bool requireIndex;

        /// <summary>
        /// Created lazily in OpenRtree and set back to null in CloseCore, so each open builds a
        /// fresh index object with the current path and mode.
        /// </summary>
        [NonSerialized]
        private RtreeSpatialIndex rTreeIndex;

        [NonSerialized]
        private ShapeFile shapeFile;

        /// <summary>
        /// Chooses read-only or read-write access for the shape file, the DBF and the R-tree at
        /// open time; ReadWriteMode refuses changes while the source is open.
        /// </summary>
        [NonSerialized]
        private ShapeFileReadWriteMode shapeFileReadWriteMode;

        [Obfuscation(Exclude = true)]
        private string shapePathFileName;

        /// <summary>
        /// Not serialized; codePage carries the same information so OnDeserialized can recreate it.
        /// </summary>
        [NonSerialized]
        private Encoding encoding;

        /// <summary>
        /// Kept in step with encoding by the Encoding setter so the encoding can be rebuilt with
        /// Encoding.GetEncoding after deserialization.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private int codePage;

        /// <summary>
        /// Pixel size below which the R-tree may merge features for drawing; 8 by default, and zero
        /// or less turns that simplification off in GetFeatureIdsForDrawingCore.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private int simplificationAreaInPixel;

        /// <summary>
        /// Filled by the R-tree during GetFeatureIdsForDrawingCore with the areas it simplified,
        /// and cleared at the start of each GetFeatureIdsForDrawing call.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Collection<RectangleShape> simplifiedAreas;

        #region Public Constructors

        /// <summary>
        /// Builds an unconfigured read-only source with empty paths; ShapePathFileName must be set
        /// before Open, and that setter also derives the index path.
        /// </summary>
        public ShapeFileFeatureSource()
            : this(string.Empty, string.Empty, ShapeFileReadWriteMode.ReadOnly)
        { }

        /// <summary>
        /// Derives the index path by swapping the extension, for example "roads.shp" gives
        /// "roads.idx", and opens read-only.
        /// </summary>
        public ShapeFileFeatureSource(string shapePathFilename)
            : this(shapePathFilename, Path.ChangeExtension(shapePathFilename, ".idx"), ShapeFileReadWriteMode.ReadOnly)
        { }

        public ShapeFileFeatureSource(string shapePathFilename, ShapeFileReadWriteMode readWriteMode)
            : this(shapePathFilename, Path.ChangeExtension(shapePathFilename, ".idx"), readWriteMode)
        { }

        public ShapeFileFeatureSource(string shapePathFilename, string indexPathFilename)
            : this(shapePathFilename, indexPathFilename, ShapeFileReadWriteMode.ReadOnly)
        { }

        public ShapeFileFeatureSource(string shapePathFilename, string indexPathFilename, ShapeFileReadWriteMode readWriteMode)
            : this(shapePathFilename, indexPathFilename, readWriteMode, Encoding.Default)
        { }

        /// <summary>
        /// Main constructor; the others chain into it with ReadOnly, a derived .idx path or
        /// Encoding.Default as defaults.
        /// </summary>
        public ShapeFileFeatureSource(string shapePathFilename, string indexPathFilename, ShapeFileReadWriteMode readWriteMode, Encoding encoding)
        {
            shapePathFileName = shapePathFilename;
            indexPathFileName = indexPathFilename;
            shapeFileReadWriteMode = readWriteMode;
            simplificationAreaInPixel = 8;
            // Must come before the Encoding assignment below, because the Encoding setter checks
            // that dBaseEngine is not null and writes the encoding into it.
            dBaseEngine = new GeoDbf();
            requireIndex = true;
            Encoding = encoding;
            simplifiedAreas = new Collection<RectangleShape>();

            // Lets transactions add, delete and change DBF columns; CommitTransactionCore checks
            // this flag before applying anything.
            CanModifyColumnStructureCore = true;
        }

        #endregion Constructors

        #region Public Properties

        public string ShapePathFileName
        {
            get { return shapePathFileName; }
            // Setting the shape path also resets the index path to the same name with ".idx", so a
            // custom index path has to be set after this property.
            set
            {
                shapePathFileName = value;
                indexPathFileName = Path.ChangeExtension(shapePathFileName, ".idx");
            }
        }

        public string IndexPathFileName
        {
            get { return indexPathFileName; }
            set { indexPathFileName = value; }
        }

        /// <summary>
        /// Gets or sets the ReadWrite Mode for the ShapeFileFeatureSource.
        /// </summary>
        public ShapeFileReadWriteMode ReadWriteMode
        {
            get { return shapeFileReadWriteMode; }
            // Throws while the source is open, since the mode is only read when the shape, DBF and
            // R-tree are opened.
            set
            {
                if (IsOpen)
                    throw new InvalidOperationException(ExceptionDescription.InvalidOperationOnALockedVariable);
                shapeFileReadWriteMode = value;
            }
        }

        /// <summary>
        /// Reports the source as editable whatever the read-write mode; CommitTransactionCore is
        /// where a read-only mode is rejected.
        /// </summary>
        public override bool IsEditable
        {
            get { return true; }
        }

        #endregion Properties

        #region Protected Properties

        /// <summary>
        /// Enables the ExecuteQuery, ExecuteScalar and ExecuteNonQuery paths that go through OLE
        /// DB.
        /// </summary>
        protected override bool CanExecuteSqlQueryCore
        {
            get { return true; }
        }

        #endregion Protected Properties

        public bool UsingSpatialIndex
        {
            // Requires an open source because rTreeIndex is only created by OpenRtree and is null
            // again after Close.
            get
            {
                Validators.CheckFeatureSourceIsOpen(IsOpen);
                return rTreeIndex.HasIdx;
            }
        }

        public bool RequireIndex
        {
            get
            {
                return requireIndex;
            }
            set
            {
                requireIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets the Encoding for the ShapeFileFeatureSource.
        /// </summary>
        public Encoding Encoding
        {
            get
            {
                Validators.CheckParameterIsNotNull(dBaseEngine, "DBaseEngine");
                return dBaseEngine.Encoding;
            }
            // Writes the encoding into the DBF engine and keeps the field and its code page in
            // step; a null value fails when its CodePage is read.
            set
            {
                Validators.CheckParameterIsNotNull(dBaseEngine, "DBaseEngine");
                dBaseEngine.Encoding = value;
                encoding = value;
                codePage = encoding.CodePage;
            }
        }

        public int SimplificationAreaInPixel
        {
            get
            {
                return simplificationAreaInPixel;
            }
            set
            {
                simplificationAreaInPixel = value;
            }
        }

        public Collection<RectangleShape> SimplifiedAreas
        {
            get { return simplifiedAreas; }
        }

        #region Public Events

        /// <summary>
        /// Raised whenever the shape file, its .shx, the DBF or the R-tree raises StreamLoading;
        /// the open methods wire those events to ShapeFileFeatureSource_StreamLoading.
        /// </summary>
        public event EventHandler<StreamLoadingEventArgs> StreamLoading;

        #endregion Public Events

        #region Clone Method

        /// <summary>
        /// Rebuilds the DBF engine when the clone from the base class comes back without one: a new
        /// GeoDbf over the .dbf next to the clone's shape path, with the same read-write mode and
        /// encoding as this instance.
        /// </summary>
        protected override FeatureSource CloneDeepCore()
        {
            ShapeFileFeatureSource clone = base.CloneDeepCore() as ShapeFileFeatureSource;

            if (clone.dBaseEngine == null)
            {
                // Cloning DbfEngine
                string dbfPathFileName = Path.ChangeExtension(clone.ShapePathFileName, ".dbf");
                clone.dBaseEngine = new GeoDbf(dbfPathFileName);
                switch (clone.ReadWriteMode)
                {
                    case ShapeFileReadWriteMode.ReadWrite:
                        clone.dBaseEngine.ReadWriteMode = DbfReadWriteMode.ReadWrite;
                        break;

                    // Any mode other than ReadWrite falls through to read-only DBF access.
                    default:
                    case ShapeFileReadWriteMode.ReadOnly:
                        clone.dBaseEngine.ReadWriteMode = DbfReadWriteMode.ReadOnly;
                        break;
                }

                // When this instance also has no engine, its encoding field is used directly,
                // since the Encoding getter would fail its null check on dBaseEngine.
                if (dBaseEngine == null)
                    clone.Encoding = encoding;
                else
                    clone.Encoding = Encoding;
            }

            return clone;
        }

        #endregion Clone Method

        #region OnStreamLoading Event

        /// <summary>
        /// Raises the <see cref="ShapeFileFeatureSource.StreamLoading"/> event.
        /// </summary>
        /// <param name="e">A <see cref="StreamLoadingEventArgs"/> that contains the event data.</param>
        protected virtual void OnStreamLoading(StreamLoadingEventArgs e)
        {
            // Copies the delegate to a local before testing it, so a handler removed between the
            // test and the call cannot leave a null delegate to invoke.
            var handler = StreamLoading;
            if (handler != null)
                handler(this, e);
        }

        #endregion OnStreamLoading Event

        #region Public Static Methods

        /// <summary>
        /// Rewrites a shapefile so that its deleted records are dropped: the checks require a valid
        /// shapefile name and an existing file before RebuildCore runs.
        /// </summary>
        public static void Rebuild(string shapePathFilename)
        {
            Validators.CheckShapeFileNameIsValid(shapePathFilename, "shapePathFileName");
            Validators.CheckFileIsExist(shapePathFilename);

            RebuildCore(shapePathFilename);
        }

        /// <summary>
        /// Copies every non-deleted feature into a new shapefile under the Temp folder, then copies
        /// the new files over the originals; a cancel from a RebuildingIndex handler or any
        /// exception leaves the originals untouched.
        /// </summary>
        private static void RebuildCore(string shapePathFilename)
        {
            // Reads the Temp environment variable and builds CalteTo\RebuildTemp under it; the
            // folder is created on first use.
            string tempFolder = Path.Combine(Environment.GetEnvironmentVariable("Temp"), "CalteTo\\RebuildTemp");
            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);

            // A GUID file name keeps concurrent rebuilds from sharing temporary files.
            string tempShapePathFilename = Path.Combine(tempFolder, Guid.NewGuid().ToString() + ".shp");

            ShapeFileFeatureLayer sourceShapeFileFeatureLayer = null;
            ShapeFileFeatureLayer targetShapeFileFeatureLayer = null;
            // Despite its name, true means the rebuilt files are not copied back; it is set on
            // cancel and on failure.
            bool needCopy = false;

            try
            {
                //Create the source file and be ready to reading feature from it.
                sourceShapeFileFeatureLayer = new ShapeFileFeatureLayer(shapePathFilename);

                sourceShapeFileFeatureLayer.Open();
                ShapeFileType shapeFileType = sourceShapeFileFeatureLayer.GetShapeFileType();

                // The new file gets the same shape type and the same DBF columns as the source, so
                // every feature can be added with all its columns.
                ShapeFileFeatureLayer.CreateShapeFile(shapeFileType, tempShapePathFilename, ((ShapeFileFeatureSource)sourceShapeFileFeatureLayer.FeatureSource).GetDbfColumns());
                targetShapeFileFeatureLayer = new ShapeFileFeatureLayer(tempShapePathFilename, ShapeFileReadWriteMode.ReadWrite);
                targetShapeFileFeatureLayer.Open();

                targetShapeFileFeatureLayer.EditTools.BeginTransaction();
                var featureCount = sourceShapeFileFeatureLayer.QueryTools.GetCount();

                // Ids are 1-based record numbers, so the loop runs from 1 up to and including the
                // count; features that come back null are skipped.
                for (int i = 1; i <= featureCount; i++)
                {
                    var feature = sourceShapeFileFeatureLayer.QueryTools.GetFeatureById(i.ToString(), ReturningColumnsType.AllColumns);

                    if (feature != null)
                    {
                        //Ignore delete feature;
                        byte[] wellKnownBinary = feature.GetWellKnownBinary();
                        // An empty geometry marks a deleted record, so such records are not copied
                        // and the output is compacted.
                        if (wellKnownBinary != null && wellKnownBinary.Length != 0)
                        {
                            // The event carries the total count and the current position so
                            // handlers can report progress, for example 250 of 1000; setting
                            // Cancel stops the rebuild.
                            var eventArgs = new RebuildingIndexShapeFileFeatureSourceEventArgs(featureCount, i, new Feature(wellKnownBinary), DateTime.Now, false, shapePathFilename);
                            OnRebuildingIndex(eventArgs);

                            // CloneDeep with all columns gives the target its own copy of geometry
                            // and attributes to add.
                            if (!eventArgs.Cancel)
                            {
                                targetShapeFileFeatureLayer.EditTools.Add(feature.CloneDeep(ReturningColumnsType.AllColumns));
                            }
                            else
                            {
                                needCopy = true;
                                break;
                            }
                        }
                    }
                }

                // All adds are written in one transaction, committed after the loop; a cancel
                // breaks out and still commits, but needCopy then stops the copy-back.
                targetShapeFileFeatureLayer.EditTools.CommitTransaction();
            }
            catch
            {
                // Any failure while reading or writing is swallowed here; its only effect is that
                // the originals are kept.
                needCopy = true;
            }
            finally
            {
                // Both layers are closed before copying so the files are not held open while they
                // are overwritten.
                if (targetShapeFileFeatureLayer != null)
                    targetShapeFileFeatureLayer.Close();

                if (sourceShapeFileFeatureLayer != null)
                    sourceShapeFileFeatureLayer.Close();

                if (!needCopy)
                {
                    // Each companion file that exists for the temporary shapefile is copied over
                    // the matching original and then deleted; missing extensions are skipped.
                    string[] extensions = new string[]
                    {
                        ".dbf", ".ids", ".idx", ".shp", ".shx", ".prj"
                    };

                    try
                    {
                        foreach (var extension in extensions)
                        {
                            var sourceFilenameWithExtension = Path.ChangeExtension(tempShapePathFilename, extension);
                            var targetFilenameWithExtension = Path.ChangeExtension(sourceShapeFileFeatureLayer.ShapePathFileName, extension);

                            if (File.Exists(sourceFilenameWithExtension))
                            {
                                // The copy overwrites the original; errors during the copy loop
                                // are swallowed, so a partial copy is possible if one file is
                                // locked.
                                File.Copy(sourceFilenameWithExtension, targetFilenameWithExtension, true);
                                File.Delete(sourceFilenameWithExtension);
                            }
                        }
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// Static event raised by the BuildIndexFile overloads before each feature is indexed;
        /// handlers can set Cancel to stop indexing.
        /// </summary>
        public static event EventHandler<BuildingIndexShapeFileFeatureSourceEventArgs> BuildingIndex;

        /// <summary>
        /// Static event raised by Rebuild for each non-deleted feature; setting Cancel stops the
        /// rebuild and leaves the original files in place.
        /// </summary>
        public static event EventHandler<RebuildingIndexShapeFileFeatureSourceEventArgs> RebuildingIndex;

        /// <summary>
        /// Raised with a null sender because index building runs in static methods with no
        /// instance.
        /// </summary>
        protected static void OnBuildingIndex(BuildingIndexShapeFileFeatureSourceEventArgs e)
        {
            var handler = BuildingIndex;
            if (handler != null)
                handler(null, e);
        }

        protected static void OnRebuildingIndex(RebuildingIndexShapeFileFeatureSourceEventArgs e)
        {
            var handler = RebuildingIndex;
            if (handler != null)
                handler(null, e);
        }

        /// <summary>
        /// Builds the default .idx next to the shapefile with no projection and no filter, and
        /// leaves an existing index alone.
        /// </summary>
        public static void BuildIndexFile(string shapePathFilename)
        {
            Validators.CheckParameterIsNotNullOrEmpty(shapePathFilename, "pathFileName");
            Validators.CheckShapeFileNameIsValid(shapePathFilename, "shapePathFileName");

            BuildIndexFile(shapePathFilename, Path.ChangeExtension(shapePathFilename, ".idx"), null, string.Empty, string.Empty, BuildIndexMode.DoNotRebuild);
        }

        public static void BuildIndexFile(string shapePathFilename, BuildIndexMode buildIndexMode)
        {
            Validators.CheckParameterIsNotNullOrEmpty(shapePathFilename, "pathFileName");
            Validators.CheckShapeFileNameIsValid(shapePathFilename, "shapePathFileName");
            Validators.CheckBuildIndexModeIsValid(buildIndexMode, "rebuildExistingIndexMode");

            BuildIndexFile(shapePathFilename, Path.ChangeExtension(shapePathFilename, ".idx"), null, string.Empty, string.Empty, buildIndexMode);
        }

        /// <summary>
        /// Like the simpler overloads, passes empty column and pattern strings, which the full
        /// overload treats as "index every record".
        /// </summary>
        public static void BuildIndexFile(string shapePathFilename, string indexPathFilename, BuildIndexMode buildIndexMode)
        {
            Validators.CheckParameterIsNotNullOrEmpty(shapePathFilename, "shapePathFileName");
            Validators.CheckParameterIsNotNullOrEmpty(indexPathFilename, "indexPathFilename");
            Validators.CheckShapeFileNameIsValid(shapePathFilename, "shapePathFileName");
            Validators.CheckBuildIndexModeIsValid(buildIndexMode, "rebuildExistingIndexMode");

            BuildIndexFile(shapePathFilename, indexPathFilename, null, string.Empty, string.Empty, buildIndexMode);
        }

        public static void BuildIndexFile(string shapePathFilename, string indexPathFilename, Projection projection, BuildIndexMode buildIndexMode)
        {
            Validators.CheckParameterIsNotNullOrEmpty(shapePathFilename, "shapePathFileName");
            Validators.CheckParameterIsNotNullOrEmpty(indexPathFilename, "indexPathFilename");
            Validators.CheckShapeFileNameIsValid(shapePathFilename, "shapePathFileName");
            Validators.CheckBuildIndexModeIsValid(buildIndexMode, "rebuildExistingIndexMode");

            BuildIndexFile(shapePathFilename, indexPathFilename, projection, string.Empty, string.Empty, buildIndexMode);
        }

        /// <summary>
        /// An empty column name together with an empty regular expression means every record is
        /// indexed; with a column name, only records whose value matches the pattern are indexed.
        /// </summary>
        public static void BuildIndexFile(string shapePathFilename, string indexPathFilename, string columnName, string regularExpression, BuildIndexMode buildIndexMode)
        {
            Validators.CheckParameterIsNotNullOrEmpty(shapePathFilename, "shapePathFileName");
            Validators.CheckShapeFileNameIsValid(shapePathFilename, "shapePathFileName");
            Validators.CheckParameterIsNotNullOrEmpty(indexPathFilename, "indexPathFileName");
            Validators.CheckParameterIsNotNull(columnName, "columnName");
            Validators.CheckParameterIsNotNull(regularExpression, "regularExpression");
            Validators.CheckBuildIndexModeIsValid(buildIndexMode, "buildIndexMode");

            BuildIndexFile(shapePathFilename, indexPathFilename, null, columnName, regularExpression, buildIndexMode);
        }

        public static void BuildIndexFile(string shapePathFilename, string indexPathFilename, Projection projection, string columnName, string regularExpression, BuildIndexMode buildIndexMode)
        {
            Validators.CheckParameterIsNotNullOrEmpty(shapePathFilename, "shapePathFileName");
            Validators.CheckShapeFileNameIsValid(shapePathFilename, "shapePathFileName");
            Validators.CheckParameterIsNotNullOrEmpty(indexPathFilename, "indexPathFileName");
            Validators.CheckParameterIsNotNull(columnName, "columnName");
            Validators.CheckParameterIsNotNull(regularExpression, "regularExpression");
            Validators.CheckBuildIndexModeIsValid(buildIndexMode, "buildIndexMode");

            BuildIndexFile(shapePathFilename, indexPathFilename, projection, columnName, regularExpression, buildIndexMode, Encoding.Default);
        }

        /// <summary>
        /// Builds the R-tree into TMP-prefixed files beside the target, then moves them over the
        /// target .idx/.ids; nothing happens when both index files exist and the mode is not
        /// Rebuild.
        /// </summary>
        public static void BuildIndexFile(string shapePathFilename, string indexPathFilename, Projection projection, string columnName, string regularExpression, BuildIndexMode buildIndexMode, Encoding encoding)
        {
            Validators.CheckParameterIsNotNullOrEmpty(shapePathFilename, "shapePathFileName");
            Validators.CheckShapeFileNameIsValid(shapePathFilename, "shapePathFileName");
            Validators.CheckParameterIsNotNullOrEmpty(indexPathFilename, "indexPathFileName");
            Validators.CheckParameterIsNotNull(columnName, "columnName");
            Validators.CheckParameterIsNotNull(regularExpression, "regularExpression");
            Validators.CheckParameterIsNotNull(encoding, "encoding");
            Validators.CheckBuildIndexModeIsValid(buildIndexMode, "buildIndexMode");

            // The temporary name is the directory plus "\TMP" plus the file name, for example
            // "dir\roads.idx" becomes "dir\TMProads.idx".
            string tmpIndexPathFilaneName = Path.GetDirectoryName(indexPathFilename) + "\\TMP" + Path.GetFileName(indexPathFilename);
            // Either missing file (.idx or .ids) forces a build, since the index needs both;
            // Rebuild forces it even when both are present.
            if (!File.Exists(indexPathFilename) || !File.Exists(Path.ChangeExtension(indexPathFilename, ".ids"))
                || buildIndexMode == BuildIndexMode.Rebuild)
            {
                // The index object is created before its file exists; CreateIndexFile writes the
                // empty file and Open is called after that.
                RtreeSpatialIndex tmpRtreeIndex = new RtreeSpatialIndex(tmpIndexPathFilaneName, RtreeSpatialIndexReadWriteMode.ReadWrite);
                //Build index and save to a temp file.
                ShapeFileFeatureSource shapeFile = new ShapeFileFeatureSource(shapePathFilename);
                shapeFile.Encoding = encoding;
                // The source is opened without requiring an index, because the index is what is
                // being built.
                shapeFile.RequireIndex = false;

                shapeFile.Open();

                // An unopened projection is opened here, and the finally block closes it whether
                // or not it was open on entry.
                if (projection != null)
                {
                    if (!projection.IsOpen)
                    {
                        projection.Open();
                    }
                }

                try
                {
                    ShapeFileType shapeType = ShapeFileType.Null;
                    ShapeFileType fileType = shapeFile.shapeFile.GetShapeFileType();
                    shapeType = fileType;

                    // The index kind follows the shape type: point files get a point index, all
                    // others a rectangle index.
                    CreateIndexFile(tmpIndexPathFilaneName, fileType);
                    tmpRtreeIndex.Open();
                    int recordCount = shapeFile.GetCount();
                    DateTime startTime = DateTime.Now;
                    for (int i = 1; i <= recordCount; i++)
                    {
                        string recordIndex = i.ToString(CultureInfo.InvariantCulture);
                        BaseShape shape = null;
                        // Point records are read in full because a point index stores the
                        // coordinates; for other types the bounding box from GetBoundingBoxById is
                        // enough for a rectangle index.
                        switch (shapeType)
                        {
                            case ShapeFileType.Point:
                            case ShapeFileType.PointZ:
                            case ShapeFileType.PointM:
                                byte[] shapeBytes = shapeFile.shapeFile.ReadRecord(Convert.ToInt32(recordIndex, CultureInfo.InvariantCulture));
                                // An empty byte array marks a deleted record and gives a null
                                // shape, so the record is skipped.
                                shape = shapeBytes.Length == 0 ? null : BaseShape.CreateShapeFromWellKnownData(shapeBytes);
                                break;

                            default:
                                // If it's not a point we only need the bounding box for the index so we can skip all of the coordinate factory and parser work which creates a huge bottleneck
                                shape = shapeFile.shapeFile.GetBoundingBoxById(Convert.ToInt32(recordIndex, CultureInfo.InvariantCulture));
                                break;
                        }

                        if (shape != null)
                        {
                            bool isMatch = false;
                            // With both filter arguments empty, every record matches.
                            if (string.IsNullOrEmpty(columnName) && string.IsNullOrEmpty(regularExpression))
                            {
                                isMatch = true;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(columnName))
                                {
                                    string dbfValue = shapeFile.GetDataFromDbf(i.ToString(CultureInfo.InvariantCulture), columnName);
                                    // The match is case-insensitive and unanchored, so a pattern
                                    // such as "^A" matches values starting with "a" or "A".
                                    isMatch = Regex.IsMatch(dbfValue, regularExpression, RegexOptions.IgnoreCase);
                                }
                            }

                            if (isMatch)
                            {
                                // The index stores the record number as the shape id, which is
                                // what later lookups turn back into record ids.
                                shape.Id = recordIndex;
                                // startTime is captured once before the loop, so every event
                                // reports the same start time.
                                var eventArgs = new BuildingIndexShapeFileFeatureSourceEventArgs(recordCount, i, new Feature(shape), startTime, false, shapePathFilename);
                                OnBuildingIndex(eventArgs);

                                if (!eventArgs.Cancel)
                                {
                                    BuildIndex(shape, tmpRtreeIndex, projection);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Flushes and closes the temporary index before the finally block moves it
                    // over the target; the move needs the file closed.
                    tmpRtreeIndex.Flush();
                    tmpRtreeIndex.Close();
                }
                finally
                {
                    // Cleanup runs on success and on failure alike: the files are closed, the
                    // temporary index is moved over the target, and any TMP files that are still
                    // left are deleted.
                    if (tmpRtreeIndex != null)
                        tmpRtreeIndex.Close();

                    if (shapeFile != null)
                    {
                        shapeFile.Close();
                    }

                    if (projection != null)
                    {
                        projection.Close();
                    }

                    // Move ShapeFile's files to destination location.
                    MoveFile(tmpIndexPathFilaneName, indexPathFilename);
                    // MoveFile deletes the target first, so an existing index is replaced even
                    // after a failure; if the temporary file is missing, the target is simply
                    // deleted.
                    MoveFile(Path.ChangeExtension(tmpIndexPathFilaneName, ".ids"), Path.ChangeExtension(indexPathFilename, ".ids"));

                    // Cleanup temp files
                    DeleteFile(tmpIndexPathFilaneName);
                    DeleteFile(Path.ChangeExtension(tmpIndexPathFilaneName, ".ids"));
                }
            }
        }

        /// <summary>
        /// Builds an index straight into the target path from in-memory features; used with the
        /// default DoNotRebuild, so an existing .idx/.ids pair is kept.
        /// </summary>
        public static void BuildIndexFile(IEnumerable<Feature> features, string indexPathFilename)
        {
            Validators.CheckParameterIsNotNull(features, "features");
            Validators.CheckParameterIsNotNullOrEmpty(indexPathFilename, "indexPathFileName");

            BuildIndexFile(features, indexPathFilename, null, BuildIndexMode.DoNotRebuild);
        }

        public static void BuildIndexFile(IEnumerable<Feature> features, string indexPathFilename, Projection projection)
        {
            Validators.CheckParameterIsNotNull(features, "features");
            Validators.CheckParameterIsNotNullOrEmpty(indexPathFilename, "indexPathFileName");
            Validators.CheckParameterIsNotNull(projection, "projection");

            BuildIndexFile(features, indexPathFilename, projection, BuildIndexMode.DoNotRebuild);
        }

        public static void BuildIndexFile(IEnumerable<Feature> features, string indexPathFilename, BuildIndexMode buildIndexMode)
        {
            Validators.CheckParameterIsNotNull(features, "features");
            Validators.CheckParameterIsNotNullOrEmpty(indexPathFilename, "indexPathFileName");
            Validators.CheckBuildIndexModeIsValid(buildIndexMode, "buildIndexMode");

            BuildIndexFile(features, indexPathFilename, null, buildIndexMode);
        }

        /// <summary>
        /// Writes straight into the target file, with no temporary copy, and only when the index is
        /// missing or Rebuild is asked for.
        /// </summary>
        public static void BuildIndexFile(IEnumerable<Feature> features, string indexPathFilename, Projection projection, BuildIndexMode buildIndexMode)
        {
            Validators.CheckParameterIsNotNull(features, "features");
            Validators.CheckParameterIsNotNullOrEmpty(indexPathFilename, "indexPathFileName");
            Validators.CheckBuildIndexModeIsValid(buildIndexMode, "buildIndexMode");

            // Either missing file (.idx or .ids) or Rebuild triggers a build; otherwise the
            // features are not enumerated at all.
            if (!File.Exists(indexPathFilename) || !File.Exists(Path.ChangeExtension(indexPathFilename, ".ids"))
                || buildIndexMode == BuildIndexMode.Rebuild)
            {
                // The index object is created before its file; the file is written by
                // CreateIndexFile once the first non-deleted feature shows which kind of index is
                // needed.
                RtreeSpatialIndex rtreeIndex = new RtreeSpatialIndex(indexPathFilename, RtreeSpatialIndexReadWriteMode.ReadWrite);
                if (projection != null)
                {
                    if (!projection.IsOpen)
                    {
                        projection.Open();
                    }
                }

                // Invalid means "not created yet"; the first non-deleted feature decides between a
                // point index and a rectangle index, and later features do not change it.
                WellKnownType wellKnownType = WellKnownType.Invalid;

                int currentNumber = 1;
                int totalCount = 0; ;

                // This first pass only counts items for progress reporting, so the sequence is
                // enumerated twice and must give the same items both times.
                foreach (var item in features)
                {
                    Feature feature = item;
                    totalCount++;
                }

                // Features with an empty geometry are treated as deleted and are not indexed, but
                // they still advance the progress number.
                foreach (Feature item in features)
                {
                    Feature feature = item;

                    //Ignore deleted feature.
                    if (feature.GetWellKnownBinary().Length > 0)
                    {
                        // If every feature is empty, no index file is created and the R-tree
                        // object is never opened before Flush and Close below.
                        if (wellKnownType == WellKnownType.Invalid)
                        {
                            wellKnownType = feature.GetWellKnownType();
                            CreateIndexFile(indexPathFilename, wellKnownType);
                            rtreeIndex.Open();
                        }

                        // Unlike the file-based overload, startTime is taken afresh for every
                        // feature.
                        DateTime startTime = DateTime.Now;
                        var eventArgs = new BuildingIndexShapeFileFeatureSourceEventArgs(totalCount, currentNumber, feature, startTime, false);
                        OnBuildingIndex(eventArgs);

                        if (!eventArgs.Cancel)
                        {
                            BuildIndex(feature.GetShape(), rtreeIndex, projection);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Counts positions in the sequence, deleted ones included, so the event's
                    // current number lines up with totalCount.
                    currentNumber++;
                }

                rtreeIndex.Flush();
                rtreeIndex.Close();

                if (projection != null)
                {
                    projection.Close();
                }
            }
        }

        #endregion Methods

        #region Private Static Methods

        /// <summary>
        /// Adds one shape to an already open R-tree, first converting it to the external projection
        /// when one is given; a null shape is ignored.
        /// </summary>
        private static void BuildIndex(BaseShape baseShape, RtreeSpatialIndex openedRtree, Projection openedProjection)
        {
            if (baseShape != null)
            {
                // Convert projection if required.
                BaseShape newBaseShape = baseShape;

                // Projection conversion returns a new shape, so the id has to be copied across or
                // the index entry would lose its record number.
                if (openedProjection != null)
                {
                    newBaseShape = openedProjection.ConvertToExternalProjection(baseShape);
                    newBaseShape.Id = baseShape.Id;
                }

                openedRtree.Add(newBaseShape);
            }
        }

        /// <summary>
        /// Detemines if this file can be created as a Dbf column by removing any reserved words
        /// </summary>
        /// <param name="columns"></param>
        public static Collection<DbfColumn> GetValidColumns(IEnumerable<DbfColumn> columns)
        {
            return GetValidColumns(columns, Encoding.Default);
        }

        /// <summary>
        /// Detemines if this file can be created as a Dbf column by removing any reserved words
        /// </summary>
        /// <param name="columns"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static Collection<DbfColumn> GetValidColumns(IEnumerable<DbfColumn> columns, Encoding encoding)
        {
            return GeoDbf.GetValidColumns(columns, encoding);
        }

        /// <summary>
        /// Detemines if this file can be created as a Dbf column by removing any reserved words
        /// </summary>
        /// <param name="columnNames"></param>
        public static Collection<string> GetValidColumnNames(IEnumerable<string> columnNames)
        {
            return GetValidColumnNames(columnNames, Encoding.Default);
        }

        /// <summary>
        /// Detemines if this file can be created as a Dbf column by removing any reserved words
        /// </summary>
        /// <param name="columnNames"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static Collection<string> GetValidColumnNames(IEnumerable<string> columnNames, Encoding encoding)
        {
            return GeoDbf.GetValidColumnNames(columnNames, encoding);
        }

        /// <summary>
        /// This method can create a ShapeFile with multiple databaseColumns.
        /// </summary>
        /// <param name="shapeType"></param>
        /// <param name="pathFilename"></param>
        /// <param name="databaseColumns"></param>
        public static void CreateShapeFile(ShapeFileType shapeType, string pathFilename, IEnumerable<DbfColumn> databaseColumns)
        {
            // Requires a valid shape type, a non-empty path and at least one DBF column; the file
            // must not exist because this overload uses DoNotOverwrite.
            Validators.CheckShapeFileTypeIsValid(shapeType, "shapeType");
            Validators.CheckParameterIsNotNullOrEmpty(pathFilename, "pathFileName");
            Validators.CheckParameterIsNotNull(databaseColumns, "databaseColumns");
            Validators.CheckDatabaseColumnsIsEmpty(databaseColumns, "databaseColumns");

            CreateShapeFile(shapeType, pathFilename, databaseColumns, Encoding.Default, OverwriteMode.DoNotOverwrite);
        }

        /// <summary>
        /// This method can create a ShapeFile with multiple databaseColumns, meanwhile it can let user decide the encoding.
        /// </summary>
        /// <param name="shapeType"></param>
        /// <param name="pathFilename"></param>
        /// <param name="databaseColumns"></param>
        /// <param name="encoding"></param>
        public static void CreateShapeFile(ShapeFileType shapeType, string pathFilename, IEnumerable<DbfColumn> databaseColumns, Encoding encoding)
        {
            Validators.CheckShapeFileTypeIsValid(shapeType, "shapeType");
            Validators.CheckParameterIsNotNullOrEmpty(pathFilename, "pathFileName");
            Validators.CheckParameterIsNotNull(databaseColumns, "databaseColumns");
            Validators.CheckDatabaseColumnsIsEmpty(databaseColumns, "databaseColumns");
            Validators.CheckParameterIsNotNull(encoding, "encoding");

            CreateShapeFile(shapeType, pathFilename, databaseColumns, encoding, OverwriteMode.DoNotOverwrite);
        }

        ///<summary>
        /// This method can create a ShapeFile with multiple databaseColumns, meanwhile it can let user decide the encoding and the overwrite mode.
        ///</summary>
        ///<param name="shapeType"></param>
        ///<param name="pathFilename"></param>
        ///<param name="databaseColumns"></param>
        ///<param name="encoding"></param>
        ///<param name="overwriteMode"></param>
        public static void CreateShapeFile(ShapeFileType shapeType, string pathFilename, IEnumerable<DbfColumn> databaseColumns, Encoding encoding, OverwriteMode overwriteMode)
        {
            Validators.CheckShapeFileTypeIsValid(shapeType, "shapeType");
            Validators.CheckParameterIsNotNullOrEmpty(pathFilename, "pathFileName");
            Validators.CheckParameterIsNotNull(databaseColumns, "databaseColumns");
            Validators.CheckDatabaseColumnsIsEmpty(databaseColumns, "databaseColumns");
            Validators.CheckOverwriteModeIsValid(overwriteMode, "overwriteMode");
            Validators.CheckParameterIsNotNull(encoding, "encoding");
            Validators.CheckShapeFileNameIsValid(pathFilename, "pathFileName");

            // With Overwrite, existing target files are replaced later by MoveFile, which deletes
            // each target before moving.
            if (overwriteMode == OverwriteMode.DoNotOverwrite)
            {
                Validators.CheckFileIsNotExist(pathFilename);
            }

            // Builds the .shp, .dbf and .idx under a TMP-prefixed name in the same folder and
            // moves them into place only after all were created.
            string tmpPathFileName = Path.GetDirectoryName(pathFilename) + "\\TMP" + Path.GetFileName(pathFilename);
            try
            {
                //Create shape file.
                ShapeFile.CreateShapeFile(tmpPathFileName, shapeType);

                //Put into this method for improving performance.
                //because compaing to create related index based on blank ShapeFile, create based on a file with full of records is faster.
                GeoDbf.CreateDbfFile(Path.ChangeExtension(tmpPathFileName, ".dbf"), databaseColumns, OverwriteMode.DoNotOverwrite, encoding);

                // Create index file.
                CreateIndexFile(Path.ChangeExtension(tmpPathFileName, ".idx"), shapeType);

                // Move ShapeFile's files to destination location.
                MoveFile(tmpPathFileName, pathFilename);
                // The .dbt, .ids and .shx moves depend on files the helpers may or may not have
                // written; MoveFile skips a missing source after deleting the target.
                MoveFile(Path.ChangeExtension(tmpPathFileName, ".dbf"), Path.ChangeExtension(pathFilename, ".dbf"));
                MoveFile(Path.ChangeExtension(tmpPathFileName, ".dbt"), Path.ChangeExtension(pathFilename, ".dbt"));
                MoveFile(Path.ChangeExtension(tmpPathFileName, ".idx"), Path.ChangeExtension(pathFilename, ".idx"));
                MoveFile(Path.ChangeExtension(tmpPathFileName, ".ids"), Path.ChangeExtension(pathFilename, ".ids"));
                MoveFile(Path.ChangeExtension(tmpPathFileName, ".shx"), Path.ChangeExtension(pathFilename, ".shx"));
            }
            finally
            {
                // After a successful run the moves have already taken these files, so the deletes
                // only clear leftovers from a failed run.
                DeleteFile(tmpPathFileName);
                DeleteFile(Path.ChangeExtension(tmpPathFileName, ".dbf"));
                DeleteFile(Path.ChangeExtension(tmpPathFileName, ".dbt"));
                DeleteFile(Path.ChangeExtension(tmpPathFileName, ".idx"));
                DeleteFile(Path.ChangeExtension(tmpPathFileName, ".ids"));
                DeleteFile(Path.ChangeExtension(tmpPathFileName, ".shx"));
            }
        }

        /// <summary>
        /// Get all dBase's column collLection.
        /// </summary>
        /// <returns>all dBase's column collLection.</returns>
        public Collection<DbfColumn> GetDbfColumns()
        {
            // Requires an open source; DBF columns are numbered from 1 to ColumnCount inclusive.
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Collection<DbfColumn> dbfColumns = new Collection<DbfColumn>();
            for (int i = 1; i <= dBaseEngine.ColumnCount; i++)
            {
                DbfColumn column = dBaseEngine.GetColumn(i);
                dbfColumns.Add(column);
            }

            return dbfColumns;
        }

        /// <summary>
        /// Copy dBase and shape file column structure.
        /// </summary>
        /// <param name="sourceShapePathFilename">the original shape file</param>
        /// <param name="targetShapePathFilename">the new shape file</param>
        ///
        public static void CloneShapeFileStructure(string sourceShapePathFilename, string targetShapePathFilename)
        {
            // Defaults to DoNotOverwrite, so the target must not exist yet.
            Validators.CheckParameterIsNotNullOrEmpty(sourceShapePathFilename, "sourceShapePathFileName");
            Validators.CheckShapeFileNameIsValid(sourceShapePathFilename, "sourceShapePathFileName");

            Validators.CheckParameterIsNotNullOrEmpty(targetShapePathFilename, "targetShapePathFileName");
            Validators.CheckShapeFileNameIsValid(targetShapePathFilename, "targetShapePathFileName");

            CloneShapeFileStructure(sourceShapePathFilename, targetShapePathFilename, OverwriteMode.DoNotOverwrite);
        }

        public static void CloneShapeFileStructure(string sourceShapePathFilename, string targetShapePathFilename, OverwriteMode overwriteMode)
        {
            Validators.CheckParameterIsNotNullOrEmpty(sourceShapePathFilename, "sourceShapePathFileName");
            Validators.CheckShapeFileNameIsValid(sourceShapePathFilename, "sourceShapePathFileName");

            Validators.CheckParameterIsNotNullOrEmpty(targetShapePathFilename, "targetShapePathFileName");
            Validators.CheckShapeFileNameIsValid(targetShapePathFilename, "targetShapePathFileName");

            Validators.CheckOverwriteModeIsValid(overwriteMode, "overwriteMode");

            CloneShapeFileStructure(sourceShapePathFilename, targetShapePathFilename, overwriteMode, Encoding.Default);
        }

        public static void CloneShapeFileStructure(string sourceShapePathFilename, string targetShapePathFilename, OverwriteMode overwriteMode, Encoding encoding)
        {
            Validators.CheckParameterIsNotNullOrEmpty(sourceShapePathFilename, "sourceShapePathFileName");
            Validators.CheckShapeFileNameIsValid(sourceShapePathFilename, "sourceShapePathFileName");

            Validators.CheckParameterIsNotNullOrEmpty(targetShapePathFilename, "targetShapePathFileName");
            Validators.CheckShapeFileNameIsValid(targetShapePathFilename, "targetShapePathFileName");

            Validators.CheckOverwriteModeIsValid(overwriteMode, "overwriteMode");
            Validators.CheckParameterIsNotNull(encoding, "encoding");

            // Opens the source without requiring an index just to read its column list and shape
            // type, closing it before the target is created.
            ShapeFileFeatureSource sourceShapeFile = new ShapeFileFeatureSource(sourceShapePathFilename);
            sourceShapeFile.RequireIndex = false;
            Collection<DbfColumn> columns = new Collection<DbfColumn>();
            ShapeFileType shapeFileType;
            try
            {
                sourceShapeFile.Open();
                columns = sourceShapeFile.GetDbfColumns();
                // If Open throws, the finally block closes the source and the exception passes on,
                // so shapeFileType is never read unassigned.
                shapeFileType = sourceShapeFile.shapeFile.ShapeFileType;
            }
            finally
            {
                if (sourceShapeFile != null)
                {
                    sourceShapeFile.Close();
                }
            }

            // The target gets the source's columns and shape type but no records, and a fresh
            // empty index is created by CreateShapeFile.
            CreateShapeFile(shapeFileType, targetShapePathFilename, columns, encoding, overwriteMode);
        }

        /// <summary>
        /// Check if all record is valid and complete.
        /// </summary>
        /// <returns>validated result, if it's an empty string, that means all records are valid. otherwise, return the wrong records, and put these wrong records into a collLection.</returns>
        public Dictionary<string, string> Validate()
        {
            // Returns a map from record id to a problem description; records with no problem are
            // left out, so an empty map means every record passed.
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Dictionary<string, string> validatedResult = new Dictionary<string, string>();

            // Throws before any record is read if the shape type is not one the checks support.
            Validators.CheckShapeFileTypeIsSupported(shapeFile.ShapeFileType);

            int recordCount = shapeFile.GetRecordCount();
            // Record numbers run from 1 to recordCount inclusive.
            for (int i = 1; i < recordCount + 1; i++)
            {
                string resultLog = string.Empty;
                try
                {
                    resultLog = shapeFile.CheckRecordIsValid(i);
                }
                catch (Exception ex)
                {
                    // An exception is recorded as its message followed by a period and the stack
                    // trace, so one bad record does not stop the check of the others.
                    resultLog += ex.Message + "." + ex.StackTrace;
                }
                finally
                {
                    if (!string.IsNullOrEmpty(resultLog))
                    {
                        validatedResult.Add(i.ToString(CultureInfo.InvariantCulture), resultLog);
                    }
                }
            }

            return validatedResult;
        }

        /// <summary>
        /// Add a boolean column in the dbf file.
        /// </summary>
        /// <param name="columnName">the column name to insert.</param>
        public void AddColumnBoolean(string columnName)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(columnName, "columnName");

            dBaseEngine.AddBoolColumn(columnName);
        }

        /// <summary>
        /// Add a date column in the dbf file.
        /// </summary>
        /// <param name="columnName">The column name to insert.</param>
        public void AddColumnDate(string columnName)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(columnName, "columnName");

            dBaseEngine.AddDateField(columnName);
        }

        /// <summary>
        /// Add a double column in the dbf file.
        /// </summary>
        /// <param name="columnName">The column name to insert.</param>
        /// <param name="totalLength">The total column length of the double parameter.</param>
        /// <param name="precisionLength">The decimal length of the double parameter.</param>
        public void AddColumnDouble(string columnName, int totalLength, int precisionLength)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(columnName, "ColumnName");
            // The total length must be above zero while the precision may be zero, so a column of
            // length 10 with 0 decimals is accepted.
            Validators.CheckIfInputValueIsBiggerThan(totalLength, "totalLength", 0, RangeCheckingInclusion.ExcludeValue);
            Validators.CheckIfInputValueIsBiggerThan(precisionLength, "precisionLength", 0, RangeCheckingInclusion.IncludeValue);

            dBaseEngine.AddDoubleColumn(columnName, totalLength, precisionLength);
        }

        /// <summary>
        /// Add a integer column in the dbf file.
        /// </summary>
        /// <param name="columnName">The column name to insert.</param>
        /// <param name="length">The integer column's length to insert.</param>
        public void AddColumnInteger(string columnName, int length)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(columnName, "columnName");
            Validators.CheckIfInputValueIsBiggerThan(length, "length", 0, RangeCheckingInclusion.ExcludeValue);

            dBaseEngine.AddIntField(columnName, length);
        }

        /// <summary>
        /// Add a memo column in the dbf file.
        /// </summary>
        /// <param name="columnName">The column name to insert.</param>
        public void AddColumnMemo(string columnName)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(columnName, "columnName");

            // Uses 10 as the memo pointer length when none is given.
            dBaseEngine.AddMemoField(columnName, 10);
        }

        /// <summary>
        /// Add a memo column in the dbf file.
        /// </summary>
        /// <param name="columnName">the column name to insert.</param>
        /// <param name="memoValueLength">the memo pointer value length.</param>
        public void AddColumnMemo(string columnName, int memoValueLength)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(columnName, "columnName");
            Validators.CheckIfInputValueIsBiggerThan(memoValueLength, "memoPointerLength", 0, RangeCheckingInclusion.ExcludeValue);

            dBaseEngine.AddMemoField(columnName, memoValueLength);
        }

        /// <summary>
        /// Add a string column in the dbf file.
        /// </summary>
        /// <param name="columnName">the column name to insert.</param>
        /// <param name="length">the string pointer value length.</param>
        public void AddColumnString(string columnName, int length)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(columnName, "columnName");
            Validators.CheckIfInputValueIsBiggerThan(length, "length", 0, RangeCheckingInclusion.ExcludeValue);

            dBaseEngine.AddStringField(columnName, length);
        }

        /// <summary>
        /// Get the specified data from the dbf.
        /// </summary>
        /// <param name="id">The id of the shape</param>
        /// <param name="columnName">the specified column name.</param>
        /// <returns>the specified data.</returns>
        public string GetDataFromDbf(string id, string columnName)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(columnName, "columnName");
            // The id is converted to an int before the check, so a non-numeric id fails in
            // Convert.ToInt32 with a FormatException; ids below 1 are rejected.
            Validators.CheckIfInputValueIsBiggerThan(Convert.ToInt32(id, CultureInfo.InvariantCulture), "id", 1, RangeCheckingInclusion.IncludeValue);

            string dataValue = dBaseEngine.ReadFieldAsString(Convert.ToInt32(id, CultureInfo.InvariantCulture), columnName);

            return dataValue;
        }

        /// <summary>
        /// Get one record from dbf.
        /// </summary>
        /// <param name="id">The record index.</param>
        /// <returns>one record from dbf, the result is a dictionary, the key is the dbf column, the value is the data to the related column.</returns>
        public Dictionary<string, string> GetDataFromDbf(string id)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckIfInputValueIsBiggerThan(Convert.ToInt32(id, CultureInfo.InvariantCulture), "id", 1, RangeCheckingInclusion.IncludeValue);

            var dataRecords = dBaseEngine.ReadRecordAsString(Convert.ToInt32(id, CultureInfo.InvariantCulture));
            return dataRecords;
        }

        /// <summary>
        /// Get the specified record of the dbf and corresponding to the specified dbf column.
        /// </summary>
        /// <param name="id">the record index.</param>
        /// <param name="returningColumnNames">the specified dbf column setting.</param>
        /// <returns>the specified record of the dbf and corresponding to the specified dbf column.</returns>
        public Dictionary<string, string> GetDataFromDbf(string id, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(returningColumnNames, "columnNames");
            Validators.CheckParameterIsNotNull(id, "id");
            // Each column is then read with a separate field read, and a column name that appears
            // twice makes Dictionary.Add throw.
            Validators.CheckIfInputValueIsBiggerThan(Convert.ToInt32(id, CultureInfo.InvariantCulture), "id", 1, RangeCheckingInclusion.IncludeValue);

            Dictionary<string, string> recordContentDictionary = new Dictionary<string, string>();
            foreach (string columnName in returningColumnNames)
            {
                string dataValue = GetDataFromDbf(id, columnName);
                recordContentDictionary.Add(columnName, dataValue);
            }

            return recordContentDictionary;
        }

        /// <summary>
        /// Get the row with the specified columnNames value.
        /// </summary>
        /// <param name="id">the row index, start with 1.</param>
        /// <param name="returningColumnNamesType"></param>
        /// <returns>the row with the specified columnNames value.</returns>
        public Dictionary<string, string> GetDataFromDbf(string id, ReturningColumnsType returningColumnNamesType)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckReturningColumnNamesTypeIsValid(returningColumnNamesType, "returningColumnNamesType");

            // Turns the returning-columns option into an explicit list of names, which the
            // overload above then reads one by one.
            Collection<string> returningColumnNames = GetReturningColumnNames(returningColumnNamesType);

            Dictionary<string, string> recordContentDictionary = GetDataFromDbf(id, returningColumnNames);
            return recordContentDictionary;
        }

        /// <summary>
        /// Get the specified data from the dbf.
        /// </summary>
        /// <param name="ids">The id of the shapes</param>
        /// <returns>The features collection</returns>
        public Collection<Dictionary<string, string>> GetDataFromDbf(IEnumerable<string> ids)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(ids, "ids");

            Collection<Dictionary<string, string>> features = new Collection<Dictionary<string, string>>();

            foreach (string id in ids)
            {
                // Returns one dictionary per id in the same order as the ids, read through the
                // single-record overload.
                Dictionary<string, string> feature = GetDataFromDbf(id);
                features.Add(feature);
            }

            return features;
        }

        /// <summary>
        /// Get the specified data from the dbf.
        /// </summary>
        /// <param name="ids">The id of the shapes</param>
        /// <param name="columnName">The dbf column name</param>
        /// <returns>The features collection </returns>
        public Collection<Dictionary<string, string>> GetDataFromDbf(IEnumerable<string> ids, string columnName)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(ids, "ids");
            Validators.CheckParameterIsNotNull(columnName, "columnName");

            Collection<Dictionary<string, string>> features = new Collection<Dictionary<string, string>>();

            Dictionary<string, string> feature = null;

            foreach (string id in ids)
            {
                // A new dictionary per id keeps the entries separate; each one holds the single
                // requested column.
                feature = new Dictionary<string, string>();

                string onlyValue = GetDataFromDbf(id, columnName);
                feature.Add(columnName, onlyValue);
                features.Add(feature);
            }

            return features;
        }

        /// <summary>
        /// Get the specified record of the dbf and corresponding to the specified dbf column.
        /// </summary>
        /// <param name="ids">the record index.</param>
        /// <param name="columnNames">the specified dbf column setting.</param>
        /// <returns>the specified record of the dbf and corresponding to the specified dbf column.</returns>
        public Collection<Dictionary<string, string>> GetDataFromDbf(IEnumerable<string> ids, IEnumerable<string> columnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(ids, "ids");
            Validators.CheckParameterIsNotNull(columnNames, "columnNames");

            Collection<Dictionary<string, string>> features = new Collection<Dictionary<string, string>>();

            Dictionary<string, string> feature = null;
            foreach (string id in ids)
            {
                feature = GetDataFromDbf(id, columnNames);
                features.Add(feature);
            }

            return features;
        }

        /// <summary>
        /// Get the specified record of the dbf and corresponding to the specified dbf column.
        /// </summary>
        /// <param name="ids">the record index.</param>
        /// <param name="returningColumnNamesType">the specified dbf column setting.</param>
        /// <returns>the specified record of the dbf and corresponding to the specified dbf column.</returns>
        public Collection<Dictionary<string, string>> GetDataFromDbf(IEnumerable<string> ids, ReturningColumnsType returningColumnNamesType)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckReturningColumnNamesTypeIsValid(returningColumnNamesType, "returningColumnNamesType");

            Collection<string> returningColumnNames = GetReturningColumnNames(returningColumnNamesType);
            return GetDataFromDbf(ids, returningColumnNames);
        }

        /// <summary>
        /// Update the dbf, change value to the specified record and corresponding column.
        /// </summary>
        /// <param name="id">the RecordId</param>
        /// <param name="columnName">the column name of the data to change.</param>
        /// <param name="value">the value to write</param>
        public void UpdateDbfData(string id, string columnName, string value)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(columnName, "columnName");
            Validators.CheckParameterIsNotNull(value, "value");
            Validators.CheckParameterIsNotNull(id, "id");
            // The id must be between 1 and the DBF record count inclusive, for example 1 to 250
            // for a 250-row table.
            Validators.CheckIfInputValueIsInRange(Convert.ToInt32(id, CultureInfo.InvariantCulture), "id", 1, RangeCheckingInclusion.IncludeValue,
                dBaseEngine.RecordCount, RangeCheckingInclusion.IncludeValue);

            dBaseEngine.WriteField(Convert.ToInt32(id, CultureInfo.InvariantCulture), columnName, value);
            // Flushes after every single field, so a multi-column update flushes once per column.
            dBaseEngine.Flush();
        }

        /// <summary>
        /// Update the dbf, change value to the specified record and corresponding columns
        /// </summary>
        /// <param name="id">the RecordId</param>
        /// <param name="columnNames">the column names of the data to change.</param>
        /// <param name="values">the values to write</param>
        public void UpdateDbfData(string id, IEnumerable<string> columnNames, IEnumerable<string> values)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(columnNames, "columnNames");
            Validators.CheckParameterIsNotNull(values, "values");
            Validators.CheckParameterIsNotNull(id, "id");
            Validators.CheckIfInputValueIsInRange(Convert.ToInt32(id, CultureInfo.InvariantCulture), "id", 1, RangeCheckingInclusion.IncludeValue,
                dBaseEngine.RecordCount, RangeCheckingInclusion.IncludeValue);

            // Columns and values are paired by position; values must have at least as many items
            // as columns, and any extra values are ignored.
            List<string> columnNameList = new List<string>(columnNames);
            List<string> valueList = new List<string>(values);

            Dictionary<string, string> columnWithValues = new Dictionary<string, string>();
            // A column name that appears twice makes Dictionary.Add throw before anything is
            // written.
            for (int i = 0; i < columnNameList.Count; i++)
            {
                columnWithValues.Add(columnNameList[i], valueList[i]);
            }

            // Columns the DBF does not have are dropped before writing, so unknown names are
            // ignored rather than failing the update.
            columnWithValues = FilterFieldValue(columnWithValues);

            foreach (KeyValuePair<string, string> item in columnWithValues)
            {
                UpdateDbfData(id, item.Key, item.Value);
            }
        }

        /// <summary>
        /// Runs a non-query SQL statement against the .dbf through OLE DB and returns the affected
        /// row count; -1 is only kept if the command is never executed and the exception is
        /// propagated.
        /// </summary>
        protected override int ExecuteNonQueryCore(string sqlStatement)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(sqlStatement, "sqlStatement");
            Validators.CheckSqlStatementIsSupported(sqlStatement);
            Validators.CheckFeatureSourceCanExecuteSqlQuery(CanExecuteSqlQuery);

            // The DBF engine is closed during the command and reopened in the finally block, so
            // the provider can open the file and the source is usable again whether the statement
            // succeeds or fails.
            OleDbCommand cmd = null;
            int result = -1;
            try
            {
                //Close the opened file to void conflict
                dBaseEngine.Close();

                //Replace the sqlStatement to the actually file name
                sqlStatement = ReplaceTableName(sqlStatement);

                //Excuting the SQl statement
                cmd = GetOleDbCommand(sqlStatement);
                result = cmd.ExecuteNonQuery();
            }
            finally
            {
                // Disposing the connection here closes the one GetOleDbCommand opened, releasing
                // the file before dBaseEngine reopens it.
                if (cmd != null)
                {
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                }

                dBaseEngine.Open();
            }

            return result;
        }

        /// <summary>
        /// Same close-run-reopen sequence as ExecuteNonQueryCore, returning the first column of the
        /// first row.
        /// </summary>
        protected override object ExecuteScalarCore(string sqlStatement)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(sqlStatement, "sqlStatement");
            Validators.CheckFeatureSourceCanExecuteSqlQuery(CanExecuteSqlQuery);

            OleDbCommand cmd = null;
            object result = null;
            try
            {
                //Close the opened file to void conflict
                dBaseEngine.Close();

                //Replace the sqlStatement to the actually file name
                sqlStatement = ReplaceTableName(sqlStatement);

                //Excuting the SQl statement
                cmd = GetOleDbCommand(sqlStatement);
                result = cmd.ExecuteScalar();
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Connection.Dispose();
                    cmd.Dispose();
                }

                dBaseEngine.Open();
            }

            return result;
        }

        /// <summary>
        /// Same close-run-reopen sequence, filling a DataTable through a data adapter.
        /// </summary>
        protected override DataTable ExecuteQueryCore(string sqlStatement)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(sqlStatement, "sqlStatement");
            Validators.CheckFeatureSourceCanExecuteSqlQuery(CanExecuteSqlQuery);

            DataTable tableResult = new DataTable();
            // The invariant culture keeps the table's sorting and formatting independent of the
            // machine's culture.
            tableResult.Locale = CultureInfo.InvariantCulture;

            OleDbCommand queryCommand = null;
            OleDbDataAdapter adapterResult = null;
            try
            {
                //Close the opened file to void conflict
                dBaseEngine.Close();

                //Replace the sqlStatement to the actually file name
                sqlStatement = ReplaceTableName(sqlStatement);

                //Excuting the SQl statement
                queryCommand = GetOleDbCommand(sqlStatement);
                adapterResult = new OleDbDataAdapter(queryCommand);

                adapterResult.Fill(tableResult);
            }
            finally
            {
                if (queryCommand != null)
                {
                    queryCommand.Connection.Dispose();
                    queryCommand.Dispose();
                }

                if (adapterResult != null)
                {
                    adapterResult.Dispose();
                }

                dBaseEngine.Open();
            }

            return tableResult;
        }

        /// <summary>
        /// Opens a dBase IV OLE DB connection whose data source is the folder that holds the
        /// shapefile, so tables are named by file name, and returns a command bound to it; callers
        /// dispose both.
        /// </summary>
        private OleDbCommand GetOleDbCommand(string sqlStatement)
        {
            OleDbConnection conn;
            // The Jet 4.0 provider has no 64-bit build, so 64-bit processes use the ACE 12.0
            // provider instead.
            if (Environment.Is64BitProcess)
            {
                conn = new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + Path.GetDirectoryName(ShapePathFileName) + "\\;"
                            + "Extended Properties=dBASE IV;User ID=Admin;Password=");
            }
            else
            {
                conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.GetDirectoryName(ShapePathFileName) + "\\;"
                            + "Extended Properties=dBASE IV;User ID=Admin;Password=");
            }

            // The connection is opened here. The callers dispose it together with the command in
            // their finally blocks.
            if (conn.State != ConnectionState.Open)
                conn.Open();

            OleDbCommand cmd = new OleDbCommand(sqlStatement, conn);
            return cmd;
        }

        /// <summary>
        /// Requires an open source; reads the type recorded by the shape file.
        /// </summary>
        public ShapeFileType GetShapeFileType()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            return shapeFile.GetShapeFileType();
        }

        /// <summary>
        /// Numbers records starting from 1.
        /// </summary>
        public static void BuildRecordIdColumn(string shapeFilename, string fieldname, BuildRecordIdMode rebuildNeeded)
        {
            Validators.CheckFileIsExist(shapeFilename);
            Validators.CheckParameterIsNotNullOrEmpty(fieldname, "fieldName");
            Validators.CheckRebuildRecordIdModeIsValid(rebuildNeeded, "rebuild");

            BuildRecordIdColumn(shapeFilename, fieldname, rebuildNeeded, 1);
        }

        public static void BuildRecordIdColumn(string shapeFilename, string fieldname, BuildRecordIdMode rebuildNeeded, int startNumber)
        {
            Validators.CheckFileIsExist(shapeFilename);
            Validators.CheckParameterIsNotNullOrEmpty(fieldname, "fieldName");
            Validators.CheckRebuildRecordIdModeIsValid(rebuildNeeded, "rebuild");

            BuildRecordIdColumn(shapeFilename, fieldname, rebuildNeeded, startNumber, Encoding.Default);
        }

        /// <summary>
        /// Adds an integer id column, or refills it, writing consecutive numbers into every record;
        /// an existing column is only rewritten when the mode is Rebuild.
        /// </summary>
        public static void BuildRecordIdColumn(string shapeFilename, string fieldname, BuildRecordIdMode rebuildNeeded, int startNumber, Encoding encoding)
        {
            Validators.CheckFileIsExist(shapeFilename);
            Validators.CheckParameterIsNotNullOrEmpty(fieldname, "fieldName");
            Validators.CheckRebuildRecordIdModeIsValid(rebuildNeeded, "rebuild");
            Validators.CheckParameterIsNotNull(encoding, "encoding");

            ShapeFileFeatureSource shapeFile = null;
            try
            {
                // Opened read-write without requiring an index because only the DBF is changed.
                shapeFile = new ShapeFileFeatureSource(shapeFilename, ShapeFileReadWriteMode.ReadWrite);
                shapeFile.RequireIndex = false;
                shapeFile.Encoding = encoding;
                shapeFile.Open();

                // GetColumnNumber returns -1 when the column is absent.
                bool bFieldNameFound = (shapeFile.dBaseEngine.GetColumnNumber(fieldname) != -1);

                // A missing column is always created and filled; an existing one is refilled only
                // in Rebuild mode, otherwise the file is left as it is.
                if (!bFieldNameFound || rebuildNeeded == BuildRecordIdMode.Rebuild)
                {
                    shapeFile.UpdateDbfDataForBuildId(fieldname, startNumber, bFieldNameFound);
                }
            }
            finally
            {
                if (shapeFile != null)
                {
                    shapeFile.Close();
                }
            }
        }

        /// <summary>
        /// Copies every feature of the source into a new shapefile, converting each to the
        /// projection's external side, and then rebuilds the target's index from the written file.
        /// </summary>
        public static void SaveToProjection(string sourceShapeFile, string targetShapeFile, Projection projection, OverwriteMode overwriteMode)
        {
            Validators.CheckShapeFileNameIsValid(sourceShapeFile, "sourceShapeFile");
            Validators.CheckShapeFileNameIsValid(targetShapeFile, "targetShapeFile");
            Validators.CheckParameterIsNotNull(projection, "projection");
            Validators.CheckOverwriteModeIsValid(overwriteMode, "overwriteMode");

            // With DoNotOverwrite the target must not exist; with Overwrite,
            // CloneShapeFileStructure replaces it.
            if (overwriteMode == OverwriteMode.DoNotOverwrite)
            {
                Validators.CheckFileIsNotExist(targetShapeFile);
            }

            // The source is opened without requiring an index because it is read sequentially by
            // record id.
            ShapeFileFeatureSource sourceShapeFileFeatureSource = new ShapeFileFeatureSource(sourceShapeFile);
            sourceShapeFileFeatureSource.RequireIndex = false;

            try
            {
                sourceShapeFileFeatureSource.Open();

                // Creates the empty target with the source's columns and shape type, including an
                // empty index, so the target below can open with RequireIndex left true.
                CloneShapeFileStructure(sourceShapeFile, targetShapeFile, overwriteMode);

                // Opened read-write so features can be added in transactions.
                ShapeFileFeatureSource targetShapeFileFeatureSource = new ShapeFileFeatureSource(targetShapeFile, ShapeFileReadWriteMode.ReadWrite);
                try
                {
                    targetShapeFileFeatureSource.Open();
                    projection.Open();
                    int recordCount = sourceShapeFileFeatureSource.GetCount();
                    for (int i = 1; i <= recordCount; i++)
                    {
                        // A new transaction starts after every commit, so records are written in
                        // batches.
                        if (!targetShapeFileFeatureSource.IsInTransaction)
                        {
                            targetShapeFileFeatureSource.BeginTransaction();
                        }

                        string id = i.ToString(CultureInfo.InvariantCulture);
                        Feature sourceFeature = sourceShapeFileFeatureSource.GetFeatureById(id, ReturningColumnsType.AllColumns);

                        // Deleted records come back without geometry and are left out.
                        if (sourceFeature.GetWellKnownBinary() != null)
                        {
                            projection.UpdateToExternalProjection(sourceFeature);

                            // Entity might not exist in the database, so use the insert command.
                            targetShapeFileFeatureSource.AddFeature(sourceFeature);
                        }

                        // Commits every 10,000 records to bound the size of the pending
                        // transaction, for example after records 10000, 20000 and so on; the
                        // finally block commits the rest.
                        if (i % 10000 == 0)
                        {
                            targetShapeFileFeatureSource.CommitTransaction();
                        }
                    }
                }
                finally
                {
                    // Commits whatever is still buffered, also when the loop throws, before the
                    // projection and target are closed.
                    if (targetShapeFileFeatureSource.IsInTransaction)
                    {
                        targetShapeFileFeatureSource.CommitTransaction();
                    }

                    projection.Close();
                    targetShapeFileFeatureSource.Close();
                }

                // Rebuilds the target's index from the written records once the file is closed.
                BuildIndexFile(targetShapeFile, BuildIndexMode.Rebuild);
            }
            finally
            {
                sourceShapeFileFeatureSource.Close();
            }
        }

        #endregion Public Static Methods

        #region Private Methods

        /// <summary>
        /// Adds the column if needed (upper-cased, integer, width 7) and writes startNumber + index
        /// - 1 into each row, so with startNumber 100 record 1 gets 100 and record 3 gets 102.
        /// </summary>
        private void UpdateDbfDataForBuildId(string fieldName, int startNumber, bool fieldNameFound)
        {
            if (!fieldNameFound)
            {
                // The name is upper-cased here and in the writes below, so the writes find the
                // column under the same name.
                AddColumnInteger(fieldName.ToUpperInvariant(), 7);
            }

            for (int index = 1; index <= GetCount(); index++)
            {
                // Each write goes through UpdateDbfData, which flushes the DBF once per record.
                UpdateDbfData(index.ToString(CultureInfo.InvariantCulture), fieldName.ToUpperInvariant(), (startNumber + index - 1).ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Maps the read-write mode onto file access for the shape file and the R-tree, then opens
        /// the shape file, the DBF and the index in that order.
        /// </summary>
        protected override void OpenCore()
        {
            fileAccess = FileAccess.Read;
            RtreeSpatialIndexReadWriteMode rTreeFileAccess = RtreeSpatialIndexReadWriteMode.ReadOnly;

            if (shapeFileReadWriteMode == ShapeFileReadWriteMode.ReadWrite)
            {
                fileAccess = FileAccess.ReadWrite;
                rTreeFileAccess = RtreeSpatialIndexReadWriteMode.ReadWrite;
            }
            OpenShapeFile();
            OpenDbfFile();
            OpenRtree(rTreeFileAccess);
        }

        /// <summary>
        /// Creates the R-tree object on first use, and opens it only when an index is required; a
        /// required index that has no data makes the open fail.
        /// </summary>
        private void OpenRtree(RtreeSpatialIndexReadWriteMode rTreeFileAccess)
        {
            if (rTreeIndex == null)
            {
                rTreeIndex = new RtreeSpatialIndex(indexPathFileName, rTreeFileAccess);
            }
            rTreeIndex.StreamLoading += new EventHandler<StreamLoadingEventArgs>(ShapeFileFeatureSource_StreamLoading);

            if (requireIndex)
            {
                rTreeIndex.Open();
            }

            // When requireIndex is false the index is not opened, and later queries check HasIdx
            // to choose between the R-tree and the base-class scan.
            if (!rTreeIndex.HasIdx && requireIndex)
            {
                throw new InvalidOperationException(ExceptionDescription.IndexFileNotExisted);
            }
        }

        /// <summary>
        /// Points the DBF engine at the .dbf beside the shape path, applies the stored encoding and
        /// the read-write mode, then opens it.
        /// </summary>
        private void OpenDbfFile()
        {
            if (dBaseEngine == null)
            {
                dBaseEngine = new GeoDbf();
            }

            // Applies the stored encoding only when it differs from the engine's current one.
            if (!(dBaseEngine.Encoding == encoding))
                dBaseEngine.Encoding = encoding;

            dBaseEngine.StreamLoading += new EventHandler<StreamLoadingEventArgs>(ShapeFileFeatureSource_StreamLoading);
            // The DBF path is always derived from the shape path, so the two cannot point at
            // different datasets.
            string pathFileName = Path.ChangeExtension(shapePathFileName, ".dbf");
            dBaseEngine.PathFileName = pathFileName;
            DbfReadWriteMode dbfReadWriteMode = DbfReadWriteMode.ReadOnly;
            if (shapeFileReadWriteMode == ShapeFileReadWriteMode.ReadWrite)
            {
                dbfReadWriteMode = DbfReadWriteMode.ReadWrite;
            }
            dBaseEngine.ReadWriteMode = dbfReadWriteMode;
            dBaseEngine.Open();
        }

        /// <summary>
        /// Reuses the ShapeFile object across opens, wiring its and its .shx's StreamLoading events
        /// before opening with the access chosen in OpenCore.
        /// </summary>
        private void OpenShapeFile()
        {
            if (shapeFile == null)
            {
                shapeFile = new ShapeFile();
            }
            shapeFile.StreamLoading += new EventHandler<StreamLoadingEventArgs>(ShapeFileFeatureSource_StreamLoading);
            shapeFile.Shx.StreamLoading += new EventHandler<StreamLoadingEventArgs>(ShapeFileFeatureSource_StreamLoading);
            shapeFile.PathFilename = shapePathFileName;
            shapeFile.Open(fileAccess);
        }

        /// <summary>
        /// Each part is closed only if it was created; the R-tree is also set to null so the next
        /// open builds it again from the current path and mode.
        /// </summary>
        protected override void CloseCore()
        {
            if (shapeFile != null)
            {
                shapeFile.Close();
            }
            if (dBaseEngine != null)
            {
                dBaseEngine.Close();
            }
            if (rTreeIndex != null)
            {
                rTreeIndex.Close();
                rTreeIndex = null;
            }
        }

        /// <summary>
        /// Applies a transaction buffer and reports successes, failures and their reasons; a
        /// failure in one item is recorded and does not stop the others.
        /// </summary>
        protected override TransactionResult CommitTransactionCore(TransactionBuffer transactions)
        {
            Validators.CheckParameterIsNotNull(transactions, "transactions");
            Validators.CheckShapeIsWriteable(shapeFileReadWriteMode);
            Validators.CheckParameterIsNotNull(transactions, "transactionBuffer");
            Validators.CheckShapeFileIsEditable(shapeFile.GetShapeFileType());
            Validators.CheckCanModifyColumnStructure(CanModifyColumnStructure);

            TransactionResult transactionResult = new TransactionResult();
            // Column changes run first so the adds and edits below write into the final DBF
            // layout.
            CommitColumnChanges(transactions, transactionResult);

            Dictionary<string, Feature> addBuffer = transactions.AddBuffer;

            //Add operation
            foreach (Feature feature in addBuffer.Values)
            {
                Feature addedFeature = feature;
                // Each add is attempted on its own, and the failure reason is keyed by the
                // feature's id.
                try
                {
                    AddRecord(addedFeature);

                    // The success and failure counts cover column operations, adds, deletes and
                    // edits together.
                    transactionResult.TotalSuccessCount += 1;
                }
                catch (Exception ex)
                {
                    transactionResult.TotalFailureCount += 1;
                    transactionResult.FailureReasons.Add(addedFeature.Id, ex.ToString());
                }
            }

            //Delete operation
            Collection<string> deleteBuffer = transactions.DeleteBuffer;
            // Ids are parsed to integers so they sort numerically; as strings "10" would sort
            // before "9".
            List<int> deleteIndexs = new List<int>();

            foreach (string item in deleteBuffer)
            {
                deleteIndexs.Add(Convert.ToInt32(item, CultureInfo.InvariantCulture));
            }

            //Sorting is important, if we want to delete reverse order.
            deleteIndexs.Sort();
            deleteIndexs.Reverse();

            // Records are deleted from the highest id to the lowest, per the sorting comment
            // above.
            foreach (int deletingId in deleteIndexs)
            {
                try
                {
                    DeleteRecord(deletingId);

                    transactionResult.TotalSuccessCount += 1;
                }
                catch (Exception ex)
                {
                    transactionResult.TotalFailureCount += 1;
                    transactionResult.FailureReasons.Add(deletingId.ToString(CultureInfo.InvariantCulture), ex.ToString());
                }
            }

            //Refresh shapefile and rtree information in shape file header and rtree index to the new BBOX after deleted a shape file.
            if (deleteIndexs.Count > 0)
            {
                //First, check if rindex is open
                if (rTreeIndex != null && rTreeIndex.HasIdx)
                {
                    // With an index loaded, the new extent is read from the minimum bounding box
                    // of the R-tree's root instead of scanning every record.
                    RECTANGLE_D bbox = rTreeIndex.GetRoot().GetMBB();

                    // A root box equal to the type's default value is not written to the header.
                    if (!bbox.Equals(default(RECTANGLE_D)))
                    {
                        //Apply to shx header
                        shapeFile.Shx.FileHeader.BoundingBox = new ShapeFileBoundingBox
                        {
                            MinX = bbox.leftBottomPoint.X,
                            MaxY = bbox.rightTopPoint.Y,
                            MaxX = bbox.rightTopPoint.X,
                            MinY = bbox.leftBottomPoint.Y
                        };
                    }
                }
                else //If no rtree index attached to file, still need to compute bbox, not from rtree root
                {
                    // Without an index, the extent is recomputed by reading every record's
                    // geometry and growing a box to include it.
                    int count = GetCountCore();

                    RectangleShape bbox = null;
                    for (int i = 1; i <= count; i++)
                    {
                        Feature feature = GetFeatureById(i.ToString(), ReturningColumnsType.NoColumns);

                        // Only records whose geometry is not null add to the extent; if none do,
                        // bbox stays null and the header is left unchanged.
                        if (feature.GetWellKnownBinary() != null)
                        {
                            RectangleShape bboxTemp = feature.GetBoundingBox();

                            if (bbox == null)
                            {
                                bbox = bboxTemp;
                            }
                            else
                            {
                                bbox.ExpandToInclude(bboxTemp);
                            }
                        }
                    }

                    // The rectangle's upper-left corner gives MinX and MaxY and its lower-right
                    // corner gives MaxX and MinY.
                    if (bbox != null)
                    {
                        //Apply to shx header
                        shapeFile.Shx.FileHeader.BoundingBox = new ShapeFileBoundingBox
                        {
                            MinX = bbox.UpperLeftPoint.X,
                            MaxY = bbox.UpperLeftPoint.Y,
                            MaxX = bbox.LowerRightPoint.X,
                            MinY = bbox.LowerRightPoint.Y
                        };
                    }
                }
            }

            //Edit operatioin
            Dictionary<string, Feature> editBuffer = transactions.EditBuffer;
            // Edits run after the deletes, so they address record ids as they stand after
            // deletion.
            foreach (Feature feature in editBuffer.Values)
            {
                Feature updatedFeature = feature;

                try
                {
                    UpdateRecord(updatedFeature);

                    transactionResult.TotalSuccessCount += 1;
                }
                catch (Exception ex)
                {
                    transactionResult.TotalFailureCount += 1;
                    transactionResult.FailureReasons.Add(updatedFeature.Id, ex.ToString());
                }
            }

            // Any single failure, including one from the column step, marks the whole result as
            // Failure, even though the successful operations were already applied.
            if (transactionResult.TotalFailureCount == 0)
            {
                transactionResult.TransactionResultStatus = TransactionResultStatus.Success;
            }
            else
            {
                transactionResult.TransactionResultStatus = TransactionResultStatus.Failure;
            }

            // Shape file, DBF and, when present, the index are flushed, and the shape and index
            // caches refreshed, so reads after the commit see the changes.
            shapeFile.Flush();
            dBaseEngine.Flush();

            if (rTreeIndex.HasIdx)
            {
                rTreeIndex.Flush();
            }

            shapeFile.RefreashCache();

            rTreeIndex.RefreashCache();

            return transactionResult;
        }

        /// <summary>
        /// Applies column renames in place, rebuilds the DBF when columns are deleted or change
        /// type or length, and then adds new columns.
        /// </summary>
        private void CommitColumnChanges(TransactionBuffer transactions, TransactionResult transactionResult)
        {
            bool rebuildColumns = false;

            //filter the edit columns
            Dictionary<string, FeatureSourceColumn> filteredEditColumns = new Dictionary<string, FeatureSourceColumn>();

            #region Filter available edit columns and detect whether we need to rebuild dbf file.

            //Delete column operation
            if (transactions.DeleteColumnBuffer.Count > 0)
            {
                // Any column deletion forces a full DBF rebuild.
                rebuildColumns = true;
            }

            //detect update column difference.
            if (transactions.UpdateColumnBuffer.Count > 0)
            {
                foreach (KeyValuePair<string, FeatureSourceColumn> item in transactions.UpdateColumnBuffer)
                {
                    // Updates for columns the DBF does not have are skipped.
                    if (dBaseEngine.GetColumnNumber(item.Key) != -1)
                    {
                        DbfColumn currentDbfColumn = dBaseEngine.GetColumn(item.Key);

                        // The rename check ignores case, so changing only the case of a name does
                        // not rename the column.
                        bool nameSame = currentDbfColumn.ColumnName.Equals(item.Value.ColumnName, StringComparison.InvariantCultureIgnoreCase);
                        string columnType = "string";
                        if (!string.IsNullOrEmpty(item.Value.TypeName))
                        {
                            columnType = item.Value.TypeName;
                        }
                        // The current type's enum name is lower-cased and compared with the
                        // requested type name; an empty requested type counts as "string".
                        bool typeSame = currentDbfColumn.ColumnType.ToString("g").ToLowerInvariant().Equals(columnType);
                        bool lengthSame = currentDbfColumn.MaxLength.Equals(item.Value.MaxLength);

                        //We need to check if edit column operation changes dbf columns' type or maxlength.
                        if (!typeSame || !lengthSame)
                        {
                            // A type or length change needs a rebuild; the requested column is
                            // remembered under the current DBF name so GetNewDbfColumns can match
                            // it.
                            rebuildColumns = true;

                            filteredEditColumns.Add(currentDbfColumn.ColumnName, item.Value);
                        }

                        // A rename is done in place through the DBF engine and does not by itself
                        // trigger a rebuild.
                        if (!nameSame)
                        {
                            int columnNumber = dBaseEngine.GetColumnNumber(currentDbfColumn.ColumnName);
                            // If the column was queued for rebuild under its old name, it is
                            // re-added under the new name read back from the engine, so
                            // GetNewDbfColumns finds it after the rename.
                            bool rekey = filteredEditColumns.Remove(currentDbfColumn.ColumnName);
                            dBaseEngine.UpdateColumnName(columnNumber, item.Value.ColumnName);
                            if (rekey)
                            {
                                filteredEditColumns.Add(dBaseEngine.GetColumn(columnNumber).ColumnName, item.Value);
                            }
                            continue;
                        }
                    }
                }
            }

            #endregion Filter available edit columns and detect whether we need to rebuild dbf file.

            #region Rebuid dbf file.

            // Writes a new DBF with the new column layout to the temp folder, copies every row
            // into it by column name, then copies it over the live .dbf.
            if (rebuildColumns)
            {
                // GetTemporaryFolder ends with a backslash, so the file name can be appended
                // directly.
                string tmpDbfPathFileName = GetTemporaryFolder() + Path.GetFileName(dBaseEngine.PathFileName);

                // The new layout includes columns from the add buffer as well as the changed old
                // columns and leaves out deleted ones.
                Collection<DbfColumn> newDbfColumns = GetNewDbfColumns(filteredEditColumns);
                try
                {
                    // Create Target DBF File
                    GeoDbf.CreateDbfFile(tmpDbfPathFileName, newDbfColumns, OverwriteMode.Overwrite, dBaseEngine.Encoding);

                    GeoDbf targetDbfEngine = new GeoDbf(tmpDbfPathFileName, DbfReadWriteMode.ReadWrite);
                    targetDbfEngine.Open();

                    //Add every record from the oldDbf to the new Dbf file.
                    for (int index = 0; index < shapeFile.GetRecordCount(); index++)
                    {
                        // Rows are matched by position: row index + 1 in the old DBF goes to the
                        // same row number in the new one, for as many rows as the shape file has.
                        Dictionary<string, object> records = dBaseEngine.ReadRecord(index + 1);
                        object[] newRecords = new object[newDbfColumns.Count];
                        for (int j = 0; j < newDbfColumns.Count; j++)
                        {
                            // Values are carried over by column name; columns that are new or
                            // renamed away stay null in the new row.
                            if (records.ContainsKey(newDbfColumns[j].ColumnName))
                            {
                                newRecords[j] = records[newDbfColumns[j].ColumnName];
                            }
                        }
                        targetDbfEngine.WriteRecord(index + 1, newRecords);
                    }

                    targetDbfEngine.Flush();
                    targetDbfEngine.Close();

                    // The live DBF is closed before it is overwritten, and its attributes are
                    // reset so a read-only .dbf can be replaced.
                    dBaseEngine.Close();
                    File.SetAttributes(dBaseEngine.PathFileName, FileAttributes.Normal);
                    File.Copy(tmpDbfPathFileName, dBaseEngine.PathFileName, true);
                    File.Delete(tmpDbfPathFileName);

                    //Reopen current dbfEngine.
                    dBaseEngine.Open();
                }
                catch (Exception ex)
                {
                    // A rebuild failure is recorded under an empty key, so only one such failure
                    // per commit fits in FailureReasons.
                    transactionResult.TotalFailureCount += 1;
                    transactionResult.FailureReasons.Add(string.Empty, ex.ToString());
                }
            }

            #endregion Rebuid dbf file.

            #region Add column operation

            // Adds go through AddDbfColumn, which skips columns already present, so columns
            // already written by the rebuild above are not added twice.
            foreach (FeatureSourceColumn item in transactions.AddColumnBuffer)
            {
                try
                {
                    AddDbfColumn(item);
                    transactionResult.TotalSuccessCount += 1;
                }
                catch (Exception ex)
                {
                    transactionResult.TotalFailureCount += 1;
                    transactionResult.FailureReasons.Add(item.ColumnName, ex.ToString());
                    continue;
                }
            }
            #endregion Add column operation

            #region Rebind Dbf file

            // Makes sure the DBF is open again even if the rebuild failed after closing it, then
            // flushes.
            if (!dBaseEngine.IsOpen)
            {
                dBaseEngine.Open();
            }

            dBaseEngine.Flush();

            #endregion Rebind Dbf file
        }

        /// <summary>
        /// Builds the column list for a DBF rebuild: first the columns in the add buffer, then the
        /// existing columns with requested type and length changes, leaving out deleted ones.
        /// </summary>
        private Collection<DbfColumn> GetNewDbfColumns(Dictionary<string, FeatureSourceColumn> filteredEditColumns)
        {
            Collection<DbfColumn> newDbfColumns;
            Collection<string> addedNewColumnNames;

            #region create the new DbfColumns
            newDbfColumns = new Collection<DbfColumn>();
            addedNewColumnNames = new Collection<string>();

            // Reads the TransactionBuffer property rather than a parameter, so this must run while
            // the transaction being committed is still current.
            foreach (FeatureSourceColumn addColumn in TransactionBuffer.AddColumnBuffer)
            {
                int decimalLength = 0;
                // New double columns get 6 decimal places.
                if (addColumn.TypeName.ToLowerInvariant() == "double")
                {
                    decimalLength = 6;
                }

                newDbfColumns.Add(new DbfColumn(addColumn.ColumnName, GetDbfColumnType(addColumn.TypeName),
                    addColumn.MaxLength, decimalLength));

                addedNewColumnNames.Add(addColumn.ColumnName.ToLowerInvariant());
            }

            // Existing columns are taken in their DBF order and changed in place where an edit was
            // requested.
            Collection<DbfColumn> oldDbfCols = GetDbfColumns();
            foreach (DbfColumn item in oldDbfCols)
            {
                if (filteredEditColumns.ContainsKey(item.ColumnName))
                {
                    FeatureSourceColumn fieldSourceColumn = filteredEditColumns[item.ColumnName];

                    DbfColumn dbfColumn = fieldSourceColumn as DbfColumn;

                    item.ColumnType = GetDbfColumnType(fieldSourceColumn.TypeName);

                    // For a DbfColumn with decimals, the stored length drops the decimals and one
                    // place for the separator: MaxLength 12 with 4 decimals gives Length 7.
                    if ((dbfColumn) != null && fieldSourceColumn.MaxLength > 1 && dbfColumn.DecimalLength > 0)
                    {
                        // Minus one extra length to account for the decimal separator
                        item.Length = fieldSourceColumn.MaxLength - dbfColumn.DecimalLength - 1;
                    }
                    else
                    {
                        item.Length = fieldSourceColumn.MaxLength;
                    }
                    if (dbfColumn != null)
                        item.DecimalLength = dbfColumn.DecimalLength;
                    // Doubles and floats left with no decimals get 6, so a type change to double
                    // does not produce integer-only values.
                    if ((item.ColumnType == DbfColumnType.Double || item.ColumnType == DbfColumnType.Float) && item.DecimalLength == 0)
                    {
                        item.DecimalLength = 6;
                    }
                }

                // Columns named in the delete buffer are left out here, which removes every
                // deleted existing column.
                if (!newDbfColumns.Contains(item) && !TransactionBuffer.DeleteColumnBuffer.Contains(item.ColumnName))
                {
                    newDbfColumns.Add(item);
                    addedNewColumnNames.Add(item.ColumnName.ToLowerInvariant());
                }
            }

            //Remove the deleted columns;
            foreach (string deleteColumName in TransactionBuffer.DeleteColumnBuffer.Where(d => !oldDbfCols.Any(o => o.ColumnName.Equals(d, StringComparison.OrdinalIgnoreCase))))
            {
                // The delete loop only sees names that are not existing columns, so it removes
                // columns that were both added and deleted in the same transaction.
                if (addedNewColumnNames.Contains(deleteColumName.ToLowerInvariant()))
                {
                    int index = -1;
                    foreach (DbfColumn columnItem in newDbfColumns)
                    {
                        if (columnItem.ColumnName.ToLowerInvariant() == deleteColumName.ToLowerInvariant())
                        {
                            //Have find the delete column;
                            index = newDbfColumns.IndexOf(columnItem);
                            break;
                        }
                    }

                    // The lowercase-name check above uses the same comparison, so index -1 should
                    // not occur here; the continue just skips it if it does.
                    if (index == -1)
                    {
                        continue;
                    }
                    else
                    {
                        //Remove the delete column from the new Dbf column collection.
                        newDbfColumns.RemoveAt(index);
                    }
                }
            }

            #endregion create the new DbfColumns
            return newDbfColumns;
        }

        /// <summary>
        /// Reads every record from 1 to the shape record count, with attributes only when columns
        /// were requested, and skips none.
        /// </summary>
        protected override Collection<Feature> GetAllFeaturesCore(IEnumerable<string> returningColumnNames)
        {
            Collection<Feature> features = new Collection<Feature>();
            int recordCount = shapeFile.GetRecordCount();

            CultureInfo enUS = CultureInfo.InvariantCulture;
            Dictionary<string, string> propertyDictionary = null;

            // With no requested columns, propertyDictionary stays null and the features carry no
            // attributes.
            bool isNull = CheckIsNull(returningColumnNames);
            for (int i = 1; i <= recordCount; i++)
            {
                if (!isNull)
                {
                    propertyDictionary = GetDataFromDbf(i.ToString(enUS), returningColumnNames);
                }

                byte[] wellKnownBinary = shapeFile.ReadRecord(i);
                features.Add(new Feature(wellKnownBinary, i.ToString(enUS), propertyDictionary));
            }
            return features;
        }

        /// <summary>
        /// Returns the DBF columns in file order; GetColumnNameAlias is fed the names seen so far.
        /// </summary>
        protected override Collection<FeatureSourceColumn> GetColumnsCore()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            Collection<FeatureSourceColumn> columns = new Collection<FeatureSourceColumn>();
            Collection<string> addedColumnNames = new Collection<string>();

            for (int i = 1; i <= dBaseEngine.ColumnCount; i++)
            {
                DbfColumn column = dBaseEngine.GetColumn(i);
                string alias = GetColumnNameAlias(column.ColumnName, addedColumnNames);
                addedColumnNames.Add(alias);
                columns.Add(column);
            }

            return columns;
        }

        /// <summary>
        /// Returns the extent recorded by the shape file.
        /// </summary>
        protected override RectangleShape GetBoundingBoxCore()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            return shapeFile.GetShapeBoundingBox();
        }

        /// <summary>
        /// Ids below 1 are rejected; a non-numeric id fails in Convert.ToInt32 before the check.
        /// </summary>
        protected override RectangleShape GetBoundingBoxByIdCore(string id)
        {
            Validators.CheckIfInputValueIsBiggerThan(Convert.ToInt32(id, CultureInfo.InvariantCulture), "id", 1, RangeCheckingInclusion.IncludeValue);

            return shapeFile.GetBoundingBoxById(Convert.ToInt32(id));
        }

        /// <summary>
        /// With an index, the result is every indexed id that neither intersects nor lies within
        /// the box; without one, the base class handles it.
        /// </summary>
        protected override Collection<Feature> GetFeaturesOutsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(boundingBox, "boungingBox");
            Validators.CheckShapeIsValidForOperation(boundingBox);

            Collection<Feature> testFeatures = new Collection<Feature>();
            if (rTreeIndex.HasIdx)
            {
                // A box from the lowest to the highest double value takes in every indexed id.
                RectangleShape worldBoundingBox = new RectangleShape(double.MinValue, double.MaxValue, double.MaxValue, double.MinValue);
                Collection<string> availableIdLst = rTreeIndex.GetFeatureIdsIntersectingBoundingBox(worldBoundingBox);
                Collection<string> insideIdList = rTreeIndex.GetFeatureIdsIntersectingBoundingBox(boundingBox);
                Collection<string> withIdList = rTreeIndex.GetFeatureIdsWithinBoundingBox(boundingBox);
                Collection<string> resultLst = new Collection<string>();

                foreach (string item in availableIdLst)
                {
                    // An id outside the box is neither in the intersecting list nor in the within
                    // list; Contains on a Collection is a linear search, so this step grows with
                    // the product of the list sizes.
                    if (!insideIdList.Contains(item) && !withIdList.Contains(item))
                    {
                        resultLst.Add(item);
                    }
                }

                testFeatures = GetFeaturesByIdsCore(resultLst, returningColumnNames);
            }
            else
            {
                // Without an index the base class does the work.
                testFeatures = base.GetFeaturesOutsideBoundingBoxCore(boundingBox, returningColumnNames);
            }

            return testFeatures;
        }

        /// <summary>
        /// With an index, the R-tree's bounding-box intersection test gives the candidate ids, and
        /// the records are then read by id.
        /// </summary>
        protected override Collection<Feature> GetFeaturesInsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(boundingBox, "boungingBox");
            Validators.CheckShapeIsValidForOperation(boundingBox);

            Collection<Feature> testFeatures = new Collection<Feature>();
            if (rTreeIndex.HasIdx)
            {
                Collection<string> idLst = rTreeIndex.GetFeatureIdsIntersectingBoundingBox(boundingBox);

                testFeatures = GetFeaturesByIdsCore(idLst, returningColumnNames);
            }
            else
            {
                testFeatures = base.GetFeaturesInsideBoundingBoxCore(boundingBox, returningColumnNames);
            }

            return testFeatures;
        }

        /// <summary>
        /// Scans every DBF row and compares the column value case-insensitively, for example "Main
        /// St" matches "MAIN ST".
        /// </summary>
        protected override Collection<Feature> GetFeaturesByColumnValueCore(string columnName, string columnValue, IEnumerable<string> returningColumnNames)
        {
            GeoCollection<Feature> foundFeatures = new GeoCollection<Feature>();

            int recordCount = dBaseEngine.RecordCount;
            for (int i = 1; i <= recordCount; i++)
            {
                string currentValue = dBaseEngine.ReadFieldAsString(i, columnName);
                if (string.Compare(currentValue, columnValue, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    Collection<Feature> features = GetFeaturesByIdsCore(new[] { i.ToString() }, returningColumnNames);
                    // A matching row whose geometry is deleted gives no feature from
                    // GetFeaturesByIdsCore, so an empty Feature is added in its place.
                    if (features.Count == 0)
                    {
                        features.Add(new Feature());
                    }
                    foundFeatures.Add(features[0]);
                }
            }

            return foundFeatures;
        }

        /// <summary>
        /// Finds ids to draw for a view, converting the box to the internal projection first and
        /// thinning the result to about MaxRecordsToDraw.
        /// </summary>
        public Collection<string> GetFeatureIdsForDrawing(RectangleShape boundingBox, double screenWidth, double screenHeight)
        {
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");

            // The box is copied so the caller's box is not changed by the projection conversion.
            RectangleShape convertedBbox = (RectangleShape)boundingBox.CloneDeep();
            if (Projection != null)
            {
                convertedBbox = ConvertToInternalProjectionCall(convertedBbox);
            }

            // Clears the areas from the previous call before the R-tree adds the areas for this
            // one.
            simplifiedAreas.Clear();

            Collection<string> featureIds = GetFeatureIdsForDrawingCore(convertedBbox, screenWidth, screenHeight);
            Collection<string> presentableFeatureIds = featureIds;
            if (presentableFeatureIds != null)
            {
                // Thinning applies only when MaxRecordsToDraw is positive and the count is over
                // it; a null id list from a source without an index passes through as null.
                if (presentableFeatureIds.Count > MaxRecordsToDraw && MaxRecordsToDraw > 0)
                {
                    presentableFeatureIds = new Collection<string>();
                    // Keeps every pageSize-th id; with integer division, 25,000 ids and a limit of
                    // 10,000 give pageSize 2, so 12,500 ids are kept.
                    int pageSize = featureIds.Count / MaxRecordsToDraw;

                    for (int index = 0; index < featureIds.Count; index += pageSize)
                    {
                        presentableFeatureIds.Add(featureIds[index]);
                    }
                }
            }

            return presentableFeatureIds;
        }

        /// <summary>
        /// Returns null when no index is loaded; otherwise asks the R-tree for ids in the box.
        /// </summary>
        protected virtual Collection<string> GetFeatureIdsForDrawingCore(RectangleShape boundingBox, double screenWidth, double screenHeight)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(boundingBox, "boungingBox");
            Validators.CheckShapeIsValidForOperation(boundingBox);

            Collection<string> featureIds = null;

            if (rTreeIndex != null && rTreeIndex.HasIdx)
            {
                ShapeFileType currentShapeFileType = GetShapeFileType();

                // For types other than Point, with a positive simplification size, the R-tree gets
                // the screen size too, so it can merge features that come out smaller than
                // simplificationAreaInPixel pixels and record those areas in simplifiedAreas.
                if (simplificationAreaInPixel > 0 && currentShapeFileType != ShapeFileType.Point)
                {
                    featureIds = rTreeIndex.GetRecordIndexesInsideRectangle(boundingBox.UpperLeftPoint.X, boundingBox.UpperLeftPoint.Y, boundingBox.LowerRightPoint.X, boundingBox.LowerRightPoint.Y, screenWidth, screenHeight, simplificationAreaInPixel, simplifiedAreas);
                }
                else
                {
                    featureIds = rTreeIndex.GetFeatureIdsIntersectingBoundingBox(boundingBox);
                }
            }

            return featureIds;
        }

        /// <summary>
        /// With an index, reads the features whose boxes meet the view; large polygon sets are
        /// drawn with tiny polygons replaced by their bounding rectangles.
        /// </summary>
        protected override Collection<Feature> GetFeaturesForDrawingCore(RectangleShape boundingBox, double screenWidth, double screenHeight, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(returningColumnNames, "returningColumnNames");
            Validators.CheckParameterIsNotNull(boundingBox, "boundingBox");
            Validators.CheckParameterIsValid(boundingBox, "boundingBox");
            Validators.CheckValueIsBiggerThanZero(screenWidth, "screenWidth");
            Validators.CheckValueIsBiggerThanZero(screenHeight, "screenHeight");

            Collection<Feature> testFeatures = new Collection<Feature>();

            if (rTreeIndex.HasIdx)
            {
                List<int> idList = new List<int>();
                Collection<string> idLst = rTreeIndex.GetFeatureIdsIntersectingBoundingBox(boundingBox);
                // Same thinning as in GetFeatureIdsForDrawing: every pageSize-th id when there are
                // more ids than MaxRecordsToDraw.
                if (idLst.Count > MaxRecordsToDraw && MaxRecordsToDraw > 0)
                {
                    int pageSize = idLst.Count / MaxRecordsToDraw;

                    for (int index = 0; index < idLst.Count; index += pageSize)
                    {
                        idList.Add(Convert.ToInt32((idLst[index]), CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    foreach (string item in idLst)
                    {
                        idList.Add(Convert.ToInt32(item, CultureInfo.InvariantCulture));
                    }
                }

                //Add dispose for memery realse.
                if (idLst != null)
                {
                    // Only the integer list is used after this point, so the string list is
                    // cleared to release it early.
                    idLst.Clear();
                    idLst = null;
                }

                bool isNull = CheckIsNull(returningColumnNames);

                ShapeFileType shapeFileType = shapeFile.ShapeFileType;
                int processCount = 0;

                // Below 50,000 ids, or for types other than Polygon, every record is read in full.
                if (idList.Count < 50000 || shapeFileType != ShapeFileType.Polygon)
                {
                    foreach (int id in idList)
                    {
                        // Reports progress before each feature; 250 of 1,000 done gives 25 percent
                        // with 750 left, and a cancel stops the loop and returns what was read so
                        // far.
                        bool cancel = CheckIsDrawingCanceled(processCount * 100 / idList.Count, null, idList.Count - processCount, processCount);
                        if (!cancel)
                        {
                            byte[] wellKnownBinary = shapeFile.ReadRecord(id);

                            if (!isNull)
                            {
                                Dictionary<string, string> propertyHash = GetDataFromDbf(id.ToString(CultureInfo.InvariantCulture), returningColumnNames);
                                testFeatures.Add(new Feature(wellKnownBinary, id.ToString(CultureInfo.InvariantCulture), propertyHash));
                            }
                            else
                            {
                                testFeatures.Add(new Feature(wellKnownBinary, id.ToString(CultureInfo.InvariantCulture)));
                            }
                        }
                        else
                        {
                            break;
                        }
                        processCount++;
                    }
                }
                else
                {
                    // apply simplification stragities to increase the performance of drawing polygons.
                    double screenFactorX = screenWidth / boundingBox.Width;
                    double screenFactorY = screenHeight / boundingBox.Height;
                    // The screen factors give pixels per map unit: 1,000 pixels across a
                    // 500-unit-wide view gives 2 pixels per unit.
                    PointShape upperLeftPoint = boundingBox.UpperLeftPoint;

                    //Foreach features
                    foreach (int id in idList)
                    {
                        bool cancel = CheckIsDrawingCanceled(processCount * 100 / idList.Count, null, idList.Count - processCount, processCount);
                        if (!cancel)
                        {
                            // Reading the bounding box first avoids parsing the full geometry of
                            // polygons too small to see.
                            RectangleShape boundingBox2 = shapeFile.GetBoundingBoxById(id);
                            if (boundingBox2 != null)
                            {
                                byte[] wellKnownBinary = null;
                                // Polygons big enough on screen are read in full; smaller ones
                                // become a five-point rectangle built from their bounding box.
                                if (CheckBoundingBoxIsBigEnough(upperLeftPoint, boundingBox2, screenFactorX, screenFactorY))
                                {
                                    wellKnownBinary = shapeFile.ReadRecord(id);
                                }
                                else
                                {
                                    wellKnownBinary = GetWellKnownBinaryForRectangle(boundingBox2);
                                }

                                if (!isNull)
                                {
                                    Dictionary<string, string> propertyHash = GetDataFromDbf(id.ToString(CultureInfo.InvariantCulture), returningColumnNames);
                                    testFeatures.Add(new Feature(wellKnownBinary, id.ToString(CultureInfo.InvariantCulture), propertyHash));
                                }
                                else
                                {
                                    testFeatures.Add(new Feature(wellKnownBinary, id.ToString(CultureInfo.InvariantCulture)));
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                        processCount++;
                    }
                }
            }
            else
            {
                testFeatures = base.GetFeaturesForDrawingCore(boundingBox, screenWidth, screenHeight, returningColumnNames);
            }
            return testFeatures;
        }

        /// <summary>
        /// Get well known binary value for the polygon which looks like a rectangle
        /// </summary>
        /// <param name="rectangleShape"></param>
        /// <returns></returns>
        private static byte[] GetWellKnownBinaryForRectangle(RectangleShape rectangleShape)
        {
            // The buffer is 13 header bytes plus five points of two 8-byte doubles: 13 + 5 × 16 =
            // 93.
            byte[] wellKnownBinary = new byte[93];
            wellKnownBinary[0] = (byte)1;
            wellKnownBinary[1] = (byte)3;
            wellKnownBinary[2] = (byte)0;
            wellKnownBinary[3] = (byte)0;
            wellKnownBinary[4] = (byte)0;
            wellKnownBinary[5] = (byte)1;
            wellKnownBinary[6] = (byte)0;
            wellKnownBinary[7] = (byte)0;
            wellKnownBinary[8] = (byte)0;
            wellKnownBinary[9] = (byte)5; //5 points
            wellKnownBinary[10] = (byte)0;
            wellKnownBinary[11] = (byte)0;
            wellKnownBinary[12] = (byte)0;

            // BitConverter writes each double's 8 bytes in the machine's byte order.
            byte[] x1 = BitConverter.GetBytes(rectangleShape.UpperLeftPoint.X);
            byte[] y1 = BitConverter.GetBytes(rectangleShape.UpperLeftPoint.Y);
            byte[] x2 = BitConverter.GetBytes(rectangleShape.LowerRightPoint.X);
            byte[] y2 = BitConverter.GetBytes(rectangleShape.LowerRightPoint.Y);

            // Points follow the header in x, y pairs 8 bytes apart: upper-left, upper-right,
            // lower-right, lower-left, and upper-left again.
            int startIndex = 13;
            CopyArray(x1, wellKnownBinary, startIndex);

            startIndex += 8;
            CopyArray(y1, wellKnownBinary, startIndex);

            startIndex += 8;
            CopyArray(x2, wellKnownBinary, startIndex);

            startIndex += 8;
            CopyArray(y1, wellKnownBinary, startIndex);

            startIndex += 8;
            CopyArray(x2, wellKnownBinary, startIndex);

            startIndex += 8;
            CopyArray(y2, wellKnownBinary, startIndex);

            startIndex += 8;
            CopyArray(x1, wellKnownBinary, startIndex);

            startIndex += 8;
            CopyArray(y2, wellKnownBinary, startIndex);

            startIndex += 8;
            // The fifth point repeats the first, so the ring is closed.
            CopyArray(x1, wellKnownBinary, startIndex);

            startIndex += 8;
            CopyArray(y1, wellKnownBinary, startIndex);

            startIndex += 8;

            return wellKnownBinary;
        }

        /// <summary>
        /// Copies every source byte into the destination starting at startIndex; the destination
        /// must have room for all of them.
        /// </summary>
        private static void CopyArray(byte[] sourceBytes, byte[] destinateBytes, int startIndex)
        {
            for (int i = 0; i < sourceBytes.Length; i++)
            {
                destinateBytes[startIndex + i] = sourceBytes[i];
            }
        }

        /// <summary>
        /// Turns the box's corners into pixel offsets from the view's upper-left corner; the box
        /// counts as too small when x2 - x1 and y1 - y2 are both under 2.
        /// </summary>
        private static bool CheckBoundingBoxIsBigEnough(PointShape upperLeftPoint, RectangleShape boundingBox, double screenFactorX, double screenFactorY)
        {
            // The casts to int truncate, so with 2 pixels per unit a box 0.8 units wide gives x2 -
            // x1 of about 1.
            int x1 = (int)((boundingBox.UpperLeftPoint.X - upperLeftPoint.X) * screenFactorX);
            int y1 = (int)((upperLeftPoint.Y - boundingBox.UpperLeftPoint.Y) * screenFactorY);

            int x2 = (int)((boundingBox.LowerRightPoint.X - upperLeftPoint.X) * screenFactorX);
            int y2 = (int)((upperLeftPoint.Y - boundingBox.LowerRightPoint.Y) * screenFactorY);

            bool isBigEnough = true;
            if ((x2 - x1) < 2 && (y1 - y2) < 2)
            {
                isBigEnough = false;
            }

            return isBigEnough;
        }

        /// <summary>
        /// Reads each id's record, skipping deleted ones (empty geometry) and, silently, any id
        /// whose read throws; drawing cancellation stops the loop early.
        /// </summary>
        protected override Collection<Feature> GetFeaturesByIdsCore(IEnumerable<string> ids, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(ids, "ids");
            Validators.CheckParameterIdsIsIntergers(ids, "ids");
            Collection<Feature> testFeatures = new Collection<Feature>();

            bool isNull = CheckIsNull(returningColumnNames);
            foreach (string id in ids)
            {
                // Raises a progress event with zero progress for each id so a cancel can stop long
                // lookups.
                bool cancel = CheckIsDrawingCanceled();
                if (!cancel)
                {
                    int recordId = Convert.ToInt32(id, CultureInfo.InvariantCulture);
                    // Ids were checked to be integers above, so the conversion should not throw; a
                    // failing read inside the try is swallowed and that id is left out.
                    try
                    {
                        byte[] wellKnownBinary = shapeFile.ReadRecord(recordId);
                        if (wellKnownBinary.Length == 0)
                        {
                            continue;
                        }

                        if (isNull)
                        {
                            testFeatures.Add(new Feature(wellKnownBinary, id));
                        }
                        else
                        {
                            Dictionary<string, string> propertyHash = GetDataFromDbf(recordId.ToString(CultureInfo.InvariantCulture), returningColumnNames);
                            testFeatures.Add(new Feature(wellKnownBinary, id, propertyHash));
                        }
                    }
                    catch (Exception)
                    { }
                }
                else
                {
                    break;
                }
            }

            return testFeatures;
        }

        /// <summary>
        /// Counts records in the shape file, deleted ones included.
        /// </summary>
        protected override int GetCountCore()
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            return shapeFile.GetRecordCount();
        }

        /// <summary>
        /// Forwards stream-loading requests from the shape file, its .shx, the DBF and the R-tree
        /// to this source's own StreamLoading event.
        /// </summary>
        private void ShapeFileFeatureSource_StreamLoading(object sender, StreamLoadingEventArgs e)
        {
            OnStreamLoading(e);
        }

        /// <summary>
        /// Opens a DBF read-write and calls Pack on it.
        /// </summary>
        private static void RebuildDbfFile(string sourceDbfPathFileName)
        {
            GeoDbf sourceDbfEngine = new GeoDbf(sourceDbfPathFileName, DbfReadWriteMode.ReadWrite);
            sourceDbfEngine.Open();
            sourceDbfEngine.Pack();
            sourceDbfEngine.Close();
        }

        /// <summary>
        /// Copies the non-deleted records of a .shp into a TMP-prefixed file, then moves the new
        /// .shp and .shx over the originals.
        /// </summary>
        private static void RebuildShapeFile(string sourcePathFileName)
        {
            string tmpPathFileName = Path.GetDirectoryName(sourcePathFileName) + "\\TMP" + Path.GetFileName(sourcePathFileName);

            ShapeFile targetFile = null;
            ShapeFile sourceFile = new ShapeFile(sourcePathFileName);
            sourceFile.Open(FileAccess.Read);

            try
            {
                ShapeFile.CreateShapeFile(tmpPathFileName, sourceFile.ShapeFileType);
                targetFile = new ShapeFile(tmpPathFileName);
                targetFile.Open(FileAccess.ReadWrite);

                int recordCount = sourceFile.GetRecordCount();
                for (int i = 1; i < recordCount + 1; i++)
                {
                    //Ignore delete feature.
                    byte[] wellKnownBinary = sourceFile.ReadRecord(i);

                    // Null or empty geometry marks a deleted record and is not copied, so later
                    // records shift down to fill the gap.
                    if (wellKnownBinary != null && wellKnownBinary.Length != 0)
                    {
                        //Remove delted element
                        BaseShape shape = BaseShape.CreateShapeFromWellKnownData(wellKnownBinary);
                        if (shape != null)
                        {
                            targetFile.AddRecord(shape);
                        }
                    }
                }

                targetFile.Flush();
            }
            finally
            {
                // Both files are closed before the moves; MoveFile then replaces the originals
                // even if the copy failed part way.
                if (targetFile != null)
                {
                    targetFile.Close();
                }

                if (sourceFile != null)
                {
                    sourceFile.Close();
                }

                // Move ShapeFile's files to destination location.
                MoveFile(tmpPathFileName, sourcePathFileName);
                MoveFile(Path.ChangeExtension(tmpPathFileName, ".shx"), Path.ChangeExtension(sourcePathFileName, ".shx"));

                // Cleanup temp files
                DeleteFile(tmpPathFileName);
                DeleteFile(Path.ChangeExtension(tmpPathFileName, ".shx"));
            }
        }

        /// <summary>
        /// Used by the feature-list overload: only Point gets a point index, every other type,
        /// multipoint included, gets a rectangle index.
        /// </summary>
        private static void CreateIndexFile(string idxPathFileName, WellKnownType wellKnownType)
        {
            if (wellKnownType == WellKnownType.Point)
            {
                RtreeSpatialIndex.CreatePointSpatialIndex(idxPathFileName, RtreeSpatialIndexPageSize.EightKilobytes, RtreeSpatialIndexDataFormat.Float);
            }
            else
            {
                RtreeSpatialIndex.CreateRectangleSpatialIndex(idxPathFileName, RtreeSpatialIndexPageSize.EightKilobytes, RtreeSpatialIndexDataFormat.Float);
            }
        }

        private static void CreateIndexFile(string idxPathFileName, ShapeFileType shapeFileType)
        {
            // Note: We have to indicate the shapetype because we need different bounding box for different shapetype, comparing empty point features index file is smaller than the line or polygon features index file.
            bool createSpatialIndexForPoint = (shapeFileType == ShapeFileType.Point || shapeFileType == ShapeFileType.PointZ || shapeFileType == ShapeFileType.PointM);
            // Point, PointZ and PointM share a point index; every other shape type gets a
            // rectangle index.
            if (createSpatialIndexForPoint)
            {
                RtreeSpatialIndex.CreatePointSpatialIndex(idxPathFileName, RtreeSpatialIndexPageSize.EightKilobytes, RtreeSpatialIndexDataFormat.Float);
            }
            else
            {
                RtreeSpatialIndex.CreateRectangleSpatialIndex(idxPathFileName, RtreeSpatialIndexPageSize.EightKilobytes, RtreeSpatialIndexDataFormat.Float);
            }
        }

        /// <summary>
        /// Rewrites the table name in a SQL statement to the .dbf's short file name and puts it in
        /// brackets; the statement must contain the table name or IndexOf returns -1 and Substring
        /// throws.
        /// </summary>
        private string ReplaceTableName(string sqlStatement)
        {
            string originalPathFileName = Path.ChangeExtension(shapePathFileName, ".dbf");
            // The trailing space lets a table name at the very end of the statement match the "
            // name " pattern used for bracketing below.
            sqlStatement += " ";

            //Get the shortFileName
            string tmpPath = GetShortFileName(originalPathFileName);

            //Using short file name instead of the original name. Beacuse we want to remove " " ( some filename may contain it, famas long file name)
            string tableName = Path.GetFileNameWithoutExtension(originalPathFileName).ToUpperInvariant();
            // The short name comes from GetShortPathName, which avoids spaces in long names.
            string tmpTableName = Path.GetFileNameWithoutExtension(tmpPath);

            //Find the position of the index in the sqlString
            int storePathIndex = sqlStatement.IndexOf(tableName, StringComparison.OrdinalIgnoreCase);

            //Get the string which is behind the index.  It contains the path string and the ' ' string
            //C:\SHAPEFILES\POLYGON.SHP <----> C:\SHAPEFILES\POLYG~1.SHP
            string midStr = sqlStatement.Substring(storePathIndex, tableName.Length);

            //Get all afterStr we want. abcd C:\SHAPEFILES\POLYGON.SHP <-> C:\SHAPEFILES\POLYG~1.SHP
            string afterStr = sqlStatement.Substring(0, storePathIndex + midStr.Length);

            //Replace the Long File Name to the Short File Name
            sqlStatement = sqlStatement.Replace(afterStr, afterStr.Replace(midStr, tmpTableName));

            //In order to avoid the short name of the table is the keyword of the SQl
            //Put the table name in the []
            if (!sqlStatement.Contains(" [" + tmpTableName + "] "))
            {
                // Only a name that stands between spaces is bracketed, and not when it is already
                // bracketed.
                sqlStatement = sqlStatement.Replace(" " + tmpTableName + " ", " [" + tmpTableName + "] ");
            }

            return sqlStatement;
        }

        /// <summary>
        /// Appends a record as the next id, writing the shape, the index entry and the DBF fields
        /// in that order.
        /// </summary>
        private void AddRecord(Feature feature)
        {
            // The new id is taken before the shape is added: with 120 records, the new record is
            // "121".
            string recordId = (shapeFile.GetRecordCount() + 1).ToString(CultureInfo.InvariantCulture);
            BaseShape shape = feature.GetShape();
            // Adding shape data
            shapeFile.AddRecord(shape);
            // The shape's id is set only when there is an index, because only the R-tree needs it.
            if (rTreeIndex.HasIdx)
            {
                shape.Id = recordId;
                rTreeIndex.Add(shape);
            }

            // Adding fields
            if (feature.ColumnValues == null)
            {
                // A feature with no column values still gets an empty DBF row, so the DBF keeps
                // one row per shape.
                dBaseEngine.AddEmptyRecord();
            }
            else
            {
                // Values for columns the DBF does not have are dropped; if none remain, an empty
                // row is added instead.
                Dictionary<string, string> filteredAddingValues = FilterFieldValue(feature.ColumnValues);

                if (filteredAddingValues.Count == 0)
                {
                    dBaseEngine.AddEmptyRecord();
                }
                else
                {
                    foreach (string columnName in filteredAddingValues.Keys)
                    {
                        string value = filteredAddingValues[columnName];

                        dBaseEngine.WriteField(Convert.ToInt32(recordId, CultureInfo.InvariantCulture), columnName, value);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only the entries whose column exists in the DBF; lookups use GetColumnNumber,
        /// which returns -1 for unknown names.
        /// </summary>
        private Dictionary<string, string> FilterFieldValue(Dictionary<string, string> fieldValues)
        {
            Dictionary<string, string> filteredFieldValue = new Dictionary<string, string>();
            foreach (string columnName in fieldValues.Keys)
            {
                if (dBaseEngine.GetColumnNumber(columnName) != -1)
                {
                    filteredFieldValue.Add(columnName, fieldValues[columnName]);
                }
            }

            return filteredFieldValue;
        }

        /// <summary>
        /// Removes a record from the index, the DBF and the shape file, reading the geometry first
        /// so the index entry can be found.
        /// </summary>
        private void DeleteRecord(int index)
        {
            if (rTreeIndex.HasIdx)
            {
                // The geometry has to be read before ShapeFile.DeleteRecord runs, or it would no
                // longer be there to locate the index entry.
                byte[] wellKnownBinary = shapeFile.ReadRecord(index);

                BaseShape shape = BaseShape.CreateShapeFromWellKnownData(wellKnownBinary);
                if (shape != null)
                {
                    rTreeIndex.Delete(shape);
                }
            }

            //Delete the Dbf dBaseEngine respected value firstly.
            dBaseEngine.DeleteRecord(index);

            //Delete the record at the same time.
            shapeFile.DeleteRecord(index);
        }

        /// <summary>
        /// Overwrites a record's geometry and attributes; the old geometry is read before the
        /// overwrite so its index entry can be removed.
        /// </summary>
        private void UpdateRecord(Feature targetFeature)
        {
            int rowIndex = Convert.ToInt32(targetFeature.Id, CultureInfo.InvariantCulture);

            //Do the shape file delete, and then read the value
            byte[] wellKnownBinary = shapeFile.ReadRecord(rowIndex);
            BaseShape currentFeature = BaseShape.CreateShapeFromWellKnownData(wellKnownBinary);

            //Retrive the BaseShape info
            BaseShape targetBaseShape = targetFeature.GetShape();
            shapeFile.UpdateRecord(rowIndex, targetBaseShape);

            // The old index entry is replaced by one for the new geometry, tagged with the same
            // record number.
            if (rTreeIndex.HasIdx)
            {
                //Need clear rtree index data also.
                rTreeIndex.Delete(currentFeature);

                targetBaseShape.Id = rowIndex.ToString(CultureInfo.InvariantCulture);
                rTreeIndex.Add(targetBaseShape);
            }

            //Write the Dbt value after deleting the shape file record
            if (targetFeature.ColumnValues != null)
            {
                // Column values are written as given, with no check that the columns exist.
                foreach (KeyValuePair<string, string> item in targetFeature.ColumnValues)
                {
                    dBaseEngine.WriteField(rowIndex, item.Key, item.Value);
                }
            }
        }

        /// <summary>
        /// Raises DrawingProgressChanged and returns the Cancel flag a handler set; the defaults
        /// report zero progress.
        /// </summary>
        private bool CheckIsDrawingCanceled(int progressPercentage = 0, object userState = null, int featuresToDraw = 0, int featuresDrawn = 0)
        {
            DrawingProgressChangedEventArgs drawingProgressChangedEventArgs = new DrawingProgressChangedEventArgs(progressPercentage, userState, featuresToDraw, featuresDrawn);
            OnDrawingProgressChanged(drawingProgressChangedEventArgs);

            return drawingProgressChangedEventArgs.Cancel;
        }

        /// <summary>
        /// Clears attributes such as read-only before deleting, since File.Delete fails on
        /// read-only files; a missing file is ignored.
        /// </summary>
        private static void DeleteFile(string pathFileName)
        {
            if (File.Exists(pathFileName))
            {
                File.SetAttributes(pathFileName, FileAttributes.Normal);
                File.Delete(pathFileName);
            }
        }

        /// <summary>
        /// File.Move throws if the target exists, so the target is deleted first; when the source
        /// is missing, the target is still deleted and nothing takes its place.
        /// </summary>
        private static void MoveFile(string sourcePathFileName, string targetPathFileName)
        {
            DeleteFile(targetPathFileName);
            if (File.Exists(sourcePathFileName))
            {
                File.Move(sourcePathFileName, targetPathFileName);
            }
        }

        /// <summary>
        /// Calls GetShortPathName with a 1,024-character buffer and returns what was written.
        /// </summary>
        private static string GetShortFileName(string pathFileName)
        {
            StringBuilder sb = new StringBuilder(1024);
            UnsafeNativeMethods.GetShortPathName(pathFileName, sb, sb.Capacity);
            string result = sb.ToString();
            return result;
        }

        /// detemine if it is a empty list
        private static bool CheckIsNull(IEnumerable<string> values)
        {
            // Returns true for a null or empty sequence, reading at most one item.
            bool isNull = true;

            if (values != null)
            {
                foreach (string item in values)
                {
                    isNull = false;
                    break;
                }
            }

            return isNull;
        }

        /// <summary>
        /// After deserialization, restores the encoding from the saved code page and reopens an
        /// open source, since the engines are not serialized.
        /// </summary>
        [OnGeodeserialized]
        private void OnDeserialized()
        {
            if (dBaseEngine != null)
            {
                // Encoding.GetEncoding rebuilds the encoding from codePage, and the setter also
                // pushes it into the DBF engine.
                Encoding = Encoding.GetEncoding(codePage);
            }

            if (IsOpen)
            {
                Close();
                Open();
            }
        }

        /// <summary>
        /// Adds a column only when the DBF does not have it, choosing the field type from the
        /// lower-cased type name.
        /// </summary>
        private void AddDbfColumn(FeatureSourceColumn column)
        {
            if (dBaseEngine.GetColumnNumber(column.ColumnName) == -1)
            {
                switch (column.TypeName.ToLowerInvariant())
                {
                    case "string":
                        // A MaxLength of 0 falls back to a width of 7.
                        dBaseEngine.AddStringField(column.ColumnName, column.MaxLength != 0 ? column.MaxLength : 7);
                        break;

                    case "double":
                        // A DbfColumn brings its own length and decimals; other column types get
                        // MaxLength with 6 decimals.
                        DbfColumn addingDbfColumn = column as DbfColumn;
                        if (addingDbfColumn != null)
                        {
                            dBaseEngine.AddDoubleColumn(addingDbfColumn.ColumnName, addingDbfColumn.Length, addingDbfColumn.DecimalLength);
                        }
                        else
                        {
                            dBaseEngine.AddDoubleColumn(column.ColumnName, column.MaxLength, 6);
                        }

                        break;

                    case "logical":
                        dBaseEngine.AddBoolColumn(column.ColumnName);
                        break;

                    case "integer":
                        dBaseEngine.AddIntField(column.ColumnName, column.MaxLength);
                        break;

                    case "memo":
                        dBaseEngine.AddMemoField(column.ColumnName, column.MaxLength);
                        break;

                    case "date":
                        dBaseEngine.AddDateField(column.ColumnName);
                        break;

                    // Unknown type names are added as string columns, width 7 when MaxLength is 0.
                    default:
                        dBaseEngine.AddStringField(column.ColumnName, column.MaxLength != 0 ? column.MaxLength : 7);
                        break;
                }
            }
        }

        /// <summary>
        /// Maps a type name to a DBF column type, ignoring case; unknown names become String.
        /// </summary>
        private static DbfColumnType GetDbfColumnType(string columnTypeName)
        {
            DbfColumnType columnType = DbfColumnType.String;
            switch (columnTypeName.ToLowerInvariant())
            {
                case "double":
                    columnType = DbfColumnType.Double;
                    break;

                case "logical":
                    columnType = DbfColumnType.Logical;
                    break;

                case "integer":
                    columnType = DbfColumnType.Integer;
                    break;

                case "memo":
                    columnType = DbfColumnType.Memo;
                    break;

                case "date":
                    columnType = DbfColumnType.Date;
                    break;

                case "datetime":
                    columnType = DbfColumnType.DateTime;
                    break;

                case "integerinbinary":
                    columnType = DbfColumnType.IntegerInBinary;
                    break;

                case "doubleinbinary":
                    columnType = DbfColumnType.DoubleInBinary;
                    break;

                case "character":
                    columnType = DbfColumnType.Character;
                    break;

                case "float":
                    columnType = DbfColumnType.Float;
                    break;

                case "numeric":
                    columnType = DbfColumnType.Numeric;
                    break;

                default:
                    columnType = DbfColumnType.String;
                    break;
            }

            return columnType;
        }

        /// <summary>
        /// Picks Temp, then Tmp, then a fixed folder on the C drive, and creates it if needed; the
        /// result ends with a backslash.
        /// </summary>
        private static string GetTemporaryFolder()
        {
            string tempFolder = string.Empty;
            if (string.IsNullOrEmpty(tempFolder))
            {
                tempFolder = Environment.GetEnvironmentVariable("Temp");
            }
            if (string.IsNullOrEmpty(tempFolder))
            {
                tempFolder = Environment.GetEnvironmentVariable("Tmp");
            }
            if (string.IsNullOrEmpty(tempFolder))
            {
                tempFolder = "c:\\CalteToTemp\\";
            }
            else
            {
                // Adds a CalteTo subfolder with a trailing backslash, so callers can append a file
                // name directly.
                tempFolder += "\\CalteTo\\";
            }

            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
            }

            return tempFolder;
        }

        #endregion Private Methods
    }
}
