// Stand-in for the Unity engine: Unity's serialization rules, used to fill objects from .asset/.prefab JSON and to copy them in Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// A serialized member is a public instance field, or a non-public one with [SerializeField],
    /// not static, const, readonly or [NonSerialized], of a type Unity serializes (primitive,
    /// enum, string, UnityEngine.Object, an engine value type or class, a [Serializable] class or
    /// struct of the game, or a one-dimensional array or List of those); plus any field or
    /// property marked [Newtonsoft.Json.JsonProperty] (the engine's own data members).
    /// Instantiate copies the fields, and a [JsonProperty] property through its backing field
    /// when it is an auto-property, else through get/set unless the class declaring it has its
    /// own Component.CopyFrom (which then copies that state; e.g. MeshFilter.mesh's getter
    /// must not run).
    /// </summary>
    internal static class Serialization
    {
        /// <summary>How deep Unity follows [Serializable] classes inside each other.</summary>
        private const int MaxDepth = 7;

        private static readonly Assembly sEngineAssembly = typeof(Object).Assembly;
        private static readonly Dictionary<Type, Member[]> sMembers = new Dictionary<Type, Member[]>();
        private static readonly Dictionary<string, Type> sTypes = new Dictionary<string, Type>();
        private static readonly UnityContractResolver sResolver = new UnityContractResolver();

        internal sealed class Member
        {
            internal MemberInfo info;
            internal Type type;
            internal string jsonName;
            /// <summary>Serialized by Unity's own rules (not only through [JsonProperty]).</summary>
            internal bool unityField;
            /// <summary>What Instantiate copies for this member: a field (the member or an auto-property's backing field), the property itself, or nothing.</summary>
            internal FieldInfo copyField;
            internal bool copyProperty;

            internal object GetValue(object iTarget)
            {
                FieldInfo lField = info as FieldInfo;
                return lField != null ? lField.GetValue(iTarget) : ((PropertyInfo)info).GetValue(iTarget);
            }

            internal void SetValue(object iTarget, object iValue)
            {
                FieldInfo lField = info as FieldInfo;
                if (lField != null)
                {
                    lField.SetValue(iTarget, iValue);
                }
                else
                {
                    ((PropertyInfo)info).SetValue(iTarget, iValue);
                }
            }
        }

        /// <summary>What the prefab being filled is, for "./Child/Path" references.</summary>
        internal sealed class AssetContext
        {
            internal readonly GameObject root;
            internal readonly string path;

            internal AssetContext(GameObject iRoot, string iPath)
            {
                root = iRoot;
                path = iPath;
            }
        }

        internal static Member[] GetMembers(Type iType)
        {
            Member[] lMembers;
            lock (sMembers)
            {
                if (sMembers.TryGetValue(iType, out lMembers))
                {
                    return lMembers;
                }
            }
            List<Member> lList = new List<Member>();
            HashSet<string> lNames = new HashSet<string>();
            const BindingFlags lFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type lType = iType; lType != null && lType != typeof(object) && lType != typeof(Object); lType = lType.BaseType)
            {
                foreach (FieldInfo lField in lType.GetFields(lFlags))
                {
                    JsonPropertyAttribute lJson = lField.GetCustomAttribute<JsonPropertyAttribute>();
                    bool lUnity = !lField.IsInitOnly && !lField.IsLiteral && !lField.IsDefined(typeof(NonSerializedAttribute), false)
                        && (lField.IsPublic || lField.IsDefined(typeof(SerializeField), true))
                        && IsSerializableType(lField.FieldType, true);
                    if (!lUnity && lJson == null)
                    {
                        continue;
                    }
                    string lName = lJson != null && lJson.PropertyName != null ? lJson.PropertyName : lField.Name;
                    if (lNames.Add(lName))
                    {
                        lList.Add(new Member { info = lField, type = lField.FieldType, jsonName = lName, unityField = lUnity, copyField = lField });
                    }
                }
                foreach (PropertyInfo lProperty in lType.GetProperties(lFlags))
                {
                    JsonPropertyAttribute lJson = lProperty.GetCustomAttribute<JsonPropertyAttribute>();
                    if (lJson == null || lProperty.GetIndexParameters().Length > 0 || lProperty.SetMethod == null)
                    {
                        continue;
                    }
                    string lName = lJson.PropertyName ?? lProperty.Name;
                    if (lNames.Add(lName))
                    {
                        FieldInfo lBacking = lType.GetField("<" + lProperty.Name + ">k__BackingField", lFlags);
                        bool lOwnCopy = lType.GetMethod("CopyFrom", lFlags, null, new[] { typeof(Component) }, null) != null;
                        lList.Add(new Member { info = lProperty, type = lProperty.PropertyType, jsonName = lName, copyField = lBacking, copyProperty = lBacking == null && !lOwnCopy && lProperty.GetMethod != null });
                    }
                }
            }
            lMembers = lList.ToArray();
            lock (sMembers)
            {
                sMembers[iType] = lMembers;
            }
            return lMembers;
        }

        internal static bool IsSerializableType(Type iType, bool iAllowCollection)
        {
            if (iType.IsPrimitive || iType.IsEnum || iType == typeof(string) || typeof(Object).IsAssignableFrom(iType))
            {
                return true;
            }
            if (iType.IsArray)
            {
                return iAllowCollection && iType.GetArrayRank() == 1 && IsSerializableType(iType.GetElementType(), false);
            }
            if (IsList(iType))
            {
                return iAllowCollection && IsSerializableType(iType.GetGenericArguments()[0], false);
            }
            // A field of an interface or abstract type is always skipped, because nothing here
            // checks for [SerializeReference]. Unity serializes such a field by reference when it
            // has that attribute.
            if (iType.IsInterface || iType.IsAbstract || iType.IsPointer || iType.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(iType))
            {
                return false;
            }
            if (iType.Assembly == sEngineAssembly)
            {
                return true;
            }
            if (iType.Namespace != null && (iType.Namespace == "System" || iType.Namespace.StartsWith("System.", StringComparison.Ordinal)))
            {
                return false;
            }
            return iType.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsList(Type iType)
        {
            return iType.IsGenericType && iType.GetGenericTypeDefinition() == typeof(List<>);
        }

        /// <summary>Copies iSource's serialized fields into iTarget (same type), deep, remapping objects found in iMap.</summary>
        internal static void CopyFields(object iSource, object iTarget, Dictionary<Object, Object> iMap, int iDepth)
        {
            foreach (Member lMember in GetMembers(iSource.GetType()))
            {
                if (lMember.copyField != null)
                {
                    lMember.copyField.SetValue(iTarget, CloneValue(lMember.copyField.GetValue(iSource), iMap, iDepth));
                }
                else if (lMember.copyProperty)
                {
                    lMember.SetValue(iTarget, CloneValue(lMember.GetValue(iSource), iMap, iDepth));
                }
            }
        }

        /// <summary>A deep copy of a serialized value; UnityEngine.Objects are kept, or replaced by their copy in iMap.</summary>
        internal static object CloneValue(object iValue, Dictionary<Object, Object> iMap, int iDepth)
        {
            if (iValue == null)
            {
                return null;
            }
            if (iValue is Object)
            {
                Object lCopy;
                return iMap != null && iMap.TryGetValue((Object)iValue, out lCopy) ? lCopy : iValue;
            }
            Type lType = iValue.GetType();
            if (lType.IsPrimitive || lType.IsEnum || iValue is string)
            {
                return iValue;
            }
            Array lArray = iValue as Array;
            if (lArray != null)
            {
                Array lCopy = Array.CreateInstance(lType.GetElementType(), lArray.Length);
                for (int i = 0; i < lArray.Length; i++)
                {
                    lCopy.SetValue(CloneValue(lArray.GetValue(i), iMap, iDepth), i);
                }
                return lCopy;
            }
            if (IsList(lType))
            {
                IList lList = (IList)iValue;
                IList lCopy = (IList)Activator.CreateInstance(lType, lList.Count);
                foreach (object lItem in lList)
                {
                    lCopy.Add(CloneValue(lItem, iMap, iDepth));
                }
                return lCopy;
            }
            if (iDepth >= MaxDepth)
            {
                return lType.IsValueType ? iValue : null;
            }
            if (lType.Assembly == sEngineAssembly)
            {
                if (lType.IsValueType)
                {
                    return iValue;
                }
                // An engine class (AnimationCurve, GUIStyle, ...): all of its state, deep.
                object lEngineCopy = RuntimeHelpers.GetUninitializedObject(lType);
                for (Type lLevel = lType; lLevel != null && lLevel != typeof(object); lLevel = lLevel.BaseType)
                {
                    foreach (FieldInfo lField in lLevel.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        lField.SetValue(lEngineCopy, CloneValue(lField.GetValue(iValue), iMap, iDepth + 1));
                    }
                }
                return lEngineCopy;
            }
            object lResult = lType.IsValueType ? iValue : CreateInstance(lType);
            CopyFields(iValue, lResult, iMap, iDepth + 1);
            return lResult;
        }

        /// <summary>
        /// Unity's serializer leaves no nulls in serialized fields except object references: a
        /// null string becomes "", a null array or List an empty one, a null [Serializable]
        /// class a new instance (and so on inside them).
        /// </summary>
        internal static void FillNulls(object iTarget, int iDepth)
        {
            if (iDepth >= MaxDepth)
            {
                return;
            }
            foreach (Member lMember in GetMembers(iTarget.GetType()))
            {
                if (!lMember.unityField)
                {
                    continue;
                }
                object lValue = lMember.GetValue(iTarget);
                object lFilled = FillValue(lValue, lMember.type, iDepth);
                if (!ReferenceEquals(lValue, lFilled) || lMember.type.IsValueType)
                {
                    lMember.SetValue(iTarget, lFilled);
                }
            }
        }

        private static object FillValue(object iValue, Type iType, int iDepth)
        {
            if (typeof(Object).IsAssignableFrom(iType) || iType.IsPrimitive || iType.IsEnum)
            {
                return iValue;
            }
            if (iType == typeof(string))
            {
                return iValue ?? string.Empty;
            }
            if (iType.IsArray)
            {
                Array lArray = (Array)iValue ?? Array.CreateInstance(iType.GetElementType(), 0);
                for (int i = 0; i < lArray.Length; i++)
                {
                    object lItem = lArray.GetValue(i);
                    object lFilled = FillValue(lItem, iType.GetElementType(), iDepth);
                    if (!ReferenceEquals(lItem, lFilled) || iType.GetElementType().IsValueType)
                    {
                        lArray.SetValue(lFilled, i);
                    }
                }
                return lArray;
            }
            if (IsList(iType))
            {
                IList lList = (IList)iValue ?? (IList)Activator.CreateInstance(iType);
                Type lItemType = iType.GetGenericArguments()[0];
                for (int i = 0; i < lList.Count; i++)
                {
                    object lItem = lList[i];
                    object lFilled = FillValue(lItem, lItemType, iDepth);
                    if (!ReferenceEquals(lItem, lFilled) || lItemType.IsValueType)
                    {
                        lList[i] = lFilled;
                    }
                }
                return lList;
            }
            if (iType.Assembly == sEngineAssembly)
            {
                return iValue ?? (iType.IsValueType ? Activator.CreateInstance(iType) : CreateInstance(iType));
            }
            object lResult = iValue ?? CreateInstance(iType);
            FillNulls(lResult, iDepth + 1);
            return lResult;
        }

        /// <summary>An instance made by the type's parameterless constructor, or a blank one when it has none.</summary>
        internal static object CreateInstance(Type iType)
        {
            if (iType.IsValueType || iType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(iType, true);
            }
            return RuntimeHelpers.GetUninitializedObject(iType);
        }

        /// <summary>A class by name ("SetData", or a full name), in the engine first, then in any loaded assembly.</summary>
        internal static Type FindType(string iName)
        {
            if (string.IsNullOrEmpty(iName))
            {
                return null;
            }
            Type lType;
            lock (sTypes)
            {
                if (sTypes.TryGetValue(iName, out lType))
                {
                    return lType;
                }
            }
            lType = SearchType(iName);
            if (lType == null)
            {
                try
                {
                    Assembly.Load("Assembly-CSharp");
                }
                catch (Exception)
                {
                    // The game's assembly is not there (engine-only use).
                }
                lType = SearchType(iName);
            }
            if (lType != null)
            {
                lock (sTypes)
                {
                    sTypes[iName] = lType;
                }
            }
            return lType;
        }

        private static Type SearchType(string iName)
        {
            List<Assembly> lAssemblies = new List<Assembly> { sEngineAssembly };
            foreach (Assembly lAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (lAssembly != sEngineAssembly && !lAssembly.IsDynamic)
                {
                    lAssemblies.Add(lAssembly);
                }
            }
            foreach (Assembly lAssembly in lAssemblies)
            {
                Type lType = lAssembly.GetType(iName, false);
                if (lType != null)
                {
                    return lType;
                }
            }
            foreach (Assembly lAssembly in lAssemblies)
            {
                Type[] lTypes;
                try
                {
                    lTypes = lAssembly.GetTypes();
                }
                catch (ReflectionTypeLoadException lException)
                {
                    lTypes = lException.Types;
                }
                foreach (Type lType in lTypes)
                {
                    if (lType != null && lType.Name == iName && !lType.IsNested)
                    {
                        return lType;
                    }
                }
            }
            return null;
        }

        /// <summary>A serializer filling objects by these rules; enums take names or numbers, objects take paths or inline JSON.</summary>
        internal static JsonSerializer CreateSerializer(AssetContext iContext)
        {
            JsonSerializerSettings lSettings = new JsonSerializerSettings
            {
                ContractResolver = sResolver,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            };
            lSettings.Converters.Add(new StringEnumConverter());
            lSettings.Converters.Add(new ObjectReferenceConverter(iContext));
            return JsonSerializer.Create(lSettings);
        }

        /// <summary>Fills iTarget's serialized members from a JSON object ("class" and unknown keys are ignored).</summary>
        internal static void Populate(JsonSerializer iSerializer, JObject iJson, object iTarget)
        {
            using (JsonReader lReader = iJson.CreateReader())
            {
                iSerializer.Populate(lReader, iTarget);
            }
            FillNulls(iTarget, 0);
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> lResult = new List<MemberInfo>();
                foreach (Member lMember in GetMembers(objectType))
                {
                    lResult.Add(lMember.info);
                }
                return lResult;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty lProperty = base.CreateProperty(member, memberSerialization);
                lProperty.Ignored = false;
                lProperty.Writable = true;
                // Only read into, never written out: not reading lets getters with side effects alone.
                lProperty.Readable = false;
                return lProperty;
            }
        }

        /// <summary>
        /// A UnityEngine.Object member takes a resource path ("Materials/Gui/Plane Gui Material"),
        /// a node of the same prefab ("./Child/Path", "." for its root; a GameObject, Transform
        /// or that node's component of the member's type), or an inline object (optionally with
        /// "class" and "name").
        /// </summary>
        private sealed class ObjectReferenceConverter : JsonConverter
        {
            private readonly AssetContext mContext;

            internal ObjectReferenceConverter(AssetContext iContext)
            {
                mContext = iContext;
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                AssetContext lContext = mContext;
                switch (reader.TokenType)
                {
                    case JsonToken.Null:
                        return null;
                    case JsonToken.String:
                        // A string names a resource path or a node of the prefab, where Unity's
                        // own asset files refer to objects by fileID and guid.
                        return Resolve((string)reader.Value, objectType, lContext);
                    case JsonToken.StartObject:
                        return Inline(JObject.Load(reader), objectType, serializer, lContext);
                    default:
                        throw new JsonSerializationException("A " + objectType.Name + " is a resource path, a \"./Child/Path\" or an object, not " + reader.TokenType + ".");
                }
            }

            private static Object Resolve(string iPath, Type iType, AssetContext iContext)
            {
                if (string.IsNullOrEmpty(iPath))
                {
                    return null;
                }
                if (iPath == "." || iPath.StartsWith("./", StringComparison.Ordinal))
                {
                    string lWhere = iContext == null ? "this asset" : iContext.path;
                    if (iContext == null || iContext.root == null)
                    {
                        Debug.LogError("\"" + iPath + "\" in " + lWhere + ": only a prefab's members can name its own nodes.");
                        return null;
                    }
                    Transform lNode = iContext.root.transform.Find(iPath.Length > 2 ? iPath.Substring(2) : string.Empty);
                    if (lNode == null)
                    {
                        Debug.LogError("\"" + iPath + "\" in " + lWhere + ": no such node.");
                        return null;
                    }
                    if (iType.IsAssignableFrom(typeof(GameObject)))
                    {
                        return lNode.gameObject;
                    }
                    if (typeof(Component).IsAssignableFrom(iType))
                    {
                        Component lComponent = lNode.GetComponent(iType);
                        if (lComponent == null)
                        {
                            Debug.LogError("\"" + iPath + "\" in " + lWhere + ": the node has no " + iType.Name + ".");
                        }
                        return lComponent;
                    }
                    Debug.LogError("\"" + iPath + "\" in " + lWhere + ": a node is no " + iType.Name + ".");
                    return null;
                }
                Object lObject = Resources.Load(iPath, iType);
                if (lObject == null)
                {
                    Debug.LogError("No " + iType.Name + " at resource path \"" + iPath + "\"" + (iContext == null ? "" : " (named in " + iContext.path + ")") + ".");
                }
                return lObject;
            }

            private static Object Inline(JObject iJson, Type iType, JsonSerializer iSerializer, AssetContext iContext)
            {
                Type lType = iType;
                string lClass = (string)iJson["class"];
                if (lClass != null)
                {
                    lType = FindType(lClass);
                    if (lType == null || !iType.IsAssignableFrom(lType))
                    {
                        throw new JsonSerializationException("Class \"" + lClass + "\" is not a " + iType.Name + ".");
                    }
                }
                if (typeof(GameObject).IsAssignableFrom(lType) || typeof(Component).IsAssignableFrom(lType) || lType.IsAbstract)
                {
                    throw new JsonSerializationException("A " + lType.Name + " can't be written inline; name a resource path or \"./Child/Path\".");
                }
                Object lObject = (Object)Activator.CreateInstance(lType, true);
                Populate(iSerializer, iJson, lObject);
                string lName = (string)iJson["name"];
                if (lName != null)
                {
                    lObject.name = lName;
                }
                return lObject;
            }
        }
    }
}
