/*
 * Joins features to linked records. A LINQ expression text runs through LinqInvoker against a name
 * map holding each LinkSource by name plus the features under "features", and the result objects
 * are walked into a LinkNode tree. The root's i-th child is paired with the i-th feature, so the
 * query must yield its items in feature order. Each feature first gets its own column values at
 * level "1", then its node's subtree adds "Source.Column" entries tagged with level strings built
 * from group and position numbers. The features are returned in input order with LinkColumnValues
 * filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    internal static class LinkExtension
    {
        /// <summary>
        /// Level given to a feature's own column values; every linked level string also starts with
        /// this digit.
        /// </summary>
        private static readonly string rootLevel = "1";

        public static Collection<Feature> ToLinkFeatures(this IEnumerable<Feature> features, IEnumerable<string> columnNames, string linqExpression, IEnumerable<LinkSource> linkSources)
        {
            var tableNameMapping = new Dictionary<string, object>();
            // Dictionary.Add throws ArgumentException if two sources share a name or a source is
            // named "features".
            linkSources.ForEach(item => tableNameMapping.Add(item.Name, item));
            tableNameMapping.Add("features", features);

            Trace.WriteLine("Executing LinQ");
            IEnumerable<object> linkItems = LinqInvoker.Invoke<object>(linqExpression, tableNameMapping);
            Trace.WriteLine("Executed LinQ");

            // Materialised once so that index i here lines up with root.Children[i].
            Feature[] cachedFeatures = features.ToArray();

            // Mapping to a data structure with 1:1 mapping between features and LinkItems
            LinkNode root = new LinkNode(null);
            // An enumerable result that is not an object[] gives root one child per item, in query
            // order.
            LinkFeature(linkItems, root);

            // Link columns to each feature
            for (int i = 0; i < cachedFeatures.Length; i++)
            {
                Feature feature = cachedFeatures[i];
                foreach (var pair in feature.ColumnValues)
                {
                    // Own columns keep unprefixed names at level "1"; an existing key is replaced
                    // by this fresh one-item collection.
                    LinkColumnValue linkColumnValue = new LinkColumnValue(pair.Value, rootLevel);
                    Collection<LinkColumnValue> values = new Collection<LinkColumnValue>();
                    values.Add(linkColumnValue);
                    feature.LinkColumnValues[pair.Key] = values;
                }

                // The query must yield at least as many items as there are features, or this index
                // goes past the end of Children.
                LinkNode linkItemNode = root.Children[i];
                PopulateColumnValues(feature, linkItemNode, 1);
            }

            Collection<Feature> result = new Collection<Feature>();
            foreach (Feature feature in cachedFeatures)
            {
                result.Add(feature);
            }

            return result;
        }

        /// <summary>
        /// A null sequence or null action does nothing, so a null linkSources leaves only
        /// "features" in the map.
        /// </summary>
        internal static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (action != null)
                        action(item);
                }
            }
        }

        private static void LinkFeature(object t, LinkNode node)
        {
            // Array elements are merged into the same node rather than given children, so all
            // parts of one result item fill one node.
            if (t is object[])
            {
                foreach (object item in (object[])t)
                {
                    LinkFeature(item, node);
                }
            }
            else if (t is Dictionary<string, string>)
            {
                // Replaces the node's values; keys are prefixed with the node's Source or
                // "Feature", e.g. {"Name":"A"} on a node without a source gives "Feature.Name".
                node.ColumnValues = new Dictionary<string, object>();
                foreach (var pair in (Dictionary<string, string>)t)
                {
                    node.ColumnValues.Add((node.Source ?? "Feature") + "." + pair.Key, pair.Value);
                }

                if (node.Source == null)
                {
                    node.Source = "Feature";
                }
            }
            else if (t is LinkRecord)
            {
                LinkRecord record = (LinkRecord)t;
                // The source name becomes both Source and key prefix: source "Parcels" with column
                // "Owner" gives "Parcels.Owner".
                node.Source = record.Source.Name;
                var list = record.Source.GetColumnValues(record.RecordIndex, record.DisplayColumnNames);

                if (list.Count > 0)
                {
                    node.ColumnValues = new Dictionary<string, object>();
                    // Save column values with source name as prefix
                    foreach (var item in list)
                    {
                        node.ColumnValues.Add(node.Source + "." + item.Key, item.Value);
                    }
                }
            }
            else if (t is IEnumerable)
            {
                // Comes after the array and dictionary cases, which are also IEnumerable and would
                // otherwise land here; each element gets its own child node.
                IEnumerable enumerable = (IEnumerable)t;
                foreach (object item in enumerable)
                {
                    // Add a child node
                    var item2 = new LinkNode(node);
                    node.Children.Add(item2);
                    LinkFeature(item, item2);
                }
            }
            else
            {
                // Get all the properties and go through each one
                var properties = t.GetType().GetProperties();
                foreach (var item in properties)
                {
                    var itemValue = item.GetValue(t, null);
                    // Treat this property as an item, just go inside it.
                    if (itemValue != null)
                    {
                        LinkFeature(itemValue, node);
                    }
                }
            }
        }

        private static void PopulateColumnValues(Feature feature, LinkNode node, int parentLevel)
        {
            // Only the top call (parentLevel 1) groups children by Source; deeper level numbers
            // have at least three digits, so their children are numbered in plain order.
            var groups = parentLevel == 1 ? node.Children.GroupBy(g => g.Source).ToList() : null;

            if (groups != null)
            {
                int tempLevel = 0;
                foreach (var group in groups)
                {
                    tempLevel++;
                    List<LinkNode> groupItems = group.ToList();
                    foreach (var subItem in groupItems)
                    {
                        int indexInNewLevel = groupItems.IndexOf(subItem) + 1;
                        // Level is parent level, group number, then position in the group: under
                        // level 1, the second node of the first Source group gets "112".
                        string itemLevel = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", parentLevel, tempLevel, indexInNewLevel);
                        PopulateColumnValues(feature, subItem, itemLevel);
                    }
                }
            }
            else
            {
                foreach (var subItem in node.Children)
                {
                    int indexInNewLevel = node.Children.IndexOf(subItem) + 1;
                    // E.g. the third child of a node at level "112" gets "1123".
                    string itemLevel = string.Format(CultureInfo.InvariantCulture, "{0}{1}", parentLevel, indexInNewLevel);
                    PopulateColumnValues(feature, subItem, itemLevel);
                }
            }
        }

        private static void PopulateColumnValues(Feature feature, LinkNode subItem, string levelText)
        {
            // Nodes without a Source add no values, but their children are still visited below.
            if (!string.IsNullOrEmpty(subItem.Source))
            {
                foreach (var columnValue in subItem.ColumnValues)
                {
                    if (!feature.LinkColumnValues.ContainsKey(columnValue.Key))
                    {
                        // Keys are created on first use, and each node appends its value with its
                        // own level, so one column name can collect values from many nodes.
                        feature.LinkColumnValues[columnValue.Key] = new Collection<LinkColumnValue>();
                    }

                    var names = feature.LinkColumnValues[columnValue.Key];

                    if (names != null)
                    {
                        names.Add(new LinkColumnValue(columnValue.Value, levelText));
                    }
                }
            }

            // The level text becomes the next parentLevel, e.g. "112" gives 112, whose children
            // then get "1121", "1122" and so on.
            PopulateColumnValues(feature, subItem, Convert.ToInt32(levelText));
        }
    }
}
