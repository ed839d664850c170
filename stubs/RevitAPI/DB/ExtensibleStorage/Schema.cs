// Stand-in for Autodesk Revit's API: extensible-storage schemas. Schemas live in one process-wide registry
// (Schema.Lookup); a model file also keeps the schemas its entities use and registers them when it is read.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>
    /// Builds schemas field by field and registers each finished one in a process-wide GUID
    /// registry that entities and fields resolve through, and the filter here finds elements that
    /// hold an entity of a schema.
    /// </summary>
    public enum AccessLevel { Public, Vendor, Application }

    public enum ContainerType { Simple, Array, Map }

    [JsonObject(MemberSerialization.OptIn)]
    public class Schema
    {
        static readonly Dictionary<Guid, Schema> registry = new Dictionary<Guid, Schema>();

        [JsonProperty] internal Guid GuidValue;
        [JsonProperty] internal string NameValue = "";
        [JsonProperty] internal string VendorIdValue = "";
        [JsonProperty] internal string DocumentationValue = "";
        [JsonProperty] internal Guid ApplicationGuidValue;
        /// <summary>
        /// Access levels are only stored and no read or write checks them, while Revit enforces
        /// them.
        /// </summary>
        [JsonProperty] internal AccessLevel ReadAccess = AccessLevel.Public;
        [JsonProperty] internal AccessLevel WriteAccess = AccessLevel.Public;
        [JsonProperty] internal List<Field> Fields = new List<Field>();

        public Guid GUID => GuidValue;
        public string SchemaName => NameValue;

        public static Schema Lookup(Guid guid) => registry.TryGetValue(guid, out Schema s) ? s : null;

        public Field GetField(string name) => Fields.FirstOrDefault(f => f.FieldName == name);
        public IList<Field> ListFields() => Fields.ToList();

        internal static void Register(Schema schema)
        {
            if (registry.ContainsKey(schema.GuidValue)) throw new InvalidOperationException("A schema with GUID " + schema.GuidValue + " already exists.");
            foreach (Field f in schema.Fields) f.Owner = schema;
            registry[schema.GuidValue] = schema;
        }

        /// <summary>A schema read from a model file: known from now on unless one with its GUID already is.</summary>
        internal static void RegisterLoaded(Schema schema)
        {
            if (!registry.ContainsKey(schema.GuidValue)) Register(schema);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Field
    {
        // The value types a field may hold, by the name kept in the model file.
        static readonly Type[] Allowed = { typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(float), typeof(double), typeof(string),
            typeof(Guid), typeof(ElementId), typeof(XYZ), typeof(Entity) };

        /// <summary>
        /// UV is not in this stub's list of field types, though Revit accepts UV fields.
        /// </summary>
        internal static bool IsAllowed(Type t) => Allowed.Contains(t);
        static Type TypeNamed(string name) => name == null ? null : Allowed.FirstOrDefault(t => t.FullName == name);

        [JsonProperty] internal string NameValue = "";
        [JsonProperty] internal ContainerType Container;
        [JsonProperty] internal string ValueTypeName;
        [JsonProperty] internal string KeyTypeName;
        [JsonProperty] internal Guid SubSchemaGuidValue;
        [JsonProperty] internal string SpecValue = "";
        [JsonProperty] internal string DocumentationValue = "";

        internal Schema Owner;

        public string FieldName => NameValue;
        public Type ValueType => TypeNamed(ValueTypeName);
        public Guid SubSchemaGUID => SubSchemaGuidValue;
        public Schema SubSchema => SubSchemaGuidValue == Guid.Empty ? null : Schema.Lookup(SubSchemaGuidValue);
    }

    public class SchemaBuilder
    {
        readonly Schema schema;
        bool finished;

        public SchemaBuilder(Guid guid) { schema = new Schema { GuidValue = guid }; }

        public SchemaBuilder SetReadAccessLevel(AccessLevel level) { schema.ReadAccess = level; return this; }
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { schema.WriteAccess = level; return this; }
        public SchemaBuilder SetVendorId(string vendorId) { schema.VendorIdValue = vendorId ?? ""; return this; }
        public SchemaBuilder SetApplicationGUID(Guid guid) { schema.ApplicationGuidValue = guid; return this; }
        public SchemaBuilder SetSchemaName(string name) { schema.NameValue = name ?? ""; return this; }
        public SchemaBuilder SetDocumentation(string documentation) { schema.DocumentationValue = documentation ?? ""; return this; }

        FieldBuilder Add(string name, ContainerType container, Type key, Type value)
        {
            if (finished) throw new InvalidOperationException("The schema has already been finished.");
            if (schema.Fields.Any(f => f.FieldName == name)) throw new ArgumentException("The schema already has a field named \"" + name + "\".");
            // Map keys are checked against the same list as values, so a double, XYZ or Entity key
            // passes here; Revit allows only bool, byte, short, int, string, Guid and ElementId
            // keys.
            if (!Field.IsAllowed(value) || (key != null && !Field.IsAllowed(key))) throw new ArgumentException("Unsupported field type for \"" + name + "\".");
            Field field = new Field { NameValue = name, Container = container, ValueTypeName = value.FullName, KeyTypeName = key?.FullName };
            schema.Fields.Add(field);
            return new FieldBuilder(field);
        }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => Add(fieldName, ContainerType.Simple, null, fieldType);
        public FieldBuilder AddArrayField(string fieldName, Type fieldType) => Add(fieldName, ContainerType.Array, null, fieldType);
        public FieldBuilder AddMapField(string fieldName, Type keyType, Type valueType) => Add(fieldName, ContainerType.Map, keyType, valueType);

        /// <summary>Makes the schema and registers it (a schema with the same GUID must not exist yet).</summary>
        public Schema Finish()
        {
            if (finished) throw new InvalidOperationException("The schema has already been finished.");
            Schema.Register(schema);
            finished = true;
            return schema;
        }
    }

    public class FieldBuilder
    {
        readonly Field field;
        internal FieldBuilder(Field field) { this.field = field; }

        public FieldBuilder SetSpec(ForgeTypeId specTypeId) { field.SpecValue = specTypeId?.TypeId ?? ""; return this; }
        public FieldBuilder SetSubSchemaGUID(Guid guid) { field.SubSchemaGuidValue = guid; return this; }
        public FieldBuilder SetDocumentation(string documentation) { field.DocumentationValue = documentation ?? ""; return this; }
    }

    /// <summary>Elements that hold an entity of the schema.</summary>
    public class ExtensibleStorageFilter : ElementFilter
    {
        readonly Guid schemaGuid;
        public ExtensibleStorageFilter(Guid schemaGuid) { this.schemaGuid = schemaGuid; }
        public override bool PassesFilter(Element element) => element?.Entities != null && element.Entities.ContainsKey(schemaGuid);
    }

    /// <summary>An element that exists only to hold entities.</summary>
    public class DataStorage : Element
    {
        public static DataStorage Create(Document document) => document.AddElement(new DataStorage());
    }
}
