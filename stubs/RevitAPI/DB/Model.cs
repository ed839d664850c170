// Stand-in for Autodesk Revit's API: the model elements the add-in reads (levels, floors, project information,
// site and project location, base points, design options, phases, links) and the small collection types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public class Level : Element
    {
        [JsonProperty] internal double ElevationValue;

        public Level() { CategoryIdValue = (long)BuiltInCategory.OST_Levels; }

        /// <summary>Elevation in feet.</summary>
        public double Elevation
        {
            get => ElevationValue;
            set { Document?.NoteModified(this); ElevationValue = value; }
        }
    }

    public class HostObject : Element
    {
        public override bool HasPhases() => true;
    }

    /// <summary>A floor: a box whose top is its level's elevation plus its height offset.</summary>
    public partial class Floor : HostObject
    {
        public Floor() { CategoryIdValue = (long)BuiltInCategory.OST_Floors; }

        double LevelElevation => (Document?.GetElement(LevelId) as Level)?.Elevation ?? 0.0;

        /// <summary>Height of the top face above the level (FLOOR_HEIGHTABOVELEVEL_PARAM); setting it moves the floor.</summary>
        internal double HeightAboveLevel
        {
            get => BoxMax == null ? 0.0 : BoxMax.Z - LevelElevation;
            set
            {
                if (BoxMax == null) return;
                Document?.NoteModified(this, geometry: true);
                XYZ d = new XYZ(0, 0, value - HeightAboveLevel);
                BoxMin += d;
                BoxMax += d;
            }
        }
    }

    public class ProjectInfo : Element
    {
        public ProjectInfo() { CategoryIdValue = (long)BuiltInCategory.OST_ProjectInformation; }
    }

    /// <summary>The site: latitude and longitude in radians, time zone in hours from UTC.</summary>
    public class SiteLocation : Element
    {
        [JsonProperty] internal double LatitudeValue;
        [JsonProperty] internal double LongitudeValue;
        [JsonProperty] internal double TimeZoneValue;
        [JsonProperty] internal string PlaceNameValue = "";
        [JsonProperty] internal string WeatherStationNameValue = "";

        public double Latitude { get => LatitudeValue; set { Document?.NoteModified(this); LatitudeValue = value; } }
        public double Longitude { get => LongitudeValue; set { Document?.NoteModified(this); LongitudeValue = value; } }
        public double TimeZone { get => TimeZoneValue; set { Document?.NoteModified(this); TimeZoneValue = value; } }
        public string PlaceName { get => PlaceNameValue; set { Document?.NoteModified(this); PlaceNameValue = value ?? ""; } }
        public string WeatherStationName => WeatherStationNameValue;
    }

    public class ProjectLocation : Element
    {
        [JsonProperty] internal long SiteLocationIdValue = -1;

        public SiteLocation GetSiteLocation() => Document?.GetElement(new ElementId(SiteLocationIdValue)) as SiteLocation;
    }

    /// <summary>The project base point, or the survey point when IsShared.</summary>
    public class BasePoint : Element
    {
        [JsonProperty] internal bool IsSharedValue;

        public BasePoint() { CategoryIdValue = (long)BuiltInCategory.OST_ProjectBasePoint; }
        public bool IsShared => IsSharedValue;
    }

    public class DesignOption : Element
    {
        [JsonProperty] internal long OptionSetIdValue = -1;
        [JsonProperty] internal bool IsPrimaryValue;

        public bool IsPrimary => IsPrimaryValue;

        /// <summary>The design option being edited in the document, or InvalidElementId (main model).</summary>
        public static ElementId GetActiveDesignOptionId(Document document) => new ElementId(document.ActiveDesignOptionIdValue);
    }

    /// <summary>A set of design options (its primary option is the one marked IsPrimary).</summary>
    public class DesignOptionSet : Element
    {
        internal ElementId PrimaryOptionId =>
            Document?.AllElements.OfType<DesignOption>().FirstOrDefault(o => o.OptionSetIdValue == IdValue && o.IsPrimary)?.Id
            ?? ElementId.InvalidElementId;
    }

    public class Phase : Element { }

    /// <summary>The document's phases, in their order (by id: the order in which they were made).</summary>
    public class PhaseArray : IEnumerable
    {
        readonly List<Phase> phases;
        internal PhaseArray(IEnumerable<Phase> phases) { this.phases = phases.ToList(); }

        public int Size => phases.Count;
        public Phase get_Item(int index) => phases[index];
        public IEnumerator GetEnumerator() => phases.GetEnumerator();

        internal int IndexOf(ElementId id) => id == null ? -1 : phases.FindIndex(p => p.IdValue == id.Value);
        internal ElementId LastPhaseId => phases.Count == 0 ? ElementId.InvalidElementId : phases[phases.Count - 1].Id;
    }

    /// <summary>A linked model: its file path relative to the host model (or absolute).</summary>
    public class RevitLinkInstance : Element
    {
        [JsonProperty] internal string LinkPathValue = "";
        Document linked;

        public RevitLinkInstance() { CategoryIdValue = (long)BuiltInCategory.OST_RvtLinks; }

        /// <summary>The linked document, read from its file the first time (null when the file is missing).</summary>
        public Document GetLinkDocument()
        {
            // Revit gives the linked document only while the link is loaded and never reads the
            // file itself; this stub reads the file on the first call and adds the document to the
            // application's documents.
            if (linked != null) return linked;
            string dir = Path.GetDirectoryName(Document?.PathName ?? "");
            string path = Path.IsPathRooted(LinkPathValue) ? LinkPathValue : Path.Combine(string.IsNullOrEmpty(dir) ? "." : dir, LinkPathValue);
            if (LinkPathValue.Length == 0 || !File.Exists(path)) return null;
            linked = Document.Load(path);
            linked.IsLinked = true;
            linked.Application = Document.Application;
            Document.Application?.Documents.items.Add(linked);
            return linked;
        }
    }

    public class ElementSet : IEnumerable
    {
        readonly List<Element> items = new List<Element>();
        public bool Insert(Element element)
        {
            if (element == null || items.Contains(element)) return false;
            items.Add(element);
            return true;
        }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>The documents open in the application (linked ones included once read).</summary>
    public class DocumentSet : IEnumerable
    {
        internal readonly List<Document> items = new List<Document>();
        internal bool Contains(Document document) => items.Contains(document);
        public DocumentSetIterator ForwardIterator() => new DocumentSetIterator(items.ToList());
        public IEnumerator GetEnumerator() => items.ToList().GetEnumerator();
    }

    public class DocumentSetIterator : IEnumerator
    {
        readonly List<Document> items;
        int position = -1;
        internal DocumentSetIterator(List<Document> items) { this.items = items; }
        public bool MoveNext() => ++position < items.Count;
        public void Reset() => position = -1;
        public object Current => position >= 0 && position < items.Count ? items[position] : null;
    }

    public class AddInId
    {
        readonly Guid guid;
        public AddInId(Guid val) { guid = val; }
        public Guid GetGUID() => guid;
    }
}
