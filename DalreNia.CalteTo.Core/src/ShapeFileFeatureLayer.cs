using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a feature layer that handles retrieve data from a shapeFile.
    /// </summary>
    [Serializable]
    public class ShapeFileFeatureLayer : FeatureLayer
    {
        /// <summary>
        /// Number of horizontal rows in the zigzag that SimplifySmallBoxesForLines draws for each
        /// small line box.
        /// </summary>
        private const int turnCount = 9;
        [Obfuscation(Exclude = true)]
        private int progressiveDrawingRecordsCount;

        /// <summary>Event that is fired when stream loading occurs.</summary>
        public event EventHandler<StreamLoadingEventArgs> StreamLoading
        {
            // Handlers attach to whichever FeatureSource is set at that moment. Once FeatureSource
            // has been replaced, removing a handler targets the new source. The cast throws
            // InvalidCastException if FeatureSource is not a ShapeFileFeatureSource, as in every
            // member here that casts it.
            add { ((ShapeFileFeatureSource)FeatureSource).StreamLoading += value; }
            remove { ((ShapeFileFeatureSource)FeatureSource).StreamLoading -= value; }
        }

        /// <summary>Initializes a new instance of the <see cref="ShapeFileFeatureLayer"/> class.</summary>
        public ShapeFileFeatureLayer() : this(string.Empty, string.Empty, ShapeFileReadWriteMode.ReadOnly) { }

        /// <summary>Initializes a new instance of the <see cref="ShapeFileFeatureLayer"/> class.</summary>
        /// <param name="shapePathFilename">The .shp file to be opened.</param>
        /// <remarks>The index file name will be derived from the SHP file. All other properties are set to default.</remarks>
        public ShapeFileFeatureLayer(string shapePathFilename) : this(shapePathFilename, System.IO.Path.ChangeExtension(shapePathFilename, ".idx"), ShapeFileReadWriteMode.ReadOnly) { }

        /// <summary>Initializes a new instance of the <see cref="ShapeFileFeatureLayer"/> class.</summary>
        /// <param name="shapePathFilename">The .shp file to be opened.</param>
        /// <param name="readWriteMode">The read-write mode for layer.</param>
        /// <remarks>The index file name will be derived from the SHP file. The DBF file, if any, will also be opened to the same mode.</remarks>
        public ShapeFileFeatureLayer(string shapePathFilename, ShapeFileReadWriteMode readWriteMode)
            : this(shapePathFilename, System.IO.Path.ChangeExtension(shapePathFilename, ".idx"), readWriteMode) { }

        /// <summary>Initializes a new instance of the <see cref="ShapeFileFeatureLayer"/> class.</summary>
        /// <param name="shapePathFilename">The .shp file to be opened.</param>
        /// <param name="indexPathFilename">The .idx file to be opened.</param>
        /// <remarks>The layer is read-only. All other properties are set to default.</remarks>
        public ShapeFileFeatureLayer(string shapePathFilename, string indexPathFilename) : this(shapePathFilename, indexPathFilename, ShapeFileReadWriteMode.ReadOnly) { }

        /// <summary>Initializes a new instance of the <see cref="ShapeFileFeatureLayer"/> class.</summary>
        /// <param name="shapePathFilename">The .shp file to be opened.</param>
        /// <param name="indexPathFilename">The .idx file to be opened.</param>
        /// <param name="readWriteMode">Read-write mode for the shape file, and as appropriate for index and dbf files.</param>
        public ShapeFileFeatureLayer(string shapePathFilename, string indexPathFilename, ShapeFileReadWriteMode readWriteMode)
            : this(shapePathFilename, indexPathFilename, readWriteMode, System.Text.Encoding.Default) { }

        /// <summary>Initializes a new instance of the <see cref="ShapeFileFeatureLayer"/> class.</summary>
        /// <param name="shapePathFilename">The .shp file to be opened.</param>
        /// <param name="indexPathFilename">The .idx file to be opened.</param>
        /// <param name="readWriteMode">Read-write mode for the shape file, and as appropriate for index and dbf files.</param>
        /// <param name="encoding">Encoding to be used when writing characters to DBF files.</param>
        public ShapeFileFeatureLayer(string shapePathFilename, string indexPathFilename, ShapeFileReadWriteMode readWriteMode, Encoding encoding)
        {
            // Default batch size for progressive drawing; see BatchDrawFeatures.
            progressiveDrawingRecordsCount = 12000;
            FeatureSource = new ShapeFileFeatureSource(shapePathFilename, indexPathFilename, readWriteMode, encoding);
        }

        #region Public members

        /// <summary>Specifies whether this layer has a bounding box.</summary>
        public override bool HasBoundingBox
        {
            // Always true, regardless of open state or file content.
            get { return true; }
        }

        /// <summary>Specifies whether shapefile feature source is using spatial index.</summary>
        public bool UsingSpatialIndex
        {
            get
            {
                // The layer must be open before the source's index state is read.
                Validators.CheckLayerIsOpened(IsOpen);

                return ((ShapeFileFeatureSource)FeatureSource).UsingSpatialIndex;
            }
        }

        /// <summary>Defines the encoding setting when writing characters to .DBF files, e.g. when adding a feature.</summary>
        public Encoding Encoding
        {
            get { return ((ShapeFileFeatureSource)FeatureSource).Encoding; }
            set { ((ShapeFileFeatureSource)FeatureSource).Encoding = value; }
        }
        /// <summary>Defines full name and path to the shape file associated with this layer.</summary>
        public string ShapePathFileName
        {
            get { return ((ShapeFileFeatureSource)FeatureSource).ShapePathFileName; }
            set { ((ShapeFileFeatureSource)FeatureSource).ShapePathFileName = value; }
        }

        /// <summary>Defines full name and path to the index file associated with this layer.</summary>
        public string IndexPathFileName
        {
            get { return ((ShapeFileFeatureSource)FeatureSource).IndexPathFileName; }
            set { ((ShapeFileFeatureSource)FeatureSource).IndexPathFileName = value; }
        }

        /// <summary>Specifies the mode the underlying shapefile, index file and dbf file should be opened in.</summary>
        /// <remarks>This class requests read-write access mode when files are opened. If a file is already open with a sharing mode that precludes the access mode requested.</remarks>
        public ShapeFileReadWriteMode ReadWriteMode
        {
            get { return ((ShapeFileFeatureSource)FeatureSource).ReadWriteMode; }
            set { ((ShapeFileFeatureSource)FeatureSource).ReadWriteMode = value; }
        }

        /// <summary>Specifies whether an application can succeed at open-for-read without index file.
        /// </summary>
        /// <remarks>When RequireIndex setting is turned off in read-only mode, an index file (.idx) is optional. Without it, spatial queries will be much slower.</remarks>
        public bool RequireIndex
        {
            get { return ((ShapeFileFeatureSource)FeatureSource).RequireIndex; }
            set { ((ShapeFileFeatureSource)FeatureSource).RequireIndex = value; }
        }

        /// <summary>A value identifies how many valid records should be loaded before drawing them.</summary>
        public int ProgressiveDrawingRecordsCount
        {
            get { return progressiveDrawingRecordsCount; }
            set { progressiveDrawingRecordsCount = value; }
        }

        /// <summary>
        /// The area in pixel that should be ignored when drawing individual features.
        /// </summary>
        /// <remarks>
        /// Imagine you are drawing a map while zoomed out, a result of that is that a lot of
        /// individual features will be very small on the screen regardless of whether the shape
        /// is based on a box, polygon, polyline, or point. By setting the SimplificationAreaInPixel
        /// you are indicating that those individual features are too small and you just want to draw
        /// a single rectangle for each one. That will reduce the number of features that CalteTo
        /// needs to process and result in improved performance.
        /// </remarks>
        public int SimplificationAreaInPixel
        {
            get { return ((ShapeFileFeatureSource)FeatureSource).SimplificationAreaInPixel; }
            set { ((ShapeFileFeatureSource)FeatureSource).SimplificationAreaInPixel = value; }
        }

        /// <summary>
        /// Deep clone method.
        /// </summary>
        /// <returns>A clone of the ShapeFileFeatureLayer.</returns>
        protected override Layer CloneDeepCore()
        {
            ShapeFileFeatureLayer layer = base.CloneDeepCore() as ShapeFileFeatureLayer;
            // Gives the clone its own deep copy of the feature source, so the two layers do not
            // share one.
            layer.FeatureSource = this.FeatureSource.CloneDeep();
            return layer;
        }

        /// <summary>Rebuilds a pair of shape file and dbf file using the given path and file name.</summary>
        /// <param name="shapePathFilename">The path file name.</param>
        public static void Rebuild(string shapePathFilename)
        {
            Validators.CheckShapeFileNameIsValid(shapePathFilename, "shapePathFileName");
            Validators.CheckFileIsExist(shapePathFilename);
            ShapeFileFeatureSource.Rebuild(shapePathFilename);
        }

        /// <summary>Creates a new ShapeFile of given type and overwrite mode.</summary>
        /// <remarks>
        /// <para>Note that we do not create an index file for the newly created ShapeFile. You could use the 
        /// <see cref="ShapeFileFeatureLayer.BuildIndexFile(String)">BuidIndexFile</see> method to create an associated index file.</para>
        /// <para>It is important to note that when specifying ShapeFileType.Point, the ShapeFileType.Multipoint is also included. If you wish to exclude the points from the point shape file, use the ShapeFileType.StrictNonMultipoint shape file type</para>
        /// </remarks>
        /// <param name="shapeType">The new ShapeType</param>
        /// <param name="pathFilename">The pathFilename for the new ShapeFile</param>
        /// <param name="databaseColumns">The database columns for the new ShapeFile</param>
        public static void CreateShapeFile(ShapeFileType shapeType, string pathFilename, IEnumerable<DbfColumn> databaseColumns)
        {
            Validators.CheckShapeFileTypeIsValid(shapeType, "shapeType");
            Validators.CheckParameterIsNotNullOrEmpty(pathFilename, "pathFileName");
            Validators.CheckParameterIsNotNull(databaseColumns, "databaseColumns");

            // Defaults to Encoding.Default, the machine's ANSI code page on .NET Framework, and
            // refuses to overwrite existing files.
            CreateShapeFile(shapeType, pathFilename, databaseColumns, Encoding.Default, OverwriteMode.DoNotOverwrite);
        }

        /// <summary>Creates a new ShapeFile of given type, encoding, and overwrite mode.</summary>
        /// <remarks>
        /// <para>Note that we do not create an index file for the newly created ShapeFile. You could use the 
        /// <see cref="ShapeFileFeatureLayer.BuildIndexFile(String)">BuidIndexFile</see> method to create an associated index file.</para>
        /// <para>It is important to note that when specifying ShapeFileType.Point, the ShapeFileType.Multipoint is also included. If you wish to exclude the points from the point shape file, use the ShapeFileType.StrictNonMultipoint shape file type</para>
        /// </remarks>
        /// <param name="shapeType">The new ShapeType</param>
        /// <param name="pathFilename">The pathFilename for the new ShapeFile</param>
        /// <param name="databaseColumns">The database columns for the new ShapeFile</param>
        /// <param name="encoding">The encoding that is used when writing values to a .dbf file</param>
        public static void CreateShapeFile(ShapeFileType shapeType, string pathFilename, IEnumerable<DbfColumn> databaseColumns, Encoding encoding)
        {
            Validators.CheckShapeFileTypeIsValid(shapeType, "shapeType");
            Validators.CheckParameterIsNotNullOrEmpty(pathFilename, "pathFileName");
            Validators.CheckParameterIsNotNull(databaseColumns, "databaseColumns");
            Validators.CheckParameterIsNotNull(encoding, "encoding");

            CreateShapeFile(shapeType, pathFilename, databaseColumns, encoding, OverwriteMode.DoNotOverwrite);
        }

        /// <summary>Creates a new ShapeFile of given type, encoding, and overwrite mode.</summary>
        /// <remarks>
        /// <para>Note that we do not create an index file for the newly created ShapeFile. You could use the 
        /// <see cref="ShapeFileFeatureLayer.BuildIndexFile(String)">BuidIndexFile</see> method to create an associated index file.</para>
        /// <para>It is important to note that when specifying ShapeFileType.Point, the ShapeFileType.Multipoint is also included. If you wish to exclude the points from the point shape file, use the ShapeFileType.StrictNonMultipoint shape file type</para>
        /// </remarks>
        /// <param name="shapeType">The new ShapeType</param>
        /// <param name="pathFilename">The pathFilename for the new ShapeFile</param>
        /// <param name="databaseColumns">The database columns for the new ShapeFile</param>
        /// <param name="encoding">The encoding that is used when writing values to a .dbf file</param>
        /// <param name="overwriteMode">Specifies whether this method is allowed to overwrite files.</param>
        public static void CreateShapeFile(ShapeFileType shapeType, string pathFilename, IEnumerable<DbfColumn> databaseColumns, Encoding encoding, OverwriteMode overwriteMode)
        {
            Validators.CheckShapeFileTypeIsValid(shapeType, "shapeType");
            Validators.CheckParameterIsNotNullOrEmpty(pathFilename, "pathFileName");
            Validators.CheckParameterIsNotNull(databaseColumns, "databaseColumns");
            Validators.CheckOverwriteModeIsValid(overwriteMode, "overwriteMode");
            Validators.CheckParameterIsNotNull(encoding, "encoding");
            Validators.CheckShapeFileNameIsValid(pathFilename, "pathFileName");

            ShapeFileFeatureSource.CreateShapeFile(shapeType, pathFilename, databaseColumns, encoding, overwriteMode);
        }

        /// <summary>
        /// Builds spatial index file.
        /// </summary>
        /// <param name="pathFilename">The file name of shape file</param>
        public static void BuildIndexFile(string pathFilename)
        {
            Validators.CheckParameterIsNotNull(pathFilename, "pathFileName");
            Validators.CheckShapeFileNameIsValid(pathFilename, "pathFileName");

            ShapeFileFeatureSource.BuildIndexFile(pathFilename);
        }

        /// <summary>Builds the index file.</summary>
        /// <param name="shapePathFilename">The shape file path and name.</param>
        /// <param name="indexPathFilename">The index file path and name.</param>
        /// <param name="buildIndexMode">The mode for building index.</param>
        public static void BuildIndexFile(string shapePathFilename, string indexPathFilename, BuildIndexMode buildIndexMode)
        {
            Validators.CheckParameterIsNotNullOrEmpty(shapePathFilename, "shapePathFileName");
            Validators.CheckParameterIsNotNullOrEmpty(indexPathFilename, "indexPathFilename");
            Validators.CheckShapeFileNameIsValid(shapePathFilename, "shapePathFileName");
            Validators.CheckBuildIndexModeIsValid(buildIndexMode, "rebuildExistingIndexMode");

            ShapeFileFeatureSource.BuildIndexFile(shapePathFilename, indexPathFilename, buildIndexMode);
        }

        /// <summary>
        /// Builds the index.
        /// </summary>
        /// <param name="pathFilename">the shapefile path name</param>
        /// <param name="rebuildExistingIndexMode">whether to rebuild an existing index.</param>
        public static void BuildIndexFile(string pathFilename, BuildIndexMode rebuildExistingIndexMode)
        {
            Validators.CheckParameterIsNotNull(pathFilename, "pathFileName");
            Validators.CheckShapeFileNameIsValid(pathFilename, "pathFileName");
            Validators.CheckBuildIndexModeIsValid(rebuildExistingIndexMode, "rebuildExistingIndexMode");

            ShapeFileFeatureSource.BuildIndexFile(pathFilename, rebuildExistingIndexMode);
        }

        /// <summary>Builds an index file for the given features.
        /// </summary>
        /// <remarks>
        /// The spatial index faciliates shapefile querying by optimizing disk reads.</remarks>
        /// <param name="features">The features to be indexed.</param>
        /// <param name="indexPathFilename">The full path filename of the new spatial index.</param>
        public static void BuildIndexFile(IEnumerable<Feature> features, string indexPathFilename)
        {
            Validators.CheckParameterIsNotNull(features, "features");
            Validators.CheckParameterIsNotNull(indexPathFilename, "indexPathFileName");

            ShapeFileFeatureSource.BuildIndexFile(features, indexPathFilename);
        }

        /// <summary>
        /// Builds the index file.
        /// </summary>
        /// <param name="features">The features.</param>
        /// <param name="indexPathFilename">The index shape path filename.</param>
        /// <param name="projection">The projection.</param>
        public static void BuildIndexFile(IEnumerable<Feature> features, string indexPathFilename, Projection projection)
        {
            Validators.CheckParameterIsNotNull(features, "features");
            Validators.CheckParameterIsNotNull(indexPathFilename, "indexPathFileName");
            Validators.CheckParameterIsNotNull(projection, "projection");

            ShapeFileFeatureSource.BuildIndexFile(features, indexPathFilename, projection);
        }

        /// <summary>
        /// Builds the index file.
        /// </summary>
        /// <param name="features">The features.</param>
        /// <param name="indexPathFilename">The index shape path filename.</param>
        /// <param name="buildIndexMode">Whether to build the index file.</param>
        public static void BuildIndexFile(IEnumerable<Feature> features, string indexPathFilename, BuildIndexMode buildIndexMode)
        {
            Validators.CheckParameterIsNotNull(features, "features");
            Validators.CheckParameterIsNotNullOrEmpty(indexPathFilename, "indexPathFileName");
            Validators.CheckBuildIndexModeIsValid(buildIndexMode, "buildIndexMode");

            ShapeFileFeatureSource.BuildIndexFile(features, indexPathFilename, buildIndexMode);
        }

        /// <summary>
        /// Builds the index file.
        /// </summary>
        /// <param name="features">The features.</param>
        /// <param name="indexPathFilename">The index shape path filename.</param>
        /// <param name="projection">The projection.</param>
        /// <param name="buildIndexMode">Whether to build the index file.</param>
        public static void BuildIndexFile(IEnumerable<Feature> features, string indexPathFilename, Projection projection, BuildIndexMode buildIndexMode)
        {
            Validators.CheckParameterIsNotNull(features, "features");
            Validators.CheckParameterIsNotNull(indexPathFilename, "indexPathFileName");
            Validators.CheckParameterIsNotNull(projection, "projection");
            Validators.CheckBuildIndexModeIsValid(buildIndexMode, "buildIndexMode");

            ShapeFileFeatureSource.BuildIndexFile(features, indexPathFilename, projection, buildIndexMode);
        }

        /// <summary>
        /// Builds the index file.
        /// </summary>
        /// <param name="shapePathFilename">The shape path filename.</param>
        /// <param name="indexPathFilename">The index path filename.</param>
        /// <param name="columnName">The name of the column that you are going to search on.</param>
        /// <param name="regularExpression">The regular expression that is going to use to search on the column.</param>
        /// <param name="buildIndexMode">Whether to build the index file.</param>
        public static void BuildIndexFile(string shapePathFilename, string indexPathFilename, string columnName, string regularExpression, BuildIndexMode buildIndexMode)
        {
            Validators.CheckParameterIsNotNullOrEmpty(shapePathFilename, "shapePathFileName");
            Validators.CheckShapeFileNameIsValid(shapePathFilename, "shapePathFileName");
            Validators.CheckParameterIsNotNullOrEmpty(indexPathFilename, "indexPathFileName");
            Validators.CheckParameterIsNotNull(columnName, "columnName");
            Validators.CheckParameterIsNotNull(regularExpression, "regularExpression");
            Validators.CheckBuildIndexModeIsValid(buildIndexMode, "buildIndexMode");


            ShapeFileFeatureSource.BuildIndexFile(shapePathFilename, indexPathFilename, columnName, regularExpression, buildIndexMode);
        }

        /// <summary>
        /// Builds the index file.
        /// </summary>
        /// <param name="shapePathFilename">The shape path filename.</param>
        /// <param name="indexPathFilename">The index path filename.</param>
        /// <param name="projection">The projection.</param>
        /// <param name="columnName">The name of the column that you are going to search on.</param>
        /// <param name="regularExpression">The regular expression that is going to use to search on the column.</param>
        /// <param name="buildIndexMode">Whether to build the index file.</param>
        public static void BuildIndexFile(string shapePathFilename, string indexPathFilename, Projection projection, string columnName, string regularExpression, BuildIndexMode buildIndexMode)
        {
            Validators.CheckParameterIsNotNullOrEmpty(shapePathFilename, "shapePathFileName");
            Validators.CheckShapeFileNameIsValid(shapePathFilename, "shapePathFileName");
            Validators.CheckParameterIsNotNullOrEmpty(indexPathFilename, "indexPathFileName");
            Validators.CheckParameterIsNotNull(columnName, "columnName");
            Validators.CheckParameterIsNotNull(regularExpression, "regularExpression");
            Validators.CheckBuildIndexModeIsValid(buildIndexMode, "buildIndexMode");

            ShapeFileFeatureSource.BuildIndexFile(shapePathFilename, indexPathFilename, projection, columnName, regularExpression, buildIndexMode);
        }

        /// <summary>
        /// Builds the index file.
        /// </summary>
        /// <param name="shapePathFilename">The shape path filename.</param>
        /// <param name="indexPathFilename">The index path filename.</param>
        /// <param name="projection">The projection.</param>
        /// <param name="columnName">The name of the column that you are going to search on.</param>
        /// <param name="regularExpression">The regular expression that is going to use to search on the column.</param>
        /// <param name="buildIndexMode">Whether to build the index file.</param>
        /// <param name="encoding">The encoding that is used when writing values to a .dbf file</param>
        public static void BuildIndexFile(string shapePathFilename, string indexPathFilename, Projection projection, string columnName, string regularExpression, BuildIndexMode buildIndexMode, Encoding encoding)
        {
            Validators.CheckParameterIsNotNullOrEmpty(shapePathFilename, "shapePathFileName");
            Validators.CheckShapeFileNameIsValid(shapePathFilename, "shapePathFileName");
            Validators.CheckParameterIsNotNullOrEmpty(indexPathFilename, "indexPathFileName");
            Validators.CheckParameterIsNotNull(columnName, "columnName");
            Validators.CheckParameterIsNotNull(regularExpression, "regularExpression");
            Validators.CheckParameterIsNotNull(encoding, "encoding");
            Validators.CheckBuildIndexModeIsValid(buildIndexMode, "buildIndexMode");

            ShapeFileFeatureSource.BuildIndexFile(shapePathFilename, indexPathFilename, projection, columnName, regularExpression, buildIndexMode, encoding);
        }

        /// <summary>Clones a shape file structure to a new path.</summary>
        /// <param name="sourceShapePathFilename">The path name and file name of the original shape file.</param>
        /// <param name="targetShapePathFilename">The path name and file name used to create ShapeFile.</param>
        public static void CloneShapeFileStructure(string sourceShapePathFilename, string targetShapePathFilename)
        {
            Validators.CheckParameterIsNotNullOrEmpty(sourceShapePathFilename, "sourceShapePathFileName");
            Validators.CheckShapeFileNameIsValid(sourceShapePathFilename, "sourceShapePathFileName");
            Validators.CheckParameterIsNotNullOrEmpty(targetShapePathFilename, "targetShapePathFileName");
            Validators.CheckShapeFileNameIsValid(targetShapePathFilename, "targetShapePathFileName");

            ShapeFileFeatureSource.CloneShapeFileStructure(sourceShapePathFilename, targetShapePathFilename);
        }

        /// <summary>Clones a shape file structure to a new path.</summary>
        /// <param name="sourceShapePathFilename">The path name and file name of the original shape file.</param>
        /// <param name="targetShapePathFilename">The path name and file name used to create ShapeFile.</param>
        /// <param name="overwriteMode">Specifies whether this method is allowed to overwrite files.</param>
        public static void CloneShapeFileStructure(string sourceShapePathFilename, string targetShapePathFilename, OverwriteMode overwriteMode)
        {
            Validators.CheckParameterIsNotNullOrEmpty(sourceShapePathFilename, "sourceShapePathFileName");
            Validators.CheckShapeFileNameIsValid(sourceShapePathFilename, "sourceShapePathFileName");
            Validators.CheckParameterIsNotNullOrEmpty(targetShapePathFilename, "targetShapePathFileName");
            Validators.CheckShapeFileNameIsValid(targetShapePathFilename, "targetShapePathFileName");
            Validators.CheckOverwriteModeIsValid(overwriteMode, "overwriteMode");

            ShapeFileFeatureSource.CloneShapeFileStructure(sourceShapePathFilename, targetShapePathFilename, overwriteMode);
        }

        /// <summary>Clones a shape file structure to a new path.</summary>
        /// <param name="sourceShapePathFilename">The path name and file name of the original shape file.</param>
        /// <param name="targetShapePathFilename">The path name and file name used to create ShapeFile.</param>
        /// <param name="overwriteMode">Specifies whether this method is allowed to overwrite files.</param>
        /// <param name="encoding">Encoding to be used when writing characters to DBF files.</param>
        public static void CloneShapeFileStructure(string sourceShapePathFilename, string targetShapePathFilename, OverwriteMode overwriteMode, Encoding encoding)
        {
            Validators.CheckParameterIsNotNullOrEmpty(sourceShapePathFilename, "sourceShapePathFileName");
            Validators.CheckShapeFileNameIsValid(sourceShapePathFilename, "sourceShapePathFileName");
            Validators.CheckParameterIsNotNullOrEmpty(targetShapePathFilename, "targetShapePathFileName");
            Validators.CheckShapeFileNameIsValid(targetShapePathFilename, "targetShapePathFileName");
            Validators.CheckOverwriteModeIsValid(overwriteMode, "overwriteMode");
            Validators.CheckParameterIsNotNull(encoding, "encoding");

            ShapeFileFeatureSource.CloneShapeFileStructure(sourceShapePathFilename, targetShapePathFilename, overwriteMode, encoding);
        }

        /// <summary>Rebuilds record id column for the given shapefile when record id mode is to discard or is missing.
        /// </summary>
        /// <param name="shapeFilename">The shape file path and name.</param>
        /// <param name="fieldname">The name of the field to store record ordinal binary.</param>
        /// <param name="rebuildNeeded">Specifies how RecordId is to be handled when re-building the DBF file with new column.</param>
        public static void BuildRecordIdColumn(string shapeFilename, string fieldname, BuildRecordIdMode rebuildNeeded)
        {
            Validators.CheckFileIsExist(shapeFilename);
            Validators.CheckParameterIsNotNullOrEmpty(fieldname, "fieldName");
            Validators.CheckRebuildRecordIdModeIsValid(rebuildNeeded, "rebuild");

            // Record ids start at 1 unless a start number is given.
            BuildRecordIdColumn(shapeFilename, fieldname, rebuildNeeded, 1);
        }

        /// <summary>Rebuilds record id column for the given shapefile should be rebuilded wether or not
        /// </summary>
        /// <param name="shapeFilename">The shape file path and name.</param>
        /// <param name="fieldname">The name of the field to store record ordinal binary.</param>
        /// <param name="rebuildNeeded">Specifies how RecordId is to be handled when re-building the DBF file with new column.</param>
        /// <param name="startNumber">The number where building will be started from.</param>
        public static void BuildRecordIdColumn(string shapeFilename, string fieldname, BuildRecordIdMode rebuildNeeded, int startNumber)
        {
            Validators.CheckFileIsExist(shapeFilename);
            Validators.CheckParameterIsNotNullOrEmpty(fieldname, "fieldName");
            Validators.CheckRebuildRecordIdModeIsValid(rebuildNeeded, "rebuild");

            ShapeFileFeatureSource.BuildRecordIdColumn(shapeFilename, fieldname, rebuildNeeded, startNumber);
        }

        /// <summary>Rebuilds record id column for the given shapefile should be rebuilded wether or not
        /// </summary>
        /// <param name="shapeFilename">The shape file path and name.</param>
        /// <param name="fieldname">The name of the field to store record ordinal binary.</param>
        /// <param name="rebuildNeeded">Specifies how RecordId is to be handled when re-building the DBF file with new column.</param>
        /// <param name="startNumber">The number where building will be started from.</param>
        /// <param name="encoding">Encoding to be used when writing characters to DBF files.</param>
        public static void BuildRecordIdColumn(string shapeFilename, string fieldname, BuildRecordIdMode rebuildNeeded, int startNumber, Encoding encoding)
        {
            Validators.CheckFileIsExist(shapeFilename);
            Validators.CheckParameterIsNotNullOrEmpty(fieldname, "fieldName");
            Validators.CheckRebuildRecordIdModeIsValid(rebuildNeeded, "rebuild");
            Validators.CheckParameterIsNotNull(encoding, "encoding");

            ShapeFileFeatureSource.BuildRecordIdColumn(shapeFilename, fieldname, rebuildNeeded, startNumber, encoding);
        }

        /// <summary>
        /// Gets the shape file type.
        /// </summary>
        /// <returns></returns>
        public ShapeFileType GetShapeFileType()
        {
            Validators.CheckLayerIsOpened(FeatureSource.IsOpen);
            return ((ShapeFileFeatureSource)FeatureSource).GetShapeFileType();
        }

        /// <summary>Generates a new shape file for every shape file that is realted to the path and file name provided.</summary>
        /// <param name="sourceShapeFile">The source shape file.</param>
        /// <param name="targetShapeFile">The target shape file.</param>
        /// <param name="projection">The projection.</param>
        /// <param name="overwriteMode">The overwrite mode.</param>
        public static void SaveToProjection(string sourceShapeFile, string targetShapeFile, Projection projection, OverwriteMode overwriteMode)
        {
            Validators.CheckShapeFileNameIsValid(sourceShapeFile, "sourceShapeFile");
            Validators.CheckShapeFileNameIsValid(targetShapeFile, "targetShapeFile");
            Validators.CheckParameterIsNotNull(projection, "projection");
            Validators.CheckOverwriteModeIsValid(overwriteMode, "overwriteMode");

            ShapeFileFeatureSource.SaveToProjection(sourceShapeFile, targetShapeFile, projection, overwriteMode);
        }

        /// <summary>
        /// Validates and returns the fieldname and a string identifing the problems
        /// </summary>
        public Dictionary<string, string> Validate()
        {
            Validators.CheckLayerIsOpened(FeatureSource.IsOpen);
            return ((ShapeFileFeatureSource)FeatureSource).Validate();
        }

        /// <summary>
        /// Gets the valid columns.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <returns></returns>
        public static Collection<DbfColumn> GetValidColumns(IEnumerable<DbfColumn> columns)
        {
            // Encoding.Default is used when no encoding is given.
            return GetValidColumns(columns, Encoding.Default);
        }

        /// <summary>
        /// Gets the valid columns.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <param name="encoding">Encoding to be used when writing characters to DBF files.</param>
        /// <returns></returns>
        public static Collection<DbfColumn> GetValidColumns(IEnumerable<DbfColumn> columns, Encoding encoding)
        {
            return GeoDbf.GetValidColumns(columns, encoding);
        }

        /// <summary>
        /// Gets the valid names of the column.
        /// </summary>
        /// <param name="columnNames">The column names.</param>
        /// <returns></returns>
        public static Collection<string> GetValidColumnNames(IEnumerable<string> columnNames)
        {
            return GetValidColumnNames(columnNames, Encoding.Default);
        }

        /// <summary>
        /// Gets the valid names of the column.
        /// </summary>
        /// <param name="columnNames">The column names.</param>
        /// <param name="encoding">Encoding to be used when writing characters to DBF files.</param>
        /// <returns></returns>
        public static Collection<string> GetValidColumnNames(IEnumerable<string> columnNames, Encoding encoding)
        {
            return GeoDbf.GetValidColumnNames(columnNames, encoding);
        }

        #endregion

        #region Protected members

        ///<summary>The drawing core.</summary>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            Validators.CheckParameterIsNotNull(canvas, "canvas");
            Validators.CheckParameterIsNotNull(labelsInAllLayers, "labeledInLayers");
            Validators.CheckGeoCanvasIsInDrawing(canvas.IsDrawing);
            Validators.CheckLayerIsOpened(IsOpen);
            Validators.CheckFeatureSourceIsOpen(FeatureSource.IsOpen);

            // The canvas quality is swapped for this layer's own and restored in finally, so later
            // layers draw with their own setting even if this one throws.
            DrawingQuality currentDrawingQuality = canvas.DrawingQuality;
            canvas.DrawingQuality = this.DrawingQuality;

            try
            {
                ZoomLevel currentZoomLevel = this.ZoomLevelSet.GetZoomLevelForDrawing(canvas.CurrentWorldExtent, canvas.Width, canvas.MapUnit, canvas.Dpi);

                Collection<string> filters = GetFiltersFromZoomLevel(currentZoomLevel);

                //We will draw something...
                FeatureSource.DrawingProgressChanged += new EventHandler<DrawingProgressChangedEventArgs>(featureSource_ProgressDrawing);

                // With no zoom level for this scale nothing is drawn. Progress forwarding and
                // drawing quality are still set up, and restored in finally.
                if (currentZoomLevel != null)
                {
                    Collection<string> columnsRequired = currentZoomLevel.GetRequiredColumnNames();
                    Collection<string> columnsToDraw = FeatureSource.GetReturningColumnNamesForLink(columnsRequired);

                    RectangleShape extent = MarginAffectWorldExtent(canvas.CurrentWorldExtent);

                    //we are capable of to query data by ids with a single query of a column. To improve performance, we do this when possible.
                    ShapeFileFeatureSource shapefileFeatureSource = FeatureSource as ShapeFileFeatureSource;
                    // Any other source type skips the id-based path.
                    if (shapefileFeatureSource == null)
                    {
                        DrawFeaturesInternal(canvas, labelsInAllLayers, currentZoomLevel, columnsToDraw, extent, filters);
                    }
                    else
                    {
                        // A null id list falls back to the filtered query path. An empty list
                        // still takes the batch path, where only the simplified boxes can be
                        // drawn.
                        Collection<string> ids = shapefileFeatureSource.GetFeatureIdsForDrawing(extent, canvas.Width, canvas.Height);
                        if (ids == null)
                        {
                            DrawFeaturesInternal(canvas, labelsInAllLayers, currentZoomLevel, columnsToDraw, extent, filters);
                        }
                        else
                        {
                            // SimplifiedAreas is read only after GetFeatureIdsForDrawing has run
                            // for this extent and canvas size.
                            BatchDrawFeatures(canvas, extent, labelsInAllLayers, currentZoomLevel, columnsToDraw, shapefileFeatureSource, shapefileFeatureSource.SimplifiedAreas, ids, filters);
                        }
                    }

                    //Wrapping part
                    if (WrappingMode == WrappingMode.WrapDateline)
                    {
                        // Wrapped features are queried with the extent moved back toward the
                        // wrapping extent. They use columnsRequired, not the linked names used for
                        // the main drawing.
                        RectangleShape boundingBox = GetAdjustedBoundingBox(extent);

                        Collection<Feature> leftResultFeatures = FeatureSource.GetWrappingFeaturesLeft(boundingBox, canvas.Width, canvas.Height, columnsRequired, WrappingExtent);

                        int i;
                        if (leftResultFeatures.Count > 0)
                        {
                            i = 0;
                            // Each pass shifts the canvas extent one wrapping width east and draws
                            // the left features again, once for every copy of the world visible
                            // past the western edge. With WrappingExtent -180..180 and a canvas
                            // starting at -540, one pass shifts it to -180 and the loop stops. The
                            // loop advances only while WrappingExtent has a positive width.
                            while (canvas.CurrentWorldExtent.LowerLeftPoint.X < WrappingExtent.LowerLeftPoint.X)
                            {
                                canvas.CurrentWorldExtent.TranslateByOffset(WrappingExtent.Width, 0);
                                i++;
                                // Each wrapped copy gets a fresh candidate collection but shares
                                // labelsInAllLayers with everything else drawn.
                                currentZoomLevel.Draw(canvas, leftResultFeatures, new Collection<SimpleCandidate>(), labelsInAllLayers);
                            }
                            // Restores the canvas extent after i shifts. The right-hand pass and
                            // the caller both rely on the original extent.
                            canvas.CurrentWorldExtent.TranslateByOffset(-WrappingExtent.Width * i, 0);
                        }

                        Collection<Feature> rightResultFeatures = FeatureSource.GetWrappingFeaturesRight(boundingBox, canvas.Width, canvas.Height, columnsRequired, WrappingExtent);
                        if (rightResultFeatures.Count > 0)
                        {
                            i = 0;
                            // Mirror of the left pass: shift west one width for each copy visible
                            // past the eastern edge, then undo the i shifts.
                            while (canvas.CurrentWorldExtent.LowerRightPoint.X > WrappingExtent.LowerRightPoint.X)
                            {
                                canvas.CurrentWorldExtent.TranslateByOffset(-WrappingExtent.Width, 0);
                                i++;
                                currentZoomLevel.Draw(canvas, rightResultFeatures, new Collection<SimpleCandidate>(), labelsInAllLayers);
                            }
                            canvas.CurrentWorldExtent.TranslateByOffset(WrappingExtent.Width * i, 0);
                        }
                    }
                }
            }
            finally
            {
                canvas.DrawingQuality = currentDrawingQuality;
                // Unsubscribing with a new delegate instance works because delegates compare equal
                // by target and method. Doing it in finally keeps repeated draws from stacking
                // handlers on the source.
                FeatureSource.DrawingProgressChanged -= new EventHandler<DrawingProgressChangedEventArgs>(featureSource_ProgressDrawing);
            }
        }

        #endregion

        private RectangleShape GetAdjustedBoundingBox(RectangleShape boundingBox)
        {
            // The copy is built from the upper-left and lower-right coordinates, so shifting it
            // leaves the caller's extent unchanged. All four corners get the same shift below.
            RectangleShape retval = new RectangleShape((boundingBox.LowerLeftPoint.X), boundingBox.UpperLeftPoint.Y, boundingBox.LowerRightPoint.X, (boundingBox.LowerRightPoint.Y));
            double wrapsNeeded;
            // An extent lying wholly east of the wrapping extent is moved west by a whole number
            // of wrapping widths, truncated toward zero. With WrappingExtent -180..180 (width 360)
            // and a left edge at 600: (600 - 180) / 360 = 1.17, truncated to 1, so the box moves
            // 360 west and starts at 240. An extent that overlaps the wrapping extent is returned
            // unshifted.
            if (boundingBox.LowerLeftPoint.X >= WrappingExtent.LowerRightPoint.X)
            {
                wrapsNeeded = (int)((boundingBox.LowerLeftPoint.X - WrappingExtent.LowerRightPoint.X) / WrappingExtent.Width) * (WrappingExtent.Width);
                retval.LowerLeftPoint.X = retval.LowerLeftPoint.X - wrapsNeeded;
                retval.LowerRightPoint.X = retval.LowerRightPoint.X - wrapsNeeded;
                retval.UpperLeftPoint.X = retval.UpperLeftPoint.X - wrapsNeeded;
                retval.UpperRightPoint.X = retval.UpperRightPoint.X - wrapsNeeded;
            }
            else if (boundingBox.LowerRightPoint.X <= WrappingExtent.LowerLeftPoint.X)
            {
                wrapsNeeded = Math.Abs((int)((boundingBox.LowerRightPoint.X - WrappingExtent.LowerLeftPoint.X) / WrappingExtent.Width) * (WrappingExtent.Width));
                retval.LowerLeftPoint.X = retval.LowerLeftPoint.X + wrapsNeeded;
                retval.LowerRightPoint.X = retval.LowerRightPoint.X + wrapsNeeded;
                retval.UpperLeftPoint.X = retval.UpperLeftPoint.X + wrapsNeeded;
                retval.UpperRightPoint.X = retval.UpperRightPoint.X + wrapsNeeded;
            }

            return retval;
        }

        #region Private Methods

        private void BatchDrawFeatures(GeoCanvas canvas, RectangleShape marginWorldExtent, Collection<SimpleCandidate> labelsInAllLayers, ZoomLevel currentZoomLevel, Collection<string> columnNames, ShapeFileFeatureSource shapeFileFeatureSource, Collection<RectangleShape> smallBoxes, Collection<string> ids, IEnumerable<string> filters)
        {
            Collection<string> idsForDraw = new Collection<string>();
            // Boxes reported as too small are drawn first as simplified shapes, so real features
            // from the batches below paint over them.
            if (smallBoxes.Count > 0)
            {
                Collection<RectangleShape> tmpSmallBoxes = smallBoxes;
                // SimplifiedAreas are moved from the source's internal coordinates to the external
                // projection before drawing. The projection is opened first if it is not open yet.
                if (FeatureSource.Projection != null)
                {
                    if (!FeatureSource.Projection.IsOpen) FeatureSource.Projection.Open();
                    tmpSmallBoxes = new Collection<RectangleShape>();
                    foreach (RectangleShape item in smallBoxes) tmpSmallBoxes.Add(FeatureSource.Projection.ConvertToExternalProjection(item));
                }
                Collection<Feature> simpleResultFeatures = new Collection<Feature>();


                // GetShapeFileType checks again that the source is open. Shape types not listed
                // add nothing, and the zoom level still draws the empty collection. Multipatch is
                // drawn as lines.
                switch (GetShapeFileType())
                {
                    case ShapeFileType.Point:
                    case ShapeFileType.Multipoint:
                    case ShapeFileType.PointZ:
                    case ShapeFileType.MultipointZ:
                    case ShapeFileType.PointM:
                    case ShapeFileType.MultipointM:
                        SimplifySmallBoxesForPoints(tmpSmallBoxes, simpleResultFeatures, columnNames);
                        break;
                    case ShapeFileType.Polyline:
                    case ShapeFileType.PolylineZ:
                    case ShapeFileType.PolylineM:
                    case ShapeFileType.Multipatch:
                        SimplifySmallBoxesForLines(tmpSmallBoxes, simpleResultFeatures, columnNames);
                        break;
                    case ShapeFileType.Polygon:
                    case ShapeFileType.PolygonZ:
                    case ShapeFileType.PolygonM:
                        SimplifySmallBoxesForAreas(tmpSmallBoxes, simpleResultFeatures, columnNames);
                        break;
                }

                // Simplified shapes get their own candidate collection, while labelsInAllLayers is
                // shared with the real features and with other layers.
                Collection<SimpleCandidate> simpleLabelsInAllLayers = new Collection<SimpleCandidate>();
                currentZoomLevel.Draw(canvas, simpleResultFeatures, simpleLabelsInAllLayers, labelsInAllLayers);
            }

            // Column splitting and the outside-source lookup run once here and are reused by every
            // batch.
            Collection<string> columnNameClone = FeatureSource.SplitColumnNamesCall(columnNames);
            Collection<string> fieldNamesOutsideOfSource = shapeFileFeatureSource.GetColumnNamesOutsideFeatureSourceCall(columnNameClone);
            // Works on a copy, so moving it into the source's internal projection leaves
            // marginWorldExtent unchanged. Batch queries use this internal extent.
            RectangleShape convertedExtent = (RectangleShape)marginWorldExtent.CloneDeep();
            if (FeatureSource.Projection != null) convertedExtent = FeatureSource.ConvertToInternalProjectionCall(convertedExtent);


            int i = 0;
            int t = ids.Count;

            foreach (string id in ids)
            {
                // A batch is flushed once it holds exactly ProgressiveDrawingRecordsCount ids,
                // before the current id is added. With the default 12000 and 30000 ids, batches go
                // out at i = 12000 (40%) and i = 24000 (80%), and the last 6000 go at i = 30000
                // (100%). A count of zero or below never matches after the first record, so every
                // id ends up in the final batch.
                if (idsForDraw.Count == ProgressiveDrawingRecordsCount)
                {
                    // Progress is the integer percent of ids queued so far. i * 100 is int
                    // arithmetic and stays in range up to 21,474,836 ids. t cannot be zero here
                    // because at least one id is being enumerated.
                    bool isCanceled = CheckIsDrawingCanceled(i * 100 / t, null, t, i);
                    if (!isCanceled)
                    {
                        BatchDrawFeaturesOneTime(canvas, convertedExtent, labelsInAllLayers, currentZoomLevel, columnNameClone, columnNames, shapeFileFeatureSource, idsForDraw, fieldNamesOutsideOfSource, filters);
                    }
                    else
                    {
                        // A cancelled batch stays in idsForDraw. The block after the loop then
                        // raises one more progress event for it and draws it only if that event is
                        // not cancelled as well.
                        break;
                    }
                }

                idsForDraw.Add(id);

                i++;
            }

            // This also guards the division: with an empty id list t is 0 and the block is
            // skipped.
            if (idsForDraw.Count > 0)
            {
                bool isCanceled = CheckIsDrawingCanceled(i * 100 / t, null, t, i);
                if (!isCanceled)
                {
                    BatchDrawFeaturesOneTime(canvas, convertedExtent, labelsInAllLayers, currentZoomLevel, columnNameClone, columnNames, shapeFileFeatureSource, idsForDraw, fieldNamesOutsideOfSource, filters);
                }
            }

        }

        private bool CheckIsDrawingCanceled(int progressPercentage, object userState, int featuresToDraw, int featuresDrawn)
        {
            DrawingProgressChangedEventArgs eventArg = new DrawingProgressChangedEventArgs(progressPercentage, userState, featuresToDraw, featuresDrawn);
            OnDrawingProgressChanged(eventArg);
            return eventArg.Cancel;
        }

        private void BatchDrawFeaturesOneTime(GeoCanvas canvas, RectangleShape drawingExtent, Collection<SimpleCandidate> labelsInAllLayers, ZoomLevel currentZoomLevel, Collection<string> columnNames, Collection<string> columnNamesForDrawing, ShapeFileFeatureSource shapeFileFeatureSource, Collection<string> idsToDraw, Collection<string> fieldNamesOutsideOfSource, IEnumerable<string> filters)
        {
            // Result groups are keyed by a style's filters joined with
            // FeatureSource.FilterSeparator, and a style whose key has no group draws nothing in
            // this batch. Two styles with identical filters share one group and both draw it.
            Dictionary<string, Collection<Feature>> featuresByIdsWithStyleFilters = GetFeaturesByIdsWithStyleFilters(shapeFileFeatureSource, idsToDraw, filters, columnNames, drawingExtent, currentZoomLevel);
            if (featuresByIdsWithStyleFilters.Count >= 1)
            {
                //If we are doing featurefiltering we will have more than one query, since we need a query to fetch different features for each fiter(Style). 
                Collection<SimpleCandidate> simpleLabelsInAllLayers = new Collection<SimpleCandidate>();
                IEnumerable<Style> stylesForDarwing = currentZoomLevel.GetStylesForDrawing();
                // Styles are drawn in the order GetStylesForDrawing returns them, which sets the
                // paint order within a batch.
                foreach (Style zoomLevelStyle in stylesForDarwing)
                {
                    string key = string.Join(FeatureSource.FilterSeparator, zoomLevelStyle.Filters);
                    if (featuresByIdsWithStyleFilters.ContainsKey(key))
                    {
                        Collection<Feature> resultFeatures = featuresByIdsWithStyleFilters[key];
                        // Custom columns are fetched first and ProcessTransaction runs next.
                        // ReplaceColumnValues works on the collection those calls return, and
                        // DrawingFeatures is raised only after all three.
                        resultFeatures = shapeFileFeatureSource.RaiseCustomColumnFetchEvent(resultFeatures, fieldNamesOutsideOfSource, false);
                        shapeFileFeatureSource.ProcessTransaction(drawingExtent, resultFeatures, true);

                        if (FeatureSource.HasComplicateFields(columnNamesForDrawing))
                        {
                            //ComplicateFields like : {3}
                            resultFeatures = FeatureSource.ReplaceColumnValues(resultFeatures, columnNamesForDrawing);
                        }

                        DrawingFeaturesEventArgs eventArg = new DrawingFeaturesEventArgs(resultFeatures);
                        // The empty check below runs after the event is raised, so it applies to
                        // the collection as it stands after the handlers.
                        OnDrawingFeatures(eventArg);

                        if (resultFeatures.Count > 0)
                        {
                            // A temporary zoom level at the same scale holds only this style, so
                            // the style draws just the features that matched its own filters.
                            ZoomLevel tmpZoomLevel = new ZoomLevel(currentZoomLevel.Scale);
                            tmpZoomLevel.CustomStyles.Add(zoomLevelStyle);
                            tmpZoomLevel.Draw(canvas, resultFeatures, simpleLabelsInAllLayers, labelsInAllLayers);
                        }
                    }
                }
            }

            // Clearing here is what starts the next batch. BatchDrawFeatures flushes only when the
            // pending count equals ProgressiveDrawingRecordsCount exactly. Without the clear, the
            // count would pass that value and every remaining id would pile into the final batch.
            idsToDraw.Clear();
        }

        private void DrawFeaturesInternal(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers, ZoomLevel currentZoomLevel, Collection<string> columnNames, RectangleShape marginWorldExtent, IEnumerable<string> filters)
        {
            Dictionary<string, Collection<Feature>> featuresForDrawingWithStyleFilters = GetFeaturesForDrawingWithStyleFilters(canvas, FeatureSource, filters, columnNames, marginWorldExtent, currentZoomLevel);
            DrawFeaturesWithStyleFilters(canvas, featuresForDrawingWithStyleFilters, labelsInAllLayers, currentZoomLevel, marginWorldExtent);
        }

        private static void SimplifySmallBoxesForPoints(Collection<RectangleShape> smallBoxes, Collection<Feature> resultFeatures, Collection<string> columnNames)
        {
            Dictionary<string, string> columnValueCollection = new Dictionary<string, string>();
            // Every simplified feature shares this one dictionary, which holds one empty value per
            // requested column. Duplicate column names make Dictionary.Add throw
            // ArgumentException.
            foreach (string columnName in columnNames) columnValueCollection.Add(columnName, string.Empty);
            foreach (RectangleShape smallBox in smallBoxes)
            {
                // Each box yields five point features: its center and its four corners.
                resultFeatures.Add(new Feature(smallBox.GetCenterPoint(), columnValueCollection));
                resultFeatures.Add(new Feature(smallBox.UpperLeftPoint, columnValueCollection));
                resultFeatures.Add(new Feature(smallBox.UpperRightPoint, columnValueCollection));
                resultFeatures.Add(new Feature(smallBox.LowerLeftPoint, columnValueCollection));
                resultFeatures.Add(new Feature(smallBox.LowerRightPoint, columnValueCollection));
            }
        }

        private static void SimplifySmallBoxesForAreas(Collection<RectangleShape> smallBoxes, Collection<Feature> resultFeatures, Collection<string> columnNames)
        {
            Dictionary<string, string> columnValueCollection = new Dictionary<string, string>();
            // Same shared dictionary of empty values as for points; duplicate column names throw
            // here too.
            foreach (string columnName in columnNames) columnValueCollection.Add(columnName, string.Empty);
            foreach (RectangleShape smallBox in smallBoxes)
            {
                // Each small area box is drawn as its rectangle polygon.
                resultFeatures.Add(new Feature(smallBox.ToPolygon(), columnValueCollection));
            }
        }

        private static void SimplifySmallBoxesForLines(Collection<RectangleShape> smallBoxes, Collection<Feature> resultFeatures, Collection<string> columnNames)
        {
            Dictionary<string, string> columnValueCollection = new Dictionary<string, string>();
            // Same shared dictionary of empty values as for points; duplicate column names throw
            // here too.
            foreach (string columnName in columnNames) columnValueCollection.Add(columnName, string.Empty);

            foreach (RectangleShape smallBox in smallBoxes)
            {
                LineShape resultLineShape = new LineShape();
                bool goRight = true;
                // Each small box becomes a zigzag of turnCount rows spaced Height / turnCount
                // apart, starting at the top edge. For a box 9 high whose top is at 9, rows run at
                // y = 9, 8, ... 1, so the bottom row sits one step above the bottom edge.
                double delta = (double)smallBox.Height / (double)turnCount;
                double left = smallBox.UpperLeftPoint.X;
                double right = smallBox.UpperRightPoint.X;
                double startY = smallBox.UpperLeftPoint.Y;
                for (int i = 0; i < turnCount; i++)
                {
                    double x1 = left;
                    double x2 = right;
                    double y = startY - i * delta;
                    // Alternating the direction joins consecutive rows end to end, giving one
                    // continuous line of 2 × turnCount vertices per box. A box of zero height puts
                    // every row on the same y.
                    if (!goRight)
                    {
                        x1 = right;
                        x2 = left;
                    }
                    Vertex vertex1 = new Vertex(x1, y);
                    Vertex vertex2 = new Vertex(x2, y);
                    resultLineShape.Vertices.Add(vertex1);
                    resultLineShape.Vertices.Add(vertex2);
                    goRight = !goRight;
                }
                resultFeatures.Add(new Feature(resultLineShape, columnValueCollection));
            }
        }

        private RectangleShape MarginAffectWorldExtent(RectangleShape worldExtent)
        {
            // Works on a copy, so the canvas's CurrentWorldExtent is not enlarged; the margin only
            // widens the query area.
            RectangleShape retval = (RectangleShape)worldExtent.CloneDeep();
            retval.ScaleUp(DrawingMarginPercentage);
            return retval;
        }

        #endregion

        private void featureSource_ProgressDrawing(object sender, DrawingProgressChangedEventArgs e)
        {
            // Forwards progress from the feature source to this layer's listeners while DrawCore
            // holds the subscription.
            OnDrawingProgressChanged(e);
        }
    }
}
