/*
 * Turns a GeoObjectModel tree into C# statements that rebuild the same objects and writes them to
 * a stream as UTF-8. SaveCore resets the name counter and starts GenerateCode at the root;
 * GenerateCode resolves each node's "type" attribute with Type.GetType and hands the node to the
 * sequence, GeoColor, simple-value or object generator, and these call back into it for their
 * children. Objects become constructor calls followed by property assignments, nested property
 * values are flattened into chained names such as "style.Pen.Width", and sequences become Add
 * calls. GetVariableName keeps every emitted local unique within one save by appending a counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// For parsing C# code model.
    /// </summary>
    [Serializable]
    public class CSharpGeoCodeFormatter : GeoCodeFormatter
    {
        /// <summary>
        /// Statement templates: ctorFormat gives e.g. "Feature feature = new Feature();" and
        /// assignFormat e.g. "style.Width = 2;".
        /// </summary>
        private static readonly string ctorFormat = "{0} {1} = new {0}();";
        private static readonly string assignFormat = "{0}.{1} = {2};";
        private static readonly string simpleTypeFormat = "{0} {1} = {2};";
        /// <summary>
        /// Verbatim string literal, so backslashes in the value pass through unescaped; embedded
        /// double quotes are doubled by GenerateCodeForSimpleType.
        /// </summary>
        private static readonly string stringFormat = "@\"{0}\"";
        /// <summary>
        /// enumFormat gives "Type.Member", chainedPropertyNameFormat "owner.Property",
        /// addElementFormat "list.Add(item);" and genericSequenceTypeNameFormat e.g.
        /// "Collection&lt;Feature&gt;".
        /// </summary>
        private static readonly string enumFormat = "{0}.{1}";
        private static readonly string geoColorFormat = "GeoColor {0} = new GeoColor({1}, {2}, {3}, {4});";
        private static readonly string chainedPropertyNameFormat = "{0}.{1}";
        private static readonly string addElementFormat = "{0}.Add({1});";
        private static readonly string genericSequenceTypeNameFormat = "{0}<{1}>";
        /// <summary>
        /// Maps each base local name to the highest suffix used so far; SaveCore clears it, so
        /// names restart with each save.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Dictionary<string, int> variableNames = new Dictionary<string, int>();

        /// <summary>
        /// Initializes a new instance of the CSharpGeoCodeFormatter class.
        /// </summary>
        public CSharpGeoCodeFormatter() { }

        /// <summary>
        /// The root's own name, with its first letter lowered, is the first variable; the whole
        /// text is built in memory and then written to the stream in one call.
        /// </summary>
        protected override void SaveCore(GeoObjectModel model, Stream stream)
        {
            GeoObjectNode root = model.RootNode;
            variableNames.Clear();
            string text = GenerateCode(root, LowerFirstLetter(root.Name));

            // UTF-8 without a byte order mark, so every character survives and plain ASCII code
            // is written byte for byte as before.
            byte[] buffer = Encoding.UTF8.GetBytes(text);

            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Returns the code for one node under variableName; arrays and dictionaries return an
        /// empty string, so such values are left out of the generated code. The node's type string
        /// must resolve through Type.GetType.
        /// </summary>
        private string GenerateCode(GeoObjectNode node, string variableName)
        {
            StringBuilder codeBuilder = new StringBuilder();
            string nodeTypeName = node.Attributes["type"];
            string shortTypeName = GetShortTypeName(nodeTypeName);
            Type type = Type.GetType(nodeTypeName);

            if (type.IsArray)
            {
                // Arrays are not generated.
            }
            else if (type.GetInterface("IDictionary") != null)
            {
                // Dictionaries are not generated.
            }
            else if (type.GetInterface("IEnumerable") != null && type != typeof(string))
            {
                // A sequence property without a public setter can't be replaced, so its elements
                // are added to the existing instance through "owner.Property", e.g. "layer.Items".
                if (!IsSequenceSettable(node))
                    variableName = string.Format(CultureInfo.InvariantCulture, chainedPropertyNameFormat, variableName, node.Name);

                string codeForSequence = GenerateCodeForSequence(node, variableName);
                codeBuilder.Append(codeForSequence);
            }
            else
            {
                // GeoColor is matched before the primitive check because it is neither primitive
                // nor a sequence and needs its four-component constructor.
                if (type == typeof(GeoColor))
                {
                    string geoColorCode;
                    // A node directly under the parentless "root" node is declared under
                    // variableName; a deeper GeoColor gets a fresh local that is then assigned to
                    // variableName.Name.
                    if (node.Parent != null && node.Parent.Name == "root" && node.Parent.Parent == null)
                    {
                        geoColorCode = GenerateCodeForGeoColor(node, variableName);
                        codeBuilder.AppendLine(geoColorCode);
                    }
                    else
                    {
                        string geoColorVarName = GetVariableName(shortTypeName);
                        geoColorCode = GenerateCodeForGeoColor(node, geoColorVarName);
                        string assignCode = string.Format(CultureInfo.InvariantCulture, assignFormat, variableName, node.Name, geoColorVarName);
                        codeBuilder.AppendLine(geoColorCode);
                        codeBuilder.AppendLine(assignCode);
                    }
                }
                else if (type.IsPrimitive || type == typeof(string) || type.IsEnum)
                {
                    string assignCode;
                    // Simple values split the same way: directly under the parentless "root" node
                    // a declaration is emitted, elsewhere an assignment such as "style.Width =
                    // 2;".
                    if (node.Parent != null && node.Parent.Name == "root" && node.Parent.Parent == null)
                    {
                        string simpleCode = GenerateCodeForSimpleType(node);
                        assignCode = string.Format(CultureInfo.InvariantCulture, simpleTypeFormat, node.Name, variableName, simpleCode);
                        codeBuilder.AppendLine(assignCode);
                    }
                    else
                    {
                        string simpleCode = GenerateCodeForSimpleType(node);
                        assignCode = string.Format(CultureInfo.InvariantCulture, assignFormat, variableName, node.Name, simpleCode);
                        codeBuilder.AppendLine(assignCode);
                    }
                }
                else
                {
                    // Anything else is a composite object, built by GenerateCodeForObject with its
                    // own constructor call.
                    string codeForObject = GenerateCodeForObject(node, variableName);
                    codeBuilder.Append(codeForObject);
                }
            }

            return codeBuilder.ToString();
        }

        /// <summary>
        /// Only a settable sequence gets a new collection, e.g. "Collection&lt;Feature&gt; features
        /// = new Collection&lt;Feature&gt;();"; a non-settable one gets Add calls on the owner's
        /// existing property. Each element is generated under a fresh local, followed by its Add.
        /// </summary>
        private string GenerateCodeForSequence(GeoObjectNode node, string variableName)
        {
            StringBuilder codeBuilder = new StringBuilder();
            string nodeTypeName = node.Attributes["type"];
            string shortTypeName;

            shortTypeName = GetShortTypeNameForSequence(nodeTypeName);
            if (IsSequenceSettable(node))
            {
                string ctorCode = string.Format(CultureInfo.InvariantCulture, ctorFormat, shortTypeName, variableName);
                codeBuilder.AppendLine(ctorCode);
            }

            // An empty sequence, as saved with default values included, has no elements to add
            // and no first child to name them after.
            if (node.FirstChild == null)
            {
                return codeBuilder.ToString();
            }

            // All element names come from the first child's type, so elements are named e.g.
            // feature, feature1, feature2 even if later elements have other types.
            string fisrtChildNodeTypeName = node.FirstChild.Attributes["type"];
            string firstChildShortTypeName = GetShortTypeName(fisrtChildNodeTypeName);
            foreach (GeoObjectNode child in node.Children)
            {
                string elementVarName = GetVariableName(firstChildShortTypeName);
                string sequenceCode = GenerateCode(child, elementVarName);
                string addElementCode = string.Format(CultureInfo.InvariantCulture, addElementFormat, variableName, elementVarName);
                codeBuilder.Append(sequenceCode);
                codeBuilder.AppendLine(addElementCode);
            }

            return codeBuilder.ToString();
        }

        /// <summary>
        /// Only single-argument generic names give a result:
        /// "System.Collections.ObjectModel.Collection`1[[Ns.Feature, ...]]" splits at the backtick
        /// into "Collection" and the argument's short name "Feature", giving
        /// "Collection&lt;Feature&gt;". Any other shape, including a nested generic with a second
        /// backtick, returns an empty string.
        /// </summary>
        private static string GetShortTypeNameForSequence(string nodeTypeName)
        {
            Type type = Type.GetType(nodeTypeName);
            string typeName = string.Empty;

            string[] strs = nodeTypeName.Split('`');
            if (strs.Length == 2)
            {
                string genericName = GetShortTypeName(strs[0]);
                Type[] genericTypes = type.GetGenericArguments();
                if (genericTypes.Length == 1)
                {
                    string genericTypeName = GetShortTypeName(genericTypes[0].AssemblyQualifiedName);
                    typeName = string.Format(CultureInfo.InvariantCulture, genericSequenceTypeNameFormat, genericName, genericTypeName);
                }
            }

            return typeName;
        }

        /// <summary>
        /// Emits this object's constructor, then handles each child one of three ways: a nested
        /// value whose type equals the declared property type is flattened into chained assignments
        /// on this variable, a childless simple value becomes a direct assignment, and anything
        /// else is generated under its own local and, when the property has a public setter,
        /// assigned to it.
        /// </summary>
        private string GenerateCodeForObject(GeoObjectNode node, string variableName)
        {
            StringBuilder codeBuilder = new StringBuilder();
            string nodeTypeName = node.Attributes["type"];
            string shortTypeName = GetShortTypeName(nodeTypeName);

            string ctorCode = string.Format(CultureInfo.InvariantCulture, ctorFormat, shortTypeName, variableName);
            codeBuilder.AppendLine(ctorCode);

            foreach (GeoObjectNode child in node.Children)
            {
                Type childValueType = Type.GetType(child.Attributes["type"]);
                bool valueTypeIsSequence = childValueType.GetInterface("IEnumerable") != null && childValueType != typeof(string);

                // Flattening applies only when the runtime type equals the declared property type;
                // a subclass value, a sequence or a property not found on the parent type goes to
                // the last branch, so its real type gets its own constructor.
                if (child.Children.Count > 0 && IsPropertyValueOfDeclaringType(child) && !valueTypeIsSequence)
                {
                    IEnumerable<GeoObjectNode> leafNodes = CreateLeafNodes(child);
                    foreach (GeoObjectNode leafNode in leafNodes)
                    {
                        string chainedPropertyCode = GenerateCode(leafNode, variableName);
                        codeBuilder.Append(chainedPropertyCode);
                    }
                }
                else if (child.Children.Count == 0 && (childValueType.IsPrimitive || childValueType.IsEnum || childValueType == typeof(string)))
                {
                    string simpleCode = GenerateCode(child, variableName);
                    codeBuilder.Append(simpleCode);
                }
                else
                {
                    string childVarName = string.Empty;
                    if (valueTypeIsSequence)
                    {
                        // A settable sequence gets its own local named after the property;
                        // otherwise the parent's name is passed and chained to "parent.Name".
                        childVarName = IsSequenceSettable(child) ? GetVariableName(child.Name) : variableName;
                    }
                    else
                    {
                        // Non-sequence composites are named after their short type name, e.g. an
                        // AreaStyle child becomes areaStyle or areaStyle1.
                        childVarName = GetVariableName(GetShortTypeName(childValueType.AssemblyQualifiedName));
                    }
                    string childCode = GenerateCode(child, childVarName);
                    codeBuilder.Append(childCode);

                    // IsSequenceSettable only checks the parent type for a public setter, so it
                    // decides this for composite children too; without a setter the generated
                    // local is not assigned to this object.
                    if (IsSequenceSettable(child))
                    {
                        string assignCode = string.Format(CultureInfo.InvariantCulture, assignFormat, variableName, child.Name, childVarName);
                        codeBuilder.AppendLine(assignCode);
                    }
                }
            }

            return codeBuilder.ToString();
        }

        /// <summary>
        /// True when the parent's type has a public property of this node's name with a public
        /// setter; GetSetMethod() with no arguments ignores non-public setters. The node must have
        /// a parent.
        /// </summary>
        private static bool IsSequenceSettable(GeoObjectNode node)
        {
            bool isSequenceSettable = false;
            string parentNodeTypeName = node.Parent.Attributes["type"];
            Type parentValueType = Type.GetType(parentNodeTypeName);
            System.Reflection.PropertyInfo property = parentValueType.GetProperty(node.Name);
            if (property != null && property.GetSetMethod() != null)
            {
                isSequenceSettable = true;
            }

            return isSequenceSettable;
        }

        /// <summary>
        /// Yields node's nested values with their names prefixed by the path, e.g. child "Width" of
        /// "Pen" becomes "Pen.Width". The names are changed on the model's own nodes, as the
        /// sequence is enumerated. Recursion continues into composite children but stops at
        /// GeoColor values and sequences, which stay leaves so GenerateCode emits their constructor
        /// or Add calls.
        /// </summary>
        private IEnumerable<GeoObjectNode> CreateLeafNodes(GeoObjectNode node)
        {
            foreach (GeoObjectNode childNode in node.Children)
            {
                childNode.Name = string.Format(CultureInfo.InvariantCulture, chainedPropertyNameFormat, node.Name, childNode.Name);
                string typeName = childNode.Attributes["type"];
                string shortTypeName = GetShortTypeName(typeName);
                Type valueType = Type.GetType(typeName);
                if (childNode.Children.Count != 0 && shortTypeName != "GeoColor" && (valueType.GetInterface("IEnumerable") == null || valueType == typeof(string)))
                {
                    IEnumerable<GeoObjectNode> leafNodes = CreateLeafNodes(childNode);
                    foreach (GeoObjectNode leafNode in leafNodes)
                    {
                        yield return leafNode;
                    }
                }
                else
                {
                    yield return childNode;
                }
            }
        }

        /// <summary>
        /// Compares the exact runtime type with the declared property type, so a derived instance,
        /// a name not found on the parent type or a node with no parent gives false.
        /// </summary>
        private static bool IsPropertyValueOfDeclaringType(GeoObjectNode node)
        {
            bool isPropertyValueOfDeclaringType = false;
            if (node.Parent != null)
            {
                Type valueType = Type.GetType(node.Attributes["type"]);
                Type parentValueType = Type.GetType(node.Parent.Attributes["type"]);
                System.Reflection.PropertyInfo property = parentValueType.GetProperty(node.Name);
                if (property != null)
                {
                    isPropertyValueOfDeclaringType = property.PropertyType == valueType;
                }
            }

            return isPropertyValueOfDeclaringType;
        }

        /// <summary>
        /// Turns a leaf value into a C# expression: a string becomes a verbatim literal with quotes
        /// doubled, so say "hi" becomes @"say ""hi""", an enum becomes "Type.Member", and any other
        /// primitive is emitted as its stored text unchanged.
        /// </summary>
        private static string GenerateCodeForSimpleType(GeoObjectNode node)
        {
            string typeName = node.Attributes["type"];
            string shortTypeName = GetShortTypeName(typeName);
            Type type = Type.GetType(typeName);
            if (type == typeof(string))
            {
                return string.Format(CultureInfo.InvariantCulture, stringFormat, node.Value.Replace("\"", "\"\""));
            }
            else if (type.IsSubclassOf(typeof(Enum)))
            {
                return string.Format(CultureInfo.InvariantCulture, enumFormat, shortTypeName, node.Value);
            }
            else
            {
                return node.Value;
            }
        }

        /// <summary>
        /// Collects the four components by child name and ignores any other children; a missing
        /// component leaves an empty argument. With 255, 0, 128, 0 and name geoColor it emits
        /// "GeoColor geoColor = new GeoColor(255, 0, 128, 0);".
        /// </summary>
        private static string GenerateCodeForGeoColor(GeoObjectNode node, string variableName)
        {
            string A = string.Empty, R = string.Empty, G = string.Empty, B = string.Empty;
            foreach(GeoObjectNode child in node.Children)
            {
                switch (child.Name)
                {
                    case "AlphaComponent":
                        A = child.Value;
                        break;
                    case "RedComponent":
                        R = child.Value;
                        break;
                    case "GreenComponent":
                        G = child.Value;
                        break;
                    case "BlueComponent":
                        B = child.Value;
                        break;
                }
            }
            return string.Format(CultureInfo.InvariantCulture, geoColorFormat, variableName, A, R, G, B);
        }

        /// <summary>
        /// The first use of a base name returns it and records 0; later uses raise the counter and
        /// append it, so AreaStyle yields areaStyle, then areaStyle1, then areaStyle2.
        /// </summary>
        private string GetVariableName(string typeName)
        {
            string variableName = LowerFirstLetter(typeName);
            if (variableNames.ContainsKey(variableName))
            {
                int seed = variableNames[variableName] + 1;
                variableNames[variableName] = seed;
                variableName = variableName + seed;
            }
            else
            {
                variableNames.Add(variableName, 0);
            }

            return variableName;
        }

        /// <summary>
        /// Lowers only the first character, using the invariant culture so the result does not
        /// depend on the machine's locale.
        /// </summary>
        private static string LowerFirstLetter(string typeName)
        {
            char[] typeNameArray = typeName.ToCharArray();
            typeNameArray[0] = Char.ToLower(typeNameArray[0], CultureInfo.InvariantCulture);
            string returnName = new string(typeNameArray);
            return returnName;
        }

        private static string GetShortTypeName(string fullName)
        {
            string[] strs = fullName.Split(',');
            if (strs.Length == 5)
            {
                string typeName = strs[0];
                string[] typeNames = typeName.Split('.');
                if (typeNames.Length > 0)
                {
                    return typeNames[typeNames.Length - 1];
                }
                else
                {
                    return typeName;
                }
            }
            else
            {
                string[] typeNames = fullName.Split('.');
                if (typeNames.Length > 0)
                {
                    return typeNames[typeNames.Length - 1];
                }
                else
                {
                    return fullName;
                }
            }
        }
    }
}
