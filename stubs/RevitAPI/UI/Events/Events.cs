// Stand-in for Autodesk Revit's API: UI event arguments (Idling, ViewActivated, command binding events).
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    /// <summary>
    /// This stub's IdlingEventArgs is empty, unlike Revit's, which also offers SetRaiseWithoutDelay
    /// to ask for Idling again without waiting.
    /// </summary>
    public class IdlingEventArgs : EventArgs
    {
        internal IdlingEventArgs() { }
    }

    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(Document document, View previous, View current)
        {
            Document = document;
            PreviousActiveView = previous;
            CurrentActiveView = current;
        }
        public Document Document { get; }
        public View PreviousActiveView { get; }
        public View CurrentActiveView { get; }
    }

    public class ExecutedEventArgs : EventArgs
    {
        public ExecutedEventArgs(Document activeDocument) { ActiveDocument = activeDocument; }
        public Document ActiveDocument { get; }
    }

    public class CanExecuteEventArgs : EventArgs
    {
        public CanExecuteEventArgs(Document activeDocument) { ActiveDocument = activeDocument; }
        public Document ActiveDocument { get; }
        public bool CanExecute { get; set; }
    }
}
