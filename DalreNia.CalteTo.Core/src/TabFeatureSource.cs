/*
 * Exposes a MapInfo TAB dataset as a feature source by calling the mitab API through a file
 * handle, turning each TAB feature into a shape whose Id is its TAB feature id as a string.
 * OpenCore gets the handle and, when RequireIndex is set, opens an on-disk R-tree from the .idx
 * and .ids files beside the .tab file. Without that index, GetAllFeaturesCore builds an in-memory
 * STRtree on its first full read, and the bounding-box queries use it, or defer to the base class
 * until it exists. CommitTransactionCore loads every feature, applies the delete, edit and add
 * buffers in that order, writes a new TAB with the same columns, closes, moves the new files over
 * the old ones and rebuilds the index when one is required. Static helpers build the R-tree files,
 * create TAB files from features, and add a numbered record-id column by editing a .dbf copy of
 * the .dat file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries;
using GisSharpBlog.NetTopologySuite.Index.Strtree;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a tab feature source that allows access to the data of a Tab file.
    /// </summary>
    /// <example>
    /// The following sample code demonstrates how to use a TabFeatureSource as background and it allows the user to query from features that reside in the view.<br/>
    /// In this sample, the TabFeatureSource will create a R-Tree index file.
    /// <code source="CodeSnippets.cs" region="TabFeatureSource" lang="C#" />
    /// In this sample, the TabFeatureSource will not create R-Tree index file.
    /// <code source="CodeSnippets.cs" region="TabFeatureSourceWithoutIndex Sample" lang="C#" />
    /// </example>
    [Serializable]
    public class TabFeatureSource : FeatureSource
    {
        /// <summary>
        /// Handle from mitab_c_open that every read, count, column and commit call passes to the
        /// API, so those need OpenCore to have run first. It is null while closed, and it is not
        /// serialized, so a deserialized instance has to be opened again.
        /// </summary>
        [NonSerialized]
        IMapInfoFile fileHandle;

        /// <summary>
        /// In-memory index of feature ids by envelope, built only by GetAllFeaturesCore when
        /// RequireIndex is false and cleared by CloseCore. The inside and outside bounding-box
        /// queries use it when it exists.
        /// </summary>
        [NonSerialized]
        STRtree strTree;

        /// <summary>
        /// On-disk R-tree opened read-only by OpenRtree when RequireIndex is true; the bounding-box
        /// queries throw when it is missing or reports no .idx.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        RtreeSpatialIndex rTreeIndex;
        /// <summary>
        /// Chooses between the on-disk R-tree and the STRtree or base-class paths in OpenCore, the
        /// bounding-box queries and CommitTransactionCore.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        bool requireIndex;
        /// <summary>
        /// Path of the .tab file; the .dat, .map, .id, .ind, .idx and .ids files are found next to
        /// it by changing the extension.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        string tabPathFileName;
        [System.Reflection.Obfuscation(Exclude = true)]
        TabFileReadWriteMode readWriteMode;
        /// <summary>
        /// Not serialized, so it is null after deserialization until OpenCore sets it back to
        /// Encoding.Default.
        /// </summary>
        [NonSerialized]
        [System.Reflection.Obfuscation(Exclude = true)]
        private System.Text.Encoding encoding;
        #region Public Contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TabFeatureSource"/> class.
        /// </summary>
        public TabFeatureSource()
            : this(String.Empty, TabFileReadWriteMode.ReadOnly)
        { }

        ///<summary>
        /// Initializes a new instance of the <see cref="TabFeatureSource"/> class.
        ///</summary>
        ///<param name="tabPathFileName">The TAB file path name.</param>
        public TabFeatureSource(string tabPathFileName)
            : this(tabPathFileName, TabFileReadWriteMode.ReadOnly)
        { }

        ///<summary>
        /// Initializes a new instance of the <see cref="TabFeatureSource"/> class.
        ///</summary>
        ///<param name="tabPathFileName">The TAB file path name.</param>
        /// <param name="readWriteMode">The <see cref="TabFileReadWriteMode"/> value.</param>
        public TabFeatureSource(string tabPathFileName, TabFileReadWriteMode readWriteMode)
        {
            this.tabPathFileName = tabPathFileName;
            this.readWriteMode = readWriteMode;

            // An index is required by default, so Open throws unless both .idx and .ids exist
            // beside the TAB file; set RequireIndex to false before opening to read a file without
            // them.
            RequireIndex = true;
            // The platform default encoding is used until the Encoding property is set; the value
            // is passed to mitab_c_open and to CreateTabFile on commit.
            encoding = System.Text.Encoding.Default;
        }

        #endregion Public Contructors
        /// <summary>
        /// Gets or sets the TAB file path name.
        /// </summary>
        /// <value>The tab path filename.</value>
        public string TabPathFilename
        {
            get { return tabPathFileName; }
            set { tabPathFileName = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="TabFileReadWriteMode"/> value.
        /// </summary>
        public TabFileReadWriteMode ReadWriteMode
        {
            get { return readWriteMode; }
            set { readWriteMode = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="System.Text.Encoding"/> value.
        /// </summary>
        public System.Text.Encoding Encoding
        {
            get
            {
                // The encoding is read in OpenCore and when a commit rewrites the file, so a
                // change takes effect on the next open or commit.
                return encoding;
            }
            set
            {
                // Null is accepted here; OpenCore replaces a null encoding with Encoding.Default
                // before opening the file.
                encoding = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TabFeatureSource"/> is editable. IsEditable always returns true. 
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this <see cref="TabFeatureSource"/> is editable; otherwise, <see langword="false"/>.
        /// </value>
        public override bool IsEditable
        {
            get
            {
                // CheckFeatureSourceIsEditable in CommitTransactionCore reads this value before
                // any rewrite starts.
                return true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether reading features must require the existence of an R-Tree index file (.idx and .ids). If you select <see langword="true"/>
        /// and the file is not found, or you select <see langword="false"/>, and the file is found, exceptions are thrown.
        /// </summary>
        /// <value><see langword="true"/> if reading features require the existence of an R-Tree index file (.idx and .ids); otherwise, <see langword="false"/>.</value>
        public bool RequireIndex
        {
            // Changing it while the source is open neither opens nor closes an index, so setting
            // it to true on a source opened without one makes the bounding-box queries throw until
            // the source is reopened.
            get { return requireIndex; }
            set { requireIndex = value; }
        }

        /// <summary>
        /// Opens this tab feature source by opening the underlying Tab file.
        /// </summary>
        protected override void OpenCore()
        {
            // A missing .tab file fails here, before any native call is made.
            Validator.CheckFileIsExist(tabPathFileName);
            // Covers a null set through the Encoding property and the null left by
            // deserialization.
            if (encoding == null)
            {
                encoding = System.Text.Encoding.Default;
            }
            // The API returns null for a file it cannot parse, which is turned into a
            // NotSupportedException just below.
            fileHandle = MitabAPI.mitapi.mitab_c_open(tabPathFileName, encoding);
            if (fileHandle == null)
            {
                throw new NotSupportedException("The TAB file(s) cannot be read due to an unsupported format.");
            }
            // Opening the index here makes a missing or unreadable .idx or .ids fail at Open time
            // rather than at the first bounding-box query.
            if (RequireIndex) { OpenRtree(); }

            // Reached only after the handle and any required index have opened without throwing.
            IsOpenCore = true;
        }

        /// <summary>
        /// Closes this tab feature source by disposing of the <see cref="TabFeatureSource.fileHandle"/> object.
        /// </summary>
        protected override void CloseCore()
        {
            // The handle is set to null after closing, so calling Close a second time does nothing
            // here.
            if (fileHandle != null)
            {
                MitabAPI.mitapi.mitab_c_close(fileHandle);
                fileHandle = null;
            }

            // An index whose HasIdx is false keeps its reference; OpenRtree creates a new index
            // only when this field is null.
            if (rTreeIndex != null && rTreeIndex.HasIdx)
            {
                rTreeIndex.Close();
                rTreeIndex = null;
            }

            // Dropping the STRtree makes the next GetAllFeaturesCore after reopening build it
            // again from the file's current contents, such as the file written by a commit.
            if (null != strTree)
            {
                strTree = null;
            }
        }

        /// <summary>
        /// Returns the total number of features in the tab feature source.
        /// </summary>
        /// <returns>The total number of features in the tab feature source.</returns>
        protected override int GetCountCore()
        {
            Validator.CheckFeatureSourceIsOpen(IsOpen);

            // The count comes straight from the native handle rather than from walking the
            // features.
            return MitabAPI.mitapi.mitab_c_get_feature_count(fileHandle);
        }

        protected override System.Collections.ObjectModel.Collection<FeatureSourceColumn> GetColumnsCore()
        {
            Validator.CheckFeatureSourceIsOpen(IsOpen);

            // Columns come back in field-index order, each with a type name taken from
            // DbfColumnType by Enum.GetName; for example TABFSmallInt gives "Numeric", TABFDecimal
            // gives "Double" and TABFTime gives "Date".
            Collection<FeatureSourceColumn> columns = new Collection<FeatureSourceColumn>();
            int count = MitabAPI.mitapi.mitab_c_get_field_count(fileHandle);
            for (int i = 0; i < count; i++)
            {
                // Get the column name.
                string columnName = MitabAPI.mitapi.mitab_c_get_field_name(fileHandle, i);

                // Get the column DataType.
                TABFieldType fieldType = (TABFieldType)MitabAPI.mitapi.mitab_c_get_field_type(fileHandle, i);
                // Stays empty for any field type the switch does not list, so such a column
                // reports an empty type name.
                string columnType = string.Empty;
                switch (fieldType)
                {
                    case TABFieldType.TABFUnknown:
                        columnType = Enum.GetName(typeof(DbfColumnType), DbfColumnType.Null);
                        break;
                    case TABFieldType.TABFChar:
                        columnType = Enum.GetName(typeof(DbfColumnType), DbfColumnType.Character);
                        break;
                    case TABFieldType.TABFDate:
                        columnType = Enum.GetName(typeof(DbfColumnType), DbfColumnType.Date);
                        break;
                    case TABFieldType.TABFDateTime:
                        columnType = Enum.GetName(typeof(DbfColumnType), DbfColumnType.DateTime);
                        break;
                    case TABFieldType.TABFDecimal:
                        columnType = Enum.GetName(typeof(DbfColumnType), DbfColumnType.Double);
                        break;
                    case TABFieldType.TABFFloat:
                        columnType = Enum.GetName(typeof(DbfColumnType), DbfColumnType.Float);
                        break;
                    case TABFieldType.TABFInteger:
                        columnType = Enum.GetName(typeof(DbfColumnType), DbfColumnType.Integer);
                        break;
                    case TABFieldType.TABFLogical:
                        columnType = Enum.GetName(typeof(DbfColumnType), DbfColumnType.Logical);
                        break;
                    case TABFieldType.TABFSmallInt:
                        columnType = Enum.GetName(typeof(DbfColumnType), DbfColumnType.Numeric);
                        break;
                    case TABFieldType.TABFTime:
                        columnType = Enum.GetName(typeof(DbfColumnType), DbfColumnType.Date);
                        break;
                    default:
                        break;
                }
                // Get the column length.
                int length = MitabAPI.mitapi.mitab_c_get_field_width(fileHandle, i);
                // The length is the field width reported by the API for field i.
                columns.Add(new FeatureSourceColumn(columnName, columnType, length));
            }

            return columns;
        }

        /// <summary>
        /// Returns the bounding box of the feature source.
        /// </summary>
        /// <returns>A <see cref="RectangleShape"/> object containing the bounding box of the feature source.</returns>
        protected override RectangleShape GetBoundingBoxCore()
        {
            Validator.CheckFeatureSourceIsOpen(IsOpen);

            OGREnvelope bounds = new OGREnvelope();
            // The extent of the whole file is written into the envelope passed in.
            fileHandle.GetExtent(bounds, true);
            // RectangleShape takes the upper-left corner then the lower-right one, so an extent of
            // x 0 to 10 and y 0 to 5 becomes (0, 5, 10, 0).
            return new RectangleShape(bounds.MinX, bounds.MaxY, bounds.MaxX, bounds.MinY);
        }

        /// <summary>
        /// Returns all features from the tab feature source.
        /// </summary>
        /// <returns>All the features from the underlying tab feature source.</returns>
        protected override System.Collections.ObjectModel.Collection<Feature> GetAllFeaturesCore(IEnumerable<string> returningColumnNames)
        {
            // A GeoCollection keyed by feature id, filled in the order the file yields its ids.
            var features = new GeoCollection<Feature>();
            int id = -1;
            // The walk starts from -1 and asks the API for the id after the previous one until it
            // returns -1, so every feature id in the file is visited once, in file order.
            while ((id = MitabAPI.mitapi.mitab_c_next_feature_id(fileHandle, id)) != -1)
            {
                Feature feature = null;
                TABFeature tabFeature = MitabAPI.mitapi.mitab_c_read_feature(fileHandle, id);
                TABFeatureClass featureClass = (TABFeatureClass)MitabAPI.mitapi.mitab_c_get_type(tabFeature);
                switch (featureClass)
                {
                    case TABFeatureClass.TABFCPoint:
                    case TABFeatureClass.TABFCFontPoint:
                    case TABFeatureClass.TABFCCustomPoint:
                        BaseShape pointShape = ConvertToPointShape((TABPoint)tabFeature);
                        // The Id is the numeric TAB feature id as text, for example feature 3
                        // becomes "3"; GetFeaturesByIdsCore parses these strings back with
                        // Convert.ToInt32.
                        pointShape.Id = id.ToString();
                        feature = new Feature(pointShape);
                        break;
                    case TABFeatureClass.TABFCMultiPoint:
                        BaseShape mutipointShape = ConvertToMultipointShape((TABMultiPoint)tabFeature);
                        mutipointShape.Id = id.ToString();
                        feature = new Feature(mutipointShape);
                        break;
                    case TABFeatureClass.TABFCPolyline:
                        BaseShape lineShape = ConvertToMultilineShape((TABPolyline)tabFeature);
                        lineShape.Id = id.ToString();
                        feature = new Feature(lineShape);
                        break;
                    case TABFeatureClass.TABFCRegion:
                    case TABFeatureClass.TABFCRectangle:
                        BaseShape polygonShape = ConvertToPolygonShape((TABRegion)tabFeature);
                        polygonShape.Id = id.ToString();
                        feature = new Feature(polygonShape);
                        break;
                    case TABFeatureClass.TABFCEllipse:
                        BaseShape ellipseShape = ConvertToEllipseShape((TABEllipse)tabFeature);
                        ellipseShape.Id = id.ToString();
                        feature = new Feature(ellipseShape);
                        break;
                    // Features without geometry leave feature null, so they are skipped below and
                    // appear neither in the result nor in the STRtree.
                    case TABFeatureClass.TABFCNoGeomFeature:
                        //Do not support TABFCNoGeomFeature 
                        break;
                    case TABFeatureClass.TABFCArc:
                        BaseShape arcShape = ConvertToLineShape((TABArc)tabFeature);
                        arcShape.Id = id.ToString();
                        feature = new Feature(arcShape);
                        break;
                    // Debug and text features fall through to the throw, so one such record aborts
                    // the whole read with InvalidDataException and no partial collection is
                    // returned.
                    case TABFeatureClass.TABFCDebugFeature:

                    case TABFeatureClass.TABFCText:
                    default:
                        throw new InvalidDataException("Tab File Cannot be processed due to " + featureClass + " Format is not supported.");
                }
                if (feature != null)
                {
                    // A null list of column names yields features with no column values; otherwise
                    // every named column is read as a string from the TAB feature.
                    if (returningColumnNames != null)
                    {
                        foreach (string columnName in returningColumnNames)
                        {
                            string columnValue = tabFeature.GetFieldAsString(columnName);
                            feature.ColumnValues.Add(columnName, columnValue);
                        }
                    }

                    features.Add(feature.Id, feature);
                }
            }

            // The STRtree is built once, only when no on-disk index is used; NetTopologySuite's
            // STRtree takes no inserts after Build, so it is filled completely here and reused
            // until CloseCore clears it.
            if (!RequireIndex && null == strTree)
            {
                strTree = new STRtree();
                foreach (Feature feature in features)
                {
                    RectangleShape box = feature.GetBoundingBox();
                    // Envelope takes x1, x2, y1, y2, so the box from (0, 5) to (10, 0) becomes
                    // Envelope(0, 10, 5, 0); the envelope sorts each pair into minimum and
                    // maximum.
                    var env = new Envelope(box.UpperLeftPoint.X, box.LowerRightPoint.X, box.UpperLeftPoint.Y, box.LowerRightPoint.Y);
                    // The stored item is the id string, which the bounding-box queries cast back
                    // to string.
                    strTree.Insert(env, feature.Id);
                }
                strTree.Build();
            }
            return features;
        }

        /// <summary>
        /// Returns features inside a bounding box. If RequireIndex is specified as true, RequireIndex is required for this operation, otherwise an exception is thrown.
        /// </summary>
        /// <param name="boundingBox">A <see cref="RectangleShape"/> object specifying the bounding box representing the area to search for features.</param>
        /// <returns>A collection of <see cref="Feature"/>s inside the bounding box.</returns>
        protected override System.Collections.ObjectModel.Collection<Feature> GetFeaturesInsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(boundingBox, "boungingBox");

            Collection<string> ids = null;
            // With a required index, ids come from the on-disk R-tree and a missing index is an
            // error rather than a fallback.
            if (RequireIndex)
            {
                if (rTreeIndex != null && rTreeIndex.HasIdx)
                {
                    ids = rTreeIndex.GetFeatureIdsIntersectingBoundingBox(boundingBox);
                }
                else
                {
                    throw new InvalidOperationException(ExceptionDescription.TabIndexFileNotExisted);
                }
            }
            else
            {
                if (null == strTree)
                {
                    // Until a full read has built the STRtree, the base-class implementation
                    // answers the query.
                    return base.GetFeaturesInsideBoundingBoxCore(boundingBox, returningColumnNames);
                }
                // STRtree returns the ids whose envelopes intersect the query envelope, so the
                // match is by bounding box and not by exact geometry.
                var list = strTree.Query(new Envelope(boundingBox.UpperLeftPoint.X, boundingBox.LowerRightPoint.X, boundingBox.UpperLeftPoint.Y, boundingBox.LowerRightPoint.Y));
                ids = new Collection<string>();
                foreach (string item in list)
                {
                    ids.Add(item);
                }
            }

            // Each matched id is then read back from the file one at a time.
            Collection<Feature> features = GetFeaturesByIdsCore(ids, returningColumnNames);

            return features;
        }

        internal void SetCurrentProjInfo(TABProjInfo proj)
        {
            // Sends the projection to the open file handle, so the source has to be open.
            MitabAPI.mitapi.mitab_c_set_projinfo(fileHandle, proj);
        }

        protected override System.Collections.ObjectModel.Collection<Feature> GetFeaturesByColumnValueCore(string columnName, string columnValue, IEnumerable<string> returningColumnNames)
        {
            Collection<Feature> features = new Collection<Feature>();
            int number = MitabAPI.mitapi.mitab_c_get_field_count(fileHandle);
            int colIndex = 0;
            bool isExist = false;
            // Column names are matched case-insensitively with invariant culture and the first
            // match wins; an unknown column leaves isExist false and the method returns an empty
            // collection.
            for (int i = 0; i < number; i++)
            {
                string col = MitabAPI.mitapi.mitab_c_get_field_name(fileHandle, i);
                if (string.Compare(col, columnName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    colIndex = i;
                    isExist = true;
                    break;
                }
            }

            if (isExist)
            {
                Collection<string> ids = new Collection<string>();
                // Ids 1 through the feature count are built, so the features read are the ones
                // numbered consecutively from 1.
                int count = MitabAPI.mitapi.mitab_c_get_feature_count(fileHandle);

                //Build the Collection contain the Feature ID
                for (int i = 1; i <= count; i++)
                {
                    ids.Add(i.ToString());
                }

                // Reading all of them first gives one entry per id, in id order, which the
                // position-based match below relies on.
                Collection<Feature> allFeatures = GetFeaturesByIdsCore(ids, returningColumnNames);

                //Find the same part
                for (int i = 0; i < count; i++)
                {
                    int recordIndex = i;
                    // The record index is zero-based while the ids above start at 1, so record i
                    // is paired with allFeatures[i], the feature with id i + 1.
                    string fieldPtr = MitabAPI.mitapi.ReadFieldAsString(fileHandle, colIndex, recordIndex);
                    // NUL padding is removed before comparing, and the comparison ignores case;
                    // for example a stored "abc" followed by NULs matches "ABC", but "abc " with a
                    // trailing space does not.
                    string fieldSet = fieldPtr.Replace("\0", "");
                    if (string.Compare(fieldSet, columnValue, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        features.Add(allFeatures[i]);
                    }
                }
            }
            return features;
        }

        /// <summary>
        /// Retrieves features from TAB File that are outside a bounding box.
        /// </summary>
        /// <param name="boundingBox">A <see cref="RectangleShape"/> object specifying the bounding box representing the area to search for features.</param>
        /// <returns>A collection of <see cref="Feature"/>s outside the bounding box.</returns>
        protected override System.Collections.ObjectModel.Collection<Feature> GetFeaturesOutsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            Validators.CheckFeatureSourceIsOpen(IsOpen);
            Validators.CheckParameterIsNotNull(boundingBox, "boungingBox");

            Collection<Feature> features = new Collection<Feature>();

            IList ids = null;
            if (RequireIndex)
            {
                if (rTreeIndex != null && rTreeIndex.HasIdx)
                {
                    // A rectangle spanning the whole double range, used only to get every id the
                    // index holds.
                    RectangleShape rs = new RectangleShape(double.MinValue, double.MaxValue, double.MaxValue, double.MinValue);
                    Collection<string> totalCol = rTreeIndex.GetFeatureIdsIntersectingBoundingBox(rs);
                    // An id is kept only if it appears in neither the intersecting nor the within
                    // list; with feature 1 inside the box, feature 2 crossing its edge and feature
                    // 3 far away, only "3" remains.
                    Collection<string> otherCol1 = rTreeIndex.GetFeatureIdsIntersectingBoundingBox(boundingBox);
                    Collection<string> otherCol2 = rTreeIndex.GetFeatureIdsWithinBoundingBox(boundingBox);
                    ids = new Collection<string>();
                    foreach (var id in totalCol)
                    {
                        string curId = id;
                        if (!otherCol1.Contains(curId) && !otherCol2.Contains(curId))
                        {
                            ids.Add(curId);
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException(ExceptionDescription.TabIndexFileNotExisted);
                }
            }
            else
            {
                if (null == strTree)
                {
                    return base.GetFeaturesOutsideBoundingBoxCore(boundingBox, returningColumnNames);
                }
                // The file extent serves as the query envelope that returns every id held by the
                // STRtree.
                var boundList = GetBoundingBox();
                var outBoundList = strTree.Query(new Envelope(boundingBox.UpperLeftPoint.X, boundingBox.LowerRightPoint.X, boundingBox.UpperLeftPoint.Y, boundingBox.LowerRightPoint.Y));
                // Query returns an IList, which is used directly as the mutable list that ids are
                // removed from.
                ids = strTree.Query(new Envelope(boundList.UpperLeftPoint.X, boundList.LowerRightPoint.X, boundList.UpperLeftPoint.Y, boundList.LowerRightPoint.Y));
                // Removing every id whose envelope meets the box leaves the ids whose envelopes
                // lie wholly outside it.
                foreach (string id in outBoundList)
                {
                    if (ids.Contains(id))
                    {
                        ids.Remove(id);
                    }
                }
            }

            // The untyped IList is copied into a string collection because GetFeaturesByIdsCore
            // takes string ids.
            Collection<string> col = new Collection<string>();
            foreach (var item in ids)
            {
                string id = (string)item;
                col.Add(id);
            }
            Collection<Feature> featuresResult = GetFeaturesByIdsCore(col, returningColumnNames);
            foreach (Feature item in featuresResult)
            {
                features.Add(item);
            }
            return features;
        }

        /// <summary>
        /// Returns a collection of features in the tabl feature source by their id. If an ID passed to this method does not exist, it will be ignored and no exception will be thrown in the case.
        /// </summary>
        /// <param name="ids">A collection of Feature IDs that need to be returned.</param>
        /// <returns>A collection of features from the TAB file from the give IDs.</returns>
        protected override System.Collections.ObjectModel.Collection<Feature> GetFeaturesByIdsCore(IEnumerable<string> ids, IEnumerable<string> returningColumnNames)
        {
            Collection<Feature> features = new Collection<Feature>();

            // Each id is parsed with Convert.ToInt32, so a non-numeric id throws FormatException
            // rather than being skipped.
            foreach (var id in ids)
            {
                TABFeature tabFeature = MitabAPI.mitapi.mitab_c_read_feature(fileHandle, System.Convert.ToInt32(id));
                // The converter throws for text, debug and unknown feature classes and returns
                // null for features without geometry.
                Feature feature = ConvertTABFeature2Feature(tabFeature);
                if (feature != null)
                {
                    // The feature is rebuilt from its well-known binary so that its Id is exactly
                    // the string passed in, for example "7", whatever the converter set.
                    feature = new Feature(feature.GetWellKnownBinary(), id, feature.ColumnValues);
                    if (returningColumnNames != null)
                    {
                        foreach (string columnName in returningColumnNames)
                        {
                            string columnValue = tabFeature.GetFieldAsString(columnName);
                            feature.ColumnValues.Add(columnName, columnValue);
                        }
                    }
                }

                // A null from the converter is added too, so the result holds one entry per
                // requested id, in request order.
                features.Add(feature);
            }

            return features;
        }

        protected override TransactionResult CommitTransactionCore(TransactionBuffer transactions)
        {
            Validator.CheckParameterIsNotNull(transactions, "transactions");
            Validator.CheckFeatureSourceIsEditable(IsEditable);
            Validator.CheckFeatureSourceIsOpen(IsOpen);
            Validator.CheckFeatureSourceIsInTransaction(IsInTransaction);
            TransactionResult result = new TransactionResult();

            // The whole file is loaded and edited in memory before being rewritten, so a commit's
            // cost grows with the file's size and not with the number of edits.
            Collection<Feature> features = GetAllFeatures(ReturningColumnsType.AllColumns);
            // Keyed by feature id; Dictionary.Add throws if two loaded features share an id.
            System.Collections.Generic.Dictionary<string, Feature> featureBuffer = new System.Collections.Generic.Dictionary<string, Feature>();
            foreach (Feature item in features)
            {
                featureBuffer.Add(item.Id, item);
            }

            //Delete the features from transaction buffer
            foreach (string item in transactions.DeleteBuffer)
            {
                // Deleting an id that is not in the file is ignored.
                if (featureBuffer.ContainsKey(item))
                {
                    featureBuffer.Remove(item);
                }
            }

            //Edit features from transaction buffer
            foreach (System.Collections.Generic.KeyValuePair<string, Feature> kvp in transactions.EditBuffer)
            {
                // An edit replaces only a feature that is still present; edits to unknown ids, or
                // to ids deleted earlier in this commit, are dropped.
                if (featureBuffer.ContainsKey(kvp.Key))
                {
                    featureBuffer.Remove(kvp.Key);
                    featureBuffer.Add(kvp.Key, kvp.Value);
                }

            }

            //Add features from transaction buffer
            foreach (System.Collections.Generic.KeyValuePair<string, Feature> kvp in transactions.AddBuffer)
            {
                // An add whose id already exists is ignored; because deletes run first, an id
                // deleted and added in the same commit ends up with the added feature.
                if (!featureBuffer.ContainsKey(kvp.Key))
                {
                    featureBuffer.Add(kvp.Key, kvp.Value);
                }
            }

            System.Collections.ObjectModel.Collection<TabDbfColumn> columns = new Collection<TabDbfColumn>();
            // The new file name has no directory, so it is created relative to the current working
            // directory and then moved next to the original.
            string tempTabFileName = string.Format(CultureInfo.InvariantCulture, "Editing{0}.tab", Guid.NewGuid().ToString());

            // The schema is read from the open handle, which is why this happens before Close is
            // called below.
            int count = MitabAPI.mitapi.mitab_c_get_field_count(fileHandle);
            for (int i = 0; i < count; i++)
            {
                TabDbfColumn dbfColumn = ReadDbfColumn(i);
                columns.Add(dbfColumn);
            }
            // Overwrite mode and the current encoding are used, so a leftover file with the same
            // name is replaced and text keeps the source's encoding.
            CreateTabFile(tempTabFileName, columns, featureBuffer.Values, OverwriteMode.Overwrite, encoding);

            // The handle and any index have to be released before the original files can be
            // deleted and replaced.
            Close();

            // MoveFile deletes each target first and moves only when the new file exists, so
            // afterwards the set of companion files matches what CreateTabFile produced.
            MoveFile(tempTabFileName, tabPathFileName);
            MoveFile(Path.ChangeExtension(tempTabFileName, ".dat"), Path.ChangeExtension(tabPathFileName, ".dat"));
            MoveFile(Path.ChangeExtension(tempTabFileName, ".map"), Path.ChangeExtension(tabPathFileName, ".map"));

            MoveFile(Path.ChangeExtension(tempTabFileName, ".id"), Path.ChangeExtension(tabPathFileName, ".id"));

            MoveFile(Path.ChangeExtension(tempTabFileName, ".ind"), Path.ChangeExtension(tabPathFileName, ".ind"));
            // The rewritten file has new record positions, so an existing .idx would no longer
            // match and is rebuilt in place.
            if (RequireIndex)
            {
                BuildIndexFile(tabPathFileName, BuildIndexMode.Rebuild);
            }

            if (result.TotalFailureCount == 0)
            {
                result.TransactionResultStatus = TransactionResultStatus.Success;
            }
            else
            {
                result.TransactionResultStatus = TransactionResultStatus.Failure;
            }
            return result;
        }

        #region private Support Method for Convert

        /// <summary>
        /// Uses the same class-to-shape mapping as GetAllFeaturesCore but takes the Id from GetFID;
        /// it returns null for features without geometry and throws InvalidDataException for text,
        /// debug and unknown classes.
        /// </summary>
        private Feature ConvertTABFeature2Feature(TABFeature tabFeature)
        {
            TABFeatureClass featureClass = (TABFeatureClass)MitabAPI.mitapi.mitab_c_get_type(tabFeature);
            Feature feature = null;
            switch (featureClass)
            {
                case TABFeatureClass.TABFCPoint:
                case TABFeatureClass.TABFCFontPoint:
                case TABFeatureClass.TABFCCustomPoint:
                    BaseShape pointShape = ConvertToPointShape((TABPoint)tabFeature);
                    pointShape.Id = tabFeature.GetFID().ToString();
                    feature = new Feature(pointShape);
                    break;
                case TABFeatureClass.TABFCMultiPoint:
                    BaseShape mutipointShape = ConvertToMultipointShape((TABMultiPoint)tabFeature);
                    mutipointShape.Id = tabFeature.GetFID().ToString();
                    feature = new Feature(mutipointShape);
                    break;
                case TABFeatureClass.TABFCPolyline:
                    BaseShape lineShape = ConvertToMultilineShape((TABPolyline)tabFeature);
                    lineShape.Id = tabFeature.GetFID().ToString();
                    feature = new Feature(lineShape);
                    break;
                case TABFeatureClass.TABFCRegion:
                case TABFeatureClass.TABFCRectangle:
                    BaseShape polygonShape = ConvertToPolygonShape((TABRegion)tabFeature);
                    polygonShape.Id = tabFeature.GetFID().ToString();
                    feature = new Feature(polygonShape);
                    break;
                case TABFeatureClass.TABFCEllipse:
                    BaseShape ellipseShape = ConvertToEllipseShape((TABEllipse)tabFeature);
                    ellipseShape.Id = tabFeature.GetFID().ToString();
                    feature = new Feature(ellipseShape);
                    break;
                case TABFeatureClass.TABFCNoGeomFeature:
                    //Do not support TABFCNoGeomFeature 
                    break;
                case TABFeatureClass.TABFCArc:
                    BaseShape arcShape = ConvertToLineShape((TABArc)tabFeature);
                    arcShape.Id = tabFeature.ToString();
                    feature = new Feature(arcShape);
                    break;
                case TABFeatureClass.TABFCDebugFeature:
                case TABFeatureClass.TABFCText:
                default:
                    throw new System.IO.InvalidDataException();
            }
            return feature;
        }

        private static PointShape ConvertToPointShape(TABPoint tabPoint)
        {
            // Only X and Y are carried over.
            PointShape pointShape = new PointShape(tabPoint.GetX(), tabPoint.GetY());
            return pointShape;
        }

        private static MultipointShape ConvertToMultipointShape(TABMultiPoint tabMultiPoint)
        {
            // One PointShape is added for each point index from 0 to GetNumPoints minus 1, read
            // through GetXY's ref parameters.
            MultipointShape multipointShape = new MultipointShape();
            int pointCount = tabMultiPoint.GetNumPoints();
            for (int i = 0; i < pointCount; i++)
            {
                double x = 0;
                double y = 0;
                tabMultiPoint.GetXY(i, ref x, ref y);
                multipointShape.Points.Add(new PointShape(x, y));
            }
            return multipointShape;
        }

        private static LineBaseShape ConvertToMultilineShape(TABPolyline tabPolyline)
        {
            // Returns a MultilineShape when the polyline has more than one part, a LineShape for a
            // single part and null when it has no parts; a three-part polyline gives a
            // MultilineShape with three lines.
            LineBaseShape lineShape = null;

            int lineCount = tabPolyline.GetNumParts();
            if (lineCount > 1)
            {
                lineShape = new MultilineShape();
                for (int i = 0; i < tabPolyline.GetNumParts(); i++)
                {
                    OGRLineString ogrLineString = tabPolyline.GetPartRef(i);
                    LineShape lShape = new LineShape();
                    for (int j = 0; j < ogrLineString.getNumPoints(); j++)
                    {
                        OGRPoint ogrPoint = new OGRPoint();
                        ogrLineString.getPoint(j, ogrPoint);
                        lShape.Vertices.Add(new Vertex(ogrPoint.getX(), ogrPoint.getY()));
                    }
                    ((MultilineShape)lineShape).Lines.Add(lShape);

                }
            }
            else if (lineCount == 1)
            {
                lineShape = new LineShape();
                OGRLineString ogrLineString = tabPolyline.GetPartRef(0);
                for (int j = 0; j < ogrLineString.getNumPoints(); j++)
                {
                    OGRPoint ogrPoint = new OGRPoint();
                    ogrLineString.getPoint(j, ogrPoint);
                    ((LineShape)lineShape).Vertices.Add(new Vertex(ogrPoint.getX(), ogrPoint.getY()));
                }
            }
            return lineShape;
        }

        private static LineShape ConvertToLineShape(TABArc tabArc)
        {
            // The arc is read through its geometry as a line string, and each of its points
            // becomes a vertex in order.
            OGRLineString tablineString = (OGRLineString)tabArc.GetGeometryRef();
            LineShape lineShape = new LineShape();
            for (int i = 0; i < tablineString.getNumPoints(); i++)
            {
                OGRPoint ogrPoint = new OGRPoint();
                tablineString.getPoint(i, ogrPoint);
                lineShape.Vertices.Add(new Vertex(ogrPoint.getX(), ogrPoint.getY()));
            }
            return lineShape;

        }

        private static PolygonShape ConvertToPolygonShape(TABRegion tabRegion)
        {
            // The first ring becomes the outer ring and every later ring an inner ring; a region
            // with no rings returns a polygon whose OuterRing is null.
            PolygonShape polygonShape = new PolygonShape();
            polygonShape.OuterRing = null;
            bool isReverse = false;
            for (int i = 0; i < tabRegion.GetNumRings(); i++)
            {
                RingShape ringShape = new RingShape();
                OGRLinearRing ogrLinermRing = tabRegion.GetRingRef(i);
                // Inner rings are read in reverse point order, so a closed ring stored as A, B, C,
                // A comes out as A, C, B, A.
                if (isReverse)
                {
                    // j runs from the point count down to 1 and reads j - 1, which covers indices
                    // count - 1 down to 0.
                    for (int j = (ogrLinermRing.getNumPoints()); j > 0; j--)
                    {
                        OGRPoint ogrPoint = new OGRPoint();
                        ogrLinermRing.getPoint(j - 1, ogrPoint);
                        ringShape.Vertices.Add(new Vertex(ogrPoint.getX(), ogrPoint.getY()));
                    }
                }
                else
                {
                    for (int j = 0; j < ogrLinermRing.getNumPoints(); j++)
                    {
                        OGRPoint ogrPoint = new OGRPoint();
                        ogrLinermRing.getPoint(j, ogrPoint);
                        ringShape.Vertices.Add(new Vertex(ogrPoint.getX(), ogrPoint.getY()));
                    }
                }
                if (!isReverse)
                {
                    polygonShape.OuterRing = ringShape;
                    isReverse = true;
                }
                else
                {
                    polygonShape.InnerRings.Add(ringShape);
                }
            }
            return polygonShape;
        }

        private static EllipseShape ConvertToEllipseShape(TABEllipse tabEllipse)
        {
            // Centre and radii are taken directly from the TAB ellipse's fields.
            EllipseShape ellipse = new EllipseShape(new PointShape(tabEllipse.m_dCenterX, tabEllipse.m_dCenterY),
                tabEllipse.m_dXRadius, tabEllipse.m_dYRadius);
            return ellipse;
        }
        #endregion

        #region Private Support Methods for Rtree File
        private void OpenRtree()
        {
            // An index that is already set is reused as it is, so only the first open after the
            // field is cleared checks the files.
            if (null == rTreeIndex)
            {
                // ChangeExtension adds the dot, so roads.tab maps to roads.idx and roads.ids.
                string indexFilePath = Path.ChangeExtension(tabPathFileName, "idx");
                string indexIdsFileName = Path.ChangeExtension(tabPathFileName, "ids");
                // Both files have to exist, otherwise the open fails before any index object is
                // created.
                if (!File.Exists(indexFilePath) || !File.Exists(indexIdsFileName))
                {
                    throw new InvalidOperationException(ExceptionDescription.TabIndexFileNotExisted);
                }

                // The index is opened read-only, since queries only read it and BuildIndexFile
                // writes new index files separately.
                rTreeIndex = new RtreeSpatialIndex(indexFilePath, RtreeSpatialIndexReadWriteMode.ReadOnly);
                rTreeIndex.Open();
                // An index file that opens but reports no .idx is treated the same as a missing
                // file.
                if (!rTreeIndex.HasIdx) { throw new InvalidOperationException(ExceptionDescription.TabIndexFileNotExisted); }
            }
        }
        #endregion

        #region Private Support Methods for TAB File
        private TabDbfColumn ReadDbfColumn(int index)
        {
            //Get the column name.
            string name = MitabAPI.mitapi.mitab_c_get_field_name(fileHandle, index);
            TABFieldType tabFieldType = (TABFieldType)MitabAPI.mitapi.mitab_c_get_field_type(fileHandle, index);

            //Get the column DataType.
            DbfColumnType fieldType = DbfColumnType.Null;
            // This mapping differs from GetColumnsCore and feeds CreateTabFile during a commit,
            // where AddColumn maps it back; for example a TABFSmallInt field becomes TABFInteger,
            // a TABFDecimal becomes TABFFloat and a TABFUnknown becomes TABFChar after a commit.
            switch (tabFieldType)
            {
                case TABFieldType.TABFUnknown:
                    fieldType = DbfColumnType.Memo;
                    break;
                case TABFieldType.TABFChar:
                    fieldType = DbfColumnType.Character;
                    break;
                case TABFieldType.TABFInteger:
                case TABFieldType.TABFSmallInt:
                    fieldType = DbfColumnType.Numeric;
                    break;
                case TABFieldType.TABFDecimal:
                case TABFieldType.TABFFloat:
                    fieldType = DbfColumnType.Float;
                    break;
                case TABFieldType.TABFLogical:
                    fieldType = DbfColumnType.Logical;
                    break;
                case TABFieldType.TABFDateTime:
                case TABFieldType.TABFTime:
                case TABFieldType.TABFDate:
                    fieldType = DbfColumnType.Date;
                    break;
                default:
                    break;
            }
            //Get the column length.
            int length = MitabAPI.mitapi.mitab_c_get_field_width(fileHandle, index);

            //Get the column Decmail length
            int decmalLength = MitabAPI.mitapi.mitab_c_get_field_precision(fileHandle, index);

            TabDbfColumn dbfColumn = new TabDbfColumn(name, fieldType, length, decmalLength, false, false);
            return dbfColumn;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Builds an R-Tree index file for a Tab file, if the index file does not exist. If the index file exists, this method does nothing.
        /// </summary>
        /// <param name="tabPathFileName">The full path of the Tab file.</param>
        public static void BuildIndexFile(string tabPathFileName)
        {
            // Rebuilds only when the .idx or .ids file is missing.
            BuildIndexFile(tabPathFileName, BuildIndexMode.DoNotRebuild);
        }

        /// <summary>
        /// Builds an R-Tree index file for a Tab file. The <paramref name="buildIndexMode"/> parameter allows you to force the rebuilding of the index.
        /// </summary>
        /// <param name="tabPathFileName">The full path of the TAB file.</param>
        /// <param name="buildIndexMode">The <see cref="BuildIndexMode"/> parameter.</param>
        public static void BuildIndexFile(string tabPathFileName, BuildIndexMode buildIndexMode)
        {
            Validators.CheckParameterIsNotNullOrEmpty(tabPathFileName, "tabPathFilename");
            Validators.CheckBuildIndexModeIsValid(buildIndexMode, "buildIndexMode");

            // The index path is the directory, a backslash and the file name with .idx, so
            // C:\data\roads.tab gives C:\data\roads.idx.
            string indexFilePath = Path.GetDirectoryName(tabPathFileName) + @"\" + Path.ChangeExtension(Path.GetFileName(tabPathFileName), ".idx");
            // Building goes into C:\data\TMProads.idx and TMProads.ids, so a build that fails part
            // way leaves any existing index untouched.
            string tempIndexFilePath = Path.GetDirectoryName(indexFilePath) + @"\TMP" + Path.GetFileName(indexFilePath);
            // Builds when either index file is missing or a rebuild is requested; otherwise the
            // method returns without touching anything.
            if (!File.Exists(indexFilePath) || !File.Exists(Path.ChangeExtension(indexFilePath, ".ids")) || buildIndexMode == BuildIndexMode.Rebuild)
            {
                RtreeSpatialIndex tempRtree = new RtreeSpatialIndex(tempIndexFilePath, RtreeSpatialIndexReadWriteMode.ReadWrite);
                // A second source is opened without an index so that reading does not depend on
                // the files being built.
                TabFeatureSource tabFeatureSource = new TabFeatureSource(tabPathFileName);
                tabFeatureSource.RequireIndex = false;
                tabFeatureSource.Open();
                int recordCount = tabFeatureSource.GetCount();
                if (recordCount > 0)
                {
                    Feature feature = tabFeatureSource.GetFeaturesByIds(new string[] { "1" }, ReturningColumnsType.NoColumns).FirstOrDefault();
                    if (feature != null)
                    {
                        feature.GetWellKnownType();
                    }
                    // Both branches create the same empty rectangle index at the new path.
                    RtreeSpatialIndex.CreateRectangleSpatialIndex(tempIndexFilePath);
                }
                else
                {
                    RtreeSpatialIndex.CreateRectangleSpatialIndex(tempIndexFilePath);
                }

                tempRtree.Open();
                bool indexCompleted = false;
                try
                {
                    // Features are fetched one id at a time from 1 to the record count, so memory
                    // use stays flat on large files.
                    for (int i = 1; i <= recordCount; i++)
                    {
                        Feature item = tabFeatureSource.GetFeaturesByIds(new string[] { i.ToString() }, ReturningColumnsType.NoColumns).FirstOrDefault();
                        if (item != null)
                        {
                            // A point is added as its bounding rectangle, so every entry in the
                            // rectangle index is a rectangle-type geometry.
                            if (item.GetWellKnownType() == WellKnownType.Point)
                            {
                                RectangleShape rectangleShape = item.GetBoundingBox();
                                Feature feature = new Feature(rectangleShape.GetWellKnownText(), item.Id);
                                tempRtree.Add(feature);
                            }
                            else
                            {
                                tempRtree.Add(item);
                            }
                        }
                    }
                    // Set only when the loop finishes without throwing, which decides whether the
                    // new files replace the old ones.
                    indexCompleted = true;
                }
                finally
                {
                    // The new index is always flushed and closed, moved into place only when
                    // complete, and then deleted; after a successful move the deletes find
                    // nothing, and after a failure they remove the partial files.
                    tempRtree.Flush();
                    tempRtree.Close();

                    //Copy the file from temp file
                    if (indexCompleted)
                    {
                        MoveFile(tempIndexFilePath, indexFilePath);
                        MoveFile(Path.ChangeExtension(tempIndexFilePath, ".ids"), Path.ChangeExtension(indexFilePath, ".ids"));
                    }

                    DeleteFile(tempIndexFilePath);
                    DeleteFile(Path.ChangeExtension(tempIndexFilePath, ".ids"));

                    // The reading source is closed in all cases, releasing its handle on the TAB
                    // file.
                    tabFeatureSource.Close();
                }
            }
        }

        /// <summary>
        /// Creates a TAB file at the specified path name with the given database columns and features. Throws an exception if the directory of the path name does not exist or the file already exists.
        /// </summary>
        /// <param name="tabPathFileName">The full path name of the TAB file to create.</param>
        /// <param name="databaseColumns">A collection of <see cref="TabDbfColumn"/>s representing the schema of the .DAT file of the TAB file.</param>
        /// <param name="features">A collection of <see cref="Feature"/>s to add to the created TAB file.</param>
        public static void CreateTabFile(string tabPathFileName, IEnumerable<TabDbfColumn> databaseColumns, IEnumerable<Feature> features)
        {
            // Defaults to DoNotOverwrite and the platform default encoding.
            CreateTabFile(tabPathFileName, databaseColumns, features, OverwriteMode.DoNotOverwrite, System.Text.Encoding.Default);
        }

        /// <summary>
        /// Creates a TAB file at the specified path name with the given database columns and features. If the overwriteMode is false and the file exists, an exception is thrown.
        /// </summary>
        /// <param name="tabPathFileName">The full path name of the TAB file to create.</param>
        /// <param name="databaseColumns">A collection of <see cref="TabDbfColumn"/>s representing the schema of the .DAT file of the TAB file.</param>
        /// <param name="features">A collection of <see cref="Feature"/>s to add to the created TAB file.</param>
        /// <param name="overwriteMode">The <see cref="OverwriteMode"/> parameter.</param>
        public static void CreateTabFile(string tabPathFileName, IEnumerable<TabDbfColumn> databaseColumns, IEnumerable<Feature> features, OverwriteMode overwriteMode)
        {
            // Keeps the platform default encoding.
            CreateTabFile(tabPathFileName, databaseColumns, features, overwriteMode, System.Text.Encoding.Default);
        }

        /// <summary>
        /// Creates a TAB file at the specified path name with the given database columns and features. If the overwriteMode is false and the file exists, an exception is thrown.
        /// </summary>
        /// <param name="tabPathFileName">The full path name of the TAB file to create.</param>
        /// <param name="databaseColumns">A collection of <see cref="TabDbfColumn"/>s representing the schema of the .DAT file of the TAB file.</param>
        /// <param name="features">A collection of <see cref="Feature"/>s to add to the created TAB file.</param>
        /// <param name="overwriteMode">The <see cref="OverwriteMode"/> parameter.</param>
        /// <param name="encoding">The encoding of file</param>
        public static void CreateTabFile(string tabPathFileName, IEnumerable<TabDbfColumn> databaseColumns, IEnumerable<Feature> features, OverwriteMode overwriteMode, System.Text.Encoding encoding)
        {
            Validator.CheckParameterIsNotNull(features, "features");

            RectangleShape totalBoundingBox = null;
            // The features are enumerated here for the bounds and again when they are written, so
            // the sequence has to yield the same items twice.
            foreach (Feature feature in features)
            {
                if (null == totalBoundingBox)
                {
                    // A deep clone keeps ExpandToInclude from changing the first feature's own
                    // bounding box.
                    totalBoundingBox = (RectangleShape)feature.GetBoundingBox().CloneDeep();
                }
                else
                {
                    totalBoundingBox.ExpandToInclude(feature);
                }
            }

            // An empty feature list falls back to a default RectangleShape; the bounds go out as
            // north = upper-left Y, south = lower-right Y, east = upper-right X and west =
            // lower-left X, so a box from (0, 5) to (10, 0) gives 5, 0, 10, 0.
            if (null == totalBoundingBox) { totalBoundingBox = new RectangleShape(); }
            Validator.CheckParameterIsNotNull(totalBoundingBox, "totalBoundingBox");

            //Create the file that is also in Tab project.
            CreateTabFile(tabPathFileName, databaseColumns, features, overwriteMode, ManagedTabFileType.Tab, null, totalBoundingBox.UpperLeftPoint.Y, totalBoundingBox.LowerRightPoint.Y, totalBoundingBox.UpperRightPoint.X, totalBoundingBox.LowerLeftPoint.X, encoding);
        }
        #endregion

        #region OpenSource Supported Method

        internal TABProjInfo GetCurrentProjInfo()
        {
            // Fails with an explicit exception when the source has not been opened or has been
            // closed.
            if (fileHandle == null)
            {
                throw new Exception(MitabExceptionDescription.TabFileHandleIsNull);
            }
            return MitabAPI.mitapi.mitab_c_get_projinfo(fileHandle);
        }

        #endregion

        #region Private support methods
        private static void CreateTabFile(string pathFilename, IEnumerable<TabDbfColumn> columns, IEnumerable<Feature> features, OverwriteMode overwriteMode, ManagedTabFileType tabFileType, string mifProjection, double north, double south, double east, double west, System.Text.Encoding encoding)
        {
            IMapInfoFile mapInfoFile = null;
            // The MIF projection string is used only for MIF output; TAB output is created with no
            // projection string.
            if (tabFileType == ManagedTabFileType.Mif)
            {
                mapInfoFile = MitabAPI.mitapi.mitab_c_create(pathFilename, "mif", mifProjection, north, south, east, west, encoding);
            }
            else
            {
                mapInfoFile = MitabAPI.mitapi.mitab_c_create(pathFilename, "tab", null, north, south, east, west, encoding);
            }

            // Columns are added before any feature because AddFieldValue matches values against
            // the fields already defined on the file.
            foreach (var column in columns)
            {
                AddColumn(mapInfoFile, column);
            }

            int recordCnt = 1;
            foreach (var feature in features)
            {
                recordCnt++;
                AddFeature(mapInfoFile, feature);
            }
            // Closing the handle completes the file; features and columns are only final once this
            // runs.
            MitabAPI.mitapi.mitab_c_close(mapInfoFile);
        }

        private static void AddColumn(IMapInfoFile mapInfoFile, TabDbfColumn column)
        {
            // Double and Float become TABFFloat with their decimal length, Integer and Numeric
            // become TABFInteger, and Memo, String and Character become TABFChar; Date and Logical
            // are added with precision 0.
            switch (column.ColumnType)
            {
                case DbfColumnType.Date:
                    MitabAPI.mitapi.mitab_c_add_field(mapInfoFile, column.ColumnName, TABFieldType.TABFDate, column.Length, 0, column.BuildIndex, column.UniqueIndexColumnValues);
                    break;
                case DbfColumnType.Double:
                case DbfColumnType.Float:
                    MitabAPI.mitapi.mitab_c_add_field(mapInfoFile, column.ColumnName, TABFieldType.TABFFloat, column.Length, column.DecimalLength, column.BuildIndex, column.UniqueIndexColumnValues);
                    break;
                case DbfColumnType.Integer:
                case DbfColumnType.Numeric:
                    MitabAPI.mitapi.mitab_c_add_field(mapInfoFile, column.ColumnName, TABFieldType.TABFInteger, column.Length, column.DecimalLength, column.BuildIndex, column.UniqueIndexColumnValues);
                    break;
                case DbfColumnType.Logical:
                    MitabAPI.mitapi.mitab_c_add_field(mapInfoFile, column.ColumnName, TABFieldType.TABFLogical, column.Length, 0, column.BuildIndex, column.UniqueIndexColumnValues);
                    break;
                case DbfColumnType.Memo:
                    MitabAPI.mitapi.mitab_c_add_field(mapInfoFile, column.ColumnName, TABFieldType.TABFChar, column.Length, column.DecimalLength, column.BuildIndex, column.UniqueIndexColumnValues);
                    break;
                case DbfColumnType.Null:
                    MitabAPI.mitapi.mitab_c_add_field(mapInfoFile, column.ColumnName, TABFieldType.TABFUnknown, column.Length, column.DecimalLength, column.BuildIndex, column.UniqueIndexColumnValues);
                    break;
                case DbfColumnType.String:
                case DbfColumnType.Character:
                    MitabAPI.mitapi.mitab_c_add_field(mapInfoFile, column.ColumnName, TABFieldType.TABFChar, column.Length, column.DecimalLength, column.BuildIndex, column.UniqueIndexColumnValues);
                    break;
                // A column type not listed adds no field, and AddFieldValue then finds no field
                // for that column's values.
                default:
                    break;
            }
        }

        private static void AddFeature(IMapInfoFile mapInfoFile, Feature feature)
        {
            TABFeature tabFeature = null;

            // Each well-known type is turned into the TAB feature that is written and destroyed
            // after the switch.
            switch (feature.GetWellKnownType())
            {
                case WellKnownType.GeometryCollection:
                    break;
                case WellKnownType.Line:
                    tabFeature = CreateTabFeatureFromLine(mapInfoFile, feature);
                    break;
                case WellKnownType.Multiline:
                    tabFeature = CreateTabFeatureFromMultiLine(mapInfoFile, feature);
                    break;
                case WellKnownType.Multipoint:
                    tabFeature = CreateTabFeatureFromMultiPoint(mapInfoFile, feature);
                    break;
                case WellKnownType.Point:
                    tabFeature = CreateTabFeatureFromPoint(mapInfoFile, feature);
                    break;
                case WellKnownType.Polygon:
                    tabFeature = CreateTabFeatureFromPolygon(mapInfoFile, feature);
                    break;
                case WellKnownType.Multipolygon:
                    // Each polygon of a multipolygon is written as its own region with the same
                    // column values, so a three-polygon feature produces three records; the return
                    // keeps the shared write below from running again.
                    Collection<TABFeature> tabs = CreateTabFeatureFromMultiPolygon(mapInfoFile, feature);
                    foreach (TABFeature t in tabs)
                    {
                        MitabAPI.mitapi.mitab_c_write_feature(mapInfoFile, t);
                        MitabAPI.mitapi.mitab_c_destroy_feature(t);
                    }
                    return;
                case WellKnownType.Invalid:
                    break;
                default:
                    break;

            }
            MitabAPI.mitapi.mitab_c_write_feature(mapInfoFile, tabFeature);
            MitabAPI.mitapi.mitab_c_destroy_feature(tabFeature);
        }

        private static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                // The read-only flag is cleared first because File.Delete throws on a read-only
                // file.
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
        }

        private static void MoveFile(string sourceFileName, string targetFileName)
        {
            // The target is removed first because File.Move throws when the destination exists;
            // when the source is missing the target is still deleted and nothing replaces it.
            DeleteFile(targetFileName);
            if (File.Exists(sourceFileName))
            {
                File.Move(sourceFileName, targetFileName);
            }
        }

        private static TABFeature CreateTabFeatureFromPoint(IMapInfoFile mapInfoFile, Feature feature)
        {
            TABPoint tabPoint = (TABPoint)MitabAPI.mitapi.mitab_c_create_feature(mapInfoFile, 1);
            PointShape pointShape = (PointShape)feature.GetShape();
            // A single coordinate is set as part 0 from the point's X and Y.
            MitabAPI.mitapi.mitab_c_set_points(tabPoint, 0, 1, new double[] { pointShape.X }, new double[] { pointShape.Y });
            MitabAPI.mitapi.mitab_c_set_symbol(tabPoint, 41, 12, 0xff00);//65280
            AddFieldValue(mapInfoFile, tabPoint, feature);
            return tabPoint;
        }

        private static TABFeature CreateTabFeatureFromMultiPoint(IMapInfoFile mapInfoFile, Feature feature)
        {
            TABMultiPoint tabMultiPoint = (TABMultiPoint)MitabAPI.mitapi.mitab_c_create_feature(mapInfoFile, 10);
            MultipointShape multipointShape = (MultipointShape)feature.GetShape();
            for (int i = 0; i < multipointShape.Points.Count; i++)
            {
                // Each point is set as its own part, index i, holding one coordinate.
                MitabAPI.mitapi.mitab_c_set_points(tabMultiPoint, i, 1, new double[] { multipointShape.Points[i].X }, new double[] { multipointShape.Points[i].Y });
            }
            MitabAPI.mitapi.mitab_c_set_symbol(tabMultiPoint, 41, 12, 0xff00);
            AddFieldValue(mapInfoFile, tabMultiPoint, feature);
            return tabMultiPoint;
        }

        private static TABFeature CreateTabFeatureFromLine(IMapInfoFile mapInfoFile, Feature feature)
        {
            TABPolyline tabPolyline = (TABPolyline)MitabAPI.mitapi.mitab_c_create_feature(mapInfoFile, 5);
            LineShape lineshape = (LineShape)feature.GetShape();
            // The vertices are copied into parallel x and y arrays, the form mitab_c_set_points
            // takes.
            double[] x = (double[])Array.CreateInstance(typeof(double), lineshape.Vertices.Count);
            double[] y = (double[])Array.CreateInstance(typeof(double), lineshape.Vertices.Count);
            for (int i = 0; i < lineshape.Vertices.Count; i++)
            {
                x[i] = lineshape.Vertices[i].X;
                y[i] = lineshape.Vertices[i].Y;
            }
            MitabAPI.mitapi.mitab_c_set_points(tabPolyline, 0, lineshape.Vertices.Count, x, y);
            AddFieldValue(mapInfoFile, tabPolyline, feature);
            return tabPolyline;
        }

        private static TABFeature CreateTabFeatureFromPolygon(IMapInfoFile mapInfoFile, Feature feature)
        {
            TABRegion tabRegion = (TABRegion)MitabAPI.mitapi.mitab_c_create_feature(mapInfoFile, 7);
            PolygonShape polygonshape = (PolygonShape)feature.GetShape();
            // Part numbers run from 0; the outer ring, when present, is part 0 and the inner rings
            // follow, so a polygon with two holes produces parts 0, 1 and 2.
            int number = 0;
            if (polygonshape.OuterRing != null)
            {
                RingShape ringShape = polygonshape.OuterRing;
                double[] x = (double[])Array.CreateInstance(typeof(double), ringShape.Vertices.Count);
                double[] y = (double[])Array.CreateInstance(typeof(double), ringShape.Vertices.Count);
                for (int i = 0; i < ringShape.Vertices.Count; i++)
                {
                    x[i] = ringShape.Vertices[i].X;
                    y[i] = ringShape.Vertices[i].Y;
                }
                MitabAPI.mitapi.mitab_c_set_points(tabRegion, number, ringShape.Vertices.Count, x, y);
                number++;
            }
            for (int i = 0; i < polygonshape.InnerRings.Count; i++)
            {
                RingShape ringShape = polygonshape.InnerRings[i];
                double[] x = (double[])Array.CreateInstance(typeof(double), ringShape.Vertices.Count);
                double[] y = (double[])Array.CreateInstance(typeof(double), ringShape.Vertices.Count);
                for (int j = 0; j < ringShape.Vertices.Count; j++)
                {
                    x[j] = ringShape.Vertices[j].X;
                    y[j] = ringShape.Vertices[j].Y;
                }
                MitabAPI.mitapi.mitab_c_set_points(tabRegion, number, ringShape.Vertices.Count, x, y);
                number++;
            }
            AddFieldValue(mapInfoFile, tabRegion, feature);
            return tabRegion;
        }

        private static Collection<TABFeature> CreateTabFeatureFromMultiPolygon(IMapInfoFile mapInfoFile, Feature feature)
        {
            Collection<TABFeature> tabs = new Collection<TABFeature>();
            MultipolygonShape multipolygon = (MultipolygonShape)feature.GetShape();
            foreach (PolygonShape polygon in multipolygon.Polygons)
            {
                // Every polygon gets the parent feature's column values, so each written region
                // carries the same attributes.
                Feature newFeature = new Feature((BaseShape)polygon, feature.ColumnValues);
                tabs.Add(CreateTabFeatureFromPolygon(mapInfoFile, newFeature));
            }
            return tabs;
        }

        private static void AddFieldValue(IMapInfoFile mapInfoFile, TABFeature tabFeature, Feature feature)
        {
            OGRFeatureDefn defn = mapInfoFile.GetLayerDefn();
            // For each field in the file's schema, the first column value whose key matches the
            // field name ignoring case is set; values for names not in the schema are ignored.
            for (int i = 0; i < defn.GetFieldCount(); i++)
            {
                OGRFieldDefn fieldDefn = defn.GetFieldDefn(i);
                foreach (KeyValuePair<string, string> kvp in feature.ColumnValues)
                {
                    if (fieldDefn.GetNameRef().Equals(kvp.Key, System.StringComparison.OrdinalIgnoreCase))
                    {
                        MitabAPI.mitapi.mitab_c_set_field(tabFeature, i, kvp.Value);
                        break;
                    }
                }
            }
        }

        private static TABFeature CreateTabFeatureFromMultiLine(IMapInfoFile mapInfoFile, Feature feature)
        {
            TABPolyline tabPolyline = (TABPolyline)MitabAPI.mitapi.mitab_c_create_feature(mapInfoFile, 5);
            MultilineShape lineshape = (MultilineShape)feature.GetShape();
            // Each line becomes part i of a single polyline feature, in the order of the Lines
            // collection.
            for (int i = 0; i < lineshape.Lines.Count; i++)
            {
                double[] x = (double[])Array.CreateInstance(typeof(double), lineshape.Lines[i].Vertices.Count);
                double[] y = (double[])Array.CreateInstance(typeof(double), lineshape.Lines[i].Vertices.Count);
                for (int j = 0; j < lineshape.Lines[i].Vertices.Count; j++)
                {
                    x[j] = lineshape.Lines[i].Vertices[j].X;
                    y[j] = lineshape.Lines[i].Vertices[j].Y;
                }
                MitabAPI.mitapi.mitab_c_set_points(tabPolyline, i, lineshape.Lines[i].Vertices.Count, x, y);
            }
            AddFieldValue(mapInfoFile, tabPolyline, feature);
            return tabPolyline;
        }

        #endregion

        /// <summary>
        /// Rebuild/Build the Record ID column in the TAB file. If rebuild parameter is true or no Record ID column in it,  create Record ID column and update all column values. 
        /// </summary>
        /// <param name="tabFileName">The TAB file path name.</param>
        /// <param name="fieldName">The field Name you want to build.</param>
        /// <param name="buildRecordIdMode">If specify Rebuild, rebuild the Record id column in the TAB file.</param>
        public static void BuildRecordIdColumn(string tabFileName, string fieldName, BuildRecordIdMode buildRecordIdMode)
        {
            // Numbering starts at 1 with the platform default encoding.
            BuildRecordIdColumn(tabFileName, fieldName, buildRecordIdMode, 1, System.Text.Encoding.Default);
        }

        /// <summary>
        /// Rebuild/Build the Record ID column in the TAB file. If rebuild parameter is true or no Record ID column in it,  create Record ID column and update all column values. 
        /// </summary>
        /// <param name="tabFileName">The TAB file path name.</param>
        /// <param name="fieldName">The field Name you want to build.</param>
        /// <param name="buildRecordIdMode">If specify Rebuild, rebuild the Record id column in the TAB file.</param>
        /// <param name="startNumber">The start number of RecordID value.</param>
        public static void BuildRecordIdColumn(string tabFileName, string fieldName, BuildRecordIdMode buildRecordIdMode, int startNumber)
        {
            // Keeps the platform default encoding.
            BuildRecordIdColumn(tabFileName, fieldName, buildRecordIdMode, startNumber, System.Text.Encoding.Default);
        }

        /// <summary>
        /// Rebuild/Build the Record ID column in the TAB file. If rebuild parameter is true or no Record ID column in it,  create Record ID column and update all column values. 
        /// </summary>
        /// <param name="tabFileName">The TAB file path name.</param>
        /// <param name="fieldName">The field Name you want to build.</param>
        /// <param name="buildRecordIdMode">If specify Rebuild, rebuild the Record id column in the TAB file.</param>
        /// <param name="startNumber">The start number of RecordID value.</param>
        /// <param name="encoding">The encoding of the file.</param>
        public static void BuildRecordIdColumn(string tabFileName, string fieldName, BuildRecordIdMode buildRecordIdMode, int startNumber, System.Text.Encoding encoding)
        {
            Validators.CheckFileIsExist(tabFileName);
            Validators.CheckParameterIsNotNullOrEmpty(fieldName, "fieldName");
            Validators.CheckRebuildRecordIdModeIsValid(buildRecordIdMode, "rebuild");
            Validators.CheckParameterIsNotNull(encoding, "encoding");

            // The .dat file is copied to a .dbf beside the TAB file, deleting any existing .dbf
            // first; all edits go to this copy, which replaces the .dat at the end.
            string tempDatFileName = Path.ChangeExtension(tabFileName, ".dbf");
            if (File.Exists(tempDatFileName)) { File.Delete(tempDatFileName); }
            File.Copy(Path.ChangeExtension(tabFileName, "dat"), tempDatFileName);

            GeoDbf geoDbf = new GeoDbf(tempDatFileName, DbfReadWriteMode.ReadWrite);
            try
            {
                // The encoding is set before Open so that the file is read with it.
                if (geoDbf.Encoding != encoding)
                {
                    geoDbf.Encoding = encoding;
                }
                geoDbf.Open();
                // GetColumnNumber returns -1 for a column that is not present.
                bool hasRecordIdColumn = !(geoDbf.GetColumnNumber(fieldName) == -1);
                if ((!hasRecordIdColumn || buildRecordIdMode == BuildRecordIdMode.Rebuild))
                {
                    if (!hasRecordIdColumn)
                    {
                        // The new column is a 7-character string field whose name is upper-cased.
                        geoDbf.AddStringField(fieldName.ToUpperInvariant(), 7);
                    }
                    // Records 1 to RecordCount get startNumber + i - 1, so startNumber 100 with
                    // three records writes "100", "101" and "102" under the upper-cased field
                    // name.
                    for (int i = 1; i <= geoDbf.RecordCount; i++)
                    {
                        geoDbf.WriteField(Convert.ToInt32(i.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), fieldName.ToUpperInvariant(), (startNumber + i - 1).ToString(CultureInfo.InvariantCulture));
                        //Flush the file to update file in time
                        geoDbf.Flush();
                    }

                    //Update the TAB File
                    List<string> lines = new List<string>(File.ReadAllLines(tabFileName));
                    // Only the first line containing FIELDS in any case is used, and the count is
                    // read from the text 7 characters after it, so a line "Fields 3" gives 3.
                    for (int i = 0; i < lines.Count; i++)
                    {
                        if (lines[i].ToUpper().Contains("FIELDS"))
                        {
                            int recordNumber = Convert.ToInt32(lines[i].Substring(lines[i].ToUpper().IndexOf("FIELDS") + 7));
                            if (!hasRecordIdColumn)
                            {
                                // The text up to the count is kept and the count raised by one, so
                                // "Fields 3" becomes "Fields 4"; the new definition goes in after
                                // the three existing field lines, at i + 1 + 3.
                                lines[i] = lines[i].Substring(0, lines[i].IndexOf(recordNumber.ToString())) + (recordNumber + 1).ToString();
                                lines.Insert(i + 1 + recordNumber, "    " + fieldName + " Char (7) ;");
                            }
                            // When the column already exists, as in Rebuild mode, the field list
                            // is left as it is and the .tab lines are written back unchanged.
                            break;
                        }

                    }

                    File.WriteAllLines(tabFileName, lines.ToArray());
                }
            }
            finally
            {
                // The dbf is disposed even when the update throws; the exception then skips the
                // replacement below, leaving the original .dat in place and the .dbf copy on disk.
                if (geoDbf != null)
                {
                    geoDbf.Dispose();
                }
            }
            //If the DAT file is locked, an exception are thrown.
            File.Delete(Path.ChangeExtension(tabFileName, "DAT"));
            // The updated copy takes the place of the original .dat under the same name.
            File.Move(tempDatFileName, Path.ChangeExtension(tabFileName, "DAT"));
        }
    }
}
