// Stand-in for Autodesk Revit's API: the core of the in-memory model (element ids, elements, the document
// and its plain-text model file). Revit itself cannot be had; this keeps what the add-in writes and reads.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    /// <summary>An element id; equal ids compare equal by value.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    [TypeConverter(typeof(ElementIdConverter))]
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        [JsonProperty] public long Value { get; private set; }

        [JsonConstructor]
        public ElementId(long value) { Value = value; }
        public ElementId(int value) { Value = value; }
        public ElementId(BuiltInCategory category) { Value = (long)category; }
        public ElementId(BuiltInParameter parameter) { Value = (long)parameter; }

        public static ElementId InvalidElementId => new ElementId(-1L);

        public static bool TryParse(string text, out ElementId id)
        {
            id = null;
            if (!long.TryParse(text, out long v)) return false;
            id = new ElementId(v);
            return true;
        }

        public bool Equals(ElementId other) => !(other is null) && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ElementId other) => Value.CompareTo(other?.Value ?? long.MinValue);
        public override string ToString() => Value.ToString();

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    /// <summary>Lets ids be dictionary keys in the model file (written as their number).</summary>
    internal class ElementIdConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
            value is string s ? new ElementId(long.Parse(s, CultureInfo.InvariantCulture)) : base.ConvertFrom(context, culture, value);
    }

    /// <summary>A point or vector in feet.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class XYZ
    {
        [JsonProperty] public double X { get; private set; }
        [JsonProperty] public double Y { get; private set; }
        [JsonProperty] public double Z { get; private set; }

        [JsonConstructor]
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public XYZ() { }

        public static XYZ Zero => new XYZ(0, 0, 0);
        public double DistanceTo(XYZ p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y) + (Z - p.Z) * (Z - p.Z));
        public bool IsAlmostEqualTo(XYZ p) => DistanceTo(p) < 1e-9;
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
    }

    /// <summary>
    /// Base of every model element. Persistent state is marked [JsonProperty]; the document writes its
    /// elements to the model file with their type names and reads them back (see Document.Save / Open).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class Element
    {
        [JsonProperty] internal long IdValue;
        [JsonProperty] internal string NameValue = "";
        [JsonProperty] internal long LevelIdValue = -1;
        [JsonProperty] internal long CategoryIdValue = -1;
        /// <summary>The element's extent as an axis-aligned box (rooms and floors are boxes), or null.</summary>
        [JsonProperty] internal XYZ BoxMin;
        [JsonProperty] internal XYZ BoxMax;

        /// <summary>The document that holds the element (set when added or loaded).</summary>
        public Document Document { get; internal set; }

        public ElementId Id => new ElementId(IdValue);
        public virtual string Name { get => NameValue; set { Document?.NoteModified(this); NameValue = value ?? ""; } }
        public ElementId LevelId => new ElementId(LevelIdValue);
        public string UniqueId => (Document?.ModelGuid ?? Guid.Empty).ToString() + "-" + IdValue.ToString("x8");

        /// <summary>Called after the element is loaded from a model file or added to a document.</summary>
        internal virtual void OnAttached() { }

        public override string ToString() => GetType().Name + " " + IdValue + " " + NameValue;
    }

    /// <summary>
    /// A model: the elements it holds, kept in memory; one plain-text (JSON) file on disk.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class Document
    {
        internal static readonly JsonSerializerSettings FileSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Ignore,
        };

        [JsonProperty] internal Guid ModelGuid = Guid.NewGuid();
        [JsonProperty] internal long NextIdValue = 1000;
        [JsonProperty] internal List<Element> Elements = new List<Element>();
        /// <summary>Id of the view that is active in the UI (UIDocument.ActiveView sets it).</summary>
        [JsonProperty] internal long ActiveViewIdValue = -1;

        internal readonly Dictionary<long, Element> ElementTable = new Dictionary<long, Element>();

        // The add-in keys its runs by the document's hash code: each open document gets its own.
        static int openedDocuments;
        readonly int hashCode = System.Threading.Interlocked.Increment(ref openedDocuments);
        public override int GetHashCode() => hashCode;

        public string PathName { get; internal set; } = "";
        public string Title => string.IsNullOrEmpty(PathName) ? "Project1" : Path.GetFileNameWithoutExtension(PathName);

        /// <summary>Adds an element, giving it a new id unless it already has one. Outside loading, this is a
        /// model change: it needs an open transaction.</summary>
        internal T AddElement<T>(T element) where T : Element
        {
            if (!loading) RequireModifiable();
            if (element.IdValue <= 0) element.IdValue = NextIdValue++;
            else if (element.IdValue >= NextIdValue) NextIdValue = element.IdValue + 1;
            element.Document = this;
            ElementTable[element.IdValue] = element;
            element.OnAttached();
            if (!loading) NoteAdded(element.IdValue);
            return element;
        }

        internal void RemoveElement(long id) => ElementTable.Remove(id);

        /// <summary>True while elements are read from a model file or a transaction snapshot.</summary>
        internal bool loading;

        internal IEnumerable<Element> AllElements => ElementTable.Values.OrderBy(e => e.IdValue);

        public Element GetElement(ElementId id)
        {
            // A null id gives null in this stub; Revit's GetElement throws an
            // ArgumentNullException for a null argument.
            if (id is null) return null;
            ElementTable.TryGetValue(id.Value, out Element e);
            return e;
        }

        /// <summary>Reads a model file written by Save (or by hand in the same form).</summary>
        internal static Document Load(string path)
        {
            Document doc = JsonConvert.DeserializeObject<Document>(File.ReadAllText(path), FileSettings) ?? new Document();
            doc.PathName = Path.GetFullPath(path);
            List<Element> loaded = doc.Elements;
            doc.Elements = new List<Element>();
            doc.loading = true;
            try
            {
                doc.OnLoading();
                foreach (Element e in loaded) doc.AddElement(e);
            }
            finally { doc.loading = false; }
            return doc;
        }

        /// <summary>Writes every element and all that is stored in them to the model file.</summary>
        internal void WriteTo(string path)
        {
            OnSaving();
            Elements = AllElements.ToList();
            try { File.WriteAllText(path, JsonConvert.SerializeObject(this, typeof(Document), FileSettings)); }
            finally { Elements = new List<Element>(); }
            PathName = Path.GetFullPath(path);
            IsModified = false;
        }
    }
}
