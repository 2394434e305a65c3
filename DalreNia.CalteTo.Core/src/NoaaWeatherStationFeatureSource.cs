/*
 * Exposes the weather stations supplied by NoaaWeatherStationMonitor as features, cached in a
 * dictionary keyed by station id. Opening starts the monitor, takes its current station set and
 * subscribes to its update event, and closing unsubscribes. Bounding-box queries go through an
 * STR-tree of station points, which is built lazily on the first query and rebuilt whenever the
 * monitor reports new stations. Each update first raises a cancellable StationsUpdating event,
 * then raises StationsUpdated after the cache and tree are replaced, and a static lock guards that
 * swap against concurrent bounding-box queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NetTopologySuite.Geometries;
using GisSharpBlog.NetTopologySuite.Index.Strtree;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    internal class NoaaWeatherStationFeatureSource : FeatureSource
    {
        public event EventHandler<StationsUpdatedNoaaWeatherStationFeatureSourceEventArgs> StationsUpdated;

        public event EventHandler<StationsUpdatingNoaaWeatherStationFeatureSourceEventArgs> StationsUpdating;

        /// <summary>
        /// Not serialized, so after deserialization it is null until OpenCore fills it from the
        /// monitor, and GetAllFeaturesCore returns an empty collection meanwhile.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, Feature> stationsCache;

        /// <summary>
        /// Stores each station's StationId string rather than its feature, so matches are resolved
        /// back through stationsCache; null means the tree has not been built yet.
        /// </summary>
        [NonSerialized]
        private STRtree rTree;

        /// <summary>
        /// Static, so one lock serializes bounding-box queries and cache refreshes across every
        /// instance of this class.
        /// </summary>
        private static readonly object stationsSyncRoot = new object();

        public NoaaWeatherStationFeatureSource()
        {
            stationsCache = new Dictionary<string, Feature>();
        }

        protected override void OpenCore()
        {
            NoaaWeatherStationMonitor.StartMonitoring();
            stationsCache = NoaaWeatherStationMonitor.GetStations();
            // Removing the handler before adding it keeps a single subscription even if the source
            // is opened again without being closed.
            NoaaWeatherStationMonitor.StationsUpdated -= new EventHandler<StationsUpdatedNoaaWeatherStationMonitorEventArgs>(noaaWeatherStationMonitor_StationsUpdated);
            NoaaWeatherStationMonitor.StationsUpdated += new EventHandler<StationsUpdatedNoaaWeatherStationMonitorEventArgs>(noaaWeatherStationMonitor_StationsUpdated);
            base.OpenCore();
        }

        protected override void CloseCore()
        {
            NoaaWeatherStationMonitor.StationsUpdated -= new EventHandler<StationsUpdatedNoaaWeatherStationMonitorEventArgs>(noaaWeatherStationMonitor_StationsUpdated);
            base.CloseCore();
        }

        protected override Collection<FeatureSourceColumn> GetColumnsCore()
        {
            return new Collection<FeatureSourceColumn>()
            {
                new FeatureSourceColumn("StationId", "String", 4),
                new FeatureSourceColumn("PlaceName", "String", 50),
                new FeatureSourceColumn("Description", "String", 500),
                new FeatureSourceColumn("DisplayPriority", "Int", 1),
                new FeatureSourceColumn("Metar", "String", 500),
                new FeatureSourceColumn("Temperature", "Int", 3)
            };
        }

        protected override Collection<Feature> GetAllFeaturesCore(IEnumerable<string> returningColumnNames)
        {
            Collection<Feature> results = new Collection<Feature>();
            if (stationsCache != null)
            {
                foreach (var kvp in stationsCache)
                {
                    results.Add(kvp.Value);
                }
            }
            return results;
        }

        protected override Collection<Feature> GetFeaturesInsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
        {
            Collection<Feature> results = new Collection<Feature>();

            lock (stationsSyncRoot)
            {
                BuildStationsRTree(false);
                if (rTree != null)
                {
                    // Envelope takes x1, x2, y1, y2 and orders each pair itself, so the corners
                    // need not be passed as minimum then maximum.
                    var envelope = new Envelope(boundingBox.UpperLeftPoint.X, boundingBox.LowerRightPoint.X, boundingBox.UpperLeftPoint.Y, boundingBox.LowerRightPoint.Y);
                    var queryStations = rTree.Query(envelope);

                    foreach (string stationId in queryStations)
                    {
                        // The tree holds ids only, so an id with no matching entry in the current
                        // cache is skipped instead of causing a lookup failure.
                        if (stationsCache.ContainsKey(stationId))
                        {
                            Feature feature = stationsCache[stationId];
                            results.Add(feature);
                        }
                    }
                }
            }
            return results;
        }

        private void BuildStationsRTree(bool rebuild)
        {
            // Without rebuild, a tree is built only when none exists and there are stations, so an
            // empty cache leaves it null and queries return nothing. With rebuild, a fresh tree
            // replaces the old one even when the cache is empty.
            if ((rTree == null && stationsCache.Count > 0) || rebuild)
            {
                rTree = new STRtree();
                foreach (var kvp in stationsCache)
                {
                    var bbox = kvp.Value.GetBoundingBox();
                    var point = (PointShape)kvp.Value.GetShape();
                    var coordinate = new Coordinate(point.X, point.Y);
                    // Each station is indexed as a zero-area envelope at its point, so a query
                    // matches it only when that point falls inside the query box.
                    Envelope envelope = new Envelope(coordinate);
                    rTree.Insert(envelope, kvp.Value.ColumnValues["StationId"]);
                }
                // An STR-tree accepts no inserts once built, so a refresh has to create a new tree
                // rather than add to this one.
                rTree.Build();
            }
        }

        private void noaaWeatherStationMonitor_StationsUpdated(object sender, StationsUpdatedNoaaWeatherStationMonitorEventArgs e)
        {
            StationsUpdatingNoaaWeatherStationFeatureSourceEventArgs initializingEventArgs = new StationsUpdatingNoaaWeatherStationFeatureSourceEventArgs();
            // A subscriber can set Cancel to keep the current cache and tree, and in that case
            // StationsUpdated is not raised either.
            OnStationsUpdating(initializingEventArgs);
            if (!initializingEventArgs.Cancel)
            {
                lock (stationsSyncRoot)
                {
                    // The cache and tree are swapped under the same lock that the bounding-box
                    // query holds, so a query sees either the old pair or the new pair.
                    stationsCache = NoaaWeatherStationMonitor.GetStations();
                    BuildStationsRTree(true);
                }

                OnStationsUpdated(new StationsUpdatedNoaaWeatherStationFeatureSourceEventArgs());
            }
        }

        protected virtual void OnStationsUpdated(StationsUpdatedNoaaWeatherStationFeatureSourceEventArgs e)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot produce a null invocation.
            EventHandler<StationsUpdatedNoaaWeatherStationFeatureSourceEventArgs> handler = StationsUpdated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnStationsUpdating(StationsUpdatingNoaaWeatherStationFeatureSourceEventArgs e)
        {
            EventHandler<StationsUpdatingNoaaWeatherStationFeatureSourceEventArgs> handler = StationsUpdating;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
