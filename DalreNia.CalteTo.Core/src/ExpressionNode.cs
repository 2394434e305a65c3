/*
 * Builds an expression tree: each node classifies its trimmed text as an operator, a composite
 * expression or a singular expression. Only composite nodes are split further, by an
 * ExpressionReader whose Read results become child nodes until it returns null.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    [Serializable]
    internal class ExpressionNode
    {
        [Obfuscation]
        private string expression;
        [Obfuscation]
        private Collection<ExpressionNode> nodes;
        [Obfuscation]
        private ExpressionNodeType nodeType;

        protected ExpressionNode()
            : this(string.Empty)
        {
        }

        public ExpressionNode(string expression)
        {
            // A null expression throws here because Trim is called on it. The trimmed text drives
            // GetNodeType, while the reader below is given the untrimmed argument.
            this.expression = expression.Trim();

            nodes = new Collection<ExpressionNode>();
            nodeType = GetNodeType();

            if (nodeType == ExpressionNodeType.CompositeExpression)
            {
                ExpressionReader expressionReader = new ExpressionReader(expression);
                ExpressionNode node = null;
                while ((node = expressionReader.Read()) != null)
                {
                    nodes.Add(node);
                }
            }
        }

        public Collection<ExpressionNode> Nodes { get { return nodes; } }

        public string Expression { get { return expression; } set { expression = value; } }

        public override string ToString()
        {
            return expression;
        }

        public ExpressionNodeType NodeType
        {
            get { return nodeType; }
        }

        private ExpressionNodeType GetNodeType()
        {
            ExpressionNodeType result = ExpressionNodeType.Unknown;
            // The checks run in order, so a lone operator matches exactly and is never classed as
            // composite. Text whose only operator is "(" falls through to singular, and empty text
            // stays Unknown.
            if (ExpressionReader.Operators.Any(o => o.Equals(expression)))
            {
                result = ExpressionNodeType.Operator;
            }
            else if (ExpressionReader.Operators.Except(new string[] { "(" }).Any(o => expression.Contains(o)))
            {
                result = ExpressionNodeType.CompositeExpression;
            }
            else if (!string.IsNullOrEmpty(expression))
            {
                result = ExpressionNodeType.SingularExpression;
            }

            return result;
        }
    }
}
