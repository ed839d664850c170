// Stand-in for Autodesk Revit's API: schedules (ViewSchedule, ScheduleDefinition, fields, filters, header table).
// A schedule lists the elements of one category; its fields are their parameters. Fields, filters, header
// groups and header cells persist with the model; the rows are computed from the model when asked for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// This stub declares five field types. Revit's ScheduleFieldType has more, such as ViewBased
    /// and RevitLinkInstance.
    /// </summary>
    public enum ScheduleFieldType { Instance, ElementType, Count, Formula, Percentage }

    public enum ScheduleHorizontalAlignment { Left, Center, Right }

    /// <summary>
    /// Revit's ScheduleFilterType also has text and value tests such as Contains, BeginsWith and
    /// HasValue, which this stub lacks.
    /// </summary>
    public enum ScheduleFilterType { Equal, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual }

    public enum SectionType { None, Header, Body, Summary, Footer }

    [JsonObject(MemberSerialization.OptIn)]
    public class ScheduleFieldId : IEquatable<ScheduleFieldId>
    {
        [JsonConstructor]
        public ScheduleFieldId(int integerValue) { IntegerValue = integerValue; }
        [JsonProperty] public int IntegerValue { get; private set; }
        public bool Equals(ScheduleFieldId other) => !(other is null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ScheduleFieldId);
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
    }

    /// <summary>A parameter that a schedule of the category can show.</summary>
    public class SchedulableField
    {
        private readonly string name;
        internal SchedulableField(ScheduleFieldType fieldType, ElementId parameterId, string name)
        {
            FieldType = fieldType;
            ParameterId = parameterId;
            this.name = name;
        }
        public ScheduleFieldType FieldType { get; }
        public ElementId ParameterId { get; }
        /// <summary>
        /// The document argument is ignored in this stub, where Revit uses it to resolve the
        /// field's name.
        /// </summary>
        public string GetName(Document document) => name;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class ScheduleField
    {
        [JsonProperty] internal int FieldIdValue;
        [JsonProperty] internal long ParameterIdValue;
        [JsonProperty] internal ScheduleFieldType FieldTypeValue;
        [JsonProperty] internal string NameValue = "";
        [JsonProperty] internal string ColumnHeadingValue;
        [JsonProperty] internal FormatOptions FormatOptionsValue = new FormatOptions();

        public ScheduleFieldId FieldId => new ScheduleFieldId(FieldIdValue);
        public ElementId ParameterId => new ElementId(ParameterIdValue);
        public ScheduleFieldType FieldType => FieldTypeValue;
        public string GetName() => NameValue;

        /// <summary>The column's heading; the field's name until set.</summary>
        public string ColumnHeading { get => ColumnHeadingValue ?? NameValue; set => ColumnHeadingValue = value; }

        [JsonProperty] public double GridColumnWidth { get; set; } = 1.0 / 12.0;
        [JsonProperty] public ScheduleHorizontalAlignment HorizontalAlignment { get; set; } = ScheduleHorizontalAlignment.Left;
        [JsonProperty] public bool IsHidden { get; set; }

        public FormatOptions GetFormatOptions() => new FormatOptions(FormatOptionsValue);
        public void SetFormatOptions(FormatOptions formatOptions) => FormatOptionsValue = new FormatOptions(formatOptions);
    }

    /// <summary>Keeps the rows whose field value compares to the filter's value (an id, a number or a text).</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ScheduleFilter
    {
        [JsonProperty] internal int FieldIdValue;
        [JsonProperty] internal ScheduleFilterType FilterTypeValue;
        [JsonProperty] internal long? ElementIdValue;
        [JsonProperty] internal double? DoubleValue;
        [JsonProperty] internal string StringValue;

        [JsonConstructor] private ScheduleFilter() { }

        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, ElementId value) : this(fieldId, filterType) { ElementIdValue = value.Value; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, double value) : this(fieldId, filterType) { DoubleValue = value; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, string value) : this(fieldId, filterType) { StringValue = value; }

        private ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType)
        {
            FieldIdValue = fieldId.IntegerValue;
            FilterTypeValue = filterType;
        }

        public ScheduleFieldId FieldId => new ScheduleFieldId(FieldIdValue);
        public ScheduleFilterType FilterType => FilterTypeValue;

        internal bool Passes(Element element, Parameter parameter)
        {
            int cmp;
            if (ElementIdValue.HasValue)
            {
                if (parameter == null) return FilterTypeValue == ScheduleFilterType.NotEqual;
                if (parameter.StorageType == StorageType.ElementId)
                    cmp = parameter.AsElementId().Value.CompareTo(ElementIdValue.Value);
                else   // a name shown for the id (e.g. the level's name)
                    cmp = string.CompareOrdinal(ScheduleDefinition.ValueText(element.Document, parameter, null), element.Document.GetElement(new ElementId(ElementIdValue.Value))?.Name ?? "");
            }
            else if (DoubleValue.HasValue)
            {
                if (parameter == null) return FilterTypeValue == ScheduleFilterType.NotEqual;
                double v = parameter.StorageType == StorageType.Integer ? parameter.AsInteger() : parameter.AsDouble();
                cmp = v.CompareTo(DoubleValue.Value);
            }
            else
            {
                string text = parameter == null ? "" : ScheduleDefinition.ValueText(element.Document, parameter, null);
                cmp = string.CompareOrdinal(text, StringValue ?? "");
            }
            switch (FilterTypeValue)
            {
                case ScheduleFilterType.Equal: return cmp == 0;
                case ScheduleFilterType.NotEqual: return cmp != 0;
                case ScheduleFilterType.GreaterThan: return cmp > 0;
                case ScheduleFilterType.GreaterThanOrEqual: return cmp >= 0;
                case ScheduleFilterType.LessThan: return cmp < 0;
                case ScheduleFilterType.LessThanOrEqual: return cmp <= 0;
                default: return false;
            }
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class ScheduleDefinition
    {
        internal const int MaxFilters = 8;

        [JsonProperty] internal List<ScheduleField> Fields = new List<ScheduleField>();
        [JsonProperty] internal List<ScheduleFilter> Filters = new List<ScheduleFilter>();
        [JsonProperty] internal int NextFieldId;

        /// <summary>The schedule that owns the definition (set when the schedule joins a document).</summary>
        internal ViewSchedule Schedule;

        /// <summary>The parameters that the elements of the schedule's category have.</summary>
        public IList<SchedulableField> GetSchedulableFields()
        {
            // Revit lists the category's schedulable fields, Count and type parameters among them,
            // even for a schedule with no elements. This stub offers only Instance fields for
            // parameters found on elements already in the model, so a category with no elements
            // gives an empty list.
            var fields = new List<SchedulableField>();
            var seen = new HashSet<long>();
            foreach (Element element in Schedule.ScheduledElements())
                foreach (Parameter p in ParametersOf(element))
                    if (seen.Add(p.Id.Value)) fields.Add(new SchedulableField(ScheduleFieldType.Instance, p.Id, p.Definition.Name));
            return fields;
        }

        public ScheduleField AddField(SchedulableField schedulableField)
        {
            Modified();
            // Nothing checks that the field is valid for this schedule's category, where Revit
            // throws an ArgumentException for such a field.
            var field = new ScheduleField
            {
                FieldIdValue = NextFieldId++,
                ParameterIdValue = schedulableField.ParameterId.Value,
                FieldTypeValue = schedulableField.FieldType,
                NameValue = schedulableField.GetName(Schedule?.Document),
            };
            Fields.Add(field);
            return field;
        }

        public int GetFieldCount() => Fields.Count;
        public ScheduleField GetField(int index) => Fields[index];
        public ScheduleFieldId GetFieldId(int index) => Fields[index].FieldId;

        /// <summary>Removes every field, and with them the filters and header groups that use them; field ids
        /// start again from 0.</summary>
        public void ClearFields()
        {
            Modified();
            NextFieldId = 0;
            Fields.Clear();
            Filters.Clear();
            Schedule?.HeaderGroups.Clear();
        }

        public bool CanFilter() => Filters.Count < MaxFilters;
        public int GetFilterCount() => Filters.Count;

        public void AddFilter(ScheduleFilter filter)
        {
            if (!Fields.Any(f => f.FieldIdValue == filter.FieldIdValue))
                throw new ArgumentException("The filter's field is not in the schedule.", nameof(filter));
            if (Filters.Count >= MaxFilters)
                throw new InvalidOperationException("The schedule already has the maximum number of filters.");
            Modified();
            Filters.Add(filter);
        }

        private void Modified() => Schedule?.Document?.NoteModified(Schedule);

        internal static IEnumerable<Parameter> ParametersOf(Element element) => element.Parameters.Cast<Parameter>();

        internal static Parameter FindParameter(Element element, long parameterId) =>
            ParametersOf(element).FirstOrDefault(p => p.Id.Value == parameterId);

        /// <summary>A parameter value as a schedule shows it.</summary>
        internal static string ValueText(Document doc, Parameter p, FormatOptions format)
        {
            if (p == null) return "";
            switch (p.StorageType)
            {
                case StorageType.String: return p.AsString() ?? "";
                case StorageType.Integer: return p.AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    ElementId id = p.AsElementId();
                    return doc.GetElement(id)?.Name ?? (id == ElementId.InvalidElementId ? "" : id.ToString());
                case StorageType.Double:
                    if (format != null && !format.UseDefault) return format.Format(p.AsDouble());
                    return p.AsValueString() ?? p.AsDouble().ToString(CultureInfo.InvariantCulture);
                default: return "";
            }
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal class ScheduleHeaderGroup
    {
        [JsonProperty] internal int Row;
        [JsonProperty] internal int Left;
        [JsonProperty] internal int Right;
        [JsonProperty] internal string Caption;
    }

    public class ViewSchedule : View
    {
        [JsonProperty] internal long ScheduledCategoryIdValue = -1;
        [JsonProperty] internal ScheduleDefinition DefinitionValue = new ScheduleDefinition();
        [JsonProperty] internal List<ScheduleHeaderGroup> HeaderGroups = new List<ScheduleHeaderGroup>();
        /// <summary>Header section cells, row by row (row 0 is the title row).</summary>
        [JsonProperty] internal List<Dictionary<int, string>> HeaderRows = new List<Dictionary<int, string>> { new Dictionary<int, string>() };

        public ViewSchedule() { CategoryIdValue = (long)BuiltInCategory.OST_Schedules; }

        public override ViewType ViewType => ViewType.Schedule;

        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId)
        {
            var schedule = new ViewSchedule { NameValue = UniqueViewName(document, "Schedule"), ScheduledCategoryIdValue = categoryId.Value };
            document.AddElement(schedule);
            return schedule;
        }

        internal override void OnAttached()
        {
            base.OnAttached();
            DefinitionValue.Schedule = this;
        }

        public ScheduleDefinition Definition => DefinitionValue;

        public TableData GetTableData() => new TableData(this);

        /// <summary>The rows are computed from the model whenever they are read, so there is nothing to refresh.</summary>
        public void RefreshData() { }

        private int VisibleColumnCount => DefinitionValue.Fields.Count(f => !f.IsHidden);

        public bool CanGroupHeaders(int top, int left, int bottom, int right) =>
            top == bottom && top >= 0 && top <= HeaderGroups.Select(g => g.Row + 1).DefaultIfEmpty(0).Max()
            && left >= 0 && left <= right && right < VisibleColumnCount
            && !HeaderGroups.Any(g => g.Row == top && g.Left <= right && left <= g.Right);

        public void GroupHeaders(int top, int left, int bottom, int right, string caption)
        {
            if (!CanGroupHeaders(top, left, bottom, right)) throw new ArgumentException("The header cells cannot be grouped.");
            Document?.NoteModified(this);
            HeaderGroups.Add(new ScheduleHeaderGroup { Row = top, Left = left, Right = right, Caption = caption });
        }

        internal IEnumerable<Element> ScheduledElements() =>
            Document.AllElements.Where(e => e.CategoryIdValue == ScheduledCategoryIdValue && !(e is View));

        /// <summary>
        /// Stand-in only: the schedule as text. The header rows, the header groups, the column headings, then one
        /// tab-separated line per element that passes the filters.
        /// </summary>
        public string GetTableText()
        {
            var sb = new StringBuilder();
            TableSectionData header = GetTableData().GetSectionData(SectionType.Header);
            for (int r = 0; r < header.NumberOfRows; r++)
                sb.AppendLine(string.Join("\t", HeaderRows[r].OrderBy(kv => kv.Key).Select(kv => kv.Value).DefaultIfEmpty(header.GetCellText(r, 0))));
            foreach (IGrouping<int, ScheduleHeaderGroup> row in HeaderGroups.GroupBy(g => g.Row).OrderBy(g => g.Key))
                sb.AppendLine(string.Join("\t", row.OrderBy(g => g.Left).Select(g => $"[{g.Left}-{g.Right}] {g.Caption}")));
            List<ScheduleField> fields = DefinitionValue.Fields.Where(f => !f.IsHidden).ToList();
            sb.AppendLine(string.Join("\t", fields.Select(f => f.ColumnHeading)));
            foreach (Element e in ScheduledElements())
            {
                bool passes = DefinitionValue.Filters.All(flt =>
                {
                    ScheduleField field = DefinitionValue.Fields.First(f => f.FieldIdValue == flt.FieldIdValue);
                    return flt.Passes(e, ScheduleDefinition.FindParameter(e, field.ParameterIdValue));
                });
                if (passes)
                    sb.AppendLine(string.Join("\t", fields.Select(f => ScheduleDefinition.ValueText(Document, ScheduleDefinition.FindParameter(e, f.ParameterIdValue), f.FormatOptionsValue))));
            }
            return sb.ToString();
        }
    }

    public class TableData
    {
        private readonly ViewSchedule schedule;
        internal TableData(ViewSchedule schedule) { this.schedule = schedule; }

        /// <summary>The header section (title row first); other sections are not modelled.</summary>
        public TableSectionData GetSectionData(SectionType sectionType) =>
            sectionType == SectionType.Header ? new TableSectionData(schedule) : null;
    }

    /// <summary>The header section of a schedule: rows of text cells, the first being the title.</summary>
    public class TableSectionData
    {
        private readonly ViewSchedule schedule;
        internal TableSectionData(ViewSchedule schedule) { this.schedule = schedule; }

        private List<Dictionary<int, string>> Rows => schedule.HeaderRows;

        public int FirstRowNumber => 0;
        public int FirstColumnNumber => 0;
        public int NumberOfRows => Rows.Count;
        public int NumberOfColumns => Math.Max(1, schedule.Definition.Fields.Count(f => !f.IsHidden));

        public void InsertRow(int row)
        {
            if (row < 0 || row > Rows.Count) throw new ArgumentOutOfRangeException(nameof(row));
            schedule.Document?.NoteModified(schedule);
            Rows.Insert(row, new Dictionary<int, string>());
        }

        public void SetCellText(int row, int column, string text)
        {
            if (row < 0 || row >= Rows.Count) throw new ArgumentOutOfRangeException(nameof(row));
            schedule.Document?.NoteModified(schedule);
            Rows[row][column] = text;
        }

        /// <summary>The cell's text; the title cell shows the schedule's name until set.</summary>
        public string GetCellText(int row, int column)
        {
            if (row < 0 || row >= Rows.Count) throw new ArgumentOutOfRangeException(nameof(row));
            if (Rows[row].TryGetValue(column, out string text)) return text;
            return row == 0 && column == FirstColumnNumber ? schedule.Name : "";
        }
    }
}
