// Stand-in for Unity's JsonUtility: FromJson<T> and ToJson with Unity's field rules, by reflection over
// fields (Newtonsoft.Json's JToken only parses and writes the text). Serialized: public fields and
// [SerializeField] private fields, base class first, in declaration order; not static, const,
// readonly or [NonSerialized]; of a supported type: bool, integers, float, double, string, enums
// (as integers), [Serializable] classes/structs of the app, and List<T>/T[] of those. Properties are
// ignored. Writing: a null string is "", a null list/array is [], a null nested object is an object
// with default fields. Reading: unknown keys are ignored; missing keys leave the field's default.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // Nested objects deeper than this are not written (Unity's serialization depth limit).
        private const int MaxDepth = 10;

        /// <summary>A new T filled from the JSON object text; default(T) for null or empty text.</summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default;
            }
            JToken token;
            try
            {
                using JsonTextReader reader = new JsonTextReader(new StringReader(json))
                {
                    DateParseHandling = DateParseHandling.None,
                    FloatParseHandling = FloatParseHandling.Double
                };
                token = JToken.ReadFrom(reader);
            }
            catch (JsonReaderException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (!(token is JObject obj))
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            return (T)ReadObject(obj, typeof(T));
        }

        /// <summary>The object's serialized fields as compact JSON; "" for null.</summary>
        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            return WriteObject(obj, obj.GetType(), 0).ToString(Formatting.None);
        }

        private static JObject WriteObject(object obj, Type type, int depth)
        {
            JObject result = new JObject();
            foreach (FieldInfo field in SerializedFields(type))
            {
                if (IsSerializableClass(field.FieldType) && depth >= MaxDepth)
                {
                    continue;
                }
                result[field.Name] = WriteValue(field.GetValue(obj), field.FieldType, depth + 1);
            }
            return result;
        }

        private static JToken WriteValue(object value, Type type, int depth)
        {
            if (type == typeof(string))
            {
                return new JValue((string)value ?? "");
            }
            if (type.IsEnum)
            {
                return new JValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (type.IsPrimitive)
            {
                return new JValue(value);
            }
            Type element = ElementType(type);
            if (element != null)
            {
                JArray array = new JArray();
                if (value != null)
                {
                    foreach (object item in (IEnumerable)value)
                    {
                        if (IsSerializableClass(element) && depth >= MaxDepth)
                        {
                            array.Add(new JObject());
                        }
                        else
                        {
                            array.Add(WriteValue(item, element, depth));
                        }
                    }
                }
                return array;
            }
            return WriteObject(value ?? Create(type), type, depth);
        }

        private static object ReadObject(JObject obj, Type type)
        {
            object target = Create(type);
            foreach (FieldInfo field in SerializedFields(type))
            {
                if (obj.TryGetValue(field.Name, out JToken token))
                {
                    field.SetValue(target, ReadValue(token, field.FieldType, field.GetValue(target)));
                }
                else if (field.GetValue(target) == null && field.FieldType != typeof(string))
                {
                    // Unity's serializer holds no null for a nested object, list or array.
                    field.SetValue(target, ReadValue(field.FieldType.IsArray || ElementType(field.FieldType) != null
                        ? (JToken)new JArray() : new JObject(), field.FieldType, null));
                }
            }
            return target;
        }

        // current: the field's value before reading, kept where the JSON value does not fit the field.
        private static object ReadValue(JToken token, Type type, object current)
        {
            try
            {
                if (token.Type == JTokenType.Null)
                {
                    return type == typeof(string) ? null : current;
                }
                if (type == typeof(string))
                {
                    return token is JValue text ? Convert.ToString(text.Value, CultureInfo.InvariantCulture) : current;
                }
                if (type.IsEnum)
                {
                    return token is JValue number
                        ? Enum.ToObject(type, Convert.ToInt64(number.Value, CultureInfo.InvariantCulture))
                        : current;
                }
                if (type.IsPrimitive)
                {
                    return token is JValue primitive
                        ? Convert.ChangeType(primitive.Value, type, CultureInfo.InvariantCulture)
                        : current;
                }
                Type element = ElementType(type);
                if (element != null)
                {
                    if (!(token is JArray items))
                    {
                        return current;
                    }
                    IList list = type.IsArray
                        ? Array.CreateInstance(element, items.Count)
                        : (IList)Activator.CreateInstance(type);
                    for (int i = 0; i < items.Count; i++)
                    {
                        object item = ReadValue(items[i], element, DefaultOf(element));
                        if (type.IsArray)
                        {
                            list[i] = item;
                        }
                        else
                        {
                            list.Add(item);
                        }
                    }
                    return list;
                }
                return token is JObject obj ? ReadObject(obj, type) : current;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new ArgumentException("JSON parse error: " + token + " does not fit a field of type " + type.Name, e);
            }
        }

        // The fields Unity would serialize, base class first.
        private static List<FieldInfo> SerializedFields(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                        BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                                                        {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
                    {
                        continue;
                    }
                    if (!IsSupported(field.FieldType))
                    {
                        continue;
                    }
                    fields.Add(field);
                }
            }
            return fields;
        }

        private static bool IsSupported(Type type)
        {
            if (IsValue(type))
            {
                return true;
            }
            Type element = ElementType(type);
            if (element != null)
            {
                return IsValue(element) || IsSerializableClass(element);
            }
            return IsSerializableClass(type);
        }

        private static bool IsValue(Type type)
        {
            return type == typeof(string) || type.IsEnum ||
                   (type.IsPrimitive && type != typeof(IntPtr) && type != typeof(UIntPtr) && type != typeof(char));
        }

        // A [Serializable] class or struct of the app (not a .NET library type such as Dictionary).
        private static bool IsSerializableClass(Type type)
        {
            if (IsValue(type) || type.IsAbstract || type.IsInterface || type.IsGenericTypeDefinition ||
                typeof(Delegate).IsAssignableFrom(type) || !type.IsDefined(typeof(SerializableAttribute), false))
                {
                return false;
            }
            string ns = type.Namespace ?? "";
            return ns != "System" && !ns.StartsWith("System.", StringComparison.Ordinal);
        }

        // T for T[] and List<T>; null otherwise.
        private static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 ? type.GetElementType() : null;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        private static object DefaultOf(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        // A new object as its constructor makes it (field initializers run); without a parameterless
        // constructor, an object with all fields zero.
        private static object Create(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public |
                                                       BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                                                       {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
