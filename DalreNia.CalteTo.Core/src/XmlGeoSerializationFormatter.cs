/*
 * Turns a GeoObjectModel into indented XML and back by walking its GeoObjectNode tree. Saving
 * recurses from the root node: a node with a non-empty Value becomes a text-only element, and any
 * other node becomes an element carrying its attributes and children. Before each child is
 * written, its type and hashCode attributes are stripped where they are not needed. Loading
 * rebuilds the tree by streaming through the reader while tracking the currently open parent node.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents a formatter that serializes and deserializes an object, or entire graphs of connected objects to xml.
    /// </summary>
    [Serializable]
    public class XmlGeoSerializationFormatter : GeoSerializationFormatter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlGeoSerializationFormatter"/> class.
        /// </summary>
        public XmlGeoSerializationFormatter()
            : base()
        { }

        /// <summary>
        /// The core save method that save the object to specified path.
        /// </summary>
        /// <param name="model">The GeoObjectModel.</param>
        /// <param name="stream">The stream.</param>
        protected override void SaveCore(GeoObjectModel model, Stream stream)
        {
            StreamWriter streamWriter = new StreamWriter(stream, Encoding);
            using (XmlWriter xmlWriter = XmlWriter.Create(streamWriter, new XmlWriterSettings { Indent = true }))
            {
                Save(model.RootNode, xmlWriter);
            }
        }

        /// <summary>
        /// The core Load method to load from the object.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>GeoObjectModel.</returns>
        protected override GeoObjectModel LoadCore(Stream stream)
        {
            StreamReader streamReader = new StreamReader(stream, Encoding);
            using (XmlReader xmlReader = XmlReader.Create(streamReader))
            {
                GeoObjectNode geoObjectNode = Load(xmlReader);
                // The loaded model always gets the fixed name "GeoObjectModel", and no name is
                // read from the XML.
                GeoObjectModel geoObjectModel = new GeoObjectModel("GeoObjectModel", geoObjectNode);
                return geoObjectModel;
            }
        }

        private void Save(GeoObjectNode node, XmlWriter xmlWriter)
        {
            // A node with a non-empty Value is written as a plain element holding only text, so
            // none of its attributes or children are written.
            if (!string.IsNullOrEmpty(node.Value))
            {
                xmlWriter.WriteElementString(node.Name, node.Value);
            }
            else
            {
                xmlWriter.WriteStartElement(node.Name);
                foreach (KeyValuePair<string, string> pair in node.Attributes)
                {
                    xmlWriter.WriteAttributeString(pair.Key, pair.Value);
                }

                foreach (GeoObjectNode child in node.Children)
                {
                    // Each child is pruned before it is written, but the node passed in first, the
                    // model's root, keeps all its attributes.
                    RemoveRedundant(child);
                    Save(child, xmlWriter);
                }
                xmlWriter.WriteEndElement();
            }
        }

        private static void RemoveRedundant(GeoObjectNode node)
        {
            // The type attribute is kept only on nodes marked circularReference or inherit, and
            // hashCode only on duplicateReference or circularReference nodes. For example, a child
            // with just duplicateReference set loses type but keeps hashCode.
            if (string.IsNullOrEmpty(node.GetAttribute("circularReference")) && string.IsNullOrEmpty(node.GetAttribute("inherit")))
            {
                // only need dump the name/type when there is a inherit
                node.RemoveAttribute("type");
            }
            if (string.IsNullOrEmpty(node.GetAttribute("duplicateReference")) && string.IsNullOrEmpty(node.GetAttribute("circularReference")))
            {
                node.RemoveAttribute("hashCode");
            }
        }

        private static GeoObjectNode Load(XmlReader xmlReader)
        {
            // A synthetic root collects the top-level element, so currentNode always has a parent
            // to add children to.
            GeoObjectNode rootNode = new GeoObjectNode("root");
            GeoObjectNode currentNode = rootNode;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    GeoObjectNode newNode = new GeoObjectNode(xmlReader.Name);

                    if (xmlReader.HasAttributes)
                    {
                        for (int i = 0; i < xmlReader.AttributeCount; i++)
                        {
                            xmlReader.MoveToAttribute(i);
                            newNode.SetAttribute(xmlReader.Name, xmlReader.Value);
                        }
                        xmlReader.MoveToElement();
                    }
                    currentNode.Children.Add(newNode);
                    newNode.Parent = currentNode;
                    // A self-closing element such as <a/> produces no EndElement, so descending
                    // into it would leave currentNode one level too deep for its later siblings.
                    if (!xmlReader.IsEmptyElement)
                    {
                        currentNode = newNode;
                    }
                }
                else if (xmlReader.NodeType == XmlNodeType.Text)
                {
                    // Text is stored on the element that is currently open. If an element has
                    // several text runs, the last one overwrites the earlier ones.
                    currentNode.Value = xmlReader.Value;
                }
                else if (xmlReader.NodeType == XmlNodeType.EndElement)
                {
                    currentNode = currentNode.Parent;
                }
            }
            // Returns the document's top-level element, whose Parent still refers to the synthetic
            // root.
            return rootNode.FirstChild;
        }

    }
}
