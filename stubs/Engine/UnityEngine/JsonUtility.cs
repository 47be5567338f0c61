// Stand-in of the Unity engine's JsonUtility, handing on to Newtonsoft.Json: public and
// [SerializeField] fields are written and read, properties are not.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>JSON of serializable objects.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(), DateParseHandling = DateParseHandling.None
        };

        /// <summary>The object's fields as JSON.</summary>
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, settings);

        /// <summary>A new T with the fields read from json.</summary>
        public static T FromJson<T>(string json)
        {
            T result = JsonConvert.DeserializeObject<T>(json, settings);
            Fill(result);
            return result;
        }

        /// <summary>
        /// As the engine's serializer, a missing array or list field comes out empty, and a missing field
        /// of a [Serializable] class gets a new empty object, in the items of arrays and lists too.
        /// </summary>
        private static void Fill(object obj)
        {
            if (obj is null)
            {
                return;
            }
            for (Type t = obj.GetType(); t is not null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    Type type = f.FieldType;
                    if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        if (f.GetValue(obj) is not IList items)
                        {
                            f.SetValue(obj, type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
                        }
                        else
                        {
                            foreach (object item in items)
                            {
                                Fill(item);
                            }
                        }
                    }
                    else if (type.IsClass && !type.IsAbstract && type != typeof(string) && !type.IsArray && !type.IsGenericType
                        && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
                    {
                        object value = f.GetValue(obj) ?? Activator.CreateInstance(type, true);
                        f.SetValue(obj, value);
                        Fill(value);
                    }
                }
            }
        }

        private sealed class FieldResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                List<JsonProperty> properties = new List<JsonProperty>();
                for (Type t = type; t is not null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        {
                            JsonProperty p = CreateProperty(f, memberSerialization);
                            p.Readable = p.Writable = true;
                            properties.Add(p);
                        }
                    }
                }
                return properties;
            }
        }
    }
}
