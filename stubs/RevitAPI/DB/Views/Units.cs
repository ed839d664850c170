// Stand-in for Autodesk Revit's API: the document's units (Units, FormatOptions) and ExportUtils.
using System;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    /// <summary>How a value is shown: its unit, its symbol, its rounding.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FormatOptions
    {
        [JsonProperty] internal string UnitTypeIdValue = "";
        [JsonProperty] internal string SymbolTypeIdValue = "";

        public FormatOptions() { }
        public FormatOptions(ForgeTypeId unitTypeId) { SetUnitTypeId(unitTypeId); }
        public FormatOptions(FormatOptions other)
        {
            UnitTypeIdValue = other.UnitTypeIdValue;
            SymbolTypeIdValue = other.SymbolTypeIdValue;
            UseDefault = other.UseDefault;
            Accuracy = other.Accuracy;
            SuppressTrailingZeros = other.SuppressTrailingZeros;
        }

        [JsonProperty] public bool UseDefault { get; set; } = true;
        [JsonProperty] public double Accuracy { get; set; } = 0.01;
        [JsonProperty] public bool SuppressTrailingZeros { get; set; }

        public ForgeTypeId GetUnitTypeId() => new ForgeTypeId(UnitTypeIdValue);
        public void SetUnitTypeId(ForgeTypeId unitTypeId) => UnitTypeIdValue = unitTypeId?.TypeId ?? "";
        public ForgeTypeId GetSymbolTypeId() => new ForgeTypeId(SymbolTypeIdValue);
        public void SetSymbolTypeId(ForgeTypeId symbolTypeId) => SymbolTypeIdValue = symbolTypeId?.TypeId ?? "";

        /// <summary>Decimal units can drop trailing zeros; fractional ones cannot.</summary>
        public bool CanSuppressTrailingZeros() => UnitTypeIdValue.IndexOf("fractional", StringComparison.OrdinalIgnoreCase) < 0;

        /// <summary>The value (in internal units) in this format's unit, rounded to its accuracy.</summary>
        internal string Format(double internalValue)
        {
            double value = UnitUtils.ConvertFromInternalUnits(internalValue, GetUnitTypeId());
            int decimals = Accuracy > 0 ? Math.Max(0, (int)Math.Round(-Math.Log10(Accuracy))) : 2;
            double rounded = Accuracy > 0 ? Math.Round(value / Accuracy) * Accuracy : value;
            return rounded.ToString((SuppressTrailingZeros ? "0." + new string('#', decimals) : "F" + decimals), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The project's units: a format per spec (areas in square feet, lengths in feet by default).</summary>
    public class Units
    {
        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId)
        {
            if (specTypeId == SpecTypeId.Area) return new FormatOptions(UnitTypeId.SquareFeet) { UseDefault = false };
            if (specTypeId == SpecTypeId.Length) return new FormatOptions(UnitTypeId.Feet) { UseDefault = false };
            return new FormatOptions(UnitTypeId.Fixed) { UseDefault = false };
        }
    }

    public static class ExportUtils
    {
        /// <summary>The document's gbXML id: the model's own guid, kept in the model file.</summary>
        public static Guid GetGBXMLDocumentId(Document document) => document.ModelGuid;
    }
}
