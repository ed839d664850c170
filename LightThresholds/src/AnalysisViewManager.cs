// The add-in's manager of the analysis 3D view: finds the 3D view named
// ThresholdResultsResources.LARViewName or creates it as an isometric view, cleans it for an analysis
// (no view template, no section box, as the settings ask) and puts the cleaned properties back.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ThresholdResults;
using User = LightThresholds.Properties.Settings;

namespace LightThresholds
{
    public class AnalysisViewManager
    {
        /// <summary>
        /// The view properties as they were before the view was cleaned, per document.
        /// </summary>
        private class SavedViewProperties
        {
            public ElementId ViewId;
            public ElementId ViewTemplateId;
            public bool SectionBoxActive;
        }

        /// <summary>
        /// Keyed by the document's hash code. An entry is added by CleanView and removed by
        /// ResetDaylightingViewProperties.
        /// </summary>
        private readonly Dictionary<int, SavedViewProperties> savedProperties = new Dictionary<int, SavedViewProperties>();

        /// <summary>
        /// The analysis 3D view of the document, created when missing. With forceClean the view is
        /// cleaned for the analysis; its previous properties are kept for ResetDaylightingViewProperties.
        /// </summary>
        public View3D GetOrCreateViewForAnalysis(Document doc, bool forceClean = false)
        {
            View3D view = FindAnalysisView(doc);
            // An existing view without forceClean is returned without opening a transaction.
            if (view != null && !forceClean)
            {
                return view;
            }

            Transaction t = ModelUtil.StartModify(doc, ThresholdResultsResources.Create3DRDAView);
            try
            {
                if (view == null)
                {
                    // First throws when the document has no 3D view family type. The catch below
                    // then ends the transaction and rethrows.
                    ViewFamilyType viewFamilyType = new FilteredElementCollector(doc)
                        .OfClass(typeof(ViewFamilyType))
                        .Cast<ViewFamilyType>()
                        .First(vft => vft.ViewFamily == ViewFamily.ThreeDimensional);
                    view = View3D.CreateIsometric(doc, viewFamilyType.Id);
                    // FindAnalysisView matches on this name, so later calls find the view instead
                    // of creating another.
                    view.Name = ThresholdResultsResources.LARViewName;
                    RDALogger.LogMessage(RDALogger.MainLog, "- Created analysis view: " + view.Name, 1);
                }

                if (forceClean)
                {
                    CleanView(doc, view);
                }

                ModelUtil.EndModify(doc, t);
            }
            catch (Exception ex)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, 0);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 0, true);
                // The transaction is ended before rethrowing so it is not left open on the
                // document.
                ModelUtil.EndModify(doc, t, true);
                throw;
            }

            return view;
        }

        /// <summary>
        /// Puts back the properties the analysis view had before it was cleaned.
        /// </summary>
        public void ResetDaylightingViewProperties(Document doc)
        {
            SavedViewProperties saved;
            if (!savedProperties.TryGetValue(doc.GetHashCode(), out saved))
            {
                return;
            }
            // The entry is removed before the view lookup, so if the view was deleted the saved
            // state is dropped and a second reset does nothing.
            savedProperties.Remove(doc.GetHashCode());

            View3D view = doc.GetElement(saved.ViewId) as View3D;
            if (view == null)
            {
                return;
            }

            Transaction t = ModelUtil.StartModify(doc, ThresholdResultsResources.Create3DRDAView);
            try
            {
                // The template may have been deleted since it was saved, and a saved
                // InvalidElementId gives null from GetElement. In both cases the current template
                // is left as it is.
                if (doc.GetElement(saved.ViewTemplateId) != null)
                {
                    view.ViewTemplateId = saved.ViewTemplateId;
                }
                view.IsSectionBoxActive = saved.SectionBoxActive;
                ModelUtil.EndModify(doc, t);
            }
            catch (Exception ex)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, 0);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 0, true);
                // Unlike GetOrCreateViewForAnalysis, a failure here is logged and not rethrown,
                // and the saved state is already gone.
                ModelUtil.EndModify(doc, t, true);
            }
        }

        private static View3D FindAnalysisView(Document doc)
        {
            return new FilteredElementCollector(doc)
                .OfClass(typeof(View3D))
                .Cast<View3D>()
                .FirstOrDefault(v => !v.IsTemplate && v.Name == ThresholdResultsResources.LARViewName);
        }

        private void CleanView(Document doc, View3D view)
        {
            // Only the first clean since the last reset is saved. A second clean would otherwise
            // record the already-cleaned state as the one to restore.
            if (!savedProperties.ContainsKey(doc.GetHashCode()))
            {
                savedProperties[doc.GetHashCode()] = new SavedViewProperties
                {
                    ViewId = view.Id,
                    ViewTemplateId = view.ViewTemplateId,
                    SectionBoxActive = view.IsSectionBoxActive
                };
            }

            // Each setting is applied independently, so a view can lose its template and keep its
            // section box.
            if (User.Default.OverrideViewTemplate)
            {
                view.ViewTemplateId = ElementId.InvalidElementId;
            }
            if (User.Default.DisableSectionBox)
            {
                view.IsSectionBoxActive = false;
            }
        }
    }
}
