// Stand-in for Autodesk Revit's API: the document's state and services beyond its element table (Core.cs):
// application, flags, save and close, deletion, project and site information, phases, open transactions,
// the changes made in the open transaction (for updaters) and the snapshots that transactions roll back to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        [JsonProperty] internal long ActiveDesignOptionIdValue = -1;
        /// <summary>The schemas of the entities stored in the model (written on save, registered on load).</summary>
        [JsonProperty] internal List<Schema> Schemas = new List<Schema>();

        public Autodesk.Revit.ApplicationServices.Application Application { get; internal set; }

        public bool IsFamilyDocument => false;
        public bool IsLinked { get; internal set; }
        public bool IsReadOnly => false;
        public bool IsWorkshared => false;
        /// <summary>True while a transaction is open.</summary>
        public bool IsModifiable => OpenTransaction != null;
        /// <summary>True when a transaction was committed since the last save.</summary>
        public bool IsModified { get; internal set; }

        /// <summary>Raised before this document closes; handlers may cancel.</summary>
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public ProjectInfo ProjectInformation => AllElements.OfType<ProjectInfo>().FirstOrDefault();
        public ProjectLocation ActiveProjectLocation => AllElements.OfType<ProjectLocation>().FirstOrDefault();
        public SiteLocation SiteLocation => AllElements.OfType<SiteLocation>().FirstOrDefault();
        public PhaseArray Phases => new PhaseArray(AllElements.OfType<Phase>());
        public Units GetUnits() => new Units();

        // ---------------------------------------------------------------- save and close

        public void Save()
        {
            if (string.IsNullOrEmpty(PathName)) throw new InvalidOperationException("The document has not been saved yet: it has no file to save to.");
            SaveAs(PathName);
        }

        public void SaveAs(string filepath)
        {
            if (IsModifiable || Groups.Count > 0) throw new InvalidOperationException("The document cannot be saved while a transaction or transaction group is open.");
            if (IsLinked) throw new InvalidOperationException("A linked document cannot be saved.");
            WriteTo(filepath);
        }

        /// <summary>
        /// Closes the document: raises DocumentClosing (application and document handlers; cancellable), then saves
        /// it if asked and it was modified, and removes it from the application. False if a handler cancelled.
        /// </summary>
        public bool Close(bool saveModified)
        {
            DocumentClosingEventArgs args = new DocumentClosingEventArgs(this, true);
            Application?.RaiseDocumentClosing(args);
            DocumentClosing?.Invoke(Application, args);
            if (args.IsCancelled()) return false;
            if (saveModified && IsModified && !string.IsNullOrEmpty(PathName)) Save();
            Application?.RemoveDocument(this);
            return true;
        }

        // ---------------------------------------------------------------- deletion

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            RequireModifiable();
            if (elementId == null || !ElementTable.TryGetValue(elementId.Value, out Element e)) throw new ArgumentException("The element does not exist in the document.");
            NoteDeleted(e);
            RemoveElement(e.IdValue);
            e.Document = null;
            return new List<ElementId> { elementId };
        }

        // ---------------------------------------------------------------- transactions and changes

        internal Transaction OpenTransaction;
        internal readonly List<TransactionGroup> Groups = new List<TransactionGroup>();

        /// <summary>Changes made in the open transaction, for the updaters run at commit.</summary>
        internal sealed class Changes
        {
            public readonly HashSet<long> Added = new HashSet<long>();
            public readonly HashSet<long> Modified = new HashSet<long>();
            public readonly HashSet<long> GeometryModified = new HashSet<long>();
            public readonly Dictionary<long, Element> Deleted = new Dictionary<long, Element>();
        }

        internal Changes PendingChanges = new Changes();

        /// <summary>Throws unless a transaction is open (or the document is being read from file).</summary>
        internal void RequireModifiable()
        {
            if (loading) return;
            if (!IsModifiable) throw new InvalidOperationException("Attempt to modify the model outside of a transaction.");
        }

        /// <summary>
        /// Call before changing an element's persistent state: it checks that a transaction is open and records
        /// the change (geometry: the element's shape or extent changed).
        /// </summary>
        internal void NoteModified(Element e, bool geometry = false)
        {
            if (loading || e.Document != this) return;
            RequireModifiable();
            if (PendingChanges.Added.Contains(e.IdValue)) return;
            PendingChanges.Modified.Add(e.IdValue);
            if (geometry) PendingChanges.GeometryModified.Add(e.IdValue);
        }

        internal void NoteAdded(long id) => PendingChanges.Added.Add(id);

        internal void NoteDeleted(Element e)
        {
            if (PendingChanges.Added.Remove(e.IdValue)) return;
            PendingChanges.Modified.Remove(e.IdValue);
            PendingChanges.Deleted[e.IdValue] = e;
        }

        static readonly JsonSerializerSettings SnapshotSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Include,
        };

        /// <summary>The whole model as text, to roll back to.</summary>
        internal string TakeSnapshot()
        {
            Elements = AllElements.ToList();
            try { return JsonConvert.SerializeObject(this, typeof(Document), SnapshotSettings); }
            finally { Elements = new List<Element>(); }
        }

        /// <summary>
        /// Puts the model back as it was in the snapshot. Elements that still exist keep their objects (filled
        /// again from the snapshot), so references the add-in holds stay good; the active view is UI state and stays.
        /// </summary>
        internal void RestoreSnapshot(string snapshot)
        {
            long activeView = ActiveViewIdValue;
            JsonSerializer serializer = JsonSerializer.Create(SnapshotSettings);
            JObject root = JObject.Parse(snapshot);
            JArray elements = (JArray)root["Elements"];
            root.Remove("Elements");
            using (JsonReader reader = root.CreateReader()) serializer.Populate(reader, this);
            Elements = new List<Element>();

            Dictionary<long, Element> old = new Dictionary<long, Element>(ElementTable);
            ElementTable.Clear();
            loading = true;
            try
            {
                foreach (JObject item in elements.Cast<JObject>())
                {
                    long id = item["IdValue"].Value<long>();
                    Element e;
                    if (old.TryGetValue(id, out e) && (string)item["$type"] == TypeNameOf(e))
                    {
                        item.Remove("$type");
                        using (JsonReader reader = item.CreateReader()) serializer.Populate(reader, e);
                    }
                    else e = item.ToObject<Element>(serializer);
                    AddElement(e);
                }
            }
            finally { loading = false; }
            foreach (Element gone in old.Values.Where(e => !ElementTable.ContainsKey(e.IdValue))) gone.Document = null;
            ActiveViewIdValue = activeView;
        }

        static string TypeNameOf(Element e) => e.GetType() == typeof(Element) ? null : e.GetType().FullName + ", " + e.GetType().Assembly.GetName().Name;

        // ---------------------------------------------------------------- model file hooks

        /// <summary>Before writing the file: keep the schemas of all stored entities (and their sub-schemas).</summary>
        void OnSaving()
        {
            Dictionary<Guid, Schema> used = new Dictionary<Guid, Schema>();
            foreach (Element e in AllElements)
                if (e.Entities != null)
                    foreach (Entity entity in e.Entities.Values) entity.CollectSchemas(used);
            Schemas = used.Values.OrderBy(s => s.GUID).ToList();
        }

        /// <summary>After reading the file: make its schemas known to Schema.Lookup.</summary>
        void OnLoading()
        {
            foreach (Schema s in Schemas ?? new List<Schema>()) Schema.RegisterLoaded(s);
        }
    }
}
