// Stand-in for Autodesk Revit's API: an extensible-storage entity, the values of one schema's fields.
// Values are copied in and out (as Revit does). Read back from a model file, numbers come as long/double and
// are converted to the field's type on Get. Doubles and points with a unit are kept as given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>
    /// Keeps one schema's field values by field name, copying each value on Set and converting it
    /// to the asked type on Get, and collects the schemas that the entity and its nested entities
    /// use.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Entity
    {
        [JsonProperty] internal Guid SchemaGuidValue;
        [JsonProperty] internal Dictionary<string, object> Values = new Dictionary<string, object>();

        /// <summary>An invalid entity (no schema).</summary>
        public Entity() { }
        public Entity(Schema schema) { SchemaGuidValue = schema?.GUID ?? throw new ArgumentNullException(nameof(schema)); }

        public Schema Schema => SchemaGuidValue == Guid.Empty ? null : Schema.Lookup(SchemaGuidValue);
        public Guid SchemaGUID => SchemaGuidValue;
        public bool IsValid() => Schema != null;

        internal Entity Clone() => new Entity { SchemaGuidValue = SchemaGuidValue, Values = new Dictionary<string, object>(Values) };

        string NameOf(Field field) => field?.FieldName ?? throw new ArgumentNullException(nameof(field));

        void Check(string name)
        {
            Schema s = Schema;
            if (s == null) throw new InvalidOperationException("The entity is not valid.");
            if (s.GetField(name) == null) throw new ArgumentException("The schema \"" + s.SchemaName + "\" has no field \"" + name + "\".");
        }

        public T Get<T>(string fieldName)
        {
            Check(fieldName);
            Values.TryGetValue(fieldName, out object v);
            return (T)ToType(v, typeof(T));
        }

        public T Get<T>(Field field) => Get<T>(NameOf(field));
        /// <summary>
        /// The unit is ignored here, so the stored value comes back unconverted; Revit converts it
        /// from internal units into the given unit.
        /// </summary>
        public T Get<T>(string fieldName, ForgeTypeId unitTypeId) => Get<T>(fieldName);
        public T Get<T>(Field field, ForgeTypeId unitTypeId) => Get<T>(NameOf(field));

        public void Set<T>(string fieldName, T value)
        {
            Check(fieldName);
            // Any T is stored without a check against the field's declared type, and Get later
            // converts it by ToType; Revit throws when the type does not match the field.
            Values[fieldName] = Copy(value);
        }

        public void Set<T>(Field field, T value) => Set(NameOf(field), value);
        /// <summary>
        /// The unit is ignored and the value is stored as given; Revit converts it to internal
        /// units before storing.
        /// </summary>
        public void Set<T>(string fieldName, T value, ForgeTypeId unitTypeId) => Set(fieldName, value);
        public void Set<T>(Field field, T value, ForgeTypeId unitTypeId) => Set(NameOf(field), value);

        /// <summary>A copy of a value: collections are new collections, entities new entities.</summary>
        static object Copy(object value)
        {
            switch (value)
            {
                case Entity e: return e.Clone();
                case IDictionary d:
                    IDictionary map = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(d.GetType().GetGenericArguments()));
                    foreach (DictionaryEntry kv in d) map[kv.Key] = Copy(kv.Value);
                    return map;
                case IList l when !(value is string):
                    Type item = l.GetType().IsArray ? l.GetType().GetElementType() : l.GetType().GetGenericArguments().FirstOrDefault() ?? typeof(object);
                    IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
                    foreach (object o in l) list.Add(Copy(o));
                    return list;
                default: return value;
            }
        }

        /// <summary>The stored value as the asked type (a default value when the field was never set).</summary>
        static object ToType(object v, Type t)
        {
            if (v == null) return DefaultOf(t);
            if (t.IsInstanceOfType(v) && !(v is IEnumerable) || v is string && t == typeof(string)) return v is Entity e ? e.Clone() : v;
            if (v is JToken token) return token.ToObject(t);
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(IList<>) || t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type item = t.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
                foreach (object o in (IEnumerable)v) list.Add(ToType(o, item));
                return list;
            }
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(IDictionary<,>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
            {
                Type[] a = t.GetGenericArguments();
                IDictionary map = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(a));
                foreach (DictionaryEntry kv in (IDictionary)v) map[ToType(kv.Key, a[0])] = ToType(kv.Value, a[1]);
                return map;
            }
            if (t == typeof(Guid)) return v is Guid g ? g : new Guid(v.ToString());
            if (t == typeof(ElementId)) return new ElementId(Convert.ToInt64(v, CultureInfo.InvariantCulture));
            if (t == typeof(string)) return v.ToString();
            return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }

        static object DefaultOf(Type t)
        {
            if (t == typeof(string)) return "";
            if (t == typeof(ElementId)) return ElementId.InvalidElementId;
            if (t == typeof(XYZ)) return XYZ.Zero;
            if (t == typeof(Entity)) return new Entity();
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(IList<>) || t.GetGenericTypeDefinition() == typeof(List<>)))
                return Activator.CreateInstance(typeof(List<>).MakeGenericType(t.GetGenericArguments()));
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(IDictionary<,>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
                return Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(t.GetGenericArguments()));
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        /// <summary>Adds this entity's schema, its sub-schemas and those of nested entities.</summary>
        internal void CollectSchemas(Dictionary<Guid, Schema> into)
        {
            AddSchema(Schema, into);
            foreach (object v in Values.Values)
            {
                if (v is Entity e) e.CollectSchemas(into);
                else if (v is IDictionary d) { foreach (object o in d.Values) (o as Entity)?.CollectSchemas(into); }
                else if (v is IList l) { foreach (object o in l) (o as Entity)?.CollectSchemas(into); }
            }
        }

        static void AddSchema(Schema s, Dictionary<Guid, Schema> into)
        {
            if (s == null || into.ContainsKey(s.GUID)) return;
            into[s.GUID] = s;
            foreach (Field f in s.Fields) AddSchema(f.SubSchema, into);
        }
    }
}
