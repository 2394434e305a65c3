/*
 * Parses a link expression such as "Feature.Id == Orders.CustomerId" into left and right
 * key/column pairs, then renders them as the text of a LINQ-style join clause. The constructor is
 * protected, so Parse is the way to build one. GetFormattedExpression picks variable names from
 * two facts: whether the LinkSource has nested link sources, and whether the left key is FEATURE.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
    internal class LinkExpression
    {
        #region Fields

        /// <summary>
        /// Order matters: "==" is tried before "=", so a double equals sign is taken whole rather
        /// than matched by its single-character substring.
        /// </summary>
        private static readonly string[] operators = new string[] { "equals", "==", "=" };
        private string expression;
        private LinkSource linkSource;
        private string leftKey;
        private string leftValue;
        private string rightKey;
        private string rightValue;
        private string operat;

        #endregion Fields

        #region Constructors

        protected LinkExpression(string expression, LinkSource linkSource)
        {
            Expression = expression;
            LinkSource = linkSource;
            // First throws InvalidOperationException when the expression contains none of the
            // operators, and Contains is case-sensitive.
            Operator = operators.First(o => Expression.Contains(o));
            Expression = Expression.Replace(Operator, Operator.ToLowerInvariant());
            // For "Feature.Id == Orders.CustomerId" this gives "Feature.Id " and "
            // Orders.CustomerId", then LeftKey "Feature", LeftValue "Id", RightKey "Orders",
            // RightValue "CustomerId"; a side without a dot makes the index access throw
            // IndexOutOfRangeException.
            var split = Expression.Split(new string[] { Operator }, StringSplitOptions.RemoveEmptyEntries);
            var left = split[0].Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            var right = split[1].Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            LeftKey = left[0].Trim();
            LeftValue = left[1].Trim();
            RightKey = right[0].Trim();
            RightValue = right[1].Trim();
        }

        #endregion Constructors

        #region Properties

        public string Expression
        {
            get { return expression; }
            set { expression = value; }
        }

        public LinkSource LinkSource
        {
            get { return linkSource; }
            set { linkSource = value; }
        }

        public string LeftKey
        {
            get { return leftKey; }
            set { leftKey = value; }
        }

        public string LeftValue
        {
            get { return leftValue; }
            set { leftValue = value; }
        }

        public string RightKey
        {
            get { return rightKey; }
            set { rightKey = value; }
        }

        public string RightValue
        {
            get { return rightValue; }
            set { rightValue = value; }
        }

        public string Operator
        {
            get { return operat; }
            set { operat = value; }
        }

        #endregion Properties

        /// <summary>
        /// Yields the left pair first, then the right pair.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetColumnNames()
        {
            yield return new KeyValuePair<string, string>(LeftKey, LeftValue);
            yield return new KeyValuePair<string, string>(RightKey, RightValue);
        }

        public static LinkExpression Parse(string expression, LinkSource linkSource)
        {
            LinkExpression linkExpression = new LinkExpression(expression, linkSource);
            return linkExpression;
        }

        /// <summary>
        /// With the example keys and no nested link sources the result is: join Orders_item in
        /// Orders.Records on Feature.ColumnValues["Id"] equals Orders_item["CustomerId"].
        /// </summary>
        public string GetFormattedExpression()
        {
            string itemName = "{0}_item".FormatInvariant(RightKey);
            string outputName = string.Empty;
            // When nested link sources exist, the right side reads from an Orders_output sequence,
            // and its item is indexed as Orders_item.Orders_item["CustomerId"].
            if (LinkSource.LinkSources.Count > 0)
            {
                outputName = "{0}_output".FormatInvariant(RightKey);
            }
            else
            {
                outputName = "{0}.Records".FormatInvariant(RightKey);
            }

            string leftItem = string.Empty;
            // FEATURE is matched without regard to case; any other left key is treated as the item
            // variable of another join, for example Customers_item["Id"].
            if (LeftKey.Equals("FEATURE", StringComparison.OrdinalIgnoreCase))
            {
                leftItem = "{0}.ColumnValues[\"{1}\"]".FormatInvariant(LeftKey, LeftValue);
            }
            else
            {
                leftItem = "{0}_item[\"{1}\"]".FormatInvariant(LeftKey, LeftValue);
            }

           string rightItem = string.Empty;
            if (LinkSource.LinkSources.Count > 0)
            {
                rightItem = "{0}_item.{0}_item[\"{1}\"]".FormatInvariant(RightKey, RightValue);
            }
            else
            {
                rightItem = "{0}_item[\"{1}\"]".FormatInvariant(RightKey, RightValue);
            }

            string formattedExpression = "join {0} in {1} on {2} equals {3}".FormatInvariant(itemName, outputName, leftItem, rightItem);
            return formattedExpression;
        }
    }
}
