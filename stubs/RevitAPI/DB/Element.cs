// Stand-in for Autodesk Revit's API: what every element has besides its id and box (Core.cs): category,
// level, design option, phases, workset, location, and its extensible-storage entities.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        [JsonProperty] internal long DesignOptionIdValue = -1;
        [JsonProperty] internal long CreatedPhaseIdValue = -1;
        [JsonProperty] internal long DemolishedPhaseIdValue = -1;
        [JsonProperty] internal int WorksetIdValue = 0;
        /// <summary>Extensible-storage entities, by schema GUID.</summary>
        [JsonProperty] internal Dictionary<Guid, Entity> Entities;

        public Category Category => Category.Of(CategoryIdValue);
        public DesignOption DesignOption => Document?.GetElement(new ElementId(DesignOptionIdValue)) as DesignOption;
        public WorksetId WorksetId => new WorksetId(WorksetIdValue);
        public virtual Location Location => null;

        // ---------------------------------------------------------------- phases

        /// <summary>Whether the element has created/demolished phases (rooms and host objects do).</summary>
        public virtual bool HasPhases() => false;

        public ElementId CreatedPhaseId
        {
            get => new ElementId(CreatedPhaseIdValue);
            // Any id is stored here, unlike Revit, which rejects a created phase that is not valid
            // for the element.
            set { Document?.NoteModified(this); CreatedPhaseIdValue = value?.Value ?? -1; }
        }

        public ElementId DemolishedPhaseId
        {
            get => new ElementId(DemolishedPhaseIdValue);
            // Any id is stored here, unlike Revit, which rejects a demolished phase that is not
            // valid for the element.
            set { Document?.NoteModified(this); DemolishedPhaseIdValue = value?.Value ?? -1; }
        }

        int PhaseIndex(ElementId phaseId) => Document == null ? -1 : Document.Phases.IndexOf(phaseId);

        public bool IsPhaseCreatedValid(ElementId createdPhaseId) => HasPhases() && PhaseIndex(createdPhaseId) >= 0;

        public bool IsPhaseDemolishedValid(ElementId demolishedPhaseId)
        {
            int d = PhaseIndex(demolishedPhaseId);
            return HasPhases() && d >= 0 && d >= PhaseIndex(CreatedPhaseId);
        }

        /// <summary>The element's status in the given phase, from its created and demolished phases.</summary>
        public ElementOnPhaseStatus GetPhaseStatus(ElementId phaseId)
        {
            int p = PhaseIndex(phaseId);
            if (!HasPhases() || p < 0) return ElementOnPhaseStatus.None;
            int c = Math.Max(0, PhaseIndex(CreatedPhaseId));
            int d = PhaseIndex(DemolishedPhaseId);
            if (p < c) return ElementOnPhaseStatus.Future;
            if (p == c) return d == c ? ElementOnPhaseStatus.Temporary : ElementOnPhaseStatus.New;
            if (d < 0 || p < d) return ElementOnPhaseStatus.Existing;
            return p == d ? ElementOnPhaseStatus.Demolished : ElementOnPhaseStatus.Past;
        }

        // ---------------------------------------------------------------- change tracking

        public static ChangeType GetChangeTypeAny() => ChangeType.Any;
        public static ChangeType GetChangeTypeGeometry() => ChangeType.Geometry;
        public static ChangeType GetChangeTypeElementAddition() => ChangeType.ElementAddition;
        public static ChangeType GetChangeTypeElementDeletion() => ChangeType.ElementDeletion;

        /// <summary>Elements whose change this element follows (none in the stand-in: nothing is monitored).</summary>
        public ICollection<ElementId> GetMonitoredLocalElementIds() => new List<ElementId>();

        // ---------------------------------------------------------------- extensible storage

        /// <summary>The element's entity of the schema (a copy), or an invalid entity when it has none.</summary>
        public Entity GetEntity(Schema schema)
        {
            // A null schema gives an invalid entity in this stub, while Revit throws for a null
            // schema argument.
            if (schema != null && Entities != null && Entities.TryGetValue(schema.GUID, out Entity e)) return e.Clone();
            return new Entity();
        }

        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid()) throw new ArgumentException("The entity is not valid.");
            Document?.NoteModified(this);
            if (Entities == null) Entities = new Dictionary<Guid, Entity>();
            Entities[entity.SchemaGUID] = entity.Clone();
        }

        public bool DeleteEntity(Schema schema)
        {
            // A null schema returns false here instead of throwing, as Revit does for a null
            // argument.
            if (schema == null || Entities == null || !Entities.ContainsKey(schema.GUID)) return false;
            Document?.NoteModified(this);
            Entities.Remove(schema.GUID);
            return true;
        }

    }

    public class ElementType : Element { }

    public class WorksetId : IEquatable<WorksetId>
    {
        public WorksetId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public static WorksetId InvalidWorksetId => new WorksetId(-1);
        public bool Equals(WorksetId other) => !(other is null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as WorksetId);
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(WorksetId a, WorksetId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(WorksetId a, WorksetId b) => !(a == b);
    }

    public abstract class Location { }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; }
    }
}
