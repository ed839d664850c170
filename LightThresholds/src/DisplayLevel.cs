// A level entry of the analysis dialog's level list:
// the level's name, elevation and id; the list shows the name.
using Autodesk.Revit.DB;

namespace LightThresholds
{
    public class DisplayLevel
    {
        public DisplayLevel(string name, double elevation, ElementId id)
        {
            Name = name;
            Elevation = elevation;
            ID = id;
        }

        public string Name { get; private set; }

        public double Elevation { get; private set; }

        public ElementId ID { get; private set; }

        /// <summary>
        /// The level list shows ToString, so this is the text the user picks from.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
