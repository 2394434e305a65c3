/*
 * Tests the in-memory feature source over six point features built by AddPageFeatures. It covers
 * spatial and attribute queries, columns filled by an event or by an expression, transactions with
 * their counts and cancellation, errors for misuse, and joins to a link table. A source is opened
 * before it is queried. Edits go through BeginTransaction and CommitTransaction, and their results
 * are then read back through InternalFeatures by key. InMemoryLinkSource and InMemoryLinkRecords
 * serve the link table from string arrays whose row 0 holds the column names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DalreNia.CalteTo.Core;
using Xunit;

namespace DalreNia.Tests
{
    public class FeatureSourceTests
    {
        /// <summary>
        /// Projected coordinates in meters. Nda is the first page feature and the spatial reference
        /// for the distance query. Lohagaon is the target for the nearest-features query.
        /// </summary>
        private static readonly PointShape Nda = new PointShape(371129.650, 2042928.100, 0);
        private static readonly PointShape Lohagaon = new PointShape(385999.588, 2055079.475, 0);

        /// <summary>
        /// The given columns become the source's declared columns. The features are added straight
        /// into InternalFeatures before any Open.
        /// </summary>
        private static InMemoryFeatureSource CreatePageSource(params FeatureSourceColumn[] columns)
        {
            var source = new InMemoryFeatureSource(columns, new Feature[0]);
            AddPageFeatures(source.InternalFeatures);
            return source;
        }

        /// <summary>
        /// The features of 002's page: three points by name, then the same points again under
        /// "LT0", "LT2", "LT4" with a "label" column.
        /// </summary>
        internal static void AddPageFeatures(GeoCollection<Feature> features)
        {
            features.Add("NDA", new Feature(Nda));
            // 2.0415669265E+06 is 2041566.9265, the same pair as the second one in points below.
            // This makes LT2 share P1's location, and likewise LT4 shares P2's and LT0 shares
            // NDA's.
            features.Add("P1", new Feature(new PointShape(373470.5376, 2.0415669265E+06, 0)));
            features.Add("P2", new Feature(new PointShape(373478.0547, 2.0415060105E+06, 0)));
            double[] points = { 371129.65, 2042928.1, 373470.5376, 2041566.9265, 373478.0547, 2041506.105 };
            // i steps by 2 over x,y pairs, giving keys LT0, LT2 and LT4. Their labels are P1, P3
            // and P5, from "P" + (i + 1).
            for (int i = 0; i < points.Length; i += 2)
            {
                var feature = new Feature(new PointShape(points[i], points[i + 1], 0));
                feature.ColumnValues.Add("label", "P" + (i + 1));
                features.Add("LT" + i, feature);
            }
        }

        private static PointShape Point(Feature feature)
        {
            // The cast throws for a non-point shape; every page feature is a point.
            return (PointShape)feature.GetShape();
        }

        [Fact]
        public void InMemoryFeaturesAreQueried()
        {
            InMemoryFeatureSource source = CreatePageSource();
            source.Open();

            // Three named features plus three LT features gives 6.
            Assert.Equal(6, source.GetAllFeatures(ReturningColumnsType.AllColumns).Count);

            string p1Id = source.InternalFeatures["P1"].Id;
            Assert.Equal(373470.5376, Point(source.GetFeatureById(p1Id, ReturningColumnsType.NoColumns)).X, 6);

            // RectangleShape takes left, top, right, bottom, so the box spans x 373000–374000 and
            // y 2041000–2042000. P1, P2, LT2 and LT4 fall inside it, giving 4, while NDA and LT0
            // at x 371129.65 fall outside.
            var inBox = source.GetFeaturesInsideBoundingBox(new RectangleShape(373000, 2042000, 374000, 2041000), ReturningColumnsType.NoColumns);
            Assert.Equal(4, inBox.Count);

            // Only NDA and LT0 lie within 1000 m. P1 is about √(2340.9² + 1361.2²) ≈ 2708 m from
            // NDA.
            var near = source.GetFeaturesWithinDistanceOf(Nda, GeographyUnit.Meter, DistanceUnit.Meter, 1000, ReturningColumnsType.NoColumns);
            Assert.Equal(2, near.Count);
            Assert.All(near, f => Assert.Equal(Nda.X, Point(f).X, 6));

            // P1 at (373470.5376, 2041566.9265) is about 18427 m from Lohagaon, and P2 is about
            // 18467 m. The two nearest are therefore P1 and LT2, which share P1's x.
            var nearest = source.GetFeaturesNearestTo(Lohagaon, GeographyUnit.Meter, 2, ReturningColumnsType.NoColumns);
            Assert.Equal(2, nearest.Count);
            Assert.All(nearest, f => Assert.Equal(373470.5376, Point(f).X, 6));

            // The label P3 belongs to LT2 (i = 2), which lies at P1's coordinates.
            Feature labelled = Assert.Single(source.GetFeaturesByColumnValue("label", "P3"));
            Assert.Equal(373470.5376, Point(labelled).X, 6);
            Assert.Equal("P3", labelled.ColumnValues["label"]);

            // After BuildIndex the box query goes through the spatial index; a feature added
            // straight to InternalFeatures bypasses the index and is still found.
            source.BuildIndex();
            Assert.Equal(4, source.GetFeaturesInsideBoundingBox(new RectangleShape(373000, 2042000, 374000, 2041000), ReturningColumnsType.NoColumns).Count);
            // P9 at (373500, 2041600) falls inside the box, raising the count from 4 to 5.
            source.InternalFeatures.Add("P9", new Feature(new PointShape(373500, 2041600, 0)));
            Assert.Equal(5, source.GetFeaturesInsideBoundingBox(new RectangleShape(373000, 2042000, 374000, 2041000), ReturningColumnsType.NoColumns).Count);
        }

        [Fact]
        public void CustomColumnValuesComeWithAllFeatures()
        {
            InMemoryFeatureSource source = CreatePageSource(new FeatureSourceColumn("label"));
            // "elev" is not a declared column, so its value comes from this handler, keyed by each
            // feature's id.
            source.CustomColumnFetch += (sender, e) => e.ColumnValue = "elev of " + e.Id;
            source.Open();

            Assert.All(source.GetAllFeatures(new[] { "label", "elev" }), f => Assert.Equal("elev of " + f.Id, f.ColumnValues["elev"]));
        }

        [Fact]
        public void MultiFieldColumnValuesComeWithFeaturesOutsideABoundingBox()
        {
            InMemoryFeatureSource source = CreatePageSource(new FeatureSourceColumn("label"));
            source.Open();

            // A bracketed name in the requested column is replaced by that column's value. LT0,
            // outside the box with label P1, yields "P1 km".
            Collection<Feature> outside = source.GetFeaturesOutsideBoundingBox(new RectangleShape(373000, 2042000, 374000, 2041000), new[] { "[label] km" });
            Assert.Equal("P1 km", outside.Single(f => f.Id == source.InternalFeatures["LT0"].Id).ColumnValues["[label] km"]);
        }

        [Fact]
        public void FeaturesAreEditedInTransactions()
        {
            InMemoryFeatureSource source = CreatePageSource();
            source.Open();
            string p1Id = source.InternalFeatures["P1"].Id;
            string p2Id = source.InternalFeatures["P2"].Id;

            source.BeginTransaction();
            // The returned id is also the new feature's key in InternalFeatures after the commit,
            // as the label check below relies on.
            string newId = source.AddFeature(new PointShape(1, 2), new Dictionary<string, string> { { "label", "new" } });
            source.UpdateFeature(new Feature(new PointShape(5, 5)) { Id = p1Id });
            source.DeleteFeature(p2Id);
            // A live transaction shows its edits to queries before the commit.
            source.IsTransactionLive = true;
            // One feature added and one deleted leaves the count at 6.
            Assert.Equal(6, source.GetAllFeatures(ReturningColumnsType.NoColumns).Count);
            Assert.Equal(5, Point(source.GetFeatureById(p1Id, ReturningColumnsType.NoColumns)).X);

            TransactionResult result = source.CommitTransaction();
            Assert.Equal(TransactionResultStatus.Success, result.TransactionResultStatus);
            // One add, one update and one delete give three successes.
            Assert.Equal(3, result.TotalSuccessCount);
            Assert.Equal(0, result.TotalFailureCount);
            Assert.False(source.IsInTransaction);
            Assert.Equal(5, Point(source.InternalFeatures["P1"]).X);
            Assert.False(source.InternalFeatures.ContainsKey("P2"));
            Assert.Equal("new", source.InternalFeatures[newId].ColumnValues["label"]);

            source.BeginTransaction();
            source.DeleteFeature(newId);
            source.RollbackTransaction();
            // The rollback discards the pending delete, so the six features, the committed new one
            // among them, remain.
            Assert.Equal(6, source.GetCount());

            // Deleting an id that no feature has is counted as a failure.
            source.BeginTransaction();
            source.DeleteFeature("missing");
            result = source.CommitTransaction();
            Assert.Equal(TransactionResultStatus.Failure, result.TransactionResultStatus);
            Assert.Equal(1, result.TotalFailureCount);
            // Failure reasons are keyed by the id that failed.
            Assert.True(result.FailureReasons.ContainsKey("missing"));

            // A CommittingTransaction handler can cancel; the transaction stays open.
            source.CommittingTransaction += (sender, e) => e.Cancel = true;
            source.BeginTransaction();
            source.DeleteFeature(newId);
            Assert.Equal(TransactionResultStatus.Cancel, source.CommitTransaction().TransactionResultStatus);
            Assert.True(source.IsInTransaction);
            // Nothing pending was applied, so all six features are still present.
            Assert.Equal(6, source.InternalFeatures.Count);
        }

        [Fact]
        public void SourcesRejectMisuse()
        {
            InMemoryFeatureSource source = CreatePageSource();
            // Querying a source that has not been opened throws.
            Assert.Throws<InvalidOperationException>(() => source.GetAllFeatures(ReturningColumnsType.AllColumns));

            Assert.Throws<ArgumentException>(() => source.InternalFeatures.Add("P1", new Feature(Lohagaon)));
            Assert.Throws<KeyNotFoundException>(() => source.InternalFeatures["P7"]);
            // RemoveAt removes by position, here P1. The remaining keys keep their insertion
            // order.
            source.InternalFeatures.RemoveAt(1);
            Assert.Equal(new[] { "NDA", "P2", "LT0", "LT2", "LT4" }, source.InternalFeatures.GetKeys());

            source.Open();
            // Once the source is open, edits made outside a transaction throw.
            Assert.Throws<InvalidOperationException>(() => source.AddFeature(new PointShape(0, 0)));
            Assert.Throws<InvalidOperationException>(() => source.DeleteFeature(source.InternalFeatures["P2"].Id));
        }

        [Fact]
        public void LinkSourcesAddColumnsToFeatures()
        {
            InMemoryFeatureSource source = CreatePageSource(new FeatureSourceColumn("OwnerId"));
            foreach (Feature feature in source.InternalFeatures)
            {
                // The labelled LT features get owner 2 and the three named features get owner 1.
                feature.ColumnValues["OwnerId"] = feature.ColumnValues.ContainsKey("label") ? "2" : "1";
            }
            // The first array names the link columns; each later array is one record.
            source.LinkSources.Add(new InMemoryLinkSource("Owners", new[] { "Id", "Name" }, new[] { "1", "Ann" }, new[] { "2", "Bob" }));
            // The expression pairs the feature's OwnerId value with the Id column of the Owners
            // link source.
            source.LinkExpressions.Add("feature.OwnerId = Owners.Id");
            source.Open();

            // Link columns are listed under the link source's name followed by a dot and the
            // column.
            Assert.Contains("Owners.Name", source.GetColumns().Select(c => c.ColumnName));
            Collection<Feature> features = source.GetAllFeatures(new[] { "OwnerId", "Owners.Name" });

            Assert.Equal(6, features.Count);
            foreach (Feature feature in features)
            {
                LinkColumnValue name = Assert.Single(feature.LinkColumnValues["Owners.Name"]);
                Assert.Equal(feature.ColumnValues["OwnerId"] == "2" ? "Bob" : "Ann", name.Value);
                Assert.Equal("111", name.Level);
            }

            // A filter naming no source, with two conditions, leaves the other filters working.
            source.Filters.Add("[Owners.Name] == \"Bob\"");
            source.Filters.Add("[OwnerId] == \"2\" && [OwnerId] != \"1\"");
            // Only LT0, LT2 and LT4 have owner 2, whose name is Bob, so 3 features pass.
            Assert.Equal(3, source.GetAllFeatures(new[] { "OwnerId", "Owners.Name" }).Count);
        }
    }

    /// <summary>
    /// A link source over rows given in code: the first row names the columns.
    /// </summary>
    public class InMemoryLinkSource : LinkSource
    {
        public InMemoryLinkSource(string name, params string[][] rows)
        {
            // The link name passes through to LinkRecords, which names the link columns.
            Records = new InMemoryLinkRecords(name, rows);
        }
    }

    public class InMemoryLinkRecords : LinkRecords
    {
        /// <summary>
        /// Row 0 holds the column names and later rows hold values, so data rows are read at
        /// Position + 1.
        /// </summary>
        private readonly string[][] rows;

        public InMemoryLinkRecords(string name, string[][] rows)
            : base(name)
        {
            this.rows = rows;
        }

        protected override LinkRecord GetCurrentRecordCore()
        {
            // Only the columns in RequiredColumnNames are copied into the record, one lookup per
            // column.
            var record = new LinkRecord(Position + 1, this);
            foreach (string columnName in RequiredColumnNames)
            {
                record[columnName] = GetColumnValuesCore(Position + 1, new[] { columnName })[columnName];
            }
            return record;
        }

        protected override Collection<string> GetColumnNamesCore()
        {
            return new Collection<string>(rows[0]);
        }

        protected override Dictionary<string, object> GetColumnValuesCore(int recordIndex, IEnumerable<string> columnNames)
        {
            // Each name is located in the header row. A name missing from the header gives index
            // -1, so the array access throws IndexOutOfRangeException.
            return columnNames.ToDictionary(c => c, c => (object)rows[recordIndex][Array.IndexOf(rows[0], c)]);
        }

        protected override bool MoveNextCore()
        {
            // Reports whether rows[Position + 1] exists without changing Position. For a header
            // plus two rows, it is true at Position 0 and 1 and false at 2.
            return Position + 1 < rows.Length;
        }
    }
}
