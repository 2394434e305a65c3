using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Class that represents an node in the hierarchial tree structure that is used to store information about serializable types.
    /// </summary>
    [Serializable]
    public class GeoObjectNode
    {
        [Obfuscation(Exclude = true)]
        private string name;
        [Obfuscation(Exclude = true)]
        private GeoObjectNode parent;
        [Obfuscation(Exclude = true)]
        private Collection<GeoObjectNode> children;
        [Obfuscation(Exclude = true)]
        private Dictionary<string, string> attributes;
        [Obfuscation(Exclude = true)]
        private string actualValue;
        [Obfuscation(Exclude = true)]
        private bool isDefaultValue;
        [Obfuscation(Exclude = true)]
        internal bool isNonGenericSequence;

        /// <summary>
        /// Gets or sets the name of the element represented by the current node.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets the parent node of the current node.
        /// </summary>
        public GeoObjectNode Parent
        {
            // Setting Parent does not add this node to the parent's Children. Keeping the two in
            // step is up to the caller.
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Gets or sets an collection of child nodes of the current node.
        /// </summary>
        public Collection<GeoObjectNode> Children
        {
            // Never null once constructed. Both constructors create Children and Attributes, and
            // the private setter fixes the reference while its contents stay mutable.
            get { return children; }
            private set { children = value; }
        }

        /// <summary>
        /// Gets or sets an dictionary of the attributes of the current node.
        /// </summary>
        public Dictionary<string, string> Attributes
        {
            get { return attributes; }
            private set { attributes = value; }
        }

        /// <summary>
        /// Gets or sets the value represented by the current node.
        /// </summary>
        public string Value
        {
            get { return actualValue; }
            set { actualValue = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current node represents a default value.
        /// </summary>
        public bool IsDefaultValue
        {
            get { return isDefaultValue; }
            set { isDefaultValue = value; }
        }

        internal bool IsNonGenericSequence
        {
            get { return isNonGenericSequence; }
            set { isNonGenericSequence = value; }
        }

        /// <summary>
        /// Returns null when there are no children.
        /// </summary>
        internal GeoObjectNode LastChild
        {
            get
            {
                if (Children.Count != 0)
                {
                    return Children[Children.Count - 1];
                }

                return null;
            }
        }

        /// <summary>
        /// Returns null when there are no children.
        /// </summary>
        internal GeoObjectNode FirstChild
        {
            get
            {
                if (Children.Count != 0)
                {
                    return Children[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Initializes a new instance of the GeoObjectNode class.
        /// </summary>
        public GeoObjectNode()
        {
            Children = new Collection<GeoObjectNode>();
            Attributes = new Dictionary<string, string>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so Children and Attributes exist before Name is
        /// set.
        /// </summary>
        public GeoObjectNode(string name)
            : this()
        {
            Name = name;
        }

        /// <summary>
        /// Adds the attribute or overwrites an existing value. A repeated name never throws.
        /// </summary>
        internal void SetAttribute(string attributeName, string attributeValue)
        {
            if (!Attributes.ContainsKey(attributeName))
            {
                Attributes.Add(attributeName, attributeValue);
            }
            else
            {
                Attributes[attributeName] = attributeValue;
            }
        }

        /// <summary>
        /// A missing attribute returns an empty string, which cannot be told apart from an
        /// attribute stored as empty.
        /// </summary>
        internal string GetAttribute(string attributeName)
        {
            if (Attributes.ContainsKey(attributeName))
            {
                return Attributes[attributeName];
            }

            return string.Empty;
        }

        /// <summary>
        /// Does nothing when the attribute is absent.
        /// </summary>
        internal void RemoveAttribute(string attributeName)
        {
            if (Attributes.ContainsKey(attributeName))
            {
                Attributes.Remove(attributeName);
            }
        }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
          // A null Name formats as an empty string, so ToString never throws on it.
          string displayFormat="Name: {0}, Children Count: {1}, AttributeCount: {2}";
          return string.Format( displayFormat,Name,Children.Count,Attributes.Count);        
        }
    }
}
