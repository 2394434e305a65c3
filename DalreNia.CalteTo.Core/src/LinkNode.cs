using System.Collections.Generic;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// One node of the tree that LinkExtension builds from a link query's result: the source the
    /// node's values came from, those values (keyed "Source.Column"), and the nodes below it.
    /// </summary>
    internal class LinkNode
    {
        private LinkNode parent;
        private string source;
        private Dictionary<string, object> columnValues;
        private List<LinkNode> children;

        public LinkNode(LinkNode parent)
        {
            this.parent = parent;
            columnValues = new Dictionary<string, object>();
            children = new List<LinkNode>();
        }

        public LinkNode Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// Gets or sets the name of the source of the values; null for a node that only groups
        /// its children.
        /// </summary>
        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        public Dictionary<string, object> ColumnValues
        {
            get { return columnValues; }
            set { columnValues = value; }
        }

        public List<LinkNode> Children
        {
            get { return children; }
        }
    }
}
