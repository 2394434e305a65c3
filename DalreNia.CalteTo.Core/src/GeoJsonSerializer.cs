/*
 * Converts between .NET objects, XML and JSON through the XML shape the framework's JSON reader
 * and writer use: an element named root whose type attribute marks its content as object, array,
 * string, number, boolean or null. ObjectToJson builds that tree with ObjectToXml, which recurses
 * through CreateJsonNode and GetJsonType, and then CreateJsonString writes it out as JSON text.
 * JsonToXml parses in the other direction. Every caller of Instance shares one object, so its
 * Strategy hooks apply to all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Runtime.Serialization;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    internal partial class GeoJsonSerializer
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that, so a Strategy set on it
        /// stays in effect for every later caller.
        /// </summary>
        private static GeoJsonSerializer instance;
        private GeoJsonSerializeStrategy strategy;

        protected GeoJsonSerializer()
        { }

        public static GeoJsonSerializer Instance
        {
            get
            {
                if (instance == null)
                    instance = new GeoJsonSerializer();
                return instance;
            }
        }

        public GeoJsonSerializeStrategy Strategy
        {
            get { return strategy; }
            set { strategy = value; }
        }

        public string XmlToJson(XElement xElement)
        {
            return CreateJsonString(xElement);
        }

        public string ObjectToJson(object obj)
        {
            var element = ObjectToXml(obj);
            return XmlToJson(element);
        }

        /// <summary>
        /// Worked example: an object with an int property X of 1 becomes &lt;root
        /// type="object"&gt;&lt;X type="number"&gt;1&lt;/X&gt;&lt;/root&gt;, which the writer turns
        /// into {"X":1}.
        /// </summary>
        public XElement ObjectToXml(object obj)
        {
            var typeAtt = CreateTypeAttr(GetJsonType(obj));
            var node = CreateJsonNode(obj);
            var element = new XElement("root", typeAtt, node);
            return element;
        }
        
        public XElement JsonToXml(string json)
        {
            // UTF-8 is one of the encodings the JSON reader accepts, so non-ASCII JSON decodes
            // the same on every machine; pass an encoding explicitly when another is needed.
            return JsonToXml(json, Encoding.UTF8);
        }
        public XElement JsonToXml(string json, Encoding encoding)
        {
            XElement element = null;
            // The Max quotas remove the reader's default size limits, so large JSON documents load
            // without quota errors.
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(encoding.GetBytes(json), XmlDictionaryReaderQuotas.Max))
            {
                element = XElement.Load(reader);
            }

            // FormalizedXml gets the loaded tree and can only change it in place, because the
            // method still returns the same element.
            if (element != null && Strategy != null && Strategy.FormalizedXml != null)
            {
                Strategy.FormalizedXml(element);
            }

            return element;
        }
        public T JsonToObject<T>(string json, Encoding encoding)
        {
            var element = JsonToXml(json, encoding);
            return XmlToObject<T>(element);
        }

        private string CreateJsonString(XElement element)
        {
            using (var stream = new MemoryStream())
            using (var writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.Unicode))
            {
                element.WriteTo(writer);
                // Flushing pushes buffered output into the stream before ToArray reads it; the
                // text is then decoded with the same UTF-16 encoding the writer used.
                writer.Flush();
                return Encoding.Unicode.GetString(stream.ToArray());
            }
        }

        private XAttribute CreateTypeAttr(GeoJsonType type)
        {
            // The enum value becomes its name, such as "number" or "null", which is the form the
            // JSON writer reads.
            return new XAttribute("type", type);
        }

        private object CreateJsonNode(object obj)
        {
            // A non-null node from the strategy wins; otherwise the built-in mapping decides. The
            // type attribute comes from GetJsonType separately, so the two hooks need to agree.
            if (Strategy != null && Strategy.GetJsonNode != null)
            {
                object node = Strategy.GetJsonNode(obj);
                if (node != null)
                    return node;
            }

            var type = GetJsonType(obj);
            switch (type)
            {
                case GeoJsonType.@string:
                case GeoJsonType.number:
                    return obj;
                case GeoJsonType.boolean:
                    // bool.ToString gives "True" or "False", and lowercasing turns them into the
                    // JSON literals true and false.
                    return obj.ToString().ToLower();
                case GeoJsonType.@object:
                    return CreateXObject(obj);
                case GeoJsonType.array:
                    return CreateXArray(obj as System.Collections.IEnumerable);
                case GeoJsonType.@null:
                    break;
            }
            // For null the element is left empty, and its type="null" attribute alone produces
            // JSON null.
            return null;

        }

        private IEnumerable<XElement> CreateXObject(object obj)
        {
            // Only public instance properties are read, and each value is converted recursively
            // into a child element.
            var ps = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            var kvp = from pi in ps
                      select new
                      {
                          Name = GetPropertyName(pi),
                          Value = pi.GetValue(obj, null)
                      };

            return from a in kvp
                   select new XElement(a.Name, CreateTypeAttr(GetJsonType(a.Value)), CreateJsonNode(a.Value));
        }

        private static string GetPropertyName(PropertyInfo property)
        {
            // A DataMember attribute with a non-empty Name renames the JSON key; otherwise the
            // property name is used unchanged.
            var attr = (DataMemberAttribute)property.GetCustomAttributes(typeof(DataMemberAttribute), true).FirstOrDefault();
            if (attr != null && !string.IsNullOrEmpty(attr.Name))
            {
                return attr.Name;
            }
            else
            {
                return property.Name;
            }
        }

        private IEnumerable<XElement> CreateXArray<T>(T obj)
            where T : System.Collections.IEnumerable
        {
            // Each element is cast to object and written as an item child with its own type, so
            // mixed-type sequences keep a type per entry.
            return from object o in obj
                   select new XElement("item",
                       CreateTypeAttr(GetJsonType(o)),
                       CreateJsonNode(o)
                   );
        }

        private GeoJsonType GetJsonType(object obj)
        {
            // A strategy result of unknown falls through to the built-in rules below.
            if (Strategy != null && Strategy.GetJsonType != null)
            {
                var type = Strategy.GetJsonType(obj);
                if (type != GeoJsonType.unknown)
                {
                    return type;
                }
            }

            if (obj == null)
                return GeoJsonType.@null;

            switch (Type.GetTypeCode(obj.GetType()))
            {
                case TypeCode.Boolean:
                    return GeoJsonType.boolean;
                case TypeCode.Char:
                // Char and DateTime values are typed as strings, so they are quoted in the JSON
                // output.
                case TypeCode.DateTime:
                case TypeCode.String:
                    return GeoJsonType.@string;
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return GeoJsonType.number;
                case TypeCode.Object:
                    // Strings never reach this branch because TypeCode.String catches them first.
                    // A dictionary does reach it and becomes an array, with each KeyValuePair
                    // written as an object that has Key and Value properties.
                    if (obj is System.Collections.IEnumerable)
                    {
                        return GeoJsonType.array;
                    }
                    else
                    {
                        return GeoJsonType.@object;
                    }
                case TypeCode.Empty:
                    break;
            }
            // Any type code not listed above, such as DBNull, is treated as JSON null.
            return GeoJsonType.@null;
        }
    }
}
