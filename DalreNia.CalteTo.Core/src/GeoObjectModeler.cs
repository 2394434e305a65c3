/*
 * Converts an object graph into a tree of GeoObjectNode values and rebuilds objects from such a
 * tree, using reflection. On the write side, CreateModel resets per-call state and hands the
 * object to CreateNodeForObject. That method adds a node tagged with a simplified type name and a
 * fresh GUID "hashCode", then sends the object to the simple-value, array, sequence or
 * member-by-member writer; members pass back into it through CreateMemberNode. Reference objects
 * seen before are recorded in hashCodeModelDictionary so repeats and cycles become marked stub
 * nodes instead of copies. On the read side, CreateObject walks the tree through
 * CreateObjectFromModel, resolves each node's "type" attribute and builds an instance; field
 * values pass through CreateMemberObject, and hashcodeValueDictionary lets duplicate-reference
 * nodes share one instance. The member settings, dictionaries and reference fields live on the
 * instance, so calls on the same modeler share and reset that state.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;
using DalreNia.CalteTo.Core;
using System.Collections.ObjectModel;
using System.Linq;

#pragma warning disable 1591

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A class that serializes and deserializes objects
    /// </summary>
    [Serializable]
    public class GeoObjectModeler
    {
        /// <summary>
        /// Raised just before and just after each field or property value is written under its
        /// owner's node during CreateModel; the Created arguments also carry the owner's node that
        /// the member was added under.
        /// </summary>
        public event EventHandler<CreatingMemberNodeGeoObjectModelerEventArgs> CreatingMemberNode;
        public event EventHandler<CreatedMemberNodeGeoObjectModelerEventArgs> CreatedMemberNode;
        /// <summary>
        /// Raised just before and just after each field value is rebuilt during CreateObject; the
        /// Created arguments carry the value that CreateMemberObjectCore returned, which is then
        /// assigned to the field.
        /// </summary>
        public event EventHandler<CreatingMemberObjectGeoObjectModelerEventArgs> CreatingMemberObject;
        public event EventHandler<CreatedMemberObjectGeoObjectModelerEventArgs> CreatedMemberObject;

        /// <summary>
        /// Attribute written on both ends of a cycle: "childNode" on the stub that points back, and
        /// "parentNode" on the ancestor whose hashCode the stub carries.
        /// </summary>
        private static readonly string circularReferenceAttributeName = "circularReference";

        /// <summary>
        /// referencedObject, hashCode and referenceTypeName hold the last instance whose node had a
        /// "referenceType" attribute and children; CreateNormalObject hands that instance back for
        /// a later childless node with the same hashCode and type and a "childNode" referenceType.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private object referencedObject;

        [Obfuscation(Exclude = true)]
        private string hashCode;

        [Obfuscation(Exclude = true)]
        private string referenceTypeName;

        /// <summary>
        /// Maps each class object (strings excluded) that has already been written to its first
        /// node and that node's GUID; the key is the object itself, so lookup uses its Equals and
        /// GetHashCode. It is cleared at the start of every CreateModelForObject.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Dictionary<object, GeoObjectNodeAndGuid> hashCodeModelDictionary = new Dictionary<object, GeoObjectNodeAndGuid>();

        /// <summary>
        /// Maps a node's hashCode joined with the full assembly-qualified type name to the instance
        /// built for it, so every node marked duplicateReference with that id resolves to one
        /// object. CreateObject clears it.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Dictionary<string, object> hashcodeValueDictionary = new Dictionary<string, object>();

        /// <summary>
        /// Empty signature used by GetInitObject to find a public parameterless constructor; the
        /// array below is the matching empty argument list.
        /// </summary>
        private static Type[] parameterToGetConstructor = new Type[] { };

        private static Object[] parameterToInvokeConstructor = new Object[] { };

        /// <summary>
        /// One default-constructed instance per owner type, used as the baseline when default
        /// values are excluded; it is never cleared, so it persists across CreateModel calls on
        /// this instance.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private Dictionary<Type, object> objectsInInitialState = new Dictionary<Type, object>();

        /// <summary>
        /// DeclaredOnly makes each type report only the members it declares itself, which
        /// GetPrivateFieldsByType relies on when it walks the base chain type by type. CreateModel
        /// replaces this value with the caller's flags.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private BindingFlags bindingFlags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        [Obfuscation(Exclude = true)]
        private GeoObjectModelerMemberTypes memberTypes;

        [Obfuscation(Exclude = true)]
        private GeoObjectModelerDefaultValueMode defaultValueMode;

        private static Type onDeserializingAttributeType = typeof(OnGeodeserializingAttribute);
        private static Type onDeserializedAttributeType = typeof(OnGeodeserializedAttribute);
        private static Type onSerializingAttributeType = typeof(OnGeoserializingAttribute);
        private static Type onSerializedAttributeType = typeof(OnGeoserializedAttribute);

        /// <summary>
        /// Static and shared by every modeler: maps a type and attribute pair to the marked methods
        /// found on that type. Entries are added lazily by GetMethodsMarkedAs.
        /// </summary>
        private static Dictionary<string, Collection<MethodInfo>> attributedMethodInfosCache = new Dictionary<string, Collection<MethodInfo>>();

        /// <overloads>
        /// <summary>
        /// Creates a model for the spectified object
        /// </summary>
        /// </overloads>
        /// <param name="objectToModel"></param>
        /// <param name="memberTypes"></param>
        /// <param name="bindingFlags"></param>
        /// <param name="defaultValueMode"></param>
        /// <returns>the model for the specified object</returns>
        public GeoObjectModel CreateModel(object objectToModel, GeoObjectModelerMemberTypes memberTypes, BindingFlags bindingFlags, GeoObjectModelerDefaultValueMode defaultValueMode)
        {
            // Stored on the instance rather than passed along because the recursive writers read
            // memberTypes, bindingFlags and defaultValueMode directly; a second CreateModel call
            // replaces them.
            this.memberTypes = memberTypes;
            this.bindingFlags = bindingFlags;
            this.defaultValueMode = defaultValueMode;

            // CreateModelForObject returns a synthetic "root" wrapper whose only child is the real
            // top node; that child is detached so the model's root has no parent.
            GeoObjectNode rootNode = CreateModelForObject(objectToModel).FirstChild;
            rootNode.Parent = null;
            GeoObjectModel model = new GeoObjectModel("GeoObjectModel", rootNode);

            return model;
        }

        /// <summary>
        /// Creates an object from the specified GeoObjectModel
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public object CreateObject(GeoObjectModel model)
        {
            // Clearing prevents instances built by an earlier CreateObject call from being reused.
            // Passing a null fallback type means a root node without a "type" attribute yields
            // null.
            hashcodeValueDictionary.Clear();
            return CreateObjectFromModel(model.RootNode, null);
        }

        protected Collection<MemberInfo> GetMembers(Type type, GeoObjectModelerMemberTypes memberTypes)
        {
            return GetMembersCore(type, memberTypes);
        }

        protected virtual Collection<MemberInfo> GetMembersCore(Type type, GeoObjectModelerMemberTypes memberTypes)
        {
            // Flag tests: both flags give all members found with bindingFlags; Fields alone gives
            // the serializable fields of the whole base chain; Properties alone gives the public
            // properties accepted by IsSettable; neither flag returns null.
            bool hasFields = (memberTypes & GeoObjectModelerMemberTypes.Fields) == GeoObjectModelerMemberTypes.Fields;
            bool hasProperties = (memberTypes & GeoObjectModelerMemberTypes.Properties) == GeoObjectModelerMemberTypes.Properties;

            if (hasFields && hasProperties)
            {
                return GetAllMembers(type);
            }
            else if (hasFields && !hasProperties)
            {
                return GetPrivateFieldsByType(type);
            }
            else if (hasProperties && !hasFields)
            {
                return GetPublicPropertiesByType(type);
            }
            else
            {
                return null;
            }
        }

        protected virtual void OnCreatingMemberNode(CreatingMemberNodeGeoObjectModelerEventArgs e)
        {
            // Copying the delegate to a local means a handler removed after the null test cannot
            // leave a null delegate to be invoked.
            EventHandler<CreatingMemberNodeGeoObjectModelerEventArgs> handler = CreatingMemberNode;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnCreatingMemberObject(CreatingMemberObjectGeoObjectModelerEventArgs e)
        {
            EventHandler<CreatingMemberObjectGeoObjectModelerEventArgs> handler = CreatingMemberObject;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnCreatedMemberNode(CreatedMemberNodeGeoObjectModelerEventArgs e)
        {
            EventHandler<CreatedMemberNodeGeoObjectModelerEventArgs> handler = CreatedMemberNode;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnCreatedMemberObject(CreatedMemberObjectGeoObjectModelerEventArgs e)
        {
            EventHandler<CreatedMemberObjectGeoObjectModelerEventArgs> handler = CreatedMemberObject;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// The Core step runs between the two events, so an override of CreateMemberNodeCore
        /// changes what is written while both events still fire. Both events receive the raw member
        /// value and declared type.
        /// </summary>
        protected void CreateMemberNode(string memberName, object memberValue, Type memberType, object memberOwner, GeoObjectNode baseMemberNode)
        {
            OnCreatingMemberNode(new CreatingMemberNodeGeoObjectModelerEventArgs(memberName, memberValue, memberType, memberOwner));
            CreateMemberNodeCore(memberName, memberValue, memberType, memberOwner, baseMemberNode);
            OnCreatedMemberNode(new CreatedMemberNodeGeoObjectModelerEventArgs(memberName, memberValue, memberType, memberOwner, baseMemberNode));
        }

        protected virtual void CreateMemberNodeCore(string memberName, object memberValue, Type memberType, object memberOwner, GeoObjectNode baseMemberNode)
        {
            // The declared member type is passed as parentType, so SetInheritAttribute can flag a
            // value whose runtime type name differs from it.
            CreateNodeForObject(memberValue, baseMemberNode, memberName, memberType);
        }

        protected object CreateMemberObject(string memberName, Type memberType, object memberOwner, GeoObjectNode memberNode)
        {
            OnCreatingMemberObject(new CreatingMemberObjectGeoObjectModelerEventArgs(memberName, memberType, memberOwner, memberNode));
            object result = CreateMemberObjectCore(memberName, memberType, memberOwner, memberNode);
            OnCreatedMemberObject(new CreatedMemberObjectGeoObjectModelerEventArgs(memberName, result, memberType, memberOwner));
            return result;
        }

        protected virtual object CreateMemberObjectCore(string memberName, Type memberType, object memberOwner, GeoObjectNode memberNode)
        {
            // The declared type's name is only a fallback; CreateObjectFromModel uses the node's
            // own "type" attribute when it has one.
            object value = CreateObjectFromModel(memberNode, memberType.AssemblyQualifiedName);
            return value;
        }

        private GeoObjectNode CreateModelForObject(object modelSource)
        {
            // Per-call reset; modelSource must be non-null because its runtime type is read at
            // once. Enums pass the Serializable test even without the flag.
            hashCodeModelDictionary.Clear();
            referencedObject = null;
            Type type = modelSource.GetType();
            if ((type.Attributes & TypeAttributes.Serializable) != TypeAttributes.Serializable && !type.IsEnum)
            {
                throw new Exception(type.FullName + " is not marked as serializable");
            }

            GeoObjectNode root = new GeoObjectNode("root");
            // A null parentType means the top node is never marked "inherit".
            CreateNodeForObject(modelSource, root, type.Name, null);
            // The top node's "type" is overwritten with the full assembly-qualified name, unlike
            // the simplified names written on every other node.
            root.FirstChild.SetAttribute("type", type.AssemblyQualifiedName);
            if (!root.FirstChild.Attributes.ContainsKey("hashCode"))
            {
                root.FirstChild.SetAttribute("hashCode", Guid.NewGuid().ToString());
            }
            return root;
        }

        private Collection<MemberInfo> GetAllMembers(Type type)
        {
            Collection<MemberInfo> allMembers = new Collection<MemberInfo>();

            // Fields are listed before properties, and with DeclaredOnly only members declared on
            // this exact type are included.
            FieldInfo[] fields = type.GetFields(bindingFlags);
            PropertyInfo[] properties = type.GetProperties(bindingFlags);

            foreach (FieldInfo field in fields)
            {
                allMembers.Add(field);
            }

            foreach (PropertyInfo property in properties)
            {
                allMembers.Add(property);
            }

            return allMembers;
        }

        private void CreateNodeForObject(object serializationObject, GeoObjectNode baseObjectModel, string nodeName, Type parentType)
        {
            // Nulls and delegates produce no node at all, so such a member is simply absent from
            // the model; CreateNodeForArrayType writes its own placeholder for them instead.
            if (serializationObject == null || GeoObjectModeler.IsSpecialTypes(serializationObject.GetType()))
                return;

            Type serializationObjectType = serializationObject.GetType();
            bool propTypeNotSerializable = (serializationObjectType.Attributes & TypeAttributes.Serializable) != TypeAttributes.Serializable && !serializationObjectType.IsEnum;
            if (propTypeNotSerializable)
            {
                throw new Exception(serializationObjectType.FullName + " is not marked as serializable");
            }

            // The node is attached before the reference checks so that the circular and duplicate
            // branches below can replace or annotate it.
            GeoObjectNode objModel = CreateNewNode(nodeName);
            baseObjectModel.Children.Add(objModel);
            objModel.Parent = baseObjectModel;

            SetInheritAttribute(objModel, serializationObjectType, parentType);

            SetTypeAttribute(objModel, serializationObjectType);

            // The first item written into a non-generic sequence records its type as the sequence
            // node's "ItemType"; CreateIEnumerableObject later matches that name to pick an Add
            // overload.
            if (baseObjectModel.IsNonGenericSequence && string.IsNullOrEmpty(baseObjectModel.GetAttribute("ItemType")))
            {
                SetItemTypeAttribute(baseObjectModel, serializationObjectType);
            }

            // Every node starts with its own GUID; the duplicate branch below overwrites it with
            // the id of the first occurrence.
            string currentHashCode = Guid.NewGuid().ToString();
            objModel.SetAttribute("hashCode", currentHashCode);

            bool needsSetRoot = false;
            bool foundDuplicateReference = false;

            // Skipped when the parent has no "type" attribute, as with the synthetic root. When
            // the object is one of its own ancestors, a stub built by HandleCircularReferencing
            // replaces the new node and objModel then points to the stub.
            if ((object)baseObjectModel.GetAttribute("type") != null && IsCircularReferenced(serializationObject, baseObjectModel))
            {
                needsSetRoot = true;
                HandleCircularReferencing(serializationObject, baseObjectModel, nodeName);
                baseObjectModel.Children.Remove(objModel);
                objModel = baseObjectModel.LastChild;
            }

            // Only class objects other than strings are ever entered in hashCodeModelDictionary,
            // and IsCircularReferenced needs such an entry. So a circular hit always reaches this
            // branch as well, and the stub is marked duplicateReference before the method returns.
            // A repeat node keeps its type attributes but gets no content.
            if (serializationObjectType.IsClass && serializationObjectType != typeof(string) && hashCodeModelDictionary.ContainsKey(serializationObject))
            {
                foundDuplicateReference = true;
                objModel.SetAttribute("duplicateReference", "true");
                GeoObjectNodeAndGuid nodeAndGuid = hashCodeModelDictionary[serializationObject];
                objModel.SetAttribute("hashCode", nodeAndGuid.Id);
                // The first occurrence is marked too, so the reader knows to register the instance
                // it builds for sharing.
                if (string.IsNullOrEmpty(nodeAndGuid.Node.GetAttribute("duplicateReference")))
                {
                    nodeAndGuid.Node.SetAttribute("duplicateReference", "true");
                }
            }

            if (foundDuplicateReference)
                return;

            if (serializationObjectType.IsClass && serializationObjectType != typeof(string))
            {
                // The first sighting registers its node and GUID, so a later occurrence of the
                // same object, anywhere in the tree, is written as a duplicate.
                hashCodeModelDictionary.Add(serializationObject, new GeoObjectNodeAndGuid(objModel, currentHashCode));
            }

            if (needsSetRoot)
                return;

            // Marked "serializing" methods run before the object's contents are read and
            // "serialized" methods run after; GetMethodsMarkedAs yields base-type methods before
            // derived ones.
            IEnumerable<MethodInfo> onSerializingMethods = GetMethodsMarkedAs(serializationObjectType, GeoObjectModeler.onSerializingAttributeType);
            IEnumerable<MethodInfo> onSerializedMethods = GetMethodsMarkedAs(serializationObjectType, GeoObjectModeler.onSerializedAttributeType);

            foreach (MethodInfo onDeserializingMethod in onSerializingMethods)
            {
                onDeserializingMethod.Invoke(serializationObject, null);
            }

            // The order of the tests matters: byte[] and string are simple types and so are
            // handled before the array and IEnumerable branches that would otherwise catch them.
            if (IsSimpleType(serializationObjectType))
            {
                CreateNodeForSimpleType(serializationObject, objModel);
            }
            else if (serializationObjectType.IsArray)
            {
                CreateNodeForArrayType((Array)serializationObject, objModel);
            }
            else
            {
                IEnumerable sequence = serializationObject as IEnumerable;
                if (sequence != null)
                {
                    CreateNodeForIEnumerableType(sequence, objModel);
                }
                else
                {
                    CreateNodeForNormalType(serializationObject, objModel);
                }
            }

            foreach (MethodInfo onDeserializedMethod in onSerializedMethods)
            {
                onDeserializedMethod.Invoke(serializationObject, null);
            }
        }

        /// <summary>
        /// Only delegate classes count as special; value types and other classes never do.
        /// </summary>
        private static bool IsSpecialTypes(Type type)
        {
            bool isSpecialType = false;
            if (type.IsClass)
            {
                if (type.IsSubclassOf(typeof(System.Delegate)))
                {
                    isSpecialType = true;
                }
            }
            return isSpecialType;
        }

        /// <summary>
        /// An iterator, so nothing runs until the result is enumerated. It recurses to the base
        /// type first, then returns this type's marked methods from the cache or by scanning.
        /// </summary>
        private IEnumerable<MethodInfo> GetMethodsMarkedAs(Type type, Type attributeType)
        {
            if (type.BaseType != null)
            {
                IEnumerable<MethodInfo> methodsOfBaseType = GetMethodsMarkedAs(type.BaseType, attributeType);
                foreach (MethodInfo mi in methodsOfBaseType)
                {
                    yield return mi;
                }
            }

            // The key is the decimal text of the two hash codes joined together; for example,
            // codes 123 and 45 give "12345".
            string typeKey = type.GetHashCode().ToString() + attributeType.GetHashCode().ToString();

            if (GeoObjectModeler.attributedMethodInfosCache.ContainsKey(typeKey))
            {
                foreach (MethodInfo mi in GeoObjectModeler.attributedMethodInfosCache[typeKey])
                {
                    yield return mi;
                }
                yield break;
            }
            else
            {
                // An empty entry is stored before the scan, and the loop below adds each marked
                // method to it as that method is yielded.
                GeoObjectModeler.attributedMethodInfosCache.Add(typeKey, new Collection<MethodInfo>());
            }

            foreach (MethodInfo mi in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                // Passing false means only attributes applied directly to the method are counted.
                if (mi.GetCustomAttributes(attributeType, false).Length > 0)
                {
                    yield return mi;
                    GeoObjectModeler.attributedMethodInfosCache[typeKey].Add(mi);
                }
            }

            yield break;
        }

        /// <summary>
        /// Names containing '&lt;' are rewritten so that "&lt;Name&gt;k" becomes
        /// "ProproertyLeftNameProproertyRightk", and the node is flagged isProperty.
        /// ReplaceInvalidCharacters applies the same rewrite on read so field names still match
        /// node names.
        /// </summary>
        private static GeoObjectNode CreateNewNode(string name)
        {
            GeoObjectNode objectModel = null;
            if (name.Contains("<"))
            {
                name = name.Replace("<", "ProproertyLeft");
                name = name.Replace(">", "ProproertyRight");
                objectModel = new GeoObjectNode(name);
                objectModel.SetAttribute("isProperty", "true");
            }
            else
            {
                objectModel = new GeoObjectNode(name);
            }
            return objectModel;
        }

        /// <summary>
        /// Writes inherit="true" when the runtime type's short name differs, ignoring case, from
        /// the declared one. For KeyValuePair`2 the generic argument names are compared instead: a
        /// KeyValuePair&lt;string,Shape&gt; item under a Dictionary&lt;string,Shape&gt; has
        /// arguments String and Shape on both sides, so it is not marked.
        /// </summary>
        private static void SetInheritAttribute(GeoObjectNode objectModel, Type type, Type parentType)
        {
            if (parentType != null)
            {
                if (!type.Name.Equals(parentType.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (type.Name.Contains("KeyValuePair`2"))
                    {
                        Type[] genericArguments = type.GetGenericArguments();
                        Type[] parentGenericArguments = parentType.GetGenericArguments();

                        for (int i = 0; i < genericArguments.Length; i++)
                        {
                            if (genericArguments[i].Name != parentGenericArguments[i].Name)
                            {
                                objectModel.SetAttribute("inherit", "true");
                                break;
                            }
                        }
                    }
                    else
                    {
                        objectModel.SetAttribute("inherit", "true");
                    }
                }
            }
        }

        private static void SetTypeAttribute(GeoObjectNode objectModel, Type objType)
        {
            // The simplified name is what Type.GetType receives on read and what
            // IsCircularReferenced compares against.
            string simpleTypeName = SimplifyAssemblyQualifiedName(objType.AssemblyQualifiedName);
            objectModel.SetAttribute("type", simpleTypeName);
        }

        private static string SimplifyAssemblyQualifiedName(string name)
        {
            // Removes the 77 characters starting at each ", mscorlib," occurrence, inner generic
            // arguments included, until none remain.
            while (name.Contains(", mscorlib,"))
            {
                name = name.Replace(name.Substring(name.IndexOf(", mscorlib,"), 77), "");
            }
            // Every occurrence of "Dictionary" anywhere in the name, namespaces and generic
            // arguments included, is replaced by "KeyValuePair".
            if (name.Contains("Dictionary"))
            {
                name = name.Replace("Dictionary", "KeyValuePair");
            }

            return name;
        }

        private static void SetItemTypeAttribute(GeoObjectNode objectModel, Type objType)
        {
            string simpleTypeName = SimplifyAssemblyQualifiedName(objType.AssemblyQualifiedName);
            objectModel.SetAttribute("ItemType", simpleTypeName);
        }

        /// <summary>
        /// Walks upward from the parent node while nodes carry a "type" attribute. It reports a
        /// cycle only when a node has the same simplified type and a hashCode equal to the GUID
        /// recorded for this object, meaning the object is its own ancestor.
        /// </summary>
        private bool IsCircularReferenced(object obj, GeoObjectNode objectModel)
        {
            bool isCircular = false;
            if (hashCodeModelDictionary.ContainsKey(obj))
            {
                while (objectModel != null && !string.IsNullOrEmpty(objectModel.GetAttribute("type")))
                {
                    string objType = obj.GetType().AssemblyQualifiedName;
                    objType = SimplifyAssemblyQualifiedName(objType);
                    if (objType == objectModel.GetAttribute("type") && hashCodeModelDictionary[obj].Id == objectModel.GetAttribute("hashCode"))
                    {
                        isCircular = true;
                        break;
                    }
                    else
                    {
                        objectModel = objectModel.Parent;
                    }
                }
            }
            return isCircular;
        }

        private void HandleCircularReferencing(object obj, GeoObjectNode objectModel, string fieldName)
        {
            // The stub carries no content, only the type, the "childNode" marker and the id of the
            // first node written for the object.
            GeoObjectNode fieldModel = new GeoObjectNode(fieldName)
            {
                Parent = objectModel
            };

            fieldModel.SetAttribute("type", SimplifyAssemblyQualifiedName(obj.GetType().AssemblyQualifiedName));

            fieldModel.SetAttribute(circularReferenceAttributeName, "childNode");
            fieldModel.SetAttribute("hashCode", hashCodeModelDictionary[obj].Id);
            objectModel.Children.Add(fieldModel);

            // The search starts at the grandparent, objectModel.Parent, and marks the nearest
            // ancestor with the same id as "parentNode".
            GeoObjectNode tmpParentModel = objectModel.Parent;
            while (tmpParentModel != null)
            {
                if (tmpParentModel.GetAttribute("hashCode") == fieldModel.GetAttribute("hashCode"))
                {
                    tmpParentModel.SetAttribute(circularReferenceAttributeName, "parentNode");
                    break;
                }
                else
                {
                    tmpParentModel = tmpParentModel.Parent;
                }
            }
        }

        private static bool IsSimpleType(Type type)
        {
            // byte[] counts as simple so it is stored as one Base64 text value rather than as
            // array items.
            bool result = type.IsPrimitive
                || type == typeof(string)
                || type.IsEnum
                || type == typeof(Guid)
                || type == typeof(Uri)
                || type == typeof(byte[]);

            return result;
        }

        private static void CreateNodeForSimpleType(object serializationObject, GeoObjectNode currentModel)
        {
            // Doubles and floats are written in scientific form with 20 digits after the point;
            // for example 1.5 becomes "1.50000000000000000000E+000".
            string value = string.Empty;
            Type serializationObjectType = serializationObject.GetType();
            if (serializationObjectType == typeof(double))
            {
                //To avoid precision loss, we have to do this conversion
                value = ((double)serializationObject).ToString("E20");
            }
            else if (serializationObjectType == typeof(float))
            {
                //To avoid precision loss, we have to do this conversion
                value = ((float)serializationObject).ToString("E20");
            }
            else if (serializationObject.GetType() == typeof(byte[]))
            {
                byte[] bytes = (byte[])serializationObject;
                value = Convert.ToBase64String(bytes);
            }
            else
            {
                // Enums become their names, which Enum.Parse reads back; NUL characters are
                // stripped from all other values, so a '\0' char is written as empty text.
                value = serializationObject.ToString().Replace("\0", "");
            }

            currentModel.Value = value;
        }

        private void CreateNodeForArrayType(Array array, GeoObjectNode objectModel)
        {
            // Iterates every element in row-major order: for a [2,3] array the order is
            // (0,0),(0,1),(0,2),(1,0) and so on, which is the order SetValue refills on read.
            foreach (object obj in array)
            {
                if (obj == null || GeoObjectModeler.IsSpecialTypes(obj.GetType()))
                {
                    // CreateNodeForObject leaves out a null or delegate item, so it keeps its
                    // place as an empty node marked isNull, which CreateArray reads back as null.
                    GeoObjectNode nullModel = new GeoObjectNode("ArrayItem") { Parent = objectModel };
                    nullModel.SetAttribute("isNull", "true");
                    objectModel.Children.Add(nullModel);
                }
                else
                {
                    // Items are written under the array node with the element type as declared
                    // type, so a subclass item is marked "inherit".
                    CreateNodeForObject(obj, objectModel, "ArrayItem", array.GetType().GetElementType());
                }
            }

            // The dimension lengths are joined with commas, so int[2,3] gives "2,3". This text is
            // written as the last child, named "ArrayIndices", which CreateArray looks for as
            // LastChild.
            String arrayIndices = array.GetLength(0).ToString();

            for (int i = 1; i < array.Rank; ++i)
                arrayIndices += ',' + array.GetLength(i).ToString();

            CreateNodeForObject(arrayIndices, objectModel, "ArrayIndices", null);
        }

        private void CreateNodeForIEnumerableType(IEnumerable sequence, GeoObjectNode objectModel)
        {
            Type sequenceType = sequence.GetType();
            // The flag is set before any item is written, so the first item can record ItemType on
            // this node.
            if (!sequenceType.IsGenericType)
            {
                objectModel.IsNonGenericSequence = true;
            }

            // GeoCollection items are paired by position with the list from GetKeys and written as
            // KeyValuePair<string,T> nodes named "Element". The pair type is passed as the
            // declared type, so the names match and no "inherit" mark is written.
            if (sequenceType.IsGenericType && sequenceType.GetGenericTypeDefinition() == typeof(GeoCollection<>))
            {
                Type kvpType = typeof(KeyValuePair<,>).MakeGenericType(new Type[] { typeof(string), sequenceType.GetGenericArguments()[0] });

                MethodInfo getKeysMethod = sequenceType.GetMethod("GetKeys");

                Collection<string> keys = (Collection<string>)getKeysMethod.Invoke(sequence, new object[] { });

                int index = 0;
                foreach (object element in sequence)
                {
                    object value = element;
                    CreateNodeForObject(Activator.CreateInstance(kvpType, new object[] { keys[index], value }), objectModel, "Element", kvpType);
                    index++;
                }
            }
            else
            {
                // Every other sequence writes each element as an "Element" node with the sequence
                // type as the declared type; since an element's name differs from the sequence's,
                // such nodes are usually marked inherit.
                foreach (object element in sequence)
                {
                    object value = element;
                    CreateNodeForObject(value, objectModel, "Element", sequenceType);
                }
            }
        }

        private void CreateNodeForNormalType(object serializationObject, GeoObjectNode currentModel)
        {
            // Each member is filtered first by IsSerializable and then by defaultValueMode; a mode
            // other than the two handled values writes no members at all.
            Collection<MemberInfo> members = GetMembers(serializationObject.GetType(), memberTypes);
            foreach (MemberInfo item in members)
            {
                FieldInfo field = item as FieldInfo;
                PropertyInfo property = item as PropertyInfo;
                bool isSerializable;
                bool isDefaultValue;

                if (field != null)
                {
                    isSerializable = IsSerializable(field);
                    if (isSerializable)
                    {
                        // When defaults are excluded, a member whose value matches the one on a
                        // default-constructed instance of the owner type is left out of the model.
                        if (defaultValueMode == GeoObjectModelerDefaultValueMode.ExcludeDefaultValues)
                        {
                            isDefaultValue = IsInitValue(field, serializationObject, serializationObject.GetType());
                            if (!isDefaultValue)
                            {
                                RaiseEventAndCreateNodeForField(serializationObject, currentModel, field);
                            }
                        }
                        else if (defaultValueMode == GeoObjectModelerDefaultValueMode.IncludeDefaultValues)
                        {
                            RaiseEventAndCreateNodeForField(serializationObject, currentModel, field);
                        }
                    }
                }
                else if (property != null)
                {
                    isSerializable = IsSerializable(property);
                    if (isSerializable)
                    {
                        if (defaultValueMode == GeoObjectModelerDefaultValueMode.ExcludeDefaultValues)
                        {
                            isDefaultValue = IsInitValue(property, serializationObject, serializationObject.GetType());
                            if (!isDefaultValue)
                            {
                                RaiseEventAndCreateNodeForProperty(serializationObject, currentModel, property);
                            }
                        }
                        else if (defaultValueMode == GeoObjectModelerDefaultValueMode.IncludeDefaultValues)
                        {
                            RaiseEventAndCreateNodeForProperty(serializationObject, currentModel, property);
                        }
                    }
                }
            }
        }

        private void RaiseEventAndCreateNodeForProperty(object serializationObject, GeoObjectNode currentModel, PropertyInfo property)
        {
            object value = null;

            // Any exception from the getter or from writing the subtree is swallowed, so the
            // property is skipped silently; nodes attached before the exception stay in the model.
            try
            {
                value = property.GetValue(serializationObject, null);
                CreateMemberNode(
                    property.Name,
                    value,
                    property.PropertyType,
                    serializationObject,
                    currentModel);
            }
            catch
            {
            }
        }

        private void RaiseEventAndCreateNodeForField(object serializationObject, GeoObjectNode currentModel, FieldInfo field)
        {
            // There is no try here, so an exception while reading or writing a field propagates
            // out of CreateModel.
            object value = field.GetValue(serializationObject);
            CreateMemberNode(
                field.Name,
                value,
                field.FieldType,
                serializationObject,
                currentModel);
        }

        private static bool IsSerializable(FieldInfo field)
        {
            // A field is excluded only when it carries the NotSerialized flag.
            bool result =
                (field.Attributes & FieldAttributes.NotSerialized)
                    != FieldAttributes.NotSerialized;
            return result;
        }

        private static bool IsSerializable(PropertyInfo property)
        {
            // The attributes of the property's declared type are checked, not those of the
            // property itself; the property passes when that type carries SerializableAttribute.
            object[] customAttributes = property.PropertyType.GetCustomAttributes(false);
            foreach (object obj in customAttributes)
            {
                if (obj is SerializableAttribute)
                {
                    return true;
                }
            }

            return false;
        }

        private Object CreateObjectFromModel(GeoObjectNode node, string typeName)
        {
            string nodeTypeName = node.GetAttribute("type");

            // The node's own type name wins; the caller's fallback name applies only when the node
            // has none, and an unresolvable name yields null.
            Type type = !string.IsNullOrEmpty(nodeTypeName) ? Type.GetType(nodeTypeName) : Type.GetType(typeName);

            if (type == null)
            {
                return null;
            }

            // The Serializable check applies only when the type came from the node; fallback types
            // are not checked.
            if (!string.IsNullOrEmpty(nodeTypeName) && (type.Attributes & TypeAttributes.Serializable) != TypeAttributes.Serializable && !type.IsEnum)
            {
                throw new Exception(type.FullName + " is not marked as serializable");
            }

            IEnumerable<MethodInfo> onDeserializingMethods = GetMethodsMarkedAs(type, onDeserializingAttributeType);
            IEnumerable<MethodInfo> onDeserializedMethods = GetMethodsMarkedAs(type, onDeserializedAttributeType);

            string key = null;
            // The lookup key uses the full assembly-qualified name of the resolved type, so it
            // works however the node's type name was shortened.
            string duplicatedRef = node.GetAttribute("duplicateReference");
            if (!string.IsNullOrEmpty(duplicatedRef))
            {
                key = node.GetAttribute("hashCode") + type.AssemblyQualifiedName;
                if (hashcodeValueDictionary.ContainsKey(key))
                {
                    return hashcodeValueDictionary[key];
                }
            }

            // Simple values are built directly, without hook methods and without entering the
            // duplicate table.
            if (IsSimpleType(type))
            {
                return CreateSimpleObject(node, type);
            }
            else
            {
                object result = null;

                if (type.IsArray)
                {
                    // Only the non-array branch below registers its result, so arrays are never
                    // entered in hashcodeValueDictionary.
                    result = CreateArray(node, type);
                }
                else
                {
                    if (type.IsSubclassOf(typeof(System.Delegate)))
                    {
                        return null;
                    }

                    // Without a public parameterless constructor, GetUninitializedObject makes an
                    // instance without running any constructor, so every field starts at zero or
                    // null.
                    ConstructorInfo constructor = type.GetConstructor(new System.Type[0]);
                    if (constructor != null)
                    {
                        result = constructor.Invoke(new object[] { });
                    }
                    else
                    {
                        result = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
                    }

                    // Registered before the children are filled, so a duplicate-reference node met
                    // deeper in this subtree, for example one closing a cycle, gets this same
                    // instance while it is still being filled.
                    if (!string.IsNullOrEmpty(duplicatedRef))
                    {
                        hashcodeValueDictionary.Add(key, result);
                    }

                    if (onDeserializingMethods != null)
                    {
                        foreach (MethodInfo onDeserializingMethod in onDeserializingMethods)
                        {
                            onDeserializingMethod.Invoke(result, null);
                        }
                    }

                    // Any type implementing IEnumerable is filled only through its Add method, and
                    // its fields are not restored from the model.
                    if (type.GetInterface("IEnumerable", true) != null)
                    {
                        CreateIEnumerableObject(result, node, type);
                    }
                    else
                    {
                        // CreateNormalObject may return a different instance in place of the one
                        // just built.
                        result = CreateNormalObject(node, result);
                    }
                }

                if (onDeserializedMethods != null)
                {
                    foreach (MethodInfo onDeserializedMethod in onDeserializedMethods)
                    {
                        onDeserializedMethod.Invoke(result, null);
                    }
                }
                return result;
            }
        }

        private static string ReplaceInvalidCharacters(string name)
        {
            // Applies the same rewrite as CreateNewNode so that field names compare equal to node
            // names.
            if (name.Contains("<"))
            {
                name = name.Replace("<", "ProproertyLeft");
                name = name.Replace(">", "ProproertyRight");
            }
            return name;
        }

        /// <summary>
        /// Create array by a given geoobjectmodelnode. Array length can be determined by the node information.
        /// Get the value and set the value.
        /// </summary>
        private object CreateArray(GeoObjectNode node, Type type)
        {
            System.Array result=null;
            string[] indices=null;
            int startParsingIndex=0;
            // A trailing "ArrayIndices" child gives the dimensions, and all children before it are
            // items: six items plus "2,3" give dimensions [2,3] and startParsingIndex 6. Without
            // that child, the array is one-dimensional and sized by the number of children.
            if (node.LastChild.Name.Equals("ArrayIndices"))
            {
                 indices = node.LastChild.Value.Split(',');
                 startParsingIndex = node.Children.Count - 1;
            }
            else
            {
                 indices = new string[] { node.Children.Count.ToString() };
                 startParsingIndex = node.Children.Count;
            }
            int[] indecies = new int[indices.Length];
            for (int i = 0; i < indices.Length; i++)
                indecies[i] = Convert.ToInt32(indices[i]);

            if (node.Children.Count > 0)
            {
                result = Array.CreateInstance(type.GetElementType(), indecies);

                List<int> indexes = new List<int>();
                foreach (int length in indecies)
                    indexes.Add(0);

                Collection<object> values = new Collection<object>();

                for (int i = 0; i < startParsingIndex; i++)
                {
                    // Placeholders marked isNull become null; other items are rebuilt with the
                    // element type as fallback.
                    values.Add(node.Children[i].GetAttribute("isNull") == "true" ? null : CreateObjectFromModel(node.Children[i], type.GetElementType().AssemblyQualifiedName));
                }

                int index = 0;
                // index is passed by reference so each recursion level continues from the next
                // unused value.
                SetValue(result, 1, indexes, values, ref index);
            }
            else
            {
                // With no children, an array of the declared rank is built with every dimension of
                // length zero.
                int arrayRank = type.GetArrayRank();

                int[] indices2 = new int[arrayRank];
                for (int i = 0; i < arrayRank; ++i)
                    indices2[i] = 0;

                result = Array.CreateInstance(type.GetElementType(), indices2);
            }

            return result;
        }

        private void SetValue(Array b, int rank, List<int> indecies, Collection<object> values, ref int index)
        {
            // Loops over dimension rank-1; the innermost dimension writes values[index] and
            // advances it. For [2,3], values 0 to 5 land at (0,0),(0,1),(0,2),(1,0),(1,1),(1,2).
            // The shared index list is changed in place.
            int rankLength = b.GetLength(rank - 1);
            for (int i = 0; i < rankLength; i++)
            {
                indecies[rank - 1] = i;

                if (rank == b.Rank)
                {
                    b.SetValue(values[index], indecies.ToArray());
                    ++index;
                }
                else
                {
                    SetValue(b, rank + 1, indecies, values, ref index);
                }
            }
        }

        private void CreateIEnumerableObject(object result, GeoObjectNode node, Type type)
        {
            // A node without children leaves the collection as its constructor made it.
            if (node.FirstChild == null)
                return;

            Type[] parameterTypes = type.GetGenericArguments();
            Type baseType = type.BaseType;

            // When the type itself has no generic arguments, the first generic base type supplies
            // them; for example, a class deriving from List<Shape> yields [Shape].
            while (parameterTypes.Length == 0 && baseType != null)
            {
                parameterTypes = baseType.GetGenericArguments();
                baseType = baseType.BaseType;
            }

            MethodInfo addMethod = null;
            if (parameterTypes.Length == 0 && !type.IsGenericType)
            {
                // For a non-generic collection, the Add overload is the one-parameter Add whose
                // simplified parameter type name equals the ItemType recorded by the writer.
                string itemType = node.GetAttribute("ItemType");

                MethodInfo[] methods = type.GetMethods();
                foreach (var m in methods)
                {
                    ParameterInfo[] parameters = m.GetParameters();
                    if (m.Name == "Add" && parameters.Length == 1)
                    {
                        ParameterInfo p = parameters[0];
                        string parameterType = GeoObjectModeler.SimplifyAssemblyQualifiedName(p.ParameterType.AssemblyQualifiedName);
                        if (itemType == parameterType)
                        {
                            addMethod = m;
                            parameterTypes = new Type[] { parameters[0].ParameterType };
                            break;
                        }
                    }
                }
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(GeoCollection<>))
            {
                // GeoCollection<T> is filled through Add(string, T), matching the key and value
                // pairs it was written as.
                parameterTypes = new Type[] { typeof(string), parameterTypes[0] };
                addMethod = type.GetMethod("Add", parameterTypes);
            }
            else if (parameterTypes.Length == 2 && type.IsSubclassOf(typeof(KeyedCollection<,>).MakeGenericType(parameterTypes)))
            {
                // A KeyedCollection subclass is filled through Add(TItem), its second generic
                // argument.
                parameterTypes = new Type[] { parameterTypes[1] };
                addMethod = type.GetMethod("Add", parameterTypes);
            }
            else
            {
                addMethod = type.GetMethod("Add", parameterTypes);
            }

            if (type.GetInterface("IDictionary", true) != null
                || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(GeoCollection<>)))
            {
                foreach (GeoObjectNode objectModel in node.Children)
                {
                    List<object> list = new List<object>();
                    for (int i = 0; i < objectModel.Children.Count; i++)
                    {
                        // Children are taken by position, so the key node must precede the value
                        // node; each is rebuilt using the matching parameter type as fallback.
                        object objectToAdd = CreateObjectFromModel(objectModel.Children[i], parameterTypes[i].AssemblyQualifiedName);
                        list.Add(objectToAdd);
                    }

                    // An entry is added only when every part was rebuilt as non-null, so pairs
                    // with a null key or value, or an unresolvable type, are dropped.
                    if (list.All(o => o != null))
                    {
                        addMethod.Invoke(result, list.ToArray());
                    }
                }
            }
            else
            {
                // When no Add overload was found, the children are ignored and the collection
                // stays empty.
                if (addMethod != null)
                {
                    foreach (GeoObjectNode objectModel in node.Children)
                    {
                        addMethod.Invoke(result, new object[] { 
                        CreateObjectFromModel(objectModel, parameterTypes[0].AssemblyQualifiedName)
                    });
                    }
                }
            }
        }

        private static object CreateSimpleObject(GeoObjectNode node, Type type)
        {
            // Null and empty Value both reach GetSimpleTypeResult as an empty string.
            if (!string.IsNullOrEmpty(node.Value))
            {
                return GetSimpleTypeResult(type, node.Value);
            }
            else
                return GetSimpleTypeResult(type, string.Empty);
        }

        private object CreateNormalObject(GeoObjectNode node, object result)
        {
            if (node.FirstChild == null)
            {
                // A childless node with a matching hashCode, a "childNode" referenceType and the
                // same type gets the stored instance instead of the one just built.
                if (!string.IsNullOrEmpty(node.GetAttribute("referenceType")))
                {
                    if (node.GetAttribute("hashCode") == hashCode && node.GetAttribute("referenceType") == "childNode" && node.GetAttribute("type") == referenceTypeName)
                    {
                        result = referencedObject;
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(node.GetAttribute("referenceType")))
                {
                    // A node with children and a referenceType records its instance as the one
                    // that a later childless node may resolve to.
                    referencedObject = result;
                    referenceTypeName = node.GetAttribute("type");
                    hashCode = node.GetAttribute("hashCode");
                }

                // Fields are always read from the base chain, whatever member types were used when
                // the model was written.
                Collection<MemberInfo> members = GetMembers(result.GetType(), GeoObjectModelerMemberTypes.Fields);

                List<string> nameList = new List<string>();
                foreach (var member in members)
                {
                    FieldInfo field = (FieldInfo)member;
                    string name = ReplaceInvalidCharacters(field.Name);
                    nameList.Add(name);
                }

                for (int i = 0; i < node.Children.Count; i++)
                {
                    // Nodes are matched to fields by rewritten name, and names not found are
                    // ignored. nameList and members share one order, so the same index serves
                    // both.
                    string canonicalizedName = node.Children[i].Name;
                    if (nameList.Contains(canonicalizedName))
                    {
                        int index = nameList.IndexOf(canonicalizedName);
                        FieldInfo field = members[index] as FieldInfo;

                        if (field != null)
                        {
                            object obj = CreateMemberObject(canonicalizedName, field.FieldType, result, node.Children[i]);

                            field.SetValue(result, obj);

                            // The prefix marks the name as used, so a repeated name maps to the
                            // next field with that name. For example, if base and derived classes
                            // both declare "count", the first "count" node fills the base field
                            // (listed first) and the second fills the derived one.
                            nameList[index] = nameList[index].Insert(0, "0XTraversed");
                        }
                    }
                }
            }
            return result;
        }

        private static object GetSimpleTypeResult(Type type, string value)
        {
            object result;
            // Parses the text through Convert according to the target type; the Base64 branch
            // reverses CreateNodeForSimpleType.
            if (type == typeof(bool))
            {
                result = Convert.ToBoolean(value);
            }
            else if (type == typeof(byte))
            {
                result = Convert.ToByte(value);
            }
            else if (type == typeof(char))
            {
                result = Convert.ToChar(value);
            }
            else if (type == typeof(double))
            {
                result = Convert.ToDouble(value);
            }
            else if (type == typeof(short))
            {
                result = Convert.ToInt16(value);
            }
            else if (type == typeof(int))
            {
                result = Convert.ToInt32(value);
            }
            else if (type == typeof(long))
            {
                result = Convert.ToInt64(value);
            }
            else if (type == typeof(sbyte))
            {
                result = Convert.ToSByte(value);
            }
            else if (type == typeof(float))
            {
                result = Convert.ToSingle(value);
            }
            else if (type == typeof(string))
            {
                result = Convert.ToString(value);
            }
            else if (type == typeof(UInt16))
            {
                result = Convert.ToUInt16(value);
            }
            else if (type == typeof(UInt32))
            {
                result = Convert.ToUInt32(value);
            }
            else if (type == typeof(UInt64))
            {
                result = Convert.ToUInt64(value);
            }
            else if (type == typeof(Guid))
            {
                result = new Guid(value);
            }
            else if (type == typeof(IntPtr))
            {
                result = new IntPtr(Convert.ToInt64(value));
            }
            else if (type == typeof(Uri))
            {
                result = new Uri(value);
            }
            else if (type == typeof(byte[]))
            {
                result = Convert.FromBase64String(value);
            }
            else
            {
                // Every other type is treated as an enum, so "Red" becomes the member of that
                // name; Enum.Parse also accepts comma-joined names for flag values.
                result = Enum.Parse(type, value);
            }
            return result;
        }

        private Collection<MemberInfo> GetPrivateFieldsByType(Type type)
        {
            Collection<MemberInfo> results = new Collection<MemberInfo>();

            List<Type> typesList = new List<Type>();
            // Each type is inserted at the front while walking up, so the most basic type's fields
            // come first. The walk stops after a type marked NonSerializableBaseTypeAttribute, so
            // that type is included but its bases are not.
            while (type != null)
            {
                typesList.Insert(0, type);
                bool is_ignorable = type.GetCustomAttributes(typeof(NonSerializableBaseTypeAttribute), false).Length > 0;
                if (is_ignorable)
                {
                    break;
                }

                type = type.BaseType;
            }

            foreach (Type t in typesList)
            {
                // Within each type, fields are sorted by name. For B deriving from A, where A
                // declares z and a and B declares m, the order is a, z, m. Fields marked
                // NotSerialized and fields of multicast delegate types are left out.
                SortedList<string, FieldInfo> fields = new SortedList<string, FieldInfo>();
                foreach (FieldInfo field in t.GetFields(bindingFlags))
                {
                    if (GeoObjectModeler.IsSerializable(field) && !field.FieldType.IsSubclassOf(typeof(MulticastDelegate)))
                    {
                        fields.Add(field.Name, field);
                    }
                }
                foreach (KeyValuePair<string, FieldInfo> pair in fields)
                {
                    results.Add(pair.Value);
                }
            }

            return results;
        }

        private static Collection<MemberInfo> GetPublicPropertiesByType(Type type)
        {
            Collection<MemberInfo> results = new Collection<MemberInfo>();

            // Properties are kept only when IsSettable accepts them.
            PropertyInfo[] properties = type.GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                if (propertyInfo != null && GeoObjectModeler.IsSettable(propertyInfo))
                {
                    results.Add(propertyInfo);
                }
            }

            return results;
        }

        private static bool IsSettable(PropertyInfo propertyInfo)
        {
            // Every property declared on GeoColor or ZoomLevelSet is accepted. Any other property
            // needs an IEnumerable type (string included) or a public setter.
            bool isGeoColorIndexer = propertyInfo.DeclaringType == typeof(GeoColor);
            bool isZoomLevelIndexer = propertyInfo.DeclaringType == typeof(ZoomLevelSet);
            bool isArray = propertyInfo.PropertyType.GetInterface("IEnumerable") != null;
            bool isSetter = propertyInfo.CanWrite && propertyInfo.GetSetMethod() != null;
            bool result = isGeoColorIndexer || isZoomLevelIndexer ? true : isArray || isSetter;
            return result;
        }

        private bool IsInitValue(FieldInfo fieldInfo, object ownerValue, Type ownerType)
        {
            bool result = false;
            //Get the Default EmptyObject by ConstructorInfo
            object initObject = GetInitObject(ownerType);

            if (initObject != null)
            {
                try
                {
                    object value1 = fieldInfo.GetValue(ownerValue);
                    object value2 = fieldInfo.GetValue(initObject);

                    Type objectType = null;
                    if (value1 != null)
                    {
                        objectType = value1.GetType();
                    }
                    else if (value2 != null)
                    {
                        objectType = value2.GetType();
                    }

                    // When both values are null no type can be read, and the field counts as
                    // default.
                    if (objectType != null)
                    {
                        result = AreSame(value1, value2, objectType, false, true);
                    }
                    else
                    {
                        result = true;
                    }
                }
                catch
                {
                    // Any exception during the comparison counts the field as default, so the
                    // field is left out of the model.
                    result = true;
                }
            }
            return result;
        }

        private bool IsInitValue(PropertyInfo propertyInfo, object ownerValue, Type ownerType)
        {
            bool result = false;

            // ZoomLevel.Scale always counts as default, so it is never written while defaults are
            // excluded.
            if (propertyInfo.Name == "Scale" && propertyInfo.DeclaringType == typeof(ZoomLevel))
            {
                return true;
            }

            //Get the Default EmptyObject by ConstructorInfo
            object initObject = GetInitObject(ownerType);

            if (initObject != null)
            {
                try
                {
                    object value1 = propertyInfo.GetValue(ownerValue, null);
                    object value2 = propertyInfo.GetValue(initObject, null);

                    // Properties are compared property by property only, while fields use
                    // field-by-field comparison.
                    result = AreSame(value1, value2, propertyInfo.PropertyType, true, false);
                }
                catch
                {
                    result = true;
                }
            }
            return result;
        }

        private object GetInitObject(Type ownerType)
        {
            object initObject = null;
            // Types without a public parameterless constructor are not cached, so the lookup is
            // repeated for each of their members. This is called outside the try blocks of
            // IsInitValue, so a throwing constructor ends CreateModel.
            if (objectsInInitialState.ContainsKey(ownerType))
            {
                initObject = objectsInInitialState[ownerType];
            }
            else
            {
                ConstructorInfo constructorInfo = ownerType.GetConstructor(parameterToGetConstructor);

                if (constructorInfo != null)
                {
                    initObject = constructorInfo.Invoke(parameterToInvokeConstructor);
                    objectsInInitialState.Add(ownerType, initObject);
                }
            }
            return initObject;
        }

        private bool AreSame(object obj1, object obj2, Type objType, bool checkProperties, bool checkFields)
        {
            // Same reference, or both null, counts as same; exactly one null counts as different.
            if (obj1 == obj2)
                return true;
            if (obj1 == null || obj2 == null)
                return false;

            if (obj1 is IEnumerable && obj2 is IEnumerable && !(obj1 is string) && !(obj2 is string))
            {
                // Strings are excluded so they compare by value below rather than character by
                // character.
                return AreIEnumerablesSame(obj1, obj2, checkProperties, checkFields);
            }
            else if (objType.IsPrimitive || objType.IsEnum)
            {
                // Just compare the string, since can't just call obj1 == obj2
                string obj1String = obj1.ToString();
                string obj2String = obj2.ToString();

                return obj1String == obj2String;
            }
            else if (objType == typeof(string))
            {
                return string.Equals(obj1 as string, obj2 as string);
            }
            else
            {
                // Values of different runtime types are never the same; a value with neither
                // comparison flag is treated as the same once the types match.
                if (obj1.GetType() != obj2.GetType())
                {
                    return false;
                }
                else if (checkProperties && checkFields)
                {
                    return PropertiesSame(obj1, obj2, objType)
                           && FieldsSame(obj1, obj2, objType);
                }
                else if (checkProperties)
                {
                    return PropertiesSame(obj1, obj2, objType);
                }
                else if (checkFields)
                {
                    return FieldsSame(obj1, obj2, objType);
                }
                else
                {
                    return true;
                }
            }
        }

        private bool FieldsSame(object obj1, object obj2, Type objType)
        {
            IEnumerable<FieldInfo> propertyInfos = FilterFields(objType);
            foreach (FieldInfo field in propertyInfos)
            {
                object fieldValue1 = field.GetValue(obj1);
                object fieldValue2 = field.GetValue(obj2);
                // A null first value falls back to the declared field type so the comparison can
                // still choose its branch.
                Type fieldObjType = fieldValue1 == null ? field.FieldType : fieldValue1.GetType();

                if (!AreSame(fieldValue1, fieldValue2, fieldObjType, false, true))
                {
                    return false;
                }
            }

            return true;
        }

        private bool PropertiesSame(object obj1, object obj2, Type objType)
        {
            IEnumerable<PropertyInfo> propertyInfos = FilterProperties(objType);
            foreach (PropertyInfo property in propertyInfos)
            {
                object propertyValue1 = property.GetValue(obj1, null);
                object propertyValue2 = property.GetValue(obj2, null);

                // The declared property type, not the runtime type, selects the comparison branch
                // here.
                if (!AreSame(propertyValue1, propertyValue2, property.PropertyType, true, false))
                {
                    return false;
                }
            }

            return true;
        }

        private IEnumerable<FieldInfo> FilterFields(Type objType)
        {
            Collection<FieldInfo> properties = new Collection<FieldInfo>();
            // Uses the same field list as the modeling walk, so the current bindingFlags decide
            // which fields are compared.
            foreach (var member in GetPrivateFieldsByType(objType))
            {
                properties.Add((FieldInfo)member);
            }

            List<FieldInfo> filteredProperties = new List<FieldInfo>(properties);

            bool isGeoBrush = objType.IsSubclassOf(typeof(GeoBrush)) || objType == typeof(GeoBrush);
            bool isPen = objType.IsSubclassOf(typeof(GeoPen)) || objType == typeof(GeoPen);
            bool isGeoFont = objType.IsSubclassOf(typeof(GeoFont)) || objType == typeof(GeoFont);

            // For brushes, pens, fonts and their subclasses, the "id" field is dropped, so two
            // such objects that differ only in id compare as the same.
            if (isGeoBrush || isPen || isGeoFont)
            {
                for (int i = filteredProperties.Count - 1; i >= 0; i--)
                {
                    FieldInfo property = filteredProperties[i];
                    if (property.Name == "id")
                    {
                        filteredProperties.RemoveAt(i);
                    }
                }
            }

            return filteredProperties;
        }

        private static IEnumerable<PropertyInfo> FilterProperties(Type objType)
        {
            PropertyInfo[] properties = objType.GetProperties();
            List<PropertyInfo> filteredProperties = new List<PropertyInfo>(properties);

            bool isGeoBrush = objType.IsSubclassOf(typeof(GeoBrush)) || objType == typeof(GeoBrush);
            bool isPen = objType.IsSubclassOf(typeof(GeoPen)) || objType == typeof(GeoPen);
            bool isGeoFont = objType.IsSubclassOf(typeof(GeoFont)) || objType == typeof(GeoFont);

            // Dropping "Id" for brushes, pens and fonts matches the "id" field removal in
            // FilterFields.
            if (isGeoBrush || isPen || isGeoFont)
            {
                for (int i = filteredProperties.Count - 1; i >= 0; i--)
                {
                    PropertyInfo property = filteredProperties[i];
                    if (property.Name == "Id")
                    {
                        filteredProperties.RemoveAt(i);
                    }
                }
            }

            return filteredProperties;
        }

        private bool AreIEnumerablesSame(object obj1, object obj2, bool checkProperties, bool checkFields)
        {
            bool result = true;

            IEnumerable list1 = (IEnumerable)obj1;
            IEnumerable list2 = (IEnumerable)obj2;

            IEnumerator enumerator1 = list1.GetEnumerator();
            IEnumerator enumerator2 = list2.GetEnumerator();

            // Walks both sequences in step; each pair is compared by reference first, then by
            // AreSame using the first item's runtime type.
            while (enumerator1.MoveNext())
            {
                if (enumerator2.MoveNext())
                {
                    object currentObj1 = enumerator1.Current;
                    object currentObj2 = enumerator2.Current;
                    if (currentObj1 != currentObj2 && !AreSame(currentObj1, currentObj2, currentObj1.GetType(), checkProperties, checkFields))
                    {
                        result = false;
                        break;
                    }
                }
                else
                {
                    // The second sequence running out first means the sequences differ.
                    result = false;
                    break;
                }
            }
            // After the first sequence ends, any item still left in the second also makes the
            // sequences differ; for example, [1,2] against [1,2,3] gives false.
            if (result && enumerator2.MoveNext())
            {
                result = false;
            }
            return result;
        }
    }
}
