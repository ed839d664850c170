// Stand-in for Autodesk Revit's API: phase filters (which phase statuses a view shows). Persist with the model.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public enum PhaseStatusPresentation { DontShow, ShowByCategory, ShowOverriden }

    public class PhaseFilter : Element
    {
        [JsonProperty] internal Dictionary<ElementOnPhaseStatus, PhaseStatusPresentation> Presentations =
            new Dictionary<ElementOnPhaseStatus, PhaseStatusPresentation>();

        /// <summary>A new filter with the given (unused) name; it shows every status by category.</summary>
        public static PhaseFilter Create(Document document, string name)
        {
            if (document.AllElements.OfType<PhaseFilter>().Any(f => f.Name == name))
                throw new ArgumentException("The name is already in use by another phase filter.", nameof(name));
            return document.AddElement(new PhaseFilter { NameValue = name });
        }

        public PhaseStatusPresentation GetPhaseStatusPresentation(ElementOnPhaseStatus status) =>
            Presentations.TryGetValue(status, out PhaseStatusPresentation p) ? p : PhaseStatusPresentation.ShowByCategory;

        public void SetPhaseStatusPresentation(ElementOnPhaseStatus status, PhaseStatusPresentation presentation)
        {
            Document?.NoteModified(this);
            Presentations[status] = presentation;
        }
    }
}
