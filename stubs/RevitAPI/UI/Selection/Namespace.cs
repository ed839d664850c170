// Stand-in for Autodesk Revit's API: the Autodesk.Revit.UI.Selection namespace, imported by the add-in but
// unused; this internal marker only makes the namespace exist.
namespace Autodesk.Revit.UI.Selection
{
    internal static class NamespaceMarker { }
}
