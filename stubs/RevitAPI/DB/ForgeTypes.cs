// Stand-in for Autodesk Revit's API: ForgeTypeId and the spec, unit and group identifiers the add-in uses,
// with UnitUtils converting between the internal units (feet, square feet, radians) and display units.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>An identifier of a spec, unit, symbol or group; equal when the type ids are equal.</summary>
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId() : this("") { }
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }

        public string TypeId { get; }

        public bool Equals(ForgeTypeId other) => !(other is null) && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public override string ToString() => TypeId;
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Area => new ForgeTypeId("autodesk.spec.aec:area");
        public static ForgeTypeId Illuminance => new ForgeTypeId("autodesk.spec.aec.electrical:illuminance");
        public static ForgeTypeId Length => new ForgeTypeId("autodesk.spec.aec:length");
        public static ForgeTypeId Number => new ForgeTypeId("autodesk.spec.aec:number");

        public static class String
        {
            public static ForgeTypeId Text => new ForgeTypeId("autodesk.spec:spec.string");
        }

        public static class Int
        {
            public static ForgeTypeId Integer => new ForgeTypeId("autodesk.spec:spec.int64");
        }

        public static class Boolean
        {
            public static ForgeTypeId YesNo => new ForgeTypeId("autodesk.spec:spec.bool");
        }

        /// <summary>How values of a spec are stored in a parameter.</summary>
        internal static StorageType StorageOf(ForgeTypeId spec)
        {
            if (spec == String.Text) return StorageType.String;
            if (spec == Int.Integer || spec == Boolean.YesNo) return StorageType.Integer;
            return StorageType.Double;
        }
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Feet => new ForgeTypeId("autodesk.unit.unit:feet");
        public static ForgeTypeId Meters => new ForgeTypeId("autodesk.unit.unit:meters");
        public static ForgeTypeId SquareFeet => new ForgeTypeId("autodesk.unit.unit:squareFeet");
        public static ForgeTypeId SquareMeters => new ForgeTypeId("autodesk.unit.unit:squareMeters");
        public static ForgeTypeId Degrees => new ForgeTypeId("autodesk.unit.unit:degrees");
        public static ForgeTypeId Lux => new ForgeTypeId("autodesk.unit.unit:lux");
        public static ForgeTypeId Fixed => new ForgeTypeId("autodesk.unit.unit:fixed");
    }

    public static class GroupTypeId
    {
        public static ForgeTypeId Data => new ForgeTypeId("autodesk.parameter.group:data");
        public static ForgeTypeId AnalysisResults => new ForgeTypeId("autodesk.parameter.group:analysisResults");
    }

    public static class UnitUtils
    {
        // How many display units make one internal unit (feet, square feet, radians; lux and plain numbers are internal).
        static readonly Dictionary<ForgeTypeId, double> PerInternal = new Dictionary<ForgeTypeId, double>
        {
            { UnitTypeId.Meters, 0.3048 },
            { UnitTypeId.SquareMeters, 0.3048 * 0.3048 },
            { UnitTypeId.Degrees, 180.0 / Math.PI },
        };

        static double Factor(ForgeTypeId unit) => unit != null && PerInternal.TryGetValue(unit, out double f) ? f : 1.0;

        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * Factor(unitTypeId);
        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value / Factor(unitTypeId);
    }
}
