// Stand-in for the rendering service's client library (InsightRaaS): the SPD, the description of the model
// that is uploaded with a render request. Here it is JSON text of the model's levels, floors and rooms
// (boxes in feet, from the Revit stand-in's geometry) and the views it was exported for; the rendering
// stand-in reads the floors back to find the facade.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace InsightRaaS
{
    internal class SpdModel
    {
        public string Format { get; set; } = "SPD";
        public string ProductVersion { get; set; }
        public string DocumentTitle { get; set; }
        public List<string> Views { get; set; } = new List<string>();
        public List<SpdLevel> Levels { get; set; } = new List<SpdLevel>();
        public List<SpdElement> Floors { get; set; } = new List<SpdElement>();
        public List<SpdElement> Rooms { get; set; } = new List<SpdElement>();

        /// <summary>Describes the document's levels, floors and rooms for the views.</summary>
        internal static SpdModel FromDocument(Document document, Options options, List<string> viewNames, string productVersion)
        {
            SpdModel spd = new SpdModel { ProductVersion = productVersion, DocumentTitle = document.Title, Views = new List<string>(viewNames) };
            foreach (Level level in new FilteredElementCollector(document).OfClass(typeof(Level)).ToElements().OfType<Level>())
            {
                spd.Levels.Add(new SpdLevel { Id = level.Id.Value, Name = level.Name, Elevation = level.Elevation });
            }
            foreach (Floor floor in new FilteredElementCollector(document).OfClass(typeof(Floor)).ToElements().OfType<Floor>())
            {
                SpdElement element = Describe(floor, options);
                if (element != null)
                {
                    spd.Floors.Add(element);
                }
            }
            foreach (Room room in new FilteredElementCollector(document).WherePasses(new RoomFilter()).ToElements().OfType<Room>())
            {
                SpdElement element = Describe(room, options);
                if (element != null)
                {
                    element.Number = room.Number;
                    spd.Rooms.Add(element);
                }
            }
            return spd;
        }

        private static SpdElement Describe(Element element, Options options)
        {
            GeometryElement geometry = element.get_Geometry(options);
            BoundingBoxXYZ box = geometry?.GetBoundingBox();
            if (box == null)
            {
                return null;
            }
            return new SpdElement
            {
                Id = element.Id.Value,
                Name = element.Name,
                LevelId = element.LevelId.Value,
                Min = new[] { box.Min.X, box.Min.Y, box.Min.Z },
                Max = new[] { box.Max.X, box.Max.Y, box.Max.Z }
            };
        }
    }

    internal class SpdLevel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public double Elevation { get; set; }
    }

    /// <summary>A floor or room: its box (Min, Max: x, y, z in feet).</summary>
    internal class SpdElement
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public long LevelId { get; set; }
        public double[] Min { get; set; }
        public double[] Max { get; set; }
    }
}
