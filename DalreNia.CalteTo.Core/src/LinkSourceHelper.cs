/*
 * Builds and runs LINQ query text that joins features with their nested link sources and narrows
 * each source by user filters. GetLinkFeatures is the entry point: it turns the filters into one
 * where-subquery per source and runs the subquery for the features themselves at once. It then
 * builds the join text from the link source tree and puts each remaining subquery in place of its
 * source's plain Records. Before the join runs, the required and displayed column names are
 * written onto each link source's Records, and the optional applying callback may cancel the work
 * or swap the text and features. The helpers share no state other than the link source objects
 * they change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Holds only static helpers; the class must be static because FormatInvariant is declared as
    /// an extension method.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "This is a private class")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "This is a private method")]
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    static class LinkSourceHelper
    {
        /// <summary>
        /// Matches the text between .ColumnValues[" and the next "], so feature.ColumnValues["ID"]
        /// yields ID; the lazy quantifier stops at the first closing quote and bracket.
        /// </summary>
        private static readonly string featureSourceColumnNamePattern = "(?<=\\.ColumnValues\\[\").+?(?=\"])";
        /// <summary>
        /// This end marker and the start marker below are wrapped around each source name found in
        /// a filter, so the names can be picked out later by ParseSegments.
        /// </summary>
        private static readonly string sourceNameEndTag = "@LINKSOURCENAMEEND#";
        private static readonly string sourceNameStartTag = "@LINKSOURCENAMESTART#";
        /// <summary>
        /// Placeholder that lets a Records reference followed by a space and one followed by a line
        /// break be replaced by the same text in ApplyLinkExpressionWithFilters.
        /// </summary>
        private static readonly string tempReplaceTag = "$%^&*";

        /// <summary>
        /// Returns the features unchanged when no returning column name has a dot, though a filter
        /// on the features themselves is still applied first. Dotted names of the form
        /// Source.Column choose which link sources take part in the join.
        /// </summary>
        public static Collection<Feature> GetLinkFeatures(Collection<Feature> features, IEnumerable<string> returningColumnNames, IEnumerable<string> filters, FeatureSource featureSource, Action<ApplyingFiltersFeatureSourceEventArgs> applyingAction, Action<AppliedFiltersFeatureSourceEventArgs> appliedAction)
        {
            Dictionary<string, string> filterExpressions = null;
            if (filters != null && filters.Count() > 0)
            {
                // Keys are source names and values are where-subqueries; the link sources are
                // taken flat so that nested ones can be filtered too.
                filterExpressions = GetFilterExpressions(filters, featureSource.GetFlatLinkSources().Select(l => l.Name));
                if (filterExpressions.ContainsKey("features"))
                {
                    // The features subquery runs now against the in-memory collection, and its key
                    // is removed afterwards so it is not spliced into the join text later.
                    string expression = "var result = " + filterExpressions["features"];
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add("features", features);
                    features = new Collection<Feature>(((IEnumerable)LinqInvoker.Invoke<object>(expression, parameters)).Cast<Feature>().ToList());
                    filterExpressions.Remove("features");
                }
            }

            if (returningColumnNames != null && returningColumnNames.Any(r => r.Contains(".")))
            {
                string linkExpression = GetExecuteLinkExpression(featureSource, returningColumnNames);
                return GetLinkFeatures(features, returningColumnNames, filters, featureSource, applyingAction, appliedAction, filterExpressions, linkExpression);
            }
            else
            {
                return features;
            }
        }

        private static Collection<Feature> GetLinkFeatures(Collection<Feature> features, IEnumerable<string> returningColumnNames, IEnumerable<string> filters, FeatureSource featureSource, Action<ApplyingFiltersFeatureSourceEventArgs> applyingAction, Action<AppliedFiltersFeatureSourceEventArgs> appliedAction, Dictionary<string, string> filterExpressions, string linkExpression)
        {
            // Each filtered source's Records in the join text is replaced by its where-subquery,
            // so only matching records take part in the join.
            if (filterExpressions != null) linkExpression = ApplyLinkExpressionWithFilters(linkExpression, filterExpressions);
            Collection<Feature> linkFeatures = new Collection<Feature>();
            IEnumerable<LinkSource> allLinkSources = featureSource.GetFlatLinkSources();
            // Without join text, or with neither link sources nor filters, nothing is joined and
            // the features are returned as given.
            if (!string.IsNullOrEmpty(linkExpression) && (allLinkSources.Count() > 0 || (filters != null && filters.Count() > 0)))
            {
                // Column lists are set, and the link sources opened, before the applying callback
                // sees the link text.
                SetRequireColumnNames(featureSource, filters);
                SetDisplayColumnNames(returningColumnNames, allLinkSources);
                if (applyingAction != null)
                {
                    ApplyingFiltersFeatureSourceEventArgs e = new ApplyingFiltersFeatureSourceEventArgs(linkExpression, features);
                    applyingAction.Invoke(e);
                    // A cancel returns the features as they were before the callback, dropping any
                    // replacement the callback made to the text or features.
                    if (e.Cancel) return features;
                    linkExpression = e.LinkExpression;
                    features = e.Features;
                }
                linkFeatures = features.ToLinkFeatures(returningColumnNames, linkExpression, allLinkSources);

                if (appliedAction != null)
                {
                    AppliedFiltersFeatureSourceEventArgs e = new AppliedFiltersFeatureSourceEventArgs(linkExpression, linkFeatures);
                    appliedAction.Invoke(e);
                    // The applied callback may replace the joined result.
                    linkFeatures = e.Features;
                }
            }
            else
                linkFeatures = features;
            return linkFeatures;
        }

        /// <summary>
        /// Gathers (source, column) pairs from every link expression of the feature source and of
        /// each link source, and from bracketed [Source.Column] segments in the filters. For
        /// example, a filter [roads.Name] == 'x' adds the pair (roads, Name). Each named link
        /// source then has its required column list replaced; pairs whose source matches no link
        /// source are ignored.
        /// </summary>
        private static void SetRequireColumnNames(FeatureSource featureSource, IEnumerable<string> filters)
        {
            IEnumerable<LinkSource> allLinkSources = featureSource.GetFlatLinkSources();
            IEnumerable<string> allLinkExpressions = featureSource.LinkExpressions.Concat(allLinkSources.SelectMany(l => l.LinkExpressions));

            //Collect the required columnames
            Collection<KeyValuePair<string, string>> requiredColumnNames = new Collection<KeyValuePair<string, string>>();
            foreach (string link in allLinkExpressions)
            {
                LinkExpression linkExpression = LinkExpression.Parse(link, null);
                foreach (var pair in linkExpression.GetColumnNames())
                {
                    if (!requiredColumnNames.Contains(pair))
                    {
                        requiredColumnNames.Add(pair);
                    }
                }
            }

            filters.ForEach(item => ParseSegments(item, '[', ']', seg =>
            {
                if (seg.Contains("."))
                {
                    string[] splits = seg.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                    // Only segments that split into exactly two parts count; [a.b.c] is skipped.
                    if (splits.Length == 2)
                    {
                        KeyValuePair<string, string> pair = new KeyValuePair<string, string>(splits[0], splits[1]);
                        if (!requiredColumnNames.Contains(pair))
                        {
                            requiredColumnNames.Add(pair);
                        }
                    }
                }
            }));

            //Set the required column names.
            var groupedRequiredColumnNames = requiredColumnNames.GroupBy(c => c.Key);
            foreach (var item in groupedRequiredColumnNames)
            {
                LinkSource current;
                if ((current = allLinkSources.FirstOrDefault(l => l.Name.Equals(item.Key, StringComparison.OrdinalIgnoreCase))) != null)
                {
                    // The link source is locked while its list is cleared and refilled, so other
                    // callers that lock the same source cannot see the list half rebuilt.
                    lock (current)
                    {
                        current.Records.RequiredColumnNames.Clear();
                        // Column names are made distinct ignoring case, and the source name above
                        // is also matched ignoring case.
                        item.Select(i => i.Value).Distinct(StringComparer.OrdinalIgnoreCase).ForEach(i => current.Records.RequiredColumnNames.Add(i));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the join text with every link source included and returns each column name read
        /// through ColumnValues in it, in order; a name read more than once appears more than once.
        /// </summary>
        public static Collection<string> GetRequiredLinkColumnNames(FeatureSource featureSource)
        {
            string executeLinkExpression = GetExecuteLinkExpression(featureSource, null);
            Collection<string> requiredColumnNames = new Collection<string>();
            if (!string.IsNullOrEmpty(executeLinkExpression))
            {
                foreach (Match match in Regex.Matches(executeLinkExpression, featureSourceColumnNamePattern))
                {
                    requiredColumnNames.Add(match.Value);
                }
            }
            return requiredColumnNames;
        }


        /// <summary>
        /// Adds a statement of the form var X_output = from X_item in X.Records, followed by one
        /// join per required child ending in into child_group and by select new { X_item ,
        /// child_group }, then does the same for each required child, depth first. A source without
        /// children, or whose stored join expression is empty, adds nothing and stops the descent.
        /// </summary>
        private static void AddChildLinkExpression(List<string> linkExpressions, LinkSource currentLinkSource, IEnumerable<string> requireLinkSourceNames, Dictionary<string, string> dic)
        {
            if (currentLinkSource.LinkSources.Count == 0 || string.IsNullOrEmpty(dic[currentLinkSource.Name])) return;

            StringBuilder builder = new StringBuilder();
            builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "var {0}_output = from {0}_item in {1}", currentLinkSource.Name, currentLinkSource.Name + ".Records"));

            foreach (var item in currentLinkSource.LinkSources.Where(l => HasRequireLinkSources(l, requireLinkSourceNames)))
            {
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} into {1}_group", dic[item.Name], item.Name));
            }

            string inners = string.Join(", ", currentLinkSource.LinkSources.Where(l => HasRequireLinkSources(l, requireLinkSourceNames)).Select(l => l.Name + "_group"));
            // The leading comma is added only when at least one child is joined, so a source whose
            // children are all skipped selects just its item.
            if (!string.IsNullOrEmpty(inners)) inners = ", " + inners;
            builder.AppendLine("select new { " + currentLinkSource.Name + "_item " + inners + " };");
            linkExpressions.Add(builder.ToString());

            foreach (var linkSource in currentLinkSource.LinkSources.Where(l => HasRequireLinkSources(l, requireLinkSourceNames)))
            {
                AddChildLinkExpression(linkExpressions, linkSource, requireLinkSourceNames, dic);
            }
        }

        /// <summary>
        /// For each filtered source, both " in X.Records " and " in X.Records" at a line end become
        /// " in " plus the subquery and a line break. The temporary tag first gathers the two forms
        /// so that the third Replace handles both.
        /// </summary>
        private static string ApplyLinkExpressionWithFilters(string expression, Dictionary<string, string> filterExpressions)
        {
            foreach (var item in filterExpressions)
            {
                expression = expression.Replace(" in " + item.Key + ".Records ", tempReplaceTag);
                expression = expression.Replace(" in " + item.Key + ".Records" + Environment.NewLine, tempReplaceTag);
                expression = expression.Replace(tempReplaceTag, " in " + item.Value + Environment.NewLine);
            }
            return expression;
        }

        /// <summary>
        /// Returns the distinct names between the start and end markers in the order they first
        /// appear; an untagged filter gives an empty list.
        /// </summary>
        private static Collection<string> CollectLinkSourceNames(string filter)
        {
            Collection<string> tempLinkSourceNames = new Collection<string>();
            ParseSegments(filter, sourceNameStartTag, sourceNameEndTag, content =>
            {
                if (!tempLinkSourceNames.Contains(content))
                {
                    tempLinkSourceNames.Add(content);
                }
            });
            return tempLinkSourceNames;
        }

        /// <summary>
        /// Builds the whole join text: a root statement, var result = from feature in features,
        /// with one join per required top-level link source, then the child statements. With null
        /// column names every source is required; otherwise a source is kept when its name is the
        /// part before the first dot of some column name, or when one of its descendants is.
        /// </summary>
        private static string GetExecuteLinkExpression(FeatureSource featureSource, IEnumerable<string> columnNames)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            SetLinkExpression(featureSource.LinkSources, featureSource, dic);
            string[] requireLinkSourceNames = columnNames == null ? null : columnNames.Where(c => c.Contains(".")).Select(c => c.Substring(0, c.IndexOf("."))).Distinct().ToArray();
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("var result = from feature in features");
            foreach (var linkSource in featureSource.LinkSources.Where(l => HasRequireLinkSources(l, requireLinkSourceNames)))
            {
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} into {1}_group", dic[linkSource.Name], linkSource.Name));
            }
            string inners = string.Join(", ", featureSource.LinkSources.Where(l => HasRequireLinkSources(l, requireLinkSourceNames)).Select(l => l.Name + "_group"));
            builder.AppendLine("select new { feature.ColumnValues, " + inners + " };");

            List<string> linkExpressions = new List<string>();
            linkExpressions.Add(builder.ToString());

            foreach (var linkSource in featureSource.LinkSources.Where(l => HasRequireLinkSources(l, requireLinkSourceNames)))
            {
                AddChildLinkExpression(linkExpressions, linkSource, requireLinkSourceNames, dic);
            }

            // Statements were added parent first and depth first; reversing puts each child's
            // statement before its parent's and the root result statement last, so root, A, A1, B
            // becomes B, A1, A, root.
            linkExpressions.Reverse();

            StringBuilder actualLinkExpression = new StringBuilder();
            foreach (string expression in linkExpressions)
            {
                actualLinkExpression.AppendLine(expression);
            }
            string linkExpression = actualLinkExpression.ToString();
            return linkExpression;
        }

        /// <summary>
        /// Walks the link source tree depth first and stores, for each source, the formatted join
        /// from the first expression of its parent (the feature source at the top) that contains a
        /// space, the source's name and a dot. A source with no such expression gets no entry.
        /// </summary>
        private static void SetLinkExpression(Collection<LinkSource> linkSources, IDataSourceLinkable parentLinkSource, Dictionary<string, string> dic)
        {
            foreach (var linkSource in linkSources)
            {
                string expressionStr = null;
                if (parentLinkSource != null)
                {
                    expressionStr = parentLinkSource.LinkExpressions.FirstOrDefault(l => l.Contains(FormatInvariant(" {0}.", linkSource.Name)));
                    if (expressionStr != null)
                    {
                        expressionStr = LinkExpression.Parse(expressionStr, linkSource).GetFormattedExpression();
                        dic[linkSource.Name] = expressionStr;
                    }
                }
                SetLinkExpression(linkSource.LinkSources, linkSource, dic);
            }
        }

        /// <summary>
        /// Tags every source name, including features, in each filter, splits each filter into
        /// conditions that each name one source, groups the conditions by that source, and turns
        /// each group into a subquery such as (from X_filter_item in X.Records where ... select
        /// X_filter_item).
        /// </summary>
        private static Dictionary<string, string> GetFilterExpressions(IEnumerable<string> filters, IEnumerable<string> linkSourceNames)
        {
            Collection<string> dataSourceNames = new Collection<string>();
            linkSourceNames.ForEach(s => dataSourceNames.Add(s));
            dataSourceNames.Add("features");

            List<string> newFilters = filters.Select(filter =>
            {
                dataSourceNames.ForEach(s =>
                {
                    string temp = FormatInvariant("{0}{1}{2}", sourceNameStartTag, s, sourceNameEndTag);
                    // Plain Replace tags every occurrence, including a name that is part of a
                    // longer word or of another source's name.
                    filter = filter.Replace(s, temp);
                });
                return filter;
            }).ToList();

            newFilters = newFilters.SelectMany(filter =>
            {
                var sourceNames = CollectLinkSourceNames(filter);
                //Just contain one linksource name , need not to parse.
                if (sourceNames.Count == 1)
                {
                    return new List<string>() { filter };
                }
                //Just contain simple expression with &&.
                else if (sourceNames.Count > 0 && !filter.Contains("(") && !filter.Contains(")") && !filter.Contains("||"))
                {
                    string[] split = filter.Split(new string[] { "&&" }, StringSplitOptions.RemoveEmptyEntries);
                    return split.Select(s => s.Trim()).ToList();
                }
                else
                {
                    // Filters with parentheses or ||, or naming no source, are parsed into nodes;
                    // their singular conditions are kept only when no node is composite or
                    // unknown, and otherwise the whole filter is dropped.
                    ExpressionNode node = new ExpressionNode(filter);
                    List<ExpressionNodeType> expressionNodeTypes = node.Nodes.Select(n => n.NodeType).ToList();
                    if (expressionNodeTypes.All(n => n != ExpressionNodeType.CompositeExpression && n != ExpressionNodeType.Unknown))
                    {
                        return node.Nodes.Where(n => n.NodeType == ExpressionNodeType.SingularExpression).Select(n => n.Expression).ToList();
                    }
                    else return new List<string>();
                }
            }).ToList();

            // Filters that name no source group under a null key, which is passed over below, as a
            // single such condition is dropped above.
            var filterGroups = newFilters.GroupBy(filter =>
            {
                string sourceName = CollectLinkSourceNames(filter).FirstOrDefault();
                return sourceName;
            });

            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (var filterGroup in filterGroups)
            {
                if (filterGroup.Key == null) continue;
                string filterWhere = String.Empty;
                foreach (string filter in filterGroup)
                {
                    filterWhere += string.Format(CultureInfo.InvariantCulture, " && ({0})", filter);
                }
                // With conditions a and b the text is " && (a) && (b)", and trimming spaces and
                // ampersands from both ends leaves "(a) && (b)".
                filterWhere = filterWhere.Trim(new char[] { ' ', '&' });
                filterWhere = string.IsNullOrEmpty(filterWhere) ? string.Empty : "where " + filterWhere;
                // The tagged source name becomes the range variable, so a tagged roads inside
                // [roads.Name] turns into [roads_filter_item.Name].
                filterWhere = filterWhere.Replace(sourceNameStartTag + filterGroup.Key + sourceNameEndTag, filterGroup.Key + "_filter_item");

                Dictionary<string, string> tempDic = new Dictionary<string, string>();


                // Each bracketed dotted name becomes an indexer read, so [roads_filter_item.Name]
                // becomes roads_filter_item["Name"]; only the first two parts are used, and
                // undotted brackets stay as they are.
                ParseSegments(filterWhere, "[", "]", columnName =>
                {
                    if (columnName.Contains('.'))
                    {
                        string[] splits = columnName.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                        columnName = string.Format("[{0}]", columnName);
                        string realName = string.Format(CultureInfo.InvariantCulture, "{0}[\"{1}\"]", splits[0], splits[1]);
                        tempDic[columnName] = realName;
                    }
                });

                foreach (var item in tempDic)
                {
                    filterWhere = filterWhere.Replace(item.Key, item.Value);
                }

                string temp = FormatInvariant("(from {0}_filter_item in {0}.Records {1} select {0}_filter_item)", filterGroup.Key, filterWhere);
                // Feature records are read through ColumnValues rather than through an indexer.
                temp = temp.Replace("features_filter_item[\"", "features_filter_item.ColumnValues[\"");
                result[filterGroup.Key] = temp;
            }
            return result;
        }

        /// <summary>
        /// True when no names are given, when the source's name matches one of them ignoring case,
        /// or when any descendant matches, so the ancestors of a required source stay in the join.
        /// </summary>
        private static bool HasRequireLinkSources(LinkSource linkSource, IEnumerable<string> requireLinkSourceNames)
        {
            bool hasRequiredLinkSources = false;
            hasRequiredLinkSources = (requireLinkSourceNames == null || requireLinkSourceNames.Any(name => linkSource.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) || linkSource.LinkSources.Any(l => HasRequireLinkSources(l, requireLinkSourceNames)));
            return hasRequiredLinkSources;
        }

        /// <summary>
        /// Calls oneParsed with the text between each start character and the next end character,
        /// then scans on after that end. Pairs do not nest, so [a[b]] gives a[b; an unclosed start
        /// ends the scan, and [] gives an empty string.
        /// </summary>
        internal static void ParseSegments(string content, char start, char end, Action<string> oneParsed)
        {
            int startIndex = content.IndexOf(start);
            while (startIndex != -1)
            {
                int endIndex = content.IndexOf(end, startIndex + 1);
                if (endIndex != -1)
                {
                    string result = content.Substring(startIndex + 1, endIndex - startIndex - 1);
                    if (oneParsed != null)
                    {
                        oneParsed(result);
                    }
                    startIndex = content.IndexOf(start, endIndex + 1);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Works like the character version with multi-character markers: the end is sought after
        /// the whole start marker, and the next start after the whole end marker.
        /// </summary>
        internal static void ParseSegments(string content, string start, string end, Action<string> oneParsed)
        {
            int startIndex = content.IndexOf(start);
            while (startIndex != -1)
            {
                int endIndex = content.IndexOf(end, startIndex + start.Length);
                if (endIndex != -1)
                {
                    string result = content.Substring(startIndex + start.Length, endIndex - startIndex - start.Length);
                    if (oneParsed != null)
                    {
                        oneParsed(result);
                    }
                    startIndex = content.IndexOf(start, endIndex + end.Length);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Formats with the invariant culture, so numbers written into built text do not depend on
        /// the current culture.
        /// </summary>
        internal static string FormatInvariant(this string str, params object[] parameters)
        {
            return string.Format(CultureInfo.InvariantCulture, str, parameters);
        }

        /// <summary>
        /// Each returning column is split on dots into a source (empty when undotted) and a column,
        /// taking only the first two parts, so a.b.c gives source a and column b. A source whose
        /// name exactly matches a group key has its display list replaced by that group's column
        /// names, added without repeats.
        /// </summary>
        private static void SetDisplayColumnNames(IEnumerable<string> columnNames, IEnumerable<LinkSource> linkSources)
        {

            var groupedReturningColumnNames = columnNames.Select(c =>
            {
                string[] splits = c.Split(new char[] { '.' });
                string linkSourceNameTemp = splits.Length == 1 ? string.Empty : splits[0];
                string columnNameName = splits.Length == 1 ? splits[0] : splits[1];
                return new { SourceName = linkSourceNameTemp, ColumnName = columnNameName };
            }).GroupBy(item => item.SourceName);

            foreach (var linkSource in linkSources)
            {
                // Every link source is opened here, whether or not a returning column names it.
                if (!linkSource.IsOpen)
                {
                    linkSource.Open();
                }
                var group = groupedReturningColumnNames.FirstOrDefault(g => g.Key == linkSource.Name);
                if (group != null)
                {
                    linkSource.Records.DisplayColumnNames.Clear();
                    foreach (var item in group)
                    {
                        // This check keeps undotted names out of a source whose name is empty.
                        if (!string.IsNullOrEmpty(item.SourceName))
                        {
                            if (!linkSource.Records.DisplayColumnNames.Contains(item.ColumnName))
                            {
                                linkSource.Records.DisplayColumnNames.Add(item.ColumnName);
                            }
                        }
                    }
                }
            }
        }
    }
}
