// Stand-in for Autodesk Revit's API: dynamic model updaters. Registered updaters with triggers (an element
// filter or element ids, and a change type) run at Transaction.Commit with the ids changed in the transaction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public interface IUpdater
    {
        void Execute(UpdaterData data);
        UpdaterId GetUpdaterId();
        ChangePriority GetChangePriority();
        string GetUpdaterName();
        string GetAdditionalInformation();
    }

    /// <summary>
    /// Only three priorities are declared here, while Revit's ChangePriority has more, such as
    /// Annotations and GridsLevelsReferencePlanes.
    /// </summary>
    public enum ChangePriority { FloorsRoofsStructuralWalls, RoomsSpacesZones, Views }

    public class UpdaterId : IEquatable<UpdaterId>
    {
        public UpdaterId(AddInId addInId, Guid guid) { AddInId = addInId; Guid = guid; }
        public AddInId AddInId { get; }
        public Guid Guid { get; }
        public bool Equals(UpdaterId other) => !(other is null) && other.Guid == Guid && other.AddInId?.GetGUID() == AddInId?.GetGUID();
        public override bool Equals(object obj) => Equals(obj as UpdaterId);
        public override int GetHashCode() => Guid.GetHashCode();
    }

    /// <summary>A kind of change a trigger reacts to.</summary>
    public class ChangeType
    {
        internal enum Kind { Any, Geometry, ElementAddition, ElementDeletion }
        readonly Kind kind;
        ChangeType(Kind kind) { this.kind = kind; }

        internal static readonly ChangeType Any = new ChangeType(Kind.Any);
        internal static readonly ChangeType Geometry = new ChangeType(Kind.Geometry);
        internal static readonly ChangeType ElementAddition = new ChangeType(Kind.ElementAddition);
        internal static readonly ChangeType ElementDeletion = new ChangeType(Kind.ElementDeletion);

        internal bool Matches(Document.Changes c, long id) =>
            kind == Kind.Any ? c.Modified.Contains(id)
            : kind == Kind.Geometry ? c.GeometryModified.Contains(id)
            : kind == Kind.ElementAddition ? c.Added.Contains(id)
            : c.Deleted.ContainsKey(id);
    }

    /// <summary>What an updater is told at commit: the document and the ids that matched its triggers.</summary>
    public class UpdaterData
    {
        readonly Document doc;
        readonly List<ElementId> added, modified, deleted;

        internal UpdaterData(Document doc, IEnumerable<long> added, IEnumerable<long> modified, IEnumerable<long> deleted)
        {
            this.doc = doc;
            this.added = added.Distinct().Select(i => new ElementId(i)).ToList();
            this.modified = modified.Distinct().Select(i => new ElementId(i)).ToList();
            this.deleted = deleted.Distinct().Select(i => new ElementId(i)).ToList();
        }

        public Document GetDocument() => doc;
        public ICollection<ElementId> GetAddedElementIds() => added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => modified.ToList();
        public ICollection<ElementId> GetDeletedElementIds() => deleted.ToList();
    }

    public static class UpdaterRegistry
    {
        sealed class Trigger
        {
            public Document Doc;                 // null: any document
            public ElementFilter Filter;         // or
            public HashSet<long> Ids;
            public ChangeType Change;

            public bool Passes(Document doc, long id, Element e) =>
                (Doc == null || Doc == doc) && (Ids != null ? Ids.Contains(id) : e != null && Filter.PassesFilter(e));
        }

        sealed class Registration
        {
            public IUpdater Updater;
            public readonly List<Document> Docs = new List<Document>();   // empty: all documents
            public readonly List<Trigger> Triggers = new List<Trigger>();
            public bool AppliesTo(Document doc) => Docs.Count == 0 || Docs.Contains(doc);
        }

        static readonly List<Registration> registrations = new List<Registration>();

        static Registration Find(UpdaterId id) => registrations.FirstOrDefault(r => r.Updater.GetUpdaterId().Equals(id));

        static Registration Require(UpdaterId id) => Find(id) ?? throw new ArgumentException("The updater is not registered.");

        /// <summary>
        /// The isOptional argument is ignored in this stub. In Revit it decides whether a document
        /// that holds data from this updater warns when the updater is absent on opening.
        /// </summary>
        public static void RegisterUpdater(IUpdater updater, Document document, bool isOptional)
        {
            Registration r = Find(updater.GetUpdaterId());
            if (r == null) registrations.Add(r = new Registration { Updater = updater });
            else if (r.Docs.Count == 0 || r.Docs.Contains(document)) throw new InvalidOperationException("The updater is already registered for this document.");
            r.Updater = updater;    // the updater given last serves all its documents
            r.Docs.Add(document);
        }

        public static bool IsUpdaterRegistered(UpdaterId id, Document document) => Find(id)?.AppliesTo(document) == true;

        public static bool IsUpdaterRegistered(UpdaterId id) => Find(id) != null;

        public static void UnregisterUpdater(UpdaterId id, Document document)
        {
            Registration r = Require(id);
            r.Docs.Remove(document);
            r.Triggers.RemoveAll(t => t.Doc == document);
            if (r.Docs.Count == 0) registrations.Remove(r);
        }

        public static void AddTrigger(UpdaterId id, Document document, ElementFilter filter, ChangeType change) =>
            Require(id).Triggers.Add(new Trigger { Doc = document, Filter = filter, Change = change });

        public static void AddTrigger(UpdaterId id, Document document, ICollection<ElementId> elements, ChangeType change) =>
            Require(id).Triggers.Add(new Trigger { Doc = document, Ids = new HashSet<long>(elements.Select(e => e.Value)), Change = change });

        public static void RemoveDocumentTriggers(UpdaterId id, Document document) => Require(id).Triggers.RemoveAll(t => t.Doc == document);

        /// <summary>At commit: calls each updater whose triggers match a change made in the transaction.</summary>
        internal static void RunUpdaters(Document doc, Document.Changes changes)
        {
            IEnumerable<long> touched = changes.Added.Concat(changes.Modified).Concat(changes.Deleted.Keys).ToList();
            // Updaters run here in the order they were registered, and GetChangePriority is never
            // consulted, whereas Revit orders updaters by their change priority.
            foreach (Registration r in registrations.Where(r => r.AppliesTo(doc)).ToList())
            {
                List<long> added = new List<long>(), modified = new List<long>(), deleted = new List<long>();
                foreach (long id in touched)
                {
                    Element e = doc.GetElement(new ElementId(id)) ?? (changes.Deleted.TryGetValue(id, out Element d) ? d : null);
                    foreach (Trigger t in r.Triggers.Where(t => t.Change.Matches(changes, id) && t.Passes(doc, id, e)))
                        (changes.Added.Contains(id) ? added : changes.Deleted.ContainsKey(id) ? deleted : modified).Add(id);
                }
                if (added.Count + modified.Count + deleted.Count == 0) continue;
                try { r.Updater.Execute(new UpdaterData(doc, added, modified, deleted)); }
                catch (Exception ex) { Console.Error.WriteLine("Updater \"" + r.Updater.GetUpdaterName() + "\" failed: " + ex.Message); }
            }
        }
    }
}
