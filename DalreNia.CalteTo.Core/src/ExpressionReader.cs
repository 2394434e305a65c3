/*
 * Splits a boolean expression into successive nodes, one per Read call, with "||" and "&&" as
 * separators and parentheses grouping. Read keeps a cursor into the text and returns null once it
 * reaches the end; ReadBracket moves the same cursor past a balanced group. For example, "a == 1
 * && (b || c)" yields "a == 1 ", "&&", "b || c" and then null.
 */
namespace DalreNia.CalteTo.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    [Serializable]
    internal class ExpressionReader
    {
        internal static readonly string[] Operators = { "||", "&&", "(" };

        [Obfuscation]
        private string expression;
        [Obfuscation]
        private int currentPosition = 0;

        /// <summary>
        /// Trimming makes a null expression throw here; the Expression setter stores text untrimmed
        /// and does not reset the cursor.
        /// </summary>
        public ExpressionReader(string expression)
        {
            this.expression = expression.Trim();
        }

        public string Expression
        {
            get
            {
                return expression;
            }
            set
            {
                expression = value;
            }
        }

        public ExpressionNode Read()
        {
            // Returns null once no characters remain.
            if (currentPosition < expression.Length)
            {
                string tempExpression = expression.Substring(currentPosition);
                while (tempExpression.StartsWith(" "))
                {
                    currentPosition++;
                    tempExpression = tempExpression.Substring(1);
                }

                // Operators are tried in array order against the start of the remaining text,
                // ignoring case.
                var nodeString = Operators.FirstOrDefault(o => tempExpression.StartsWith(o, StringComparison.OrdinalIgnoreCase));
                if (string.IsNullOrEmpty(nodeString))
                {
                    // With no operator at the start, the node runs up to the earliest "||" or "&&"
                    // and keeps the spaces before it, or takes all the remaining text if neither
                    // appears.
                    var operations = Operators.Where(o => !o.Equals("(")).Select(o => new { o, idx = tempExpression.IndexOf(o) })
                                              .Where(o => o.idx != -1).OrderBy(o => o.idx);
                    var result = operations.FirstOrDefault();

                    if (result != null)
                    {
                        nodeString = tempExpression.Substring(0, result.idx);
                        currentPosition += nodeString.Length;
                        return new ExpressionNode(nodeString);
                    }
                    else
                    {
                        currentPosition += tempExpression.Length;
                        return new ExpressionNode(tempExpression);
                    }
                }
                else if (nodeString.Equals("("))
                {
                    nodeString = ReadBracket(tempExpression);

                    // A group holding "||" or "&&" is returned with its outer parentheses
                    // stripped, e.g. "(b || c)" becomes "b || c".
                    if (Operators.Except(new List<string> { "(" }).Any(o => nodeString.Contains(o)))
                    {
                        nodeString = nodeString.Substring(1, nodeString.Length - 2);
                        return new ExpressionNode(nodeString);
                    }
                    else
                    {
                        // Any other group is joined to the following node if that node is a
                        // SingularExpression, e.g. "(x) > 3 && y" would give "(x)> 3 " because
                        // leading spaces are skipped; otherwise the cursor is rewound so that node
                        // is read again.
                        int positionBeforeNext = currentPosition;
                        ExpressionNode expressionNode = Read();
                        if (expressionNode != null && expressionNode.NodeType == ExpressionNodeType.SingularExpression)
                        {
                            nodeString += expressionNode.Expression;
                        }
                        else
                        {
                            currentPosition = positionBeforeNext;
                        }

                        return new ExpressionNode(nodeString);
                    }
                }
                else
                {
                    currentPosition += nodeString.Length;
                    return new ExpressionNode(nodeString);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Counts parentheses from the first character, which Read ensures is "(", and stops when
        /// the count returns to zero, e.g. "(a)(b)" gives "(a)"; an unbalanced group takes all the
        /// remaining text. The cursor moves past what is returned.
        /// </summary>
        private string ReadBracket(string tempExpression)
        {
            int stack = 0;

            int idx = 0;
            foreach (var c in tempExpression)
            {
                idx++;
                if (c.Equals('('))
                {
                    stack++;
                }
                else if (c.Equals(')'))
                {
                    stack--;
                }

                if (stack == 0)
                {
                    break;
                }
            }

            string nodeString = tempExpression.Substring(0, idx);
            currentPosition += nodeString.Length;

            return nodeString;
        }
    }
}
