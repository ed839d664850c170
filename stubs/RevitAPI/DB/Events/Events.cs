// Stand-in for Autodesk Revit's API: document event arguments (DocumentOpened, DocumentClosing).
using System;

namespace Autodesk.Revit.DB.Events
{
    public class RevitAPIEventArgs : EventArgs
    {
        internal RevitAPIEventArgs(bool cancellable) { Cancellable = cancellable; }
        public bool Cancellable { get; }
    }

    /// <summary>Arguments of an event raised before an action; a cancellable action can be cancelled.</summary>
    public class RevitAPIPreEventArgs : RevitAPIEventArgs
    {
        bool cancelled;
        internal RevitAPIPreEventArgs(bool cancellable) : base(cancellable) { }

        public void Cancel()
        {
            if (!Cancellable) throw new InvalidOperationException("This event cannot be cancelled.");
            cancelled = true;
        }

        public bool IsCancelled() => cancelled;
    }

    public class DocumentOpenedEventArgs : RevitAPIEventArgs
    {
        internal DocumentOpenedEventArgs(Document document) : base(false) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentClosingEventArgs : RevitAPIPreEventArgs
    {
        internal DocumentClosingEventArgs(Document document, bool cancellable) : base(cancellable) { Document = document; }
        public Document Document { get; }
    }
}
