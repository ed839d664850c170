// Stand-in for Autodesk Revit's API: the UI side of the application. UIApplication holds the active document's
// UIDocument and raises Idling and ViewActivated; UIControlledApplication is what an add-in gets at start-up
// (its ViewActivated is the UIApplication's). The host opens models with OpenAndActivateDocument and pumps
// Idling with RaiseIdling.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    /// <summary>What a command is given: the application and the active view (set by the host).</summary>
    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
        public View View { get; set; }
    }

    public class UIApplication
    {
        readonly Dictionary<Document, UIDocument> uiDocuments = new Dictionary<Document, UIDocument>();
        Document active;

        public UIApplication(Autodesk.Revit.ApplicationServices.Application application)
        {
            Application = application ?? throw new ArgumentNullException(nameof(application));
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }

        /// <summary>The add-in being run (the host sets it before calling the add-in).</summary>
        public AddInId ActiveAddInId { get; set; }

        /// <summary>The active document's UIDocument, or null when no document is open.</summary>
        public UIDocument ActiveUIDocument
        {
            get
            {
                if (active != null && !Application.Documents.Contains(active))
                {
                    uiDocuments.Remove(active);
                    active = Application.Documents.Cast<Document>().LastOrDefault(d => uiDocuments.ContainsKey(d));
                }
                return active == null ? null : uiDocuments[active];
            }
        }

        public event EventHandler<IdlingEventArgs> Idling;
        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        /// <summary>Stand-in only: whether anything is subscribed to Idling.</summary>
        public bool HasIdlingHandlers => Idling != null;

        /// <summary>Stand-in only: raises Idling once, with this UIApplication as sender.</summary>
        public void RaiseIdling() => Idling?.Invoke(this, new IdlingEventArgs());

        /// <summary>
        /// Stand-in only: opens a model file (raising DocumentOpened), makes it the active document and, when the
        /// model has a 3D view, activates it (raising ViewActivated).
        /// </summary>
        public UIDocument OpenAndActivateDocument(string path)
        {
            Document doc = Application.OpenDocumentFile(path);
            UIDocument uiDoc = new UIDocument(this, doc);
            uiDocuments[doc] = uiDoc;
            active = doc;
            View3D view = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().FirstOrDefault(v => v.Id.Value == doc.ActiveViewIdValue)
                ?? new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().FirstOrDefault();
            doc.ActiveViewIdValue = -1;
            if (view != null) uiDoc.ActiveView = view;
            return uiDoc;
        }

        internal void RaiseViewActivated(ViewActivatedEventArgs args) => ViewActivated?.Invoke(this, args);
    }

    public class UIDocument
    {
        readonly UIApplication uiApp;

        internal UIDocument(UIApplication uiApp, Document document) { this.uiApp = uiApp; Document = document; }

        public Document Document { get; }

        /// <summary>The active view; setting it activates the view and raises ViewActivated.</summary>
        public View ActiveView
        {
            get => Document.GetElement(new ElementId(Document.ActiveViewIdValue)) as View;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                View previous = ActiveView;
                Document.ActiveViewIdValue = value.Id.Value;
                if (previous == null || previous.Id != value.Id) uiApp.RaiseViewActivated(new ViewActivatedEventArgs(Document, previous, value));
            }
        }

        public View ActiveGraphicalView => ActiveView;

        public void RefreshActiveView() { }

        /// <summary>
        /// Save As with its file dialog: the stand-in has no dialog, so a document that has no file yet is
        /// treated as the user cancelling the dialog; one that has a file is saved to it.
        /// </summary>
        public void SaveAs()
        {
            if (string.IsNullOrEmpty(Document.PathName)) throw new OperationCanceledException("The Save As dialog was cancelled.");
            Document.SaveAs(Document.PathName);
        }
    }

    /// <summary>What an add-in is given at start-up and shut-down: ribbon, and the application's events.</summary>
    public class UIControlledApplication
    {
        readonly UIApplication uiApp;
        readonly Dictionary<Tab, List<RibbonPanel>> panels = new Dictionary<Tab, List<RibbonPanel>>();

        /// <summary>Stand-in only: the host makes it from its UIApplication.</summary>
        public UIControlledApplication(UIApplication uiApplication) { uiApp = uiApplication ?? throw new ArgumentNullException(nameof(uiApplication)); }

        public ControlledApplication ControlledApplication => uiApp.Application;
        public AddInId ActiveAddInId => uiApp.ActiveAddInId;

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add => uiApp.ViewActivated += value;
            remove => uiApp.ViewActivated -= value;
        }

        public List<RibbonPanel> GetRibbonPanels(Tab tab) => panels.TryGetValue(tab, out List<RibbonPanel> list) ? list.ToList() : new List<RibbonPanel>();

        public RibbonPanel CreateRibbonPanel(Tab tab, string panelName)
        {
            if (!panels.TryGetValue(tab, out List<RibbonPanel> list)) panels[tab] = list = new List<RibbonPanel>();
            if (list.Any(p => p.Name == panelName)) throw new ArgumentException("A panel named \"" + panelName + "\" already exists on this tab.");
            RibbonPanel panel = new RibbonPanel(panelName);
            list.Add(panel);
            return panel;
        }
    }
}
