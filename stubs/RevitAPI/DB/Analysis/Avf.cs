// Stand-in for Autodesk Revit's API: the Analysis Visualization Framework (Autodesk.Revit.DB.Analysis) and
// DB.Color. A view's SpatialFieldManager and the values shown in it live in memory (per document and view);
// analysis display styles are elements and persist with the model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Color
    {
        [JsonConstructor]
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        [JsonProperty] public byte Red { get; set; }
        [JsonProperty] public byte Green { get; set; }
        [JsonProperty] public byte Blue { get; set; }
    }
}

namespace Autodesk.Revit.DB.Analysis
{
    /// <summary>The results shown in one view: primitives (faces or free points), each with values per result.</summary>
    public class SpatialFieldManager
    {
        private static readonly ConditionalWeakTable<Document, Dictionary<long, SpatialFieldManager>> managers =
            new ConditionalWeakTable<Document, Dictionary<long, SpatialFieldManager>>();

        private class Primitive
        {
            internal Face Face;
            internal readonly Dictionary<int, IList<(XYZ Point, IList<double> Values)>> ValuesByResult =
                new Dictionary<int, IList<(XYZ, IList<double>)>>();
            internal int LastResultIndex = -1;
        }

        private readonly Document document;
        private readonly Dictionary<int, Primitive> primitives = new Dictionary<int, Primitive>();
        private readonly Dictionary<int, AnalysisResultSchema> results = new Dictionary<int, AnalysisResultSchema>();
        private int nextPrimitive;
        private int nextResult;

        private SpatialFieldManager(Document document, int numberOfMeasurements)
        {
            this.document = document;
            NumberOfMeasurements = numberOfMeasurements;
        }

        public int NumberOfMeasurements { get; }

        /// <summary>The view's manager, or null when the view has none.</summary>
        public static SpatialFieldManager GetSpatialFieldManager(View view)
        {
            if (managers.TryGetValue(view.Document, out Dictionary<long, SpatialFieldManager> byView)
                && byView.TryGetValue(view.Id.Value, out SpatialFieldManager sfm)) return sfm;
            return null;
        }

        public static SpatialFieldManager CreateSpatialFieldManager(View view, int numberOfMeasurements)
        {
            if (numberOfMeasurements < 1) throw new ArgumentOutOfRangeException(nameof(numberOfMeasurements));
            Dictionary<long, SpatialFieldManager> byView = managers.GetOrCreateValue(view.Document);
            if (byView.ContainsKey(view.Id.Value)) throw new ArgumentException("The view already has a SpatialFieldManager.", nameof(view));
            var sfm = new SpatialFieldManager(view.Document, numberOfMeasurements);
            byView[view.Id.Value] = sfm;
            return sfm;
        }

        /// <summary>A primitive for free points (FieldDomainPointsByXYZ).</summary>
        public int AddSpatialFieldPrimitive() => Add(new Primitive());

        public int AddSpatialFieldPrimitive(Reference reference)
        {
            Face face = document.GetElement(reference)?.GetGeometryObjectFromReference(reference) as Face;
            if (face == null) throw new ArgumentException("The reference is not a face.", nameof(reference));
            return Add(new Primitive { Face = face });
        }

        /// <summary>
        /// The transform is ignored in this stub, unlike Revit, which uses it to place the face
        /// primitive.
        /// </summary>
        public int AddSpatialFieldPrimitive(Face face, Transform trf) => Add(new Primitive { Face = face });

        private int Add(Primitive primitive)
        {
            primitives[nextPrimitive] = primitive;
            return nextPrimitive++;
        }

        public void UpdateSpatialFieldPrimitive(int idx, FieldDomainPoints fieldDomainPoints, FieldValues fieldValues, int resultIndex)
        {
            if (!primitives.TryGetValue(idx, out Primitive primitive)) throw new ArgumentException("No such primitive.", nameof(idx));
            if (!results.ContainsKey(resultIndex)) throw new ArgumentException("No such result.", nameof(resultIndex));
            IList<XYZ> points = fieldDomainPoints.ToPoints(primitive.Face);
            if (points.Count != fieldValues.Values.Count)
                throw new ArgumentException("The number of values differs from the number of points.", nameof(fieldValues));
            if (fieldValues.Values.Any(v => v.Values.Count != NumberOfMeasurements))
                throw new ArgumentException("Each point needs one value per measurement.", nameof(fieldValues));
            primitive.ValuesByResult[resultIndex] = points.Select((p, i) => (p, (IList<double>)fieldValues.Values[i].Values.ToList())).ToList();
            primitive.LastResultIndex = resultIndex;
        }

        public void RemoveSpatialFieldPrimitive(int idx) => primitives.Remove(idx);

