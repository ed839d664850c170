// Stand-in for Autodesk Revit's API: parameters. Built-in parameters are declared per element class (computed
// from the element, or stored in it); shared parameters come from SharedParameterElement bindings
// (doc.ParameterBindings) and hold their values in each element of the bound categories.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>What a parameter is: its id, name, storage, and how its value is read and written.</summary>
    internal sealed class ParameterSpec
    {
        public long Id;
        public string Name;
        public StorageType Storage;
        public bool ReadOnly;
        public BuiltInParameter BuiltIn = BuiltInParameter.INVALID;
        public Guid Guid;
        /// <summary>Key of the stored value in Element.ParamValues (null when the value is computed).</summary>
        public string StoreKey;
        public Func<Element, object> Get;
        public Action<Element, object> Set;
        public Func<Element, object> Default;
        public ForgeTypeId Spec;
    }

    /// <summary>
    /// The built-in parameters each element class has. Classes are matched by full name along the element's
    /// base types, so a class in any part of the stand-in can declare its own (call Register from its static
    /// constructor or here). A parameter with no getter is stored in the element (Element.ParamValues).
    /// </summary>
    internal static class BuiltInParameters
    {
        static readonly Dictionary<string, List<ParameterSpec>> ByClass = new Dictionary<string, List<ParameterSpec>>();

        internal static void Register(string className, BuiltInParameter bip, string name, StorageType storage,
            Func<Element, object> get = null, Action<Element, object> set = null, bool readOnly = false, Func<Element, object> defaultValue = null)
        {
            if (!ByClass.TryGetValue(className, out List<ParameterSpec> list)) ByClass[className] = list = new List<ParameterSpec>();
            list.RemoveAll(p => p.BuiltIn == bip);
            list.Add(new ParameterSpec
            {
                Id = (long)bip, Name = name, Storage = storage, BuiltIn = bip, Get = get, Set = set, Default = defaultValue,
                ReadOnly = readOnly || (get != null && set == null),
                StoreKey = get == null ? "b" + ((long)bip).ToString(CultureInfo.InvariantCulture) : null,
            });
        }

        internal static IEnumerable<ParameterSpec> For(Element e)
        {
            for (Type t = e.GetType(); t != null && t != typeof(object); t = t.BaseType)
                if (ByClass.TryGetValue(t.FullName, out List<ParameterSpec> list))
                    foreach (ParameterSpec p in list) yield return p;
        }

        /// <summary>
        /// Area here is the plan area of the element's bounding box, or 0 when either corner is
        /// missing. Revit computes a floor's actual area, so a floor that does not fill its box
        /// reads larger here.
        /// </summary>
        static double BoxArea(Element e) => e.BoxMin == null || e.BoxMax == null ? 0.0 : (e.BoxMax.X - e.BoxMin.X) * (e.BoxMax.Y - e.BoxMin.Y);
        static ElementId Id(long v) => new ElementId(v);

        static BuiltInParameters()
        {
            const string room = "Autodesk.Revit.DB.Architecture.Room";
            Register(room, BuiltInParameter.ROOM_NAME, "Name", StorageType.String, e => e.Name, (e, v) => e.Name = (string)v);
            Register(room, BuiltInParameter.ROOM_NUMBER, "Number", StorageType.String,
                e => ((Architecture.Room)e).Number, (e, v) => ((Architecture.Room)e).Number = (string)v);
            Register(room, BuiltInParameter.ROOM_AREA, "Area", StorageType.Double, e => ((Architecture.Room)e).Area);
            Register(room, BuiltInParameter.ROOM_LEVEL_ID, "Level", StorageType.ElementId, e => e.LevelId);
            Register(room, BuiltInParameter.ROOM_LEVEL_NAME, "Level Name", StorageType.String, e => e.Document?.GetElement(e.LevelId)?.Name ?? "");
            Register(room, BuiltInParameter.ROOM_PHASE, "Phase", StorageType.ElementId, e => Id(e.CreatedPhaseIdValue));

            const string floor = "Autodesk.Revit.DB.Floor";
            Register(floor, BuiltInParameter.HOST_AREA_COMPUTED, "Area", StorageType.Double, e => BoxArea(e));
            Register(floor, BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, "Height Offset From Level", StorageType.Double,
                e => ((Floor)e).HeightAboveLevel, (e, v) => ((Floor)e).HeightAboveLevel = (double)v);

            const string level = "Autodesk.Revit.DB.Level";
            Register(level, BuiltInParameter.LEVEL_NAME, "Name", StorageType.String, e => e.Name, (e, v) => e.Name = (string)v);
            Register(level, BuiltInParameter.LEVEL_ELEV, "Elevation", StorageType.Double,
                e => ((Level)e).Elevation, (e, v) => ((Level)e).Elevation = (double)v);

            const string view = "Autodesk.Revit.DB.View";
            Register(view, BuiltInParameter.VIEW_PHASE, "Phase", StorageType.ElementId,
                defaultValue: e => e.Document?.Phases.LastPhaseId ?? ElementId.InvalidElementId);
            Register(view, BuiltInParameter.VIEW_PHASE_FILTER, "Phase Filter", StorageType.ElementId,
                defaultValue: e => e.Document?.AllElements.OfType<PhaseFilter>().FirstOrDefault()?.Id ?? ElementId.InvalidElementId);

            const string option = "Autodesk.Revit.DB.DesignOption";
            Register(option, BuiltInParameter.OPTION_NAME, "Name", StorageType.String, e => e.Name, (e, v) => e.Name = (string)v);
            Register(option, BuiltInParameter.OPTION_SET_POSITION_NUM, "Option Set", StorageType.ElementId, e => Id(((DesignOption)e).OptionSetIdValue));
            const string optionSet = "Autodesk.Revit.DB.DesignOptionSet";
            Register(optionSet, BuiltInParameter.OPTION_SET_NAME, "Name", StorageType.String, e => e.Name, (e, v) => e.Name = (string)v);
            Register(optionSet, BuiltInParameter.SPECIFIED_DESIGN_OPTION_SET_OPTION_NUMBER, "Primary Option", StorageType.ElementId,
                e => ((DesignOptionSet)e).PrimaryOptionId);

            const string basePoint = "Autodesk.Revit.DB.BasePoint";
            Register(basePoint, BuiltInParameter.BASEPOINT_EASTWEST_PARAM, "E/W", StorageType.Double);
            Register(basePoint, BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM, "N/S", StorageType.Double);
            Register(basePoint, BuiltInParameter.BASEPOINT_ELEVATION_PARAM, "Elev", StorageType.Double);
            Register(basePoint, BuiltInParameter.BASEPOINT_ANGLETONORTH_PARAM, "Angle to True North", StorageType.Double);
        }
    }

    public class Definition
    {
        internal Definition(string name, ForgeTypeId spec) { Name = name; Spec = spec ?? new ForgeTypeId(); }
        internal ForgeTypeId Spec;
        public string Name { get; }
        public ForgeTypeId GetDataType() => Spec;
    }

    /// <summary>The document's definition of a parameter (built-in or bound shared parameter).</summary>
    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ForgeTypeId spec, BuiltInParameter bip) : base(name, spec) { BuiltInParameter = bip; }
        public BuiltInParameter BuiltInParameter { get; }
    }

    /// <summary>A parameter of one element.</summary>
    public class Parameter
    {
        readonly Element element;
        readonly ParameterSpec spec;

        internal Parameter(Element element, ParameterSpec spec) { this.element = element; this.spec = spec; }

        public ElementId Id => new ElementId(spec.Id);
        public Definition Definition => new InternalDefinition(spec.Name, spec.Spec, spec.BuiltIn);
        public StorageType StorageType => spec.Storage;
        public bool IsReadOnly => spec.ReadOnly;
        public bool IsShared => spec.Guid != Guid.Empty;
        public Guid GUID => spec.Guid;
        public bool HasValue => spec.StoreKey == null || (element.ParamValues != null && element.ParamValues.ContainsKey(spec.StoreKey));

        object Raw()
        {
            if (spec.Get != null) return spec.Get(element);
            if (element.ParamValues != null && element.ParamValues.TryGetValue(spec.StoreKey, out object v)) return v;
            if (spec.Default != null) return spec.Default(element);
            switch (spec.Storage)
            {
                case StorageType.String: return "";
                case StorageType.ElementId: return ElementId.InvalidElementId;
                default: return 0L;
            }
        }

        public int AsInteger() => spec.Storage == StorageType.Integer ? Convert.ToInt32(Raw(), CultureInfo.InvariantCulture) : 0;
        public double AsDouble() => spec.Storage == StorageType.Double ? Convert.ToDouble(Raw(), CultureInfo.InvariantCulture) : 0.0;
        public string AsString() => spec.Storage == StorageType.String ? (string)Raw() : null;

        public ElementId AsElementId()
        {
            if (spec.Storage != StorageType.ElementId) return ElementId.InvalidElementId;
            object v = Raw();
            return v as ElementId ?? new ElementId(Convert.ToInt64(v, CultureInfo.InvariantCulture));
        }

        /// <summary>The value as text, as a schedule would show it (element ids by the element's name).</summary>
        public string AsValueString()
        {
            switch (spec.Storage)
            {
                case StorageType.Integer: return AsInteger().ToString(CultureInfo.InvariantCulture);
                // Doubles are the raw value with at most two decimals and no unit symbol, so
                // 12.3456 gives "12.35". Revit formats them in the document's display units
                // instead.
                case StorageType.Double: return AsDouble().ToString("0.##", CultureInfo.InvariantCulture);
                case StorageType.String: return AsString();
                case StorageType.ElementId: return element.Document?.GetElement(AsElementId())?.Name ?? "";
                default: return "";
            }
        }

        bool Store(StorageType storage, object value)
        {
            // A read-only parameter, or a value of another storage type, gives false and changes
            // nothing. For a read-only parameter, Revit throws an InvalidOperationException
            // instead.
            if (spec.Storage != storage || spec.ReadOnly) return false;
            element.Document?.NoteModified(element);
            if (spec.Set != null) spec.Set(element, value);
            else
            {
                if (element.ParamValues == null) element.ParamValues = new Dictionary<string, object>();
                element.ParamValues[spec.StoreKey] = value;
            }
            return true;
        }

        public bool Set(int value) => Store(StorageType.Integer, (long)value);
        public bool Set(double value) => Store(StorageType.Double, value);
        public bool Set(string value) => Store(StorageType.String, value ?? "");
        public bool Set(ElementId value) => Store(StorageType.ElementId, (value ?? ElementId.InvalidElementId).Value);
    }

    public class ParameterSet : System.Collections.IEnumerable
    {
        readonly List<Parameter> items;
        internal ParameterSet(IEnumerable<Parameter> items) { this.items = items.ToList(); }
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public System.Collections.IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class Element
    {
        /// <summary>Stored parameter values: built-in ones by "b&lt;id&gt;", shared ones by "s&lt;guid&gt;".</summary>
        [Newtonsoft.Json.JsonProperty] internal Dictionary<string, object> ParamValues;

        IEnumerable<ParameterSpec> SharedSpecs()
        {
            if (Document == null || CategoryIdValue == -1) return Enumerable.Empty<ParameterSpec>();
            return Document.SharedParameters().Where(p => p.IsBoundTo(CategoryIdValue)).Select(p => p.Spec);
        }

        internal IEnumerable<ParameterSpec> AllParameterSpecs() => BuiltInParameters.For(this).Concat(SharedSpecs());

        /// <summary>Every parameter the element has (built-in first, then shared ones bound to its category).</summary>
        public ParameterSet Parameters => new ParameterSet(AllParameterSpecs().Select(s => new Parameter(this, s)));

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            ParameterSpec s = BuiltInParameters.For(this).FirstOrDefault(p => p.BuiltIn == parameterId);
            return s == null ? null : new Parameter(this, s);
        }

        public Parameter get_Parameter(Guid guid)
        {
            ParameterSpec s = SharedSpecs().FirstOrDefault(p => p.Guid == guid);
            return s == null ? null : new Parameter(this, s);
        }

        public Parameter LookupParameter(string name)
        {
            ParameterSpec s = AllParameterSpecs().FirstOrDefault(p => p.Name == name);
            return s == null ? null : new Parameter(this, s);
        }
    }
}
