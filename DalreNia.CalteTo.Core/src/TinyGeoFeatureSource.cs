using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A featureSource represents .lorrotro file. It provides ablities to create/query lorrotro files.
    /// </summary>
    [Serializable]
    public class TinyGeoFeatureSource : FeatureSource
    {
        [Obfuscation(Exclude = true)]
        private string tinyGeoFilePathName;
        /// <summary>
        /// This field is not serialized. After deserialization the source must be opened again
        /// before any query, because all reads go through this field.
        /// </summary>
        [NonSerialized]
        private LorroTroFile tinyGeoFile;
        [Obfuscation(Exclude = true)]
        private string password;

        /// <summary>
        /// Full extent used for meter data. It plays the role that 360 plays for degrees and
        /// 131242552 plays for feet in the precision and accuracy calculations.
        /// </summary>
        private const double maxExtentInMeter = 40075016.46;

        /// <summary>
        /// Constructor of TinyGeoFeatureSource
        /// </summary>
        public TinyGeoFeatureSource()
            : this(String.Empty, String.Empty)
        { }

        /// <summary>
        /// Constructor of TinyGeoFeatureSource
        /// </summary>
        /// <param name="tinyGeoPathFileName">lorrotro file name with path</param>
        public TinyGeoFeatureSource(string tinyGeoPathFileName)
            : this(tinyGeoPathFileName, String.Empty)
        { }

        /// <summary>
        /// Constructor of TinyGeoFeatureSource
        /// </summary>
        /// <param name="tinyGeoPathFileName">lorrotro file name with path</param>
        /// <param name="password">file's pass word</param>
        public TinyGeoFeatureSource(string tinyGeoPathFileName, string password)
        {
            // Nothing is checked here. Path and password are only used when the source is opened.
            this.tinyGeoFilePathName = tinyGeoPathFileName;
            this.password = password;
        }

        /// <summary>
        /// An event to notify the end user the TinyGeoFeatureSource is trying to load some stream in the background.  This event can ensure not only that loading is happening, but also give an opportunity to stop the loading process early.
        /// </summary>
        public event EventHandler<StreamLoadingEventArgs> StreamLoading;

        /// <summary>
        /// Gets and sets file password.
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// Gets and sets tinyGeoFilePath.
        /// </summary>
        public string TinyGeoPathFileName
        {
            get { return tinyGeoFilePathName; }
            set { tinyGeoFilePathName = value; }
        }

        /// <summary>
        /// Raises the StreamLoading event.  This method can be used to prevent a StreamLoading event from the GeoFeatureSource if it implements one.
        /// </summary>
        /// <param name="e">Contains information about against what stream the loading is about to happen.</param>
        protected virtual void OnStreamLoading(StreamLoadingEventArgs e)
        {
            var handler = StreamLoading;
            if (handler != null) { handler(this, e); }
        }

        /// <summary>
        /// Opens a lorrotro file and reads its header.
        /// </summary>
        protected override void OpenCore()
        {
            // The handler is attached before Open so that stream loading raised while the header
            // is read already reaches StreamLoading subscribers.
            tinyGeoFile = new LorroTroFile(tinyGeoFilePathName);

            tinyGeoFile.StreamLoading += new EventHandler<StreamLoadingEventArgs>(tinyGeoFileCore_StreamLoading);

            // The stored password is used when the file is opened. An empty string is what the
            // constructors without a password store.
            tinyGeoFile.Open(true, password);
        }

        /// <summary>
        /// Closes the lorrotro file that is opened.
        /// </summary>
        protected override void CloseCore()
        {
            tinyGeoFile.Close();
        }

        /// <summary>
        /// Returns a bounding box which represents the geographic bounds of all the data in this lorrotro file.
        /// </summary>
        /// <returns>A bounding box which represents the geographic bounds of all the data in this lorrotro file.</returns>
        protected override RectangleShape GetBoundingBoxCore()
        {
            return tinyGeoFile.GetBoundingBox();
        }

        /// <summary>
        /// Returns Enum which represents the type of this lorrotro file.
        /// </summary>
        /// <returns> Enum which represents the type of this lorrotro file.</returns>
        public TinyGeoFileType GetTinyGeoFileType()
        {
            // Throws if the source has not been opened, because the type is read from the open
            // file.
            Validators.CheckFeatureSourceIsOpen(IsOpen);

            return tinyGeoFile.GetTinyGeoFileType();
        }

        /// <summary>
        /// Returns a collection of features contained within a particular bounding box.
        /// </summary>
        /// <param name="returningColumnNames">The column names to return with the features.  Passing null or an empty set will return all columns back.  Any column you return must exist in the Columns collection, otherwise an exception will be thrown.</param>
        /// <returns>A collection of features contained within a particular bounding box.</returns>
        protected override Collection<Feature> GetAllFeaturesCore(IEnumerable<string> returningColumnNames)
        {
            // Returning all features is a bounding-box query over the file's own full extent.
            return GetFeaturesInsideBoundingBoxCore(tinyGeoFile.GetBoundingBox(), returningColumnNames);
        }

        /// <summary>
        /// Returns a collection of features contained within a particular bounding box.
        /// </summary>
        /// <param name="boundingBox">The bounding box used to return the features.</param>
        /// <param name="returningColumnNames">The column names to return with the features.  Passing null or an empty set will return all columns back.  Any column you return must exist in the Columns collection, otherwise an exception will be thrown.</param>
        /// <returns>A collection of features contained within a particular bounding box.</returns>
        protected override Collection<Feature> GetFeaturesInsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            // An OverflowException raised while querying is treated as "no features" rather than
            // passed on to the caller.
            try
            {
                List<Feature> features = tinyGeoFile.Query(boundingBox, returningColumnNames);

                return new Collection<Feature>(features);
            }
            catch (System.OverflowException)
            {
                return new Collection<Feature>();
            }
        }

        /// <summary>
        /// Returns a collection of features containing the supplied identities.
        /// </summary>
        /// <param name="ids">The identities of records to return.</param>
        /// <param name="returningColumnNames">The column names to return with the features.  Passing null or an empty set will return all columns back.  Any column you return must exist in the Columns collection, otherwise an exception will be thrown.</param>
        /// <returns>A collection of features containing the supplied identities.</returns>
        protected override Collection<Feature> GetFeaturesByIdsCore(IEnumerable<string> ids, IEnumerable<string> returningColumnNames)
        {
            return new Collection<Feature>(tinyGeoFile.Query(ids, returningColumnNames));
        }

        /// <summary>
        /// Gets the 'not geographic' columns associated with this lorrotro file from the columns defintiion.
        /// </summary>
        /// <returns>A collection of string column names.</returns>
        protected override Collection<FeatureSourceColumn> GetColumnsCore()
        {
            return tinyGeoFile.GetColumns();
        }

        /// <summary>
        /// Create a lorrotro file WITHOUT password, and give four column names, aboriginal precison(0.5 meter or 360/2^16 degree), and returning all columns mode
        /// </summary>
        /// <param name="tinyGeoPathFileName">Created file's name with path</param>
        /// <param name="shapePathFileName">Resource file's name with path</param>
        /// <param name="unitOfData">Unit of data</param>
        /// <param name="returningColumnType">Returning columns mode</param>
        public static void CreateTinyGeoFile(string tinyGeoPathFileName, string shapePathFileName, GeographyUnit unitOfData, ReturningColumnsType returningColumnType)
        {
            // The precision is derived from the widest feature, so that no feature needs
            // splitting. The result is then passed in meters to the full overload.
            double precisionInMeter = GetOptimalPrecision(shapePathFileName, unitOfData, DistanceUnit.Meter, TinyGeoPrecisionMode.PreventSplitting);

            CreateTinyGeoFile(tinyGeoPathFileName, shapePathFileName, unitOfData, returningColumnType, string.Empty, precisionInMeter);
        }

        /// <summary>
        /// Create a lorrotro file WITHOUT password, and give four column names, and returning all columns mode
        /// </summary>
        /// <param name="tinyGeoPathFileName">Created file's name with path</param>
        /// <param name="shapePathFileName">Resource file's name with path</param>
        /// <param name="unitOfData">Unit of data</param>
        /// <param name="returningColumnType">Returning columns mode</param>
        /// <param name="precisionInMeter">Aboriginal precision</param>
        public static void CreateTinyGeoFile(string tinyGeoPathFileName, string shapePathFileName, GeographyUnit unitOfData, ReturningColumnsType returningColumnType, double precisionInMeter)
        {
            CreateTinyGeoFile(tinyGeoPathFileName, shapePathFileName, unitOfData, returningColumnType, string.Empty, precisionInMeter);
        }

        /// <summary>
        /// Create a lorrotro file WITH password, returning all columns mode and four column names
        /// </summary>
        /// <param name="tinyGeoPathFileName">Created file's name with path</param>
        /// <param name="shapePathFileName">Resource file's name with path</param>
        /// <param name="unitOfData">Unit of data</param>
        /// <param name="returningColumnType">Returning column mode</param>
        /// <param name="password">File's password</param>
        public static void CreateTinyGeoFile(string tinyGeoPathFileName, string shapePathFileName, GeographyUnit unitOfData, ReturningColumnsType returningColumnType, string password)
        {
            double precisionInMeter = GetOptimalPrecision(shapePathFileName, unitOfData, DistanceUnit.Meter, TinyGeoPrecisionMode.PreventSplitting);

            CreateTinyGeoFile(tinyGeoPathFileName, shapePathFileName, unitOfData, returningColumnType, password, precisionInMeter);
        }

        /// <summary>
        /// Create a lorrotro file WITH password, returning all columns mode, four column names and aboriginal precison(0.5 meter or 360/2^16 degree)
        /// </summary>
        /// <param name="tinyGeoPathFileName">Created file's name with path</param>
        /// <param name="shapePathFileName">Resource file's name with path</param>
        /// <param name="unitOfData">Unit of data</param>
        /// <param name="returningColumnType">Returning column mode</param>
        /// <param name="password">File's password</param>
        /// <param name="precisionInMeter">Aboriginal precision</param>
        public static void CreateTinyGeoFile(string tinyGeoPathFileName, string shapePathFileName, GeographyUnit unitOfData, ReturningColumnsType returningColumnType, string password, double precisionInMeter)
        {
            List<string> returningColumns = new List<string>();
            // Only AllColumns reads the shapefile's columns. Any other mode passes an empty column
            // list on.
            if (returningColumnType == ReturningColumnsType.AllColumns)
            {
                // This layer is opened only to read its column names.
                ShapeFileFeatureLayer shapefileFeatureLayer = new ShapeFileFeatureLayer(shapePathFileName);
                shapefileFeatureLayer.Open();
                Collection<FeatureSourceColumn> columns = shapefileFeatureLayer.QueryTools.GetColumns();
                foreach (FeatureSourceColumn column in columns)
                {
                    returningColumns.Add(column.ColumnName);
                }
            }

            // UTF-8 is always used as the shape encoding from this overload.
            TinyGeoFeatureSource.CreateTinyGeoFile(tinyGeoPathFileName, shapePathFileName, unitOfData, returningColumns, password, precisionInMeter, Encoding.UTF8);
        }

        /// <summary>
        /// Create a lorrotro file WITHOUT password, four column names, and aboriginal precison(0.5 meter or 360/2^16 degree)
        /// </summary>
        /// <param name="tinyGeoPathFileName">Created file's name with path</param>
        /// <param name="shapePathFileName">Resource file's name with path</param>
        /// <param name="unitOfData">Unit of data</param>
        /// <param name="columnNames">four column names</param>
        public static void CreateTinyGeoFile(string tinyGeoPathFileName, string shapePathFileName, GeographyUnit unitOfData, IEnumerable<string> columnNames)
        {
            double precisionInMeter = GetOptimalPrecision(shapePathFileName, unitOfData, DistanceUnit.Meter, TinyGeoPrecisionMode.PreventSplitting);

            CreateTinyGeoFile(tinyGeoPathFileName, shapePathFileName, unitOfData, columnNames, string.Empty, precisionInMeter, Encoding.UTF8);
        }

        /// <summary>
        /// Create a lorrotro file WITHOUT password, and four column names
        /// </summary>
        /// <param name="tinyGeoPathFileName">Created file's name with path</param>
        /// <param name="shapePathFileName">Resource file's name with path</param>
        /// <param name="unitOfData">Unit of data</param>
        /// <param name="columnNames">four column names</param>
        /// <param name="precisionInMeter">Aboriginal precision</param>
        public static void CreateTinyGeoFile(string tinyGeoPathFileName, string shapePathFileName, GeographyUnit unitOfData, IEnumerable<string> columnNames, double precisionInMeter)
        {
            CreateTinyGeoFile(tinyGeoPathFileName, shapePathFileName, unitOfData, columnNames, string.Empty, precisionInMeter, Encoding.UTF8);
        }

        /// <summary>
        /// Create a lorrotro file WITH password, and four column names
        /// </summary>
        /// <param name="tinyGeoPathFileName">Created file's name with path</param>
        /// <param name="shapePathFileName">Resource file's name with path</param>
        /// <param name="columnNames">four column names</param>
        /// <param name="password">File's password</param>
        /// <param name="unitOfData">Unit of data</param>
        public static void CreateTinyGeoFile(string tinyGeoPathFileName, string shapePathFileName, GeographyUnit unitOfData, IEnumerable<string> columnNames, string password)
        {
            double precisionInMeter = GetOptimalPrecision(shapePathFileName, unitOfData, DistanceUnit.Meter, TinyGeoPrecisionMode.PreventSplitting);

            CreateTinyGeoFile(tinyGeoPathFileName, shapePathFileName, unitOfData, columnNames, password, precisionInMeter, Encoding.UTF8);
        }

        /// <summary>
        /// Create a lorrotro file WITH password, four column names, and aboriginal precison(0.5 meter or 360/2^16 degree)
        /// </summary>
        /// <param name="tinyGeoPathFileName">Created file's name with path</param>
        /// <param name="shapePathFileName">Resource file's name with path</param>
        /// <param name="columnNames">four column names</param>
        /// <param name="password">File's password</param>
        /// <param name="unitOfData">Unit of data</param>
        /// <param name="precisionInMeter">Aboriginal precision</param>
        public static void CreateTinyGeoFile(string tinyGeoPathFileName, string shapePathFileName, GeographyUnit unitOfData, IEnumerable<string> columnNames, string password, double precisionInMeter)
        {
            CreateTinyGeoFile(tinyGeoPathFileName, shapePathFileName, unitOfData, columnNames, password, precisionInMeter, Encoding.UTF8);
        }

        /// <summary>
        /// Create a lorrotro file WITH password, four column names, aboriginal precison(0.5 meter or 360/2^16 degree) and shape encoding
        /// </summary>
        /// <param name="tinyGeoPathFileName">Created file's name with path</param>
        /// <param name="shapePathFileName">Resource file's name with path</param>
        /// <param name="columnNames">four column names</param>
        /// <param name="password">File's password</param>
        /// <param name="unitOfData">Unit of data</param>
        /// <param name="precisionInMeter">Aboriginal precision</param>
        /// <param name="shapeEncoding">Encoding</param>
        public static void CreateTinyGeoFile(string tinyGeoPathFileName, string shapePathFileName, GeographyUnit unitOfData, IEnumerable<string> columnNames, string password, double precisionInMeter, Encoding shapeEncoding)
        {
            Validators.CheckParameterIsNotNull(tinyGeoPathFileName, "tinyGeoPathFileName");

            // Only names ending in ".lorrotro", in any letter case, are accepted. The check happens
            // before the shapefile is opened.
            if (!tinyGeoPathFileName.EndsWith(".lorrotro", true, System.Globalization.CultureInfo.InvariantCulture))
            {
                throw new ArgumentException("lorrotro file name is invalid.");
            }

            ShapeFileFeatureLayer shapefileFeatureLayer = new ShapeFileFeatureLayer(shapePathFileName);
            // No spatial index is required here, because the shapefile is read by record id rather
            // than by area.
            shapefileFeatureLayer.RequireIndex = false;
            shapefileFeatureLayer.Open();
            try
            {
                Collection<string> ids = new Collection<string>();
                int count = shapefileFeatureLayer.QueryTools.GetCount();
                // Record ids are assumed to run from 1 to the record count, as strings. Every id in
                // that range is passed on to the file builder.
                for (int i = 1; i <= count; i++)
                {
                    ids.Add(i.ToString());
                }

                // Determine the extent width limitation
                TinyGeoAccuracy accuracy;
                double extentWidthLimitation;
                // All three point shapefile types take this branch.
                if (shapefileFeatureLayer.GetShapeFileType() == ShapeFileType.Point
                    || shapefileFeatureLayer.GetShapeFileType() == ShapeFileType.PointM
                    || shapefileFeatureLayer.GetShapeFileType() == ShapeFileType.PointZ)
                {
                    // When the data source is Point ShapeFile, each lorrotro point will have same width & height with bounding box of shapefile.
                    // This means that we have to use 360 as our lorrotro coordination, 360 is the max extend in decimal degree.
                    // We use the max accuracy, because lorrotro will try accuracy from highest to lowest.
                    accuracy = TinyGeoAccuracy.Level12;
                    // For points, the extent is fixed at the whole 360 range with the highest level,
                    // instead of being derived from the data's bounding box.
                    extentWidthLimitation = 360;
                }
                else
                {
                    // Non-point data uses the longer side of the layer's bounding box as the starting
                    // width. GetAccuracy may replace it with a power-of-two fraction of the unit's
                    // full extent.
                    extentWidthLimitation = Math.Max(shapefileFeatureLayer.GetBoundingBox().Width, shapefileFeatureLayer.GetBoundingBox().Height);

                    // Despite its name, minExtent is the lower bound for halving computed by
                    // GetMaxExtent.
                    double minExtent = GetMaxExtent(shapefileFeatureLayer.GetBoundingBox());
                    accuracy = TinyGeoFeatureSource.GetAccuracy(ref extentWidthLimitation, minExtent, precisionInMeter, unitOfData);
                }

                CreateTinyGeoFile(tinyGeoPathFileName, shapefileFeatureLayer, columnNames, password, accuracy, ids, extentWidthLimitation, shapeEncoding);
            }
            finally
            {
                shapefileFeatureLayer.Close();
            }
        }

        /// <summary>
        ///  Create a lorrotro file WITH password, four column names, aboriginal precison(0.5 meter or 360/2^16 degree) and shape encoding
        /// </summary>
        /// <param name="tinyGeoPathFileName">Created file's name with path</param>
        /// <param name="featureLayer">featurelayer</param>
        /// <param name="columnNames">four column names</param>
        /// <param name="password">File's password</param>
        /// <param name="unitOfData">Unit of data</param>
        /// <param name="precisionInMeter">Aboriginal precision</param>
        /// <param name="shapeEncoding">Encoding</param>
        /// <param name="type">The Type of featurelayer</param>
        public static void CreateTinyGeoFile(string tinyGeoPathFileName, FeatureLayer featureLayer, GeographyUnit unitOfData, IEnumerable<string> columnNames, string password, double precisionInMeter, Encoding shapeEncoding, WellKnownType type)
        {
            // The layer is opened here and is not closed by this method.
            featureLayer.Open();

            // Ids are generated from 1 to the count in the same way as in the shapefile overload.
            Collection<string> ids = new Collection<string>();
            int count = featureLayer.QueryTools.GetCount();
            for (int i = 1; i <= count; i++)
            {
                ids.Add(i.ToString());
            }

            // Determine the extent width limitation
            TinyGeoAccuracy accuracy;
            double extentWidthLimitation;
            if (type == WellKnownType.Point || type == WellKnownType.Point)
            {
                // When the data source is Point ShapeFile, each lorrotro point will have same width & height with bounding box of shapefile.
                // This means that we have to use 360 as our lorrotro coordination, 360 is the max extend in decimal degree.
                // We use the max accuracy, because lorrotro will try accuracy from highest to lowest.
                accuracy = TinyGeoAccuracy.Level12;
                extentWidthLimitation = 360;
            }
            else
            {
                // Follows the same extent and accuracy steps as the shapefile overload, but uses
                // the layer's own bounding box.
                extentWidthLimitation = Math.Max(featureLayer.GetBoundingBox().Width, featureLayer.GetBoundingBox().Height);

                double minExtent = GetMaxExtent(featureLayer.GetBoundingBox());
                accuracy = TinyGeoFeatureSource.GetAccuracy(ref extentWidthLimitation, minExtent, precisionInMeter, unitOfData);
            }

            CreateTinyGeoFile(tinyGeoPathFileName, featureLayer, columnNames, password, accuracy, ids, extentWidthLimitation, shapeEncoding);
        }

        /// <summary>
        /// Get the suggestted precision without spliting in meter according to the shapeFile's extend
        /// </summary>
        /// <param name="featureLayer">The FeatureLayer</param>
        /// <param name="unitOfData">Gloabal coordinate unit of all data</param>
        /// <param name="returningDistanceUnit">Getting meter</param>
        /// <param name="precisionMode">Method of spliting</param>
        /// <returns>Precision in meter</returns>
        public static double GetOptimalPrecision(FeatureLayer featureLayer, GeographyUnit unitOfData, DistanceUnit returningDistanceUnit, TinyGeoPrecisionMode precisionMode)
        {
            // Only PreventSplitting is handled. Every other mode throws, and the returned value is
            // in meters regardless of returningDistanceUnit.
            double precisionInMeter = 0;
            switch (precisionMode)
            {
                case TinyGeoPrecisionMode.PreventSplitting:
                    #region PreventSplitting

                    featureLayer.Open();

                    double maxWidth = 0.0;
                    int count = featureLayer.QueryTools.GetCount();

                    // Ids are assumed to run from 1 to the count. Each feature contributes the
                    // longer side of its bounding box, and the largest of these drives the
                    // precision.
                    for (int i = 1; i <= count; i++)
                    {
                        RectangleShape recShape = featureLayer.QueryTools.GetBoundingBoxById(i.ToString());
                        double tempWidth = Math.Max(recShape.Width, recShape.Height);
                        if (tempWidth > maxWidth)
                        {
                            maxWidth = tempWidth;
                        }
                    }

                    // With no features, maxWidth stays 0 when it is passed to GetPrecision.
                    precisionInMeter = TinyGeoFeatureSource.GetPrecision(maxWidth, unitOfData);
                    #endregion
                    break;
                default:
                    throw new ArgumentException("Splitting is not supplied yet!");
            }

            return precisionInMeter;
        }

        /// <summary>
        ///  Get the suggestted precision without spliting in meter according to the shapePath
        /// </summary>
        /// <param name="shapePathFileName">The shp path and name</param>
        /// <param name="unitOfData">Gloabal coordinate unit of all data</param>
        /// <param name="returningDistanceUnit">Getting meter</param>
        /// <param name="precisionMode">Method of spliting</param>
        /// <returns>Precision in meter</returns>
        public static double GetOptimalPrecision(string shapePathFileName, GeographyUnit unitOfData, DistanceUnit returningDistanceUnit, TinyGeoPrecisionMode precisionMode)
        {
            double precisionInMeter = 0;
            switch (precisionMode)
            {
                case TinyGeoPrecisionMode.PreventSplitting:
                    #region PreventSplitting
                    // Same as the layer overload, but opens the shapefile itself without requiring
                    // an index.
                    ShapeFileFeatureLayer shapeFile = new ShapeFileFeatureLayer(shapePathFileName);
                    shapeFile.RequireIndex = false;
                    shapeFile.Open();

                    double maxWidth = 0.0;
                    int count = shapeFile.QueryTools.GetCount();

                    // The widest feature, measured on either axis, decides the precision, so every
                    // feature fits in one cell size.
                    for (int i = 1; i <= count; i++)
                    {
                        RectangleShape recShape = shapeFile.QueryTools.GetBoundingBoxById(i.ToString());
                        double tempWidth = Math.Max(recShape.Width, recShape.Height);
                        if (tempWidth > maxWidth)
                        {
                            maxWidth = tempWidth;
                        }
                    }

                    precisionInMeter = TinyGeoFeatureSource.GetPrecision(maxWidth, unitOfData);
                    #endregion
                    break;
                default:
                    throw new ArgumentException("Splitting is not supplied yet!");
            }

            return precisionInMeter;
        }

        /// <summary>
        /// Encrypt an existing lorrotro file and save to a new path and password
        /// </summary>
        /// <param name="unencryptedTinyGeoPathFileName">The unEncrypted lorrotro file name</param>
        /// <param name="encryptedTinyGeoPathFileName">The encrypted lorrotro file name</param>
        /// <param name="password">The password of the encrypted file</param>
        public static void EncryptTinyGeoFile(string unencryptedTinyGeoPathFileName, string encryptedTinyGeoPathFileName, string password)
        {
            // File.Copy without overwrite throws when the target exists, so any existing output is
            // removed first. This means an existing file at the target path is always replaced.
            if (File.Exists(encryptedTinyGeoPathFileName))
            {
                File.Delete(encryptedTinyGeoPathFileName);
            }
            File.Copy(unencryptedTinyGeoPathFileName, encryptedTinyGeoPathFileName);

            // The source path is opened and the encrypted result is written into the copy made
            // above. The copy must exist before Encrypt runs.
            LorroTroFile tinyGeoFile = new LorroTroFile(unencryptedTinyGeoPathFileName);
            tinyGeoFile.Open(false, password);
            try
            {
                tinyGeoFile.Encrypt(encryptedTinyGeoPathFileName);
            }
            finally
            {
                tinyGeoFile.Close();
            }
        }

        /// <summary>
        /// Decrypt an existing lorrotro file and save to a new path and password
        /// </summary>
        /// <param name="encryptedTinyGeoPathFileName">The encrypted lorrotro file name</param>
        /// <param name="decryptedTinyGeoPathFileName">The unEncrypted lorrotro file name</param>
        /// <param name="password">The password of the encrypted file</param>
        public static void DecryptTinyGeoFile(string encryptedTinyGeoPathFileName, string decryptedTinyGeoPathFileName, string password)
        {
            // As in EncryptTinyGeoFile, the target is deleted and recreated as a copy before
            // Decrypt writes into it.
            if (File.Exists(decryptedTinyGeoPathFileName))
            {
                File.Delete(decryptedTinyGeoPathFileName);
            }
            File.Copy(encryptedTinyGeoPathFileName, decryptedTinyGeoPathFileName);

            // Opens the encrypted source with the password and writes decrypted content into the
            // copy.
            LorroTroFile tinyGeoFile = new LorroTroFile(encryptedTinyGeoPathFileName);
            tinyGeoFile.Open(true, password);
            tinyGeoFile.Decrypt(decryptedTinyGeoPathFileName);
        }

        /// <summary>
        /// Forwards the file's StreamLoading events through OnStreamLoading, so subclasses that
        /// override it can intercept them.
        /// </summary>
        void tinyGeoFileCore_StreamLoading(object sender, StreamLoadingEventArgs e)
        {
            OnStreamLoading(e);
        }

        private static void CreateTinyGeoFile(string tinyGeoPathFileName, FeatureLayer featureLayer, IEnumerable<string> columnNames, string password, TinyGeoAccuracy accuracy, Collection<string> ids, double extentWidthLimitation, Encoding shapeEncoding)
        {
            // An empty layer is rejected before any temp file is created.
            if (ids.Count == 0)
            {
                throw new Exception("The specified file " + tinyGeoPathFileName + " has no record!");
            }

            string tempFileDirectory = System.IO.Path.GetTempPath();

            // The temp name is built from the target's base name in the system temp directory. A
            // counter is appended until an unused name is found, so an unrelated temp file is
            // never overwritten.
            string tempDefaultFileName = tempFileDirectory + "\\Temp" + Path.GetFileNameWithoutExtension(tinyGeoPathFileName);
            string tempNewFileName = tempDefaultFileName;
            int i = 0;
            while (File.Exists(tempNewFileName))
            {
                tempNewFileName = tempDefaultFileName + i.ToString();
                i++;
            }

            LorroTroParameters tinyGeoParameters = new LorroTroParameters(featureLayer, columnNames, accuracy, ids, extentWidthLimitation, shapeEncoding);

            // The transformer writes an unencrypted file to the temp path. Only EncryptTinyGeoFile
            // produces the final target, with the given password.
            Transformer transformer = new Transformer(tinyGeoParameters, tempNewFileName);
            transformer.Transform();

            EncryptTinyGeoFile(tempNewFileName, tinyGeoPathFileName, password);
            // The temp file is removed only after encryption succeeds. If any earlier step throws,
            // the temp file is left in place.
            File.Delete(tempNewFileName);
        }

        // Get precision by the max feature width and shapefile unit, try to prevent splitting
        private static double GetPrecision(double maxFeatureWidth, GeographyUnit unit)
        {
            double precision = 0;

            switch (unit)
            { 
                case GeographyUnit.DecimalDegree:
                    int i = 0;
                    while (Math.Pow(2, 16 - i) > maxFeatureWidth / 360.0)
                    {
                        i++;
                    }

                    i -= 1;
                    // Converts a degree-based cell size to meters by its share of 360 degrees of
                    // maxExtentInMeter.
                    precision = GetPrecisionUnderDecimalDegree(GetAccuracyByNumber(i)) / 360.0 * maxExtentInMeter;                    
                    break;
                case GeographyUnit.Meter:
                    int j = 0;
                    while (Math.Pow(2, 16 - j) > maxFeatureWidth / maxExtentInMeter)
                    {
                        j++;
                    }

                    j -= 1;
                    precision = GetPrecisionUnderMeter(GetAccuracyByNumber(j));
                    break;
                case GeographyUnit.Feet:
                    int k = 0;
                    while (Math.Pow(2, 16 - k) > maxFeatureWidth / 131242552.0)
                    {
                        k++;
                    }

                    k -= 1;
                    // Feet are converted the same way, using 131242552 as the full extent in feet.
                    precision = GetPrecisionUnderFeet(GetAccuracyByNumber(k)) / 131242552.0 * maxExtentInMeter;                    
                    break;
            }

            return precision;
        }

        /// <summary>
        /// Returns 1.5 times the table cell size for the level. Unmatched values keep the Level01
        /// default.
        /// </summary>
        private static double GetPrecisionUnderDecimalDegree(TinyGeoAccuracy accuracy)
        {
            double precision = TinyGeoAccuracyTable.Level01DecimalDegree * 1.5;
            switch (accuracy)
            {
                case TinyGeoAccuracy.Level01:
                    precision = TinyGeoAccuracyTable.Level01DecimalDegree * 1.5;
                    break;
                case TinyGeoAccuracy.Level02:
                    precision = TinyGeoAccuracyTable.Level02DecimalDegree * 1.5;
                    break;
                case TinyGeoAccuracy.Level03:
                    precision = TinyGeoAccuracyTable.Level03DecimalDegree * 1.5;
                    break;
                case TinyGeoAccuracy.Level04:
                    precision = TinyGeoAccuracyTable.Level04DecimalDegree * 1.5;
                    break;
                case TinyGeoAccuracy.Level05:
                    precision = TinyGeoAccuracyTable.Level05DecimalDegree * 1.5;
                    break;
                case TinyGeoAccuracy.Level06:
                    precision = TinyGeoAccuracyTable.Level06DecimalDegree * 1.5;
                    break;
                case TinyGeoAccuracy.Level07:
                    precision = TinyGeoAccuracyTable.Level07DecimalDegree * 1.5;
                    break;
                case TinyGeoAccuracy.Level08:
                    precision = TinyGeoAccuracyTable.Level08DecimalDegree * 1.5;
                    break;
                case TinyGeoAccuracy.Level09:
                    precision = TinyGeoAccuracyTable.Level09DecimalDegree * 1.5;
                    break;
                case TinyGeoAccuracy.Level10:
                    precision = TinyGeoAccuracyTable.Level10DecimalDegree * 1.5;
                    break;
                case TinyGeoAccuracy.Level11:
                    precision = TinyGeoAccuracyTable.Level11DecimalDegree * 1.5;
                    break;
                case TinyGeoAccuracy.Level12:
                    precision = TinyGeoAccuracyTable.Level12DecimalDegree * 1.5;
                    break;
            }

            return precision;
        }

        /// <summary>
        /// Same as the degree variant, but uses the meter column of TinyGeoAccuracyTable.
        /// </summary>
        private static double GetPrecisionUnderMeter(TinyGeoAccuracy accuracy)
        {
            double precision = TinyGeoAccuracyTable.Level01Meter * 1.5;
            switch (accuracy)
            {
                case TinyGeoAccuracy.Level01:
                    precision = TinyGeoAccuracyTable.Level01Meter * 1.5;
                    break;
                case TinyGeoAccuracy.Level02:
                    precision = TinyGeoAccuracyTable.Level02Meter * 1.5;
                    break;
                case TinyGeoAccuracy.Level03:
                    precision = TinyGeoAccuracyTable.Level03Meter * 1.5;
                    break;
                case TinyGeoAccuracy.Level04:
                    precision = TinyGeoAccuracyTable.Level04Meter * 1.5;
                    break;
                case TinyGeoAccuracy.Level05:
                    precision = TinyGeoAccuracyTable.Level05Meter * 1.5;
                    break;
                case TinyGeoAccuracy.Level06:
                    precision = TinyGeoAccuracyTable.Level06Meter * 1.5;
                    break;
                case TinyGeoAccuracy.Level07:
                    precision = TinyGeoAccuracyTable.Level07Meter * 1.5;
                    break;
                case TinyGeoAccuracy.Level08:
                    precision = TinyGeoAccuracyTable.Level08Meter * 1.5;
                    break;
                case TinyGeoAccuracy.Level09:
                    precision = TinyGeoAccuracyTable.Level09Meter * 1.5;
                    break;
                case TinyGeoAccuracy.Level10:
                    precision = TinyGeoAccuracyTable.Level10Meter * 1.5;
                    break;
                case TinyGeoAccuracy.Level11:
                    precision = TinyGeoAccuracyTable.Level11Meter * 1.5;
                    break;
                case TinyGeoAccuracy.Level12:
                    precision = TinyGeoAccuracyTable.Level12Meter * 1.5;
                    break;
            }

            return precision;
        }

        /// <summary>
        /// Same as the degree variant, but uses the feet column of TinyGeoAccuracyTable.
        /// </summary>
        private static double GetPrecisionUnderFeet(TinyGeoAccuracy accuracy)
        {
            double precision = TinyGeoAccuracyTable.Level01Feet * 1.5;
            switch (accuracy)
            {
                case TinyGeoAccuracy.Level01:
                    precision = TinyGeoAccuracyTable.Level01Feet * 1.5;
                    break;
                case TinyGeoAccuracy.Level02:
                    precision = TinyGeoAccuracyTable.Level02Feet * 1.5;
                    break;
                case TinyGeoAccuracy.Level03:
                    precision = TinyGeoAccuracyTable.Level03Feet * 1.5;
                    break;
                case TinyGeoAccuracy.Level04:
                    precision = TinyGeoAccuracyTable.Level04Feet * 1.5;
                    break;
                case TinyGeoAccuracy.Level05:
                    precision = TinyGeoAccuracyTable.Level05Feet * 1.5;
                    break;
                case TinyGeoAccuracy.Level06:
                    precision = TinyGeoAccuracyTable.Level06Feet * 1.5;
                    break;
                case TinyGeoAccuracy.Level07:
                    precision = TinyGeoAccuracyTable.Level07Feet * 1.5;
                    break;
                case TinyGeoAccuracy.Level08:
                    precision = TinyGeoAccuracyTable.Level08Feet * 1.5;
                    break;
                case TinyGeoAccuracy.Level09:
                    precision = TinyGeoAccuracyTable.Level09Feet * 1.5;
                    break;
                case TinyGeoAccuracy.Level10:
                    precision = TinyGeoAccuracyTable.Level10Feet * 1.5;
                    break;
                case TinyGeoAccuracy.Level11:
                    precision = TinyGeoAccuracyTable.Level11Feet * 1.5;
                    break;
                case TinyGeoAccuracy.Level12:
                    precision = TinyGeoAccuracyTable.Level12Feet * 1.5;
                    break;
            }

            return precision;
        }

        private static double GetMaxExtent(RectangleShape rect)
        {
            double maxX = Math.Max(Math.Abs(rect.UpperLeftPoint.X), Math.Abs(rect.LowerRightPoint.X));
            double maxY = Math.Max(Math.Abs(rect.UpperLeftPoint.Y), Math.Abs(rect.LowerRightPoint.Y));
            double max = Math.Max(maxX, maxY);

            double first = Math.Max(rect.Width, rect.Height);

            // The second term scales the largest absolute coordinate into a 2^24 grid that fits in
            // int.MaxValue: for coordinates reaching 180 it is 16777216 * 181 / 2147483647, about
            // 1.41. The larger of this and the box's longer side becomes the floor for halving in
            // GetAccuracy, so the chosen extent never gets too small to hold the coordinates.
            double last = Math.Abs(Math.Pow(2, 24) * (max + 1) / int.MaxValue);
            return Math.Max(first, last);
        }

        /// <summary>
        /// Selects the full extent for the unit. Any unit other than degrees, meters or feet gets
        /// Level01 and leaves extentWidthLimitation unchanged.
        /// </summary>
        private static TinyGeoAccuracy GetAccuracy(ref double extentWidthLimitation, double minExtent, double precision, GeographyUnit unit)
        {
            TinyGeoAccuracy accuracy;
            switch (unit)
            { 
                case GeographyUnit.DecimalDegree:
                    accuracy = GetAccuracy(ref extentWidthLimitation, minExtent, precision, 360);
                    break;
                case GeographyUnit.Meter:
                    accuracy = GetAccuracy(ref extentWidthLimitation, minExtent, precision, maxExtentInMeter);
                    break;
                case GeographyUnit.Feet:
                    accuracy = GetAccuracy(ref extentWidthLimitation, minExtent, precision, 131242552.0);
                    break;
                default:
                    accuracy = TinyGeoAccuracy.Level01;
                    break;
            }

            return accuracy;
        }

        /// <summary>
        /// Starts from the rank that the requested precision allows (Level12 = 24, Level01 = 13)
        /// and the full extent for the unit. It halves the extent and lowers the rank together
        /// while the halved extent is still wider than the data, above minExtent, and the rank is
        /// above 12. On return, extentWidthLimitation is reset to the last extent that was not
        /// rejected.
        /// </summary>
        private static TinyGeoAccuracy GetAccuracy(ref double extentWidthLimitation, double minExtent, double precision, double maxExtent)
        {
            // TinyGeoAccuracy.Level12 is 24, largest.
            int accuracyRank = GetAccuracyNumber(GetAccuracyByMeter(precision));

            // Worked example for degrees with precision under 4.7774 m (rank 24) and data 10
            // degrees wide: 180/23, 90/22, 45/21, 22.5/20, 11.25/19, then 5.625/18 stops the loop.
            // The result is extent 11.25 at rank 19, which is Level07.
            do
            {
                maxExtent = maxExtent / 2;
                accuracyRank -= 1;
            } while (maxExtent > extentWidthLimitation && accuracyRank > 12 && maxExtent > minExtent);

            // maxExtent was halved once past the stopping point, so doubling it restores the last
            // extent that still covered the data.
            extentWidthLimitation = maxExtent * 2;
            // The +1 undoes the final decrement to match the extent restored above.
            return GetAccuracyByNumber(accuracyRank + 1);
        }

        /// <summary>
        /// Ranks run from 13 for Level01 to 24 for Level12. GetAccuracyByNumber and the loop in
        /// GetAccuracy rely on these exact values and on each level being one step apart.
        /// </summary>
        private static int GetAccuracyNumber(TinyGeoAccuracy accuracy)
        {
            int rank = 0;
            switch (accuracy)
            {
                case TinyGeoAccuracy.Level01:
                    rank = 13;
                    break;
                case TinyGeoAccuracy.Level02:
                    rank = 14;
                    break;
                case TinyGeoAccuracy.Level03:
                    rank = 15;
                    break;
                case TinyGeoAccuracy.Level04:
                    rank = 16;
                    break;
                case TinyGeoAccuracy.Level05:
                    rank = 17;
                    break;
                case TinyGeoAccuracy.Level06:
                    rank = 18;
                    break;
                case TinyGeoAccuracy.Level07:
                    rank = 19;
                    break;
                case TinyGeoAccuracy.Level08:
                    rank = 20;
                    break;
                case TinyGeoAccuracy.Level09:
                    rank = 21;
                    break;
                case TinyGeoAccuracy.Level10:
                    rank = 22;
                    break;
                case TinyGeoAccuracy.Level11:
                    rank = 23;
                    break;
                case TinyGeoAccuracy.Level12:
                    rank = 24;
                    break;
            }

            return rank;
        }

        /// <summary>
        /// Inverse of GetAccuracyNumber. Numbers below 13 fall back to Level01 and numbers above 24
        /// are clamped to Level12, so callers can pass values out of range.
        /// </summary>
        private static TinyGeoAccuracy GetAccuracyByNumber(int number)
        {
            TinyGeoAccuracy lower = TinyGeoAccuracy.Level01;
            switch (number)
            {
                case 24:
                    lower = TinyGeoAccuracy.Level12;
                    break;
                case 23:
                    lower = TinyGeoAccuracy.Level11;
                    break;
                case 22:
                    lower = TinyGeoAccuracy.Level10;
                    break;
                case 21:
                    lower = TinyGeoAccuracy.Level09;
                    break;
                case 20:
                    lower = TinyGeoAccuracy.Level08;
                    break;
                case 19:
                    lower = TinyGeoAccuracy.Level07;
                    break;
                case 18:
                    lower = TinyGeoAccuracy.Level06;
                    break;
                case 17:
                    lower = TinyGeoAccuracy.Level05;
                    break;
                case 16:
                    lower = TinyGeoAccuracy.Level04;
                    break;
                case 15:
                    lower = TinyGeoAccuracy.Level03;
                    break;
                case 14:
                    lower = TinyGeoAccuracy.Level02;
                    break;
                case 13:
                    lower = TinyGeoAccuracy.Level01;
                    break;
                default:
                    lower = TinyGeoAccuracy.Level01;
                    break;
            }

            if (number > 24)
            {
                lower = TinyGeoAccuracy.Level12;
            }

            return lower;
        }

        /// <summary>
        /// Maps a precision in meters to a level. Each threshold is twice the one before it, so
        /// each level is one halving of cell size. Anything at or above 4892.0801 stays at Level01,
        /// and anything below 4.7774 gets Level12.
        /// </summary>
        private static TinyGeoAccuracy GetAccuracyByMeter(double distance)
        {
            TinyGeoAccuracy accuracy = TinyGeoAccuracy.Level01;
            if (distance < 4.7774)
            {
                accuracy = TinyGeoAccuracy.Level12;
            }
            else if (distance < 9.5558)
            {
                accuracy = TinyGeoAccuracy.Level11;
            }
            else if (distance < 19.1097)
            {
                accuracy = TinyGeoAccuracy.Level10;
            }
            else if (distance < 38.2194)
            {
                accuracy = TinyGeoAccuracy.Level09;
            }
            else if (distance < 76.4388)
            {
                accuracy = TinyGeoAccuracy.Level08;
            }
            else if (distance < 152.8775)
            {
                accuracy = TinyGeoAccuracy.Level07;
            }
            else if (distance < 305.755)
            {
                accuracy = TinyGeoAccuracy.Level06;
            }
            else if (distance < 611.51)
            {
                accuracy = TinyGeoAccuracy.Level05;
            }
            else if (distance < 1223.02)
            {
                accuracy = TinyGeoAccuracy.Level04;
            }
            else if (distance < 2446.04)
            {
                accuracy = TinyGeoAccuracy.Level03;
            }
            else if (distance < 4892.0801)
            {
                accuracy = TinyGeoAccuracy.Level02;
            }

            return accuracy;
        }
    }
}
