// Stand-in for Autodesk Revit's API: the Autodesk.Revit.Exceptions namespace, which the add-in imports but
// uses nothing from. The stand-in throws System exceptions; this internal marker only makes the namespace exist
// (an exception name here would make "catch (Exception)" ambiguous in the add-in).
namespace Autodesk.Revit.Exceptions
{
    internal static class NamespaceMarker { }
}
