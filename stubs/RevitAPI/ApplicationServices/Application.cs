// Stand-in for Autodesk Revit's API: the application (open documents, version, shared parameter file,
// document events). Application derives from ControlledApplication, so the add-in's start-up subscriptions
// (UIControlledApplication.ControlledApplication) and the running application share the same events.
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public string VersionName => "Autodesk Revit 2024 (in-memory stand-in)";
        public string VersionBuild => "24.0.0.0";
        public LanguageType Language => LanguageType.English_USA;

        internal void RaiseDocumentOpened(Document doc) => DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(doc));
        internal void RaiseDocumentClosing(DocumentClosingEventArgs args) => DocumentClosing?.Invoke(this, args);
    }

    public class Application : ControlledApplication
    {
        readonly DocumentSet documents = new DocumentSet();

        /// <summary>Stand-in only: the journal the host replays, or null when it was not started to replay one.</summary>
        public static string ReplayingJournal;

        public DocumentSet Documents => documents;
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();

        /// <summary>Path of the shared parameter file.</summary>
        public string SharedParametersFilename { get; set; } = "";

        /// <summary>The shared parameter file, or null when none is set or the file does not exist.</summary>
        public DefinitionFile OpenSharedParameterFile() =>
            string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename) ? null : DefinitionFile.Open(SharedParametersFilename);

        /// <summary>Reads a model file, adds it to Documents and raises DocumentOpened.</summary>
        public Document OpenDocumentFile(string modelPathName)
        {
            Document doc = Document.Load(modelPathName);
            doc.Application = this;
            documents.items.Add(doc);
            RaiseDocumentOpened(doc);
            return doc;
        }

        internal void RemoveDocument(Document doc) => documents.items.Remove(doc);
    }
}
