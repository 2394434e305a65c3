/*
 * Supplies the hooks for converting between objects, an XML element tree and data-contract JSON.
 * The constructor wires three replaceable delegates to static defaults. The type hook recognizes
 * string dictionaries, and the node hook expands them into typed elements. The formalizing hook
 * walks an element tree recursively, inserting "__type" hints and rewriting "properties" elements
 * into key/value item arrays.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace DalreNia.CalteTo.Core
{
    [Obfuscation]
    internal class GeoJsonSerializeStrategy
    {
        public GeoJsonSerializeStrategy()
        {
            // Public setters let a caller replace any default handler after construction.
            GetJsonType = GetJsonTypeHandler;
            GetJsonNode = GetJsonNodeHandler;
            FormalizedXml = FormalizedXmlHandler;
        }

        public Func<object, GeoJsonType> GetJsonType { get; set; }

        public Func<object, object> GetJsonNode { get; set; }

        public Action<XElement> FormalizedXml { get; set; }

        private static GeoJsonType GetJsonTypeHandler(object obj)
        {
            // Only a dictionary with string keys and values counts as an object; anything else,
            // null included, gives unknown.
            if (obj is IDictionary<string, string>) return GeoJsonType.@object;
            return GeoJsonType.unknown;
        }

        private static object GetJsonNodeHandler(object obj)
        {
            var dictSource = obj as IDictionary<string, string>;
            var list = new Collection<XElement>();
            if (dictSource != null)
            {
                foreach (var item in dictSource)
                {
                    // The key becomes the element name, so {"name": "Park"} yields <name
                    // type="string">Park</name>.
                    list.Add(new XElement(item.Key, new XAttribute("type", GeoJsonType.@string.ToString()), item.Value));
                }
                return list;
            }
            // Input that is not a string dictionary returns null; an empty dictionary returns an
            // empty collection instead.
            return null;
        }

        private static void FormalizedXmlHandler(XElement xElement)
        {
            // A known type gets a "__type" hint added first in its parent, where data-contract
            // JSON expects it. A type named GeoJsonPointShape gives
            // "GeoJsonPointShape:#DalreNia.CalteTo.Core".
            if (xElement.Name.LocalName.Equals("type"))
            {
                string typeStr = xElement.Value;
                if (GeoJsonHelper.KnownTypeStrings.ContainsKey(typeStr))
                {
                    var peer = xElement.Parent;
                    // A root "type" element has no parent, so no hint can be added for it.
                    if (peer != null)
                        peer.AddFirst(new XElement("__type", new XAttribute("type", "string"), string.Format(CultureInfo.InvariantCulture, "{0}:#DalreNia.CalteTo.Core", GeoJsonHelper.KnownTypeStrings[typeStr].Name)));
                }
            }

            if (xElement.Name.LocalName.Equals("properties"))
            {
                var formattedChildren = new Collection<XElement>();

                foreach (var child in xElement.Elements())
                {
                    var childElement = child;
                    var typeAttribute = childElement.Attribute("type");
                    // A string-typed child becomes an item whose Key is the child's element name
                    // and whose Value is its text.
                    if (typeAttribute != null && typeAttribute.Value.Equals("string"))
                    {
                        //   replace Name with XML Node name
                        //   string does not need to expand into child elements
                        var newChild = new XElement("item",
                                                    new XAttribute("type", "object"),
                                                    new XElement("Key", new XAttribute("type", "string"), childElement.Name),
                                                    new XElement("Value", new XAttribute("type", "string"), childElement.Value));
                        formattedChildren.Add(newChild);
                    }
                    else if (typeAttribute != null && typeAttribute.Value.Equals("object"))
                    {
                        // The nested object is renamed "root" before it goes to the serializer,
                        // and the resulting JSON text is stored as a string Value.
                        var keyName = childElement.Name;
                        childElement.Name = "root";
                        var newChild = new XElement("item",
                                                    new XAttribute("type", "object"),
                                                    new XElement("Key", new XAttribute("type", "string"), keyName),
                                                    new XElement("Value", new XAttribute("type", "string"), GeoJsonSerializer.Instance.XmlToJson(childElement)));
                        formattedChildren.Add(newChild);
                    }
                }

                if (formattedChildren.Count > 0)
                {
                    // RemoveAll also drops attributes and any children that were neither string-
                    // nor object-typed. If no child matched, the element is left as it was.
                    xElement.RemoveAll();

                    xElement.Add(new XAttribute("type", "array"));
                    foreach (var child in formattedChildren)
                    {
                        xElement.Add(child);
                    }
                }
            }

            // The recursion runs after the rewrite, so it visits the new item elements rather than
            // the original children.
            foreach (var child in xElement.Elements())
            {
                var childElement = child;
                FormalizedXmlHandler(childElement);
            }
        }
    }
}
