// Stand-in for Autodesk Revit's API: rooms. A room is a box (its BoxMin/BoxMax, from its level up); its area
// is the box's plan area in square feet, its location point the centre of its floor, its phase CreatedPhaseId.
using Newtonsoft.Json;

namespace Autodesk.Revit.DB.Architecture
{
    public class SpatialElement : Element
    {
        [JsonProperty] internal string NumberValue = "";

        public string Number { get => NumberValue; set { Document?.NoteModified(this); NumberValue = value ?? ""; } }
        public Level Level => Document?.GetElement(LevelId) as Level;

        /// <summary>Plan area in square feet; 0 for a room that is not placed (no box).</summary>
        public double Area => BoxMin == null || BoxMax == null ? 0.0 : (BoxMax.X - BoxMin.X) * (BoxMax.Y - BoxMin.Y);

        public override bool HasPhases() => true;
    }

    public partial class Room : SpatialElement
    {
        public Room() { CategoryIdValue = (long)BuiltInCategory.OST_Rooms; }

        public override Location Location =>
            BoxMin == null || BoxMax == null ? null : new LocationPoint(new XYZ((BoxMin.X + BoxMax.X) / 2, (BoxMin.Y + BoxMax.Y) / 2, BoxMin.Z));
    }

    public class RoomFilter : ElementFilter
    {
        public override bool PassesFilter(Element element) => element is Room;
    }
}
