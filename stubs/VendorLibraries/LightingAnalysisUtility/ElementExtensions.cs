// Working replacement for the vendor's Autodesk.LightingAnalysis.Utility library: the element extension
// methods the add-in calls (parameter retrieval and a floor's thickness).
using Autodesk.Revit.DB;

namespace Autodesk.LightingAnalysis.Utility
{
    public static class ElementExtensions
    {
        /// <summary>The element's built-in parameter.</summary>
        public static Parameter ParameterRetrieval(this Element element, BuiltInParameter parameter)
        {
            return element.get_Parameter(parameter);
        }

        /// <summary>The floor's thickness in feet: the height of its geometry.</summary>
        public static double FloorThickness(this Floor floor)
        {
            BoundingBoxXYZ box = floor.get_Geometry(new Options()).GetBoundingBox();
            return box.Max.Z - box.Min.Z;
        }
    }
}