        /// <summary>Removes every primitive and its values.</summary>
        public void Clear() => primitives.Clear();

        /// <summary>
        /// No check is made here that the schema's name differs from those already registered,
        /// which Revit requires before it registers a result.
        /// </summary>
        public int RegisterResult(AnalysisResultSchema resultSchema)
        {
            results[nextResult] = resultSchema;
            return nextResult++;
        }

        public IList<int> GetRegisteredResults() => results.Keys.ToList();
        public AnalysisResultSchema GetResultSchema(int idx) => results[idx];
        public void SetResultSchema(int idx, AnalysisResultSchema resultSchema) => results[idx] = resultSchema;

        /// <summary>Stand-in only: the indices of the primitives.</summary>
        public IList<int> GetPrimitiveIndices() => primitives.Keys.ToList();

        /// <summary>Stand-in only: the points and values last given to the primitive (for any result).</summary>
        public IList<(XYZ Point, IList<double> Values)> GetPrimitiveValues(int idx)
        {
            Primitive p = primitives[idx];
            return p.LastResultIndex < 0 ? new List<(XYZ, IList<double>)>() : p.ValuesByResult[p.LastResultIndex];
        }

        /// <summary>Stand-in only: the points and values given to the primitive for one result.</summary>
        public IList<(XYZ Point, IList<double> Values)> GetPrimitiveValues(int idx, int resultIndex) =>
            primitives[idx].ValuesByResult.TryGetValue(resultIndex, out var values) ? values : new List<(XYZ, IList<double>)>();
    }

    public abstract class FieldDomainPoints
    {
        internal abstract IList<XYZ> ToPoints(Face face);
    }

    public class FieldDomainPointsByXYZ : FieldDomainPoints
    {
        private readonly List<XYZ> points;
        public FieldDomainPointsByXYZ(IList<XYZ> points) { this.points = points.ToList(); }
        internal override IList<XYZ> ToPoints(Face face) => points;
    }

    /// <summary>Points given in a face's (u, v) coordinates.</summary>
    public class FieldDomainPointsByUV : FieldDomainPoints
    {
        private readonly List<UV> points;
        public FieldDomainPointsByUV(IList<UV> points) { this.points = points.ToList(); }

        internal override IList<XYZ> ToPoints(Face face)
        {
            // Only planar faces are evaluated in this stub, and any other face throws, whereas
            // Revit evaluates UV points on any face primitive.
            if (!(face is PlanarFace planar)) throw new ArgumentException("UV points need a face primitive.");
            return points.Select(planar.Evaluate).ToList();
        }
    }

    public class ValueAtPoint
    {
        internal readonly List<double> Values;
        public ValueAtPoint(IList<double> values) { Values = values.ToList(); }
    }

    public class FieldValues
    {
        internal readonly List<ValueAtPoint> Values;
        public FieldValues(IList<ValueAtPoint> values) { Values = values.ToList(); }
    }

    public class AnalysisResultSchema
    {
        private List<string> unitNames = new List<string>();
        private List<double> unitMultipliers = new List<double>();

        public AnalysisResultSchema(string name, string description) { Name = name; Description = description; }

        public string Name { get; set; }
        public string Description { get; set; }
        public int CurrentUnits { get; set; }

        public void SetUnits(IList<string> names, IList<double> multipliers)
        {
            if (names.Count != multipliers.Count) throw new ArgumentException("One multiplier is needed per unit name.");
            unitNames = names.ToList();
            unitMultipliers = multipliers.ToList();
        }
    }

    public enum AnalysisDisplayStyleColorSettingsType { GradientColor, SolidColorRanges }

    [JsonObject(MemberSerialization.OptIn)]
    public class AnalysisDisplayColoredSurfaceSettings
    {
        [JsonProperty] public bool ShowGridLines { get; set; }
        [JsonProperty] public bool ShowContourLines { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AnalysisDisplayMarkersAndTextSettings
    {
        [JsonProperty] public double MarkerSize { get; set; } = 1.0 / 96.0;
        [JsonProperty] public double Rounding { get; set; }
        [JsonProperty] public bool ShowText { get; set; } = true;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AnalysisDisplayColorEntry
    {
        [JsonConstructor]
        public AnalysisDisplayColorEntry(Color color) { Color = color; }
        public AnalysisDisplayColorEntry(Color color, double value) : this(color) { Value = value; }
        [JsonProperty] public Color Color { get; set; }
        [JsonProperty] public double Value { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AnalysisDisplayColorSettings
    {
        [JsonProperty] internal List<AnalysisDisplayColorEntry> IntermediateColors = new List<AnalysisDisplayColorEntry>();

        [JsonProperty] public Color MinColor { get; set; } = new Color(0, 0, 255);
        [JsonProperty] public Color MaxColor { get; set; } = new Color(255, 0, 0);
        [JsonProperty] public AnalysisDisplayStyleColorSettingsType ColorSettingsType { get; set; }

        public void SetIntermediateColors(IList<AnalysisDisplayColorEntry> entries) => IntermediateColors = entries.ToList();
        public IList<AnalysisDisplayColorEntry> GetIntermediateColors() => IntermediateColors.ToList();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AnalysisDisplayLegendSettings
    {
        [JsonProperty] public bool ShowLegend { get; set; } = true;
        [JsonProperty] public int NumberOfSteps { get; set; } = 10;
        [JsonProperty] public bool ShowDataDescription { get; set; } = true;
        [JsonProperty] public bool ShowDataName { get; set; } = true;
        [JsonProperty] public bool ShowUnits { get; set; } = true;
        [JsonProperty] public double Rounding { get; set; }
    }

    /// <summary>A named analysis display style: how results are coloured and their legend.</summary>
    public class AnalysisDisplayStyle : Element
    {
        [JsonProperty] internal AnalysisDisplayColoredSurfaceSettings ColoredSurfaceSettings;
        [JsonProperty] internal AnalysisDisplayMarkersAndTextSettings MarkersAndTextSettings;
        [JsonProperty] internal AnalysisDisplayColorSettings ColorSettings = new AnalysisDisplayColorSettings();
        [JsonProperty] internal AnalysisDisplayLegendSettings LegendSettings = new AnalysisDisplayLegendSettings();

        public static AnalysisDisplayStyle CreateAnalysisDisplayStyle(Document document, string name,
            AnalysisDisplayColoredSurfaceSettings coloredSurfaceSettings, AnalysisDisplayColorSettings colorSettings,
            AnalysisDisplayLegendSettings legendSettings) =>
            Create(document, name, colorSettings, legendSettings, s => s.ColoredSurfaceSettings = Copy(coloredSurfaceSettings));

        public static AnalysisDisplayStyle CreateAnalysisDisplayStyle(Document document, string name,
            AnalysisDisplayMarkersAndTextSettings markersAndTextSettings, AnalysisDisplayColorSettings colorSettings,
            AnalysisDisplayLegendSettings legendSettings) =>
            Create(document, name, colorSettings, legendSettings, s => s.MarkersAndTextSettings = Copy(markersAndTextSettings));

        private static AnalysisDisplayStyle Create(Document document, string name, AnalysisDisplayColorSettings colorSettings,
            AnalysisDisplayLegendSettings legendSettings, Action<AnalysisDisplayStyle> setPresentation)
        {
            if (!IsNameUnique(document, name, null)) throw new ArgumentException("An analysis display style of that name exists.", nameof(name));
            var style = new AnalysisDisplayStyle { NameValue = name, ColorSettings = Copy(colorSettings), LegendSettings = Copy(legendSettings) };
            setPresentation(style);
            return document.AddElement(style);
        }

        /// <summary>The id of the style of that name, or InvalidElementId.</summary>
        public static ElementId FindByName(Document document, string name) =>
            document.AllElements.OfType<AnalysisDisplayStyle>().FirstOrDefault(s => s.Name == name)?.Id ?? ElementId.InvalidElementId;

        public static bool IsNameUnique(Document document, string name, AnalysisDisplayStyle excludedStyle) =>
            !document.AllElements.OfType<AnalysisDisplayStyle>().Any(s => s.Name == name && s != excludedStyle);

        public AnalysisDisplayColorSettings GetColorSettings() => Copy(ColorSettings);
        public void SetColorSettings(AnalysisDisplayColorSettings colorSettings) { Document?.NoteModified(this); ColorSettings = Copy(colorSettings); }
        public AnalysisDisplayLegendSettings GetLegendSettings() => Copy(LegendSettings);
        public void SetLegendSettings(AnalysisDisplayLegendSettings legendSettings) { Document?.NoteModified(this); LegendSettings = Copy(legendSettings); }
        public AnalysisDisplayColoredSurfaceSettings GetColoredSurfaceSettings() => Copy(ColoredSurfaceSettings);
        public void SetColoredSurfaceSettings(AnalysisDisplayColoredSurfaceSettings settings) { Document?.NoteModified(this); ColoredSurfaceSettings = Copy(settings); }
        public AnalysisDisplayMarkersAndTextSettings GetMarkersAndTextSettings() => Copy(MarkersAndTextSettings);
        public void SetMarkersAndTextSettings(AnalysisDisplayMarkersAndTextSettings settings) { Document?.NoteModified(this); MarkersAndTextSettings = Copy(settings); }

        /// <summary>Settings are values: a style keeps its own copy.</summary>
        private static T Copy<T>(T settings) where T : class =>
            settings == null ? null : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(settings));
    }
}
