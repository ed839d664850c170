/*
 * Provides static helpers for Revit views. They read a view's phase, phase filter and design
 * options and copy them from one view to another, and they decide whether an element shows in a
 * view by checking its hidden state, workset, design option and phase. They also measure
 * horizontal faces of geometry and create, rename or delete the per-level plan views that carry
 * results. GetOrCreatePlanViewsForLevels ties the pieces together: for each level with results it
 * creates or finds a plan view, then calls SetPhaseFilterForView, SetPhaseForView and
 * SetDesignOptionsForView with the reference 3D view. The only shared state is a set of static
 * resource strings. The phase filter name among them is used both to find and create the default
 * filter and to judge whether a view already uses it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThresholdResults
{
    /// <summary>
    /// Stateless apart from the static resource strings below, so every member is static and can be
    /// called without an instance.
    /// </summary>
    public class ViewUtil
    {
        /// <summary>
        /// These resource strings are read once, when the type is first initialised.
        /// defaultPhaseFilterName is the key that the phase filter methods use to find, create,
        /// reset and recognise the default filter.
        /// </summary>
        static string defaultPhaseName = ThresholdResultsResources.DefaultPhaseName;
        static string defaultPhaseFilterName = ThresholdResultsResources.DefaultPhaseFilterName;
        static string defaultDesignOptionName = ThresholdResultsResources.DefaultDesignOptionName;


        #region PHASES
        /// <summary>
        /// Gives InvalidElementId rather than null when the view has no VIEW_PHASE parameter, so
        /// callers can compare the result directly with other ids.
        /// </summary>
        static public ElementId GetPhaseIdForView(View view)
        {
            ElementId phaseId = ElementId.InvalidElementId;
            // VIEW_PHASE holds the phase element's id, so the value is read with AsElementId, not
            // as a string.
            Parameter param = view.get_Parameter(BuiltInParameter.VIEW_PHASE);
            if (param != null)
            {
                phaseId = param.AsElementId();
            }

            return phaseId;
        }

        /// <summary>
        /// Returns null in three cases: the view lacks the VIEW_PHASE parameter, the id is
        /// InvalidElementId, or the element the id resolves to is not a Phase (the as-cast yields
        /// null).
        /// </summary>
        public static Phase GetPhaseForView(Autodesk.Revit.DB.View view)
        {
            Phase phase = null;
            Document doc = view.Document;

            Autodesk.Revit.DB.Parameter param = view.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.VIEW_PHASE);
            if (param != null)
            {
                ElementId phaseId = param.AsElementId();
                if (phaseId != ElementId.InvalidElementId)
                {
                    phase = doc.GetElement(phaseId) as Phase;
                }
            }

            return phase;
        }


        /// <summary>
        /// Copies the phase of viewMatch onto view. If viewMatch has no VIEW_PHASE parameter, the
        /// id passed on is InvalidElementId, and the overload below then changes nothing.
        /// </summary>
        public static void SetPhaseForView(Autodesk.Revit.DB.View view, Autodesk.Revit.DB.View viewMatch)
        {
            Autodesk.Revit.DB.ElementId setPhaseId = GetPhaseIdForView(viewMatch);
            SetPhaseForView(view, setPhaseId);
        }


        /// <summary>
        /// Writes setPhaseId into the view's VIEW_PHASE parameter. It skips the write when the view
        /// has a template, when the parameter is missing, when the phase already matches, or when
        /// the id is InvalidElementId. Every exception is logged and swallowed, so callers never
        /// see a failure from here.
        /// </summary>
        public static void SetPhaseForView(Autodesk.Revit.DB.View view, Autodesk.Revit.DB.ElementId setPhaseId = null)
        {
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // A view with a template applied takes its phase from the template, so the write
                // is attempted only when ViewTemplateId is InvalidElementId.
                if (view.ViewTemplateId == Autodesk.Revit.DB.ElementId.InvalidElementId)
                {
                    Autodesk.Revit.DB.Parameter param = view.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.VIEW_PHASE);
                    if (param != null)
                    {
                        Autodesk.Revit.DB.ElementId currentPhaseId = param.AsElementId();

                        // Checking for equality first avoids opening a transaction when nothing
                        // would change.
                        if (IsPhaseSame(view, setPhaseId))
                        {
                            // PhaseId already same
                        }
                        else if (setPhaseId != Autodesk.Revit.DB.ElementId.InvalidElementId)
                        {
                            // StartModify returns the Transaction that EndModify later receives
                            // together with anyFail. The Set call therefore sits between the two,
                            // and EndModify is reached even when Set throws.
                            Transaction trans = ModelUtil.StartModify(view.Document, "SetViewPhase");
                            // anyFail records a failed Set without breaking the pairing of
                            // StartModify and EndModify; EndModify decides what to do with the
                            // transaction.
                            bool anyFail = false;
                            try
                            {
                                param.Set(setPhaseId);
                            }
                            catch { anyFail = true; }
                            ModelUtil.EndModify(view.Document, trans, anyFail);
                        }
                    }
                    else
                    {
                        // A missing parameter is logged rather than thrown, so the caller cannot
                        // tell this case apart from success.
                        RDALogger.LogMessage(RDALogger.MainLog, "* VIEW_PHASE parameter null for view [" + view.Name + "]");
                    }
                }
                else
                {
                    // Views under a template are skipped with a log entry only; no exception
                    // reaches the caller.
                    RDALogger.LogMessage(RDALogger.MainLog, "* Can't set Phase: view [" + view.Name + "] has Template applied");
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers failures outside the inner try, such as reading the
                // view's template or parameter.
                RDALogger.LogMessage(RDALogger.MainLog, "* Exception setting Phase for view [" + view.Name + "]");
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message));
            }
        }

        /// <summary>
        /// Reads the view's phase through ModelUtil.GetParameterAsId and delegates to the document
        /// overload.
        /// </summary>
        public static bool DoesPhaseHaveRooms(View view)
        {
            Autodesk.Revit.DB.ElementId setPhaseId = ModelUtil.GetParameterAsId(view, Autodesk.Revit.DB.BuiltInParameter.VIEW_PHASE);
            Autodesk.Revit.DB.Document doc = view.Document;
            return DoesPhaseHaveRooms(doc, setPhaseId);
        }

        /// <summary>
        /// Rebuilds the phase-to-room-count dictionary from ResultsDataUtil.GetPhaseRoomCount on
        /// every call. It returns true only when phaseId is one of its keys, and false for an empty
        /// dictionary.
        /// </summary>
        public static bool DoesPhaseHaveRooms(Document doc, ElementId phaseId)
        {
            Dictionary<Autodesk.Revit.DB.ElementId, int> phaseRoomCounts = ResultsDataUtil.GetPhaseRoomCount(doc);
            return (phaseRoomCounts.Any()) && phaseRoomCounts.ContainsKey(phaseId);
        }

        

        /// <summary>
        /// Reads the view's current phase, logs its name and lets the document overload choose the
        /// phase to use. The name is looked up on the element that the phase id resolves to.
        /// </summary>
        public static Autodesk.Revit.DB.ElementId GetValidRoomPhase(Autodesk.Revit.DB.View viewSpd, bool forceBestRoomPhase = false)
        {
            Document doc = viewSpd.Document;
            Autodesk.Revit.DB.ElementId phaseId = ModelUtil.GetParameterAsId(viewSpd, Autodesk.Revit.DB.BuiltInParameter.VIEW_PHASE);
            string currentPhaseName = viewSpd.Document.GetElement(phaseId).Name;
            RDALogger.LogMessage(RDALogger.MainLog, "- Checking current view Phase [" + currentPhaseName + "]");
            return GetValidRoomPhase(doc, phaseId, forceBestRoomPhase);
        }

        /// <summary>
        /// Picks the phase to run with, based on room counts per phase. If the current phase is a
        /// key in the counts, and the caller does not force the phase with most rooms, the current
        /// phase is kept. Otherwise the user is asked to switch to the phase with most rooms.
        /// Example: counts {A:12, B:5}, current B, not forced: B is kept. Same counts, forced: the
        /// dialog offers A. Current C, which is not a key: the dialog offers A.
        /// </summary>
        public static Autodesk.Revit.DB.ElementId GetValidRoomPhase(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.ElementId currentPhaseId, bool forceBestRoomPhase = false)
        {
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);

            // Stays InvalidElementId when no phase has rooms, or when the best candidate found is
            // itself InvalidElementId; in those cases the caller receives InvalidElementId.
            Autodesk.Revit.DB.ElementId retPhaseId = Autodesk.Revit.DB.ElementId.InvalidElementId;
            string currentPhaseName = doc.GetElement(currentPhaseId).Name;

            // Keys are phase ids and values are room counts, as produced by
            // ResultsDataUtil.GetPhaseRoomCount.
            Dictionary<Autodesk.Revit.DB.ElementId, int> phaseRoomCounts = ResultsDataUtil.GetPhaseRoomCount(doc);
            if (phaseRoomCounts.Any())
            {
                // OrderByDescending is a stable sort, so when two phases tie on count, the one
                // that comes first in dictionary enumeration wins.
                Autodesk.Revit.DB.ElementId bestRoomPhaseId = phaseRoomCounts.OrderByDescending(kvp => kvp.Value).First().Key;
                // Falls back only when the top entry's key is InvalidElementId and at least one
                // other entry exists to try.
                if (bestRoomPhaseId == Autodesk.Revit.DB.ElementId.InvalidElementId && phaseRoomCounts.Count > 1)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "* ElementId of the Phase with the most Rooms is Invalid, trying the second most");
                    // Take(2).Last() is the second entry of the descending order, that is, the
                    // phase with the second-highest count.
                    bestRoomPhaseId = phaseRoomCounts.OrderByDescending(kvp => kvp.Value).Take(2).Last().Key;
                    if (bestRoomPhaseId == Autodesk.Revit.DB.ElementId.InvalidElementId)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "* ElementId of the Phase with the second most Rooms is Invalid");
                    }
                }
                // The reset path is entered in two cases: the current phase is not a key in the
                // counts, or it differs from the best phase and the caller forces the best phase.
                if (!phaseRoomCounts.ContainsKey(currentPhaseId)
                    || ((currentPhaseId != bestRoomPhaseId) && forceBestRoomPhase))
                {
                    // The log text tells the two entry reasons apart by whether the current phase
                    // has a count at all.
                    string phaseString = (phaseRoomCounts.ContainsKey(currentPhaseId) ? "- View Phase does not have the most rooms, trying to reset" : "- View Phase has no Rooms, trying to reset");
                    RDALogger.LogMessage(RDALogger.MainLog, phaseString);
                    // Ask the User if we can reset the View Phase
                    if (bestRoomPhaseId != Autodesk.Revit.DB.ElementId.InvalidElementId)
                    {
                        // The dialog is shown when the current phase differs from the best one and
                        // either several phases have rooms or the best phase is forced, or when
                        // the current phase has no count at all.
                        if ((currentPhaseId != bestRoomPhaseId && (phaseRoomCounts.Count > 1 || forceBestRoomPhase))
                            || !phaseRoomCounts.ContainsKey(currentPhaseId))
                        {
                            // Yes keeps the default and switches to the best phase, No keeps the
                            // current phase, and Cancel aborts.
                            var td = new TaskDialog(ThresholdResultsResources.Title);
                            td.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No | TaskDialogCommonButtons.Cancel;
                            td.DefaultButton = TaskDialogResult.Yes;
                            td.TitleAutoPrefix = false;
                            td.MainInstruction = ThresholdResultsResources.WarnRoomPhaseMain;
                            // A current phase that is not in the dictionary is shown to the user
                            // as having 0 rooms.
                            int currentPhaseRoomCount = (phaseRoomCounts.ContainsKey(currentPhaseId) ? phaseRoomCounts[currentPhaseId] : 0);
                            int bestRoomPhaseRoomCount = (phaseRoomCounts.ContainsKey(bestRoomPhaseId) ? phaseRoomCounts[bestRoomPhaseId] : 0);
                            string phaseName = doc.GetElement(bestRoomPhaseId).Name;
                            td.MainContent = string.Format(ThresholdResultsResources.WarnRoomPhaseContent, currentPhaseRoomCount.ToString(), phaseName, bestRoomPhaseRoomCount.ToString());
                            td.ExpandedContent = ThresholdResultsResources.WarnRoomPhaseDetails;
                            // Show blocks until the user picks a button. The outcome decides
                            // between the best phase, the current phase, or an exception.
                            TaskDialogResult dialogResult = td.Show();
                            if (dialogResult == TaskDialogResult.Yes)
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "- User chose to automatically reset Phase to [" + phaseName + "]");
                                retPhaseId = bestRoomPhaseId;
                            }
                            else if (dialogResult == TaskDialogResult.No)
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "- User chose to keep the current Phase with no Rooms [" + currentPhaseName + "]");
                                // Choosing No returns the current phase unchanged even though it
                                // may have no rooms.
                                retPhaseId = currentPhaseId;
                            }
                            else
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "- User cancelled dialog, escaping by throwing exception");
                                // Cancel ends the whole process by throwing. Callers of
                                // GetValidRoomPhase must catch this exception to stop cleanly.
                                throw new Exception("User cancelled process");
                            }
                        }
                        else
                        {
                            // Used when the reset path was entered but the condition above is
                            // false; the current phase is returned unchanged.
                            RDALogger.LogMessage(RDALogger.MainLog, "* View is not using the best Room Phase, but only one Phase has Rooms, so not switching");
                            retPhaseId = currentPhaseId;
                        }
                    }
                }
                else
                {
                    // The current phase has rooms and no forcing applies, so it is returned as is.
                    RDALogger.LogMessage(RDALogger.MainLog, string.Format("- View Phase [{0}] has Rooms", currentPhaseName));
                    retPhaseId = currentPhaseId;
                }
            }
            else
            {
                // With no rooms in any phase, retPhaseId stays InvalidElementId.
                RDALogger.LogMessage(RDALogger.MainLog, "* There are no Rooms in any Phase");
            }

            // The null check covers InvalidElementId, which resolves to no element, so "None" is
            // logged.
            Element phaseElem = doc.GetElement(retPhaseId);
            string retPhaseName = (phaseElem == null ? "None" : phaseElem.Name);
            RDALogger.LogMessage(RDALogger.MainLog, "- Returning Phase [" + retPhaseName + "]");
            return retPhaseId;
        }


        /// <summary>
        /// True when the two views' VIEW_PHASE ids compare equal, as read by
        /// ModelUtil.GetParameterAsId.
        /// </summary>
        public static bool IsPhaseSame(Autodesk.Revit.DB.View view, Autodesk.Revit.DB.View viewMatch)
        {
            return (ModelUtil.GetParameterAsId(view, Autodesk.Revit.DB.BuiltInParameter.VIEW_PHASE)
                == ModelUtil.GetParameterAsId(viewMatch, Autodesk.Revit.DB.BuiltInParameter.VIEW_PHASE));
        }

        /// <summary>
        /// Compares the view's VIEW_PHASE id with a given phase id. SetPhaseForView uses it to skip
        /// writes that would change nothing.
        /// </summary>
        public static bool IsPhaseSame(Autodesk.Revit.DB.View view, Autodesk.Revit.DB.ElementId phaseMatchId)
        {
            return (ModelUtil.GetParameterAsId(view, Autodesk.Revit.DB.BuiltInParameter.VIEW_PHASE)
                == phaseMatchId);
        }

        /// <summary>
        /// A room counts as valid only when its ROOM_PHASE id equals the view's VIEW_PHASE id; no
        /// earlier or later phases are considered.
        /// </summary>
        public static bool IsRoomValidInViewPhase(Autodesk.Revit.DB.View view, Autodesk.Revit.DB.Architecture.Room room)
        {
            if (ModelUtil.GetParameterAsId(room, Autodesk.Revit.DB.BuiltInParameter.ROOM_PHASE)
                != ModelUtil.GetParameterAsId(view, Autodesk.Revit.DB.BuiltInParameter.VIEW_PHASE))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Same test as IsRoomValidInViewPhase, but compares against a phase id supplied directly
        /// instead of one read from a view.
        /// </summary>
        public static bool IsRoomValidInPhase(Autodesk.Revit.DB.ElementId phaseId, Autodesk.Revit.DB.Architecture.Room room)
        {
            if (ModelUtil.GetParameterAsId(room, Autodesk.Revit.DB.BuiltInParameter.ROOM_PHASE)
                != phaseId)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion


        #region PHASE FILTER
        /// <summary>
        /// Returns null when the view lacks VIEW_PHASE_FILTER, when the id is InvalidElementId, or
        /// when the element it resolves to is not a PhaseFilter.
        /// </summary>
        public static Autodesk.Revit.DB.PhaseFilter GetPhaseFilterForView(Autodesk.Revit.DB.View view)
        {
            Autodesk.Revit.DB.PhaseFilter phasefilter = null;
            Autodesk.Revit.DB.Parameter param = view.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.VIEW_PHASE_FILTER);
            if (param != null)
            {
                Autodesk.Revit.DB.ElementId pfId = param.AsElementId();
                if (pfId != Autodesk.Revit.DB.ElementId.InvalidElementId)
                {
                    phasefilter = view.Document.GetElement(pfId) as Autodesk.Revit.DB.PhaseFilter;
                }
            }

            return phasefilter;
        }

        /// <summary>
        /// Returns the first phase filter whose name equals defaultPhaseFilterName, or creates one
        /// with that name. PhaseFilter.Create changes the document, so this must run while a
        /// transaction is open; the only caller shown calls it between StartModify and EndModify.
        /// </summary>
        private static Autodesk.Revit.DB.PhaseFilter GetOrCreateDefaultPhaseFilter(Autodesk.Revit.DB.Document revitDocument)
        {
            Autodesk.Revit.DB.PhaseFilter phaseFilter = null;

            Autodesk.Revit.DB.ElementClassFilter phaseFilterFilter
                = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.PhaseFilter));

            Autodesk.Revit.DB.FilteredElementCollector phaseFilterCollector =
          new Autodesk.Revit.DB.FilteredElementCollector(revitDocument);
            // WherePasses narrows the collector in place, so the later Where runs only over
            // PhaseFilter elements. The list from ToElements is not kept.
            phaseFilterCollector.WherePasses(phaseFilterFilter).ToElements();

            // filter by name
            // create a new phase filter if does not exists
            IEnumerable<Autodesk.Revit.DB.Element> fildered
                = phaseFilterCollector.Where(element => element.Name == defaultPhaseFilterName);

            // The collector already holds only PhaseFilter elements, so the Cast cannot fail on
            // type.
            List<Autodesk.Revit.DB.PhaseFilter> filters
                = fildered.Cast<Autodesk.Revit.DB.PhaseFilter>().ToList();

            if (filters.Count > 0)
            {
                phaseFilter = filters.First();
            }
            if (phaseFilter == null)
            {
                // A filter created here has the default name but not yet the default
                // presentations; the caller sets those next.
                phaseFilter = Autodesk.Revit.DB.PhaseFilter.Create(revitDocument, defaultPhaseFilterName);
            }

            return phaseFilter;
        }

        /// <summary>
        /// Passes the id of viewMatch's phase filter, or InvalidElementId when it has none. An
        /// InvalidElementId makes the overload below leave the view's filter as it is.
        /// </summary>
        public static void SetPhaseFilterForView(Autodesk.Revit.DB.View view, Autodesk.Revit.DB.View viewMatch)
        {
            Autodesk.Revit.DB.PhaseFilter phaseFilter = GetPhaseFilterForView(viewMatch);
            // The null-conditional and coalesce turn a missing filter into InvalidElementId rather
            // than null. This matters because null has its own meaning in the overload: apply the
            // default filter.
            SetPhaseFilterForView(view, phaseFilter?.Id ?? Autodesk.Revit.DB.ElementId.InvalidElementId);
        }

        /// <summary>
        /// With phaseFilterId null, the view is made to use the default phase filter: the existing
        /// default one is reset, or one is found or created. Its id is then assigned. With a valid
        /// id, that filter is assigned unless the view's current filter already has the same
        /// presentations. With InvalidElementId, nothing is assigned.
        /// </summary>
        public static void SetPhaseFilterForView(Autodesk.Revit.DB.View view, Autodesk.Revit.DB.ElementId phaseFilterId = null)
        {
            try
            {
                // As with phases, a template controls the view's phase filter, so templated views
                // are only logged.
                if (view.ViewTemplateId == Autodesk.Revit.DB.ElementId.InvalidElementId)
                {
                    // Try and set/set correct Phase Filter
                    if (phaseFilterId == null && !ViewUtil.IsPhaseFilterSettingDefault(view.Document, view))
                    {
                        // The view's current filter is reused only when it already carries the
                        // default name.
                        Autodesk.Revit.DB.PhaseFilter pf = GetPhaseFilterForView(view);
                        Transaction trans = ModelUtil.StartModify(view.Document, "SetPhaseFilter");
                        bool anyFail = false;

                        try
                        {
                            // CompareTo returning 0 means the names are equal under culture-aware
                            // comparison.
                            if (pf != null && pf.Name.CompareTo(defaultPhaseFilterName) == 0)
                            {
                                // Reset Existing View Filter
                                SetDefaultPhaseFilterStatusPresentations(pf);
                            }
                            else
                            {
                                // Search for appropriate Phase Filter to use or create a new one
                                pf = GetOrCreateDefaultPhaseFilter(view.Document);
                                SetDefaultPhaseFilterStatusPresentations(pf);
                            }
                        }
                        catch (Exception ex)
                        {
                            anyFail = true;
                            RDALogger.LogMessage(RDALogger.MainLog, "* Minor exception setting PhaseFilter for view [" + view.Name + "]");
                            RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message));
                        }
                        ModelUtil.EndModify(view.Document, trans, anyFail);
                        // From here on phaseFilterId holds the default filter's id, so the block
                        // below assigns it to the view.
                        phaseFilterId = pf.Id;
                    }
                    // Null is left only when the view already had the default settings and no id
                    // was given, so nothing needs to be assigned.
                    if (phaseFilterId != null)
                    {
                        Autodesk.Revit.DB.Parameter param = view.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.VIEW_PHASE_FILTER);
                        if (param != null)
                        {
                            // Check and set View Phase Filter
                            if (phaseFilterId != Autodesk.Revit.DB.ElementId.InvalidElementId)
                            {
                                // The comparison below is by presentation settings, not by element
                                // id. A view whose filter differs in id but shows New, Existing,
                                // Demolished and Future the same way is left unchanged.
                                Autodesk.Revit.DB.PhaseFilter matchPf = view.Document.GetElement(phaseFilterId) as Autodesk.Revit.DB.PhaseFilter;
                                // This comparison avoids opening a transaction when the visible
                                // effect would be the same.
                                if (!IsPhaseFilterSettingSame(view, matchPf))
                                {
                                    Transaction trans = ModelUtil.StartModify(view.Document, "SetPhaseFilter");
                                    bool anyFail = false;
                                    try
                                    {
                                        param.Set(phaseFilterId);
                                    }
                                    catch (Exception ex)
                                    {
                                        anyFail = true;
                                        RDALogger.LogMessage(RDALogger.MainLog, "* Minor exception setting PhaseFilter for view [" + view.Name + "]");
                                        RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message));
                                    }
                                    ModelUtil.EndModify(view.Document, trans, anyFail);
                                }
                            }
                        }
                    }
                }
                else
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "* Can't set PhaseFilter: view [" + view.Name + "] has a Template applied");
                }
            }
            catch (Exception ex)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "* Exception setting PhaseFilter for view [" + view.Name + "]");
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message));
            }
        }


        /// <summary>
        /// Sets the four statuses that IsPhaseFilterSettingDefault checks: New and Existing are
        /// shown by category, Demolished and Future are hidden. Statuses such as Temporary keep
        /// whatever they had. Changing a filter needs an open transaction.
        /// </summary>
        static void SetDefaultPhaseFilterStatusPresentations(Autodesk.Revit.DB.PhaseFilter phaseFilter)
        {
            // set the filter parameters
            phaseFilter.SetPhaseStatusPresentation(
                Autodesk.Revit.DB.ElementOnPhaseStatus.New, Autodesk.Revit.DB.PhaseStatusPresentation.ShowByCategory);
            phaseFilter.SetPhaseStatusPresentation(
                Autodesk.Revit.DB.ElementOnPhaseStatus.Existing, Autodesk.Revit.DB.PhaseStatusPresentation.ShowByCategory);
            phaseFilter.SetPhaseStatusPresentation(
                Autodesk.Revit.DB.ElementOnPhaseStatus.Demolished, Autodesk.Revit.DB.PhaseStatusPresentation.DontShow);
            phaseFilter.SetPhaseStatusPresentation(
                Autodesk.Revit.DB.ElementOnPhaseStatus.Future, Autodesk.Revit.DB.PhaseStatusPresentation.DontShow);
        }


        /// <summary>
        /// Starts from true and returns false only when the element has phases, the presentation of
        /// its created-phase status is not DontShow, and either DemolishedPhaseId is null or the
        /// presentation of its demolished-phase status is DontShow. It reads the view's phase
        /// filter without a null check, so the view needs a phase filter whenever el has phases.
        /// </summary>
        static bool GetPhaseFilterElementStatus(Autodesk.Revit.DB.Element el, Autodesk.Revit.DB.View view)
        {
            bool qualifyForView = true;

            Autodesk.Revit.DB.PhaseFilter pf = GetPhaseFilterForView(view);
            // HasPhases is checked first, and && short-circuits, so the phase filter is not
            // consulted for elements without phases.
            if (el.HasPhases()
                && pf.GetPhaseStatusPresentation(el.GetPhaseStatus(el.CreatedPhaseId))
                != PhaseStatusPresentation.DontShow)
            {
                // A null DemolishedPhaseId is enough on its own to reach the false result; the
                // filter is not read in that case.
                if (el.DemolishedPhaseId == null
                    || pf.GetPhaseStatusPresentation(el.GetPhaseStatus(el.DemolishedPhaseId))
                    == PhaseStatusPresentation.DontShow
                    )
                {
                    qualifyForView = false;
                }
            }
            return qualifyForView;
        }


        /// <summary>
        /// True only when the view's phase filter exists, has the default name, and has New and
        /// Existing set to ShowByCategory and Demolished and Future set to DontShow. The Temporary,
        /// Past and None presentations are read but do not affect the result.
        /// </summary>
        public static bool IsPhaseFilterSettingDefault(Document revitDocument, Autodesk.Revit.DB.View view)
        {
            // This is essentially the same as SetPhaseFilterForView() except without the set action
            bool isDefault = true;
            Autodesk.Revit.DB.PhaseFilter pf = GetPhaseFilterForView(view);
            if (pf == null)
            {
                isDefault = false;
            }
            else if (pf.Name.CompareTo(defaultPhaseFilterName) != 0)
            {
                isDefault = false;
            }
            else
            {
                PhaseStatusPresentation oen = pf.GetPhaseStatusPresentation(ElementOnPhaseStatus.New);
                PhaseStatusPresentation oes = pf.GetPhaseStatusPresentation(ElementOnPhaseStatus.Existing);
                PhaseStatusPresentation oed = pf.GetPhaseStatusPresentation(ElementOnPhaseStatus.Demolished);
                PhaseStatusPresentation oef = pf.GetPhaseStatusPresentation(ElementOnPhaseStatus.Future);
                PhaseStatusPresentation oet = pf.GetPhaseStatusPresentation(ElementOnPhaseStatus.Temporary);
                PhaseStatusPresentation prev = pf.GetPhaseStatusPresentation(ElementOnPhaseStatus.Past);
                PhaseStatusPresentation none = pf.GetPhaseStatusPresentation(ElementOnPhaseStatus.None);

                // Any one of the four statuses differing from the default makes the result false.
                if (oen != PhaseStatusPresentation.ShowByCategory
                    || oes != PhaseStatusPresentation.ShowByCategory
                    || oed != PhaseStatusPresentation.DontShow
                    || oef != PhaseStatusPresentation.DontShow)
                {
                    isDefault = false;
                }
            }

            return isDefault;
        }


        /// <summary>
        /// Reads viewMatch's phase filter and compares it with view's filter through the overload
        /// below.
        /// </summary>
        public static bool IsPhaseFilterSettingSame(Autodesk.Revit.DB.View view, Autodesk.Revit.DB.View viewMatch)
        {
            Autodesk.Revit.DB.PhaseFilter filterMatch = GetPhaseFilterForView(viewMatch);
            return IsPhaseFilterSettingSame(view, filterMatch);
        }
        /// <summary>
        /// Compares presentation settings, not names or ids. Two null filters count as the same;
        /// exactly one null counts as different. Otherwise the two filters must agree on New,
        /// Existing, Demolished and Future.
        /// </summary>
        public static bool IsPhaseFilterSettingSame(Autodesk.Revit.DB.View view, Autodesk.Revit.DB.PhaseFilter filterMatch)
        {
            // This is essentially the same as SetPhaseFilterForView() except without the set action
            bool isSame = true;
            Autodesk.Revit.DB.PhaseFilter pf = GetPhaseFilterForView(view);
            // The mismatch test covers exactly one side being null. After it, if pf is non-null
            // then filterMatch is non-null too, so the comparisons below cannot hit a null.
            if ((pf == null && filterMatch != null)
                || (pf != null && filterMatch == null))
            {
                isSame = false;
            }
            else if (pf != null)
            {
                PhaseStatusPresentation oen = pf.GetPhaseStatusPresentation(ElementOnPhaseStatus.New);
                PhaseStatusPresentation oes = pf.GetPhaseStatusPresentation(ElementOnPhaseStatus.Existing);
                PhaseStatusPresentation oed = pf.GetPhaseStatusPresentation(ElementOnPhaseStatus.Demolished);
                PhaseStatusPresentation oef = pf.GetPhaseStatusPresentation(ElementOnPhaseStatus.Future);

                // Statuses other than these four are not compared.
                if (oen != filterMatch.GetPhaseStatusPresentation(ElementOnPhaseStatus.New)
                    || oes != filterMatch.GetPhaseStatusPresentation(ElementOnPhaseStatus.Existing)
                    || oed != filterMatch.GetPhaseStatusPresentation(ElementOnPhaseStatus.Demolished)
                    || oef != filterMatch.GetPhaseStatusPresentation(ElementOnPhaseStatus.Future))
                {
                    isSame = false;
                }
            }

            return isSame;
        }

        /// <summary>
        /// Runs the same four checks as IsPhaseFilterSettingDefault and always returns the opposite
        /// result: true when the filter is missing, misnamed or differs in any of the four
        /// statuses.
        /// </summary>
        public static bool DoesPhaseFilterSettingNeedToBeChanged(Autodesk.Revit.DB.View view)
        {
            // This is essentially the same as SetPhaseFilterForView() except without the set action
            bool needsChange = false;
            Autodesk.Revit.DB.PhaseFilter pf = GetPhaseFilterForView(view);
            if (pf == null)
            {
                needsChange = true;
            }
            else if (pf.Name.CompareTo(defaultPhaseFilterName) != 0)
            {
                needsChange = true;
            }
            else
            {
                PhaseStatusPresentation oen = pf.GetPhaseStatusPresentation(ElementOnPhaseStatus.New);
                PhaseStatusPresentation oes = pf.GetPhaseStatusPresentation(ElementOnPhaseStatus.Existing);
                PhaseStatusPresentation oed = pf.GetPhaseStatusPresentation(ElementOnPhaseStatus.Demolished);
                PhaseStatusPresentation oef = pf.GetPhaseStatusPresentation(ElementOnPhaseStatus.Future);

                if (oen != PhaseStatusPresentation.ShowByCategory
                    || oes != PhaseStatusPresentation.ShowByCategory
                    || oed != PhaseStatusPresentation.DontShow
                    || oef != PhaseStatusPresentation.DontShow)
                {
                    needsChange = true;
                }
            }

            return needsChange;
        }
        #endregion

        #region DESIGN OPTIONS
        /// <summary>
        /// One design option together with the set that contains it. isPrimary is true when the
        /// set's selected option number parameter holds this option's id. GetDocumentDesignOptions
        /// fills one entry per DesignOption in the document.
        /// </summary>
        public struct DocumentDesignOption
        {
            public string setName;
            public ElementId setId;
            public string optionName;
            public ElementId optionId;
            public bool isPrimary;
            public DocumentDesignOption(string stNm, ElementId stId, string optNm, ElementId optId, bool primary)
            {
                setName = stNm;
                setId = stId;
                optionName = optNm;
                optionId = optId;
                isPrimary = primary;
            }
        }


        /// <summary>
        /// Returns every design option in the view's document, plus two out values: the
        /// document-wide active option id and the ids of the options flagged primary. The active id
        /// comes from the document, not from the view, so two views in one document report the same
        /// active option.
        /// </summary>
        public static List<DocumentDesignOption> GetDesignOptionsForView(View view, out ElementId activeDesignOptionId, out List<ElementId> primaryDesignOptionIds)
        {
            activeDesignOptionId = DesignOption.GetActiveDesignOptionId(view.Document);
            List<DocumentDesignOption> docDesignOptions = GetDocumentDesignOptions(view);
            // The primary ids are taken from the same list that is returned, so both outputs
            // agree.
            primaryDesignOptionIds
                = docDesignOptions.Where(o => o.isPrimary).Select(o => o.optionId).ToList();

            List<ElementId> allDesignOptions
                = docDesignOptions.Select(o => o.optionId).ToList();
            return docDesignOptions;
        }
        /// <summary>
        /// Reads viewMatch's active and primary option ids and checks view against them through the
        /// overload below. The returned ErrorHandler describes how compatible the two are.
        /// </summary>
        public static ErrorHandler SetDesignOptionsForView(View view, View viewMatch, bool manage = false)
        {
            ElementId setActiveDesignOptionId = ElementId.InvalidElementId;
            List<ElementId> setPrimaryDesignOptionIds = new List<ElementId>();
            List<ViewUtil.DocumentDesignOption> setDocDesignOptions
                = GetDesignOptionsForView(viewMatch, out setActiveDesignOptionId, out setPrimaryDesignOptionIds);
            return SetDesignOptionsForView(view, setActiveDesignOptionId, setPrimaryDesignOptionIds);
        }

        /// <summary>
        /// Compares the document's design options with the match values and reports the result in
        /// an ErrorHandler; nothing in the document is changed here. With both match arguments null
        /// it runs an initial check that only sets ShowMessage. Otherwise it lowers GoodEnough or
        /// AllGood for each mismatch it finds and adds messages to ErrorItems.
        /// </summary>
        public static ErrorHandler SetDesignOptionsForView(View view, ElementId matchActiveDesignOptionId = null, List<ElementId> matchPrimaryDesignOptionIds = null)
        {
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);

            // ShowMessage, GoodEnough, AllGood and ErrorItems on this object carry the outcome
            // back to the caller.
            ErrorHandler returnError = new ErrorHandler("");
            bool doWarn = false;

            ElementId docActiveDesignOptionId = ElementId.InvalidElementId;
            List<ElementId> docPrimaryDesignOptionIds = new List<ElementId>();
            List<ViewUtil.DocumentDesignOption> docDesignOptions
                = GetDesignOptionsForView(view, out docActiveDesignOptionId, out docPrimaryDesignOptionIds);

            List<ElementId> docAllDesignOptionIds
                = docDesignOptions.Select(o => o.optionId).ToList();

            // IsDesignOptionPrimary treats InvalidElementId as primary, so a document with no
            // active option counts as having a primary one active.
            bool isDocActivePrimary = ViewUtil.IsDesignOptionPrimary(docActiveDesignOptionId, docPrimaryDesignOptionIds);
            // A count of options larger than the count of primaries means some options are
            // secondary. Example: one set with 3 options has 1 primary, and 3 > 1 gives true.
            bool hasDocSecondaryDesignOptions = (docDesignOptions.Count > docPrimaryDesignOptionIds.Count);

            // Both arguments null marks the initial check, with no view to match against.
            if (matchActiveDesignOptionId == null && matchPrimaryDesignOptionIds == null)
            {
                RDALogger.LogMessage(RDALogger.MainLog, string.Format("Checking view [{0}] on Init", view.Name));
                if (hasDocSecondaryDesignOptions)
                {
                    returnError.ShowMessage = true;
                }
                if (!isDocActivePrimary)
                {
                    returnError.ShowMessage = true;
                }
            }
            else
            {
                // From here on neither match argument is null, so the checks below can compare and
                // call Any without null tests.
                matchActiveDesignOptionId = (matchActiveDesignOptionId == null ? ElementId.InvalidElementId : matchActiveDesignOptionId);
                matchPrimaryDesignOptionIds = (matchPrimaryDesignOptionIds == null ? new List<ElementId>() : matchPrimaryDesignOptionIds);

                // The logging only records which match values are in effect.
                if (matchPrimaryDesignOptionIds.Any())
                {
                    RDALogger.LogMessage(RDALogger.MainLog, string.Format("Checking view [{0}] against matching Design Option Ids: {1}", view.Name, string.Join(" ,", matchPrimaryDesignOptionIds)));
                }
                if (matchActiveDesignOptionId != ElementId.InvalidElementId)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, string.Format("Checking view [{0}] against matching Action Design Option Id: {1}", view.Name, matchActiveDesignOptionId));
                }

                string errText;

                // Check if Active Match Design Option Id is present in the model
                if (matchActiveDesignOptionId != ElementId.InvalidElementId)
                {
                    // ----------------------------------------------------------------------------------
                    // Check that the active match Design Option is consistent with the document one
                    // ----------------------------------------------------------------------------------
                    try
                    {
                        // The match's active option must still exist in the document before its
                        // name can be looked up by First, which would throw on an empty result.
                        if (docAllDesignOptionIds.Contains(matchActiveDesignOptionId))
                        {
                            // The query picks the document option whose id equals the match's
                            // active id; the Contains check above ensures that one exists.
                            string matchActiveDesignOptionName
                                = (from o in docDesignOptions where o.optionId == matchActiveDesignOptionId select o).First().optionName;
                            // Match ACTIVE Design Option is in the model
                            if (docActiveDesignOptionId != ElementId.InvalidElementId)
                            {
                                // Need to check that they are a match
                                if (docActiveDesignOptionId != matchActiveDesignOptionId)
                                {
                                    // When the document's active option differs from the match's
                                    // one, the result is still acceptable if the match option is
                                    // now a primary option.
                                    if (ViewUtil.IsDesignOptionPrimary(matchActiveDesignOptionId, docPrimaryDesignOptionIds))
                                    {
                                        // good, this is what we want
                                        RDALogger.LogMessage(RDALogger.MainLog, string.Format("- Match Active Design Option [{0}] is currently a Primary Option", matchActiveDesignOptionName));
                                    }
                                    else
                                    {
                                        // this is bad, the match Design Option is currentlyy a secondary option
                                        RDALogger.LogMessage(RDALogger.MainLog, string.Format("**Match Active Design Option [{0}] is currently a Secondary Option", matchActiveDesignOptionName), 1, true);
                                        // A match active option that has become secondary makes
                                        // the views incompatible, so both flags are lowered.
                                        returnError.GoodEnough = false;
                                        returnError.AllGood = false;
                                        returnError.ErrorItems.Add(string.Format(ThresholdResultsResources.WarnDesignOptionsItem_ActiveBadMatch, matchActiveDesignOptionName));
                                    }
                                }
                                else
                                {
                                    RDALogger.LogMessage(RDALogger.MainLog, string.Format("- Match Active Design Option [{0}] is the same as current", matchActiveDesignOptionName));
                                    // Yeah, it's a match, no action required
                                }
                            }
                        }
                        else
                        {
                            // The document no longer has the Active Design Optin from that was found to exist in the previous view
                            RDALogger.LogMessage(RDALogger.MainLog, "* Match Active Design Option no longer exists");
                            // A missing match option lowers only AllGood, so the result can still
                            // be good enough.
                            returnError.AllGood = false;
                            returnError.ErrorItems.Add(ThresholdResultsResources.WarnDesignOptionsItem_ActiveMissingDoc);
                        }
                    }
                    catch (Exception ex)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "* Exception matching DesignOptions for view [" + view.Name + "]");
                        RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message));
                    }
                }


                // ----------------------------------------------------------------------------------
                // Check that the current document Active Design Option is a current Primary Option or matches the match Active Option
                // ----------------------------------------------------------------------------------
                if (docActiveDesignOptionId != ElementId.InvalidElementId)
                {
                    try
                    {
                        string docActiveDesignOptionName
                            = (from o in docDesignOptions where o.optionId == docActiveDesignOptionId select o).First().optionName;
                        // Only a secondary active option in the document needs checking against
                        // the match values.
                        if (!isDocActivePrimary)
                        {
                            if (matchPrimaryDesignOptionIds.Any())
                            {
                                // The document's active option passes if it is one of the match's
                                // primaries.
                                if (!ViewUtil.IsDesignOptionPrimary(docActiveDesignOptionId, matchPrimaryDesignOptionIds))
                                {
                                    // The document's active option also passes when it equals the
                                    // match's active option. Otherwise it is incompatible, and
                                    // GoodEnough is lowered while AllGood is left as it is.
                                    if (docActiveDesignOptionId != matchActiveDesignOptionId)
                                    {
                                        RDALogger.LogMessage(RDALogger.MainLog, string.Format("**Current Active Design Option [{0}] is not a Match Primary or Active Design Option", docActiveDesignOptionName), 1, true);
                                        returnError.GoodEnough = false;
                                        returnError.ErrorItems.Add(string.Format(ThresholdResultsResources.WarnDesignOptionsItem_ActiveBadDoc, docActiveDesignOptionName));
                                    }
                                }
                                else
                                {
                                    RDALogger.LogMessage(RDALogger.MainLog, string.Format("- Current Active Design Option [{0}] is a Match Primary Design Option", docActiveDesignOptionName));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "* Exception checking active DesignOptions for view [" + view.Name + "]");
                        RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message));
                    }
                }

                // ----------------------------------------------------------------------------------
                // Compare the current Primary Design Options with the ones from the model
                // ----------------------------------------------------------------------------------
                try
                {
                    // When the match has primary options, the document's primaries are compared
                    // with them. When it has none, any primary options in the document only lower
                    // AllGood.
                    if (matchPrimaryDesignOptionIds.Any())
                    {
                        // The match model has established Primary Design Options.  We want to try and stay in that set.
                        if (docPrimaryDesignOptionIds.Any())
                        {
                            // With equal counts, each match primary is checked one by one. With
                            // unequal counts, only AllGood is lowered.
                            if (matchPrimaryDesignOptionIds.Count == docPrimaryDesignOptionIds.Count)
                            {
                                // They have the same number of Primary Options.  Check if they are at least similar
                                foreach (ElementId matchPrimaryDesignOptionId in matchPrimaryDesignOptionIds)
                                {
                                    // A match primary that is not currently primary is acceptable
                                    // only if it is the document's active option. If it still
                                    // exists but is neither, the views are incompatible; if it is
                                    // gone, AllGood alone is lowered.
                                    if (!ViewUtil.IsDesignOptionPrimary(matchPrimaryDesignOptionId, docPrimaryDesignOptionIds))
                                    {
                                        // this means it's probably not a Design Option in the model anymore, or it's become a secondary one
                                        if (docAllDesignOptionIds.Contains(matchPrimaryDesignOptionId))
                                        {
                                            string matchPrimaryDesignOptionName
                                                = (from o in docDesignOptions where o.optionId == matchPrimaryDesignOptionId select o).First().optionName;
                                            if (matchPrimaryDesignOptionId != docActiveDesignOptionId)
                                            {
                                                RDALogger.LogMessage(RDALogger.MainLog, string.Format("**Match Primary Design Option [{0}] is not a current Active or Primary Design Option", matchPrimaryDesignOptionName), 1, true);
                                                returnError.GoodEnough = false;
                                                returnError.AllGood = false;
                                                returnError.ErrorItems.Add(string.Format(ThresholdResultsResources.WarnDesignOptionsItem_PrimaryBadMatch, matchPrimaryDesignOptionName));
                                            }
                                            else
                                            {
                                                RDALogger.LogMessage(RDALogger.MainLog, string.Format("- Match Primary Design Option [{0}] is the current Active Design Option and is not a current Primary Design Option", matchPrimaryDesignOptionName));
                                            }
                                        }
                                        else
                                        {
                                            // The document no longer has the Primary Design Optin from that was matched previously
                                            RDALogger.LogMessage(RDALogger.MainLog, string.Format("* Match Primary Design Option [{0}] no longer exists", matchPrimaryDesignOptionId));
                                            returnError.AllGood = false;
                                            returnError.ErrorItems.Add(ThresholdResultsResources.WarnDesignOptionsItem_PrimaryMissingDoc);
                                        }
                                    }
                                }
                            }
                            else if (matchPrimaryDesignOptionIds.Count > docPrimaryDesignOptionIds.Count)
                            {
                                // Differing counts of primaries lower AllGood only, never
                                // GoodEnough.
                                RDALogger.LogMessage(RDALogger.MainLog, string.Format("* There are more Match Primary Design Options [{0}] than current Primary Design Options [{1}]", matchPrimaryDesignOptionIds.Count, docPrimaryDesignOptionIds.Count));
                                returnError.AllGood = false;
                                doWarn = true;
                            }
                            else
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, string.Format("* There are more current Primary Design Options [{0}] than current Match Design Options [{1}]", docPrimaryDesignOptionIds.Count, matchPrimaryDesignOptionIds.Count));
                                returnError.AllGood = false;
                                doWarn = true;
                            }
                        }
                        else
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, string.Format("* There are [{0}] Match Primary Design Options but no current Primary Design Options", matchPrimaryDesignOptionIds.Count));
                            returnError.AllGood = false;
                            doWarn = true;
                        }
                    }
                    else
                    {
                        // The match has no primaries here, so primaries in the document lower only
                        // AllGood.
                        if (docPrimaryDesignOptionIds.Any())
                        {
                            returnError.AllGood = false;
                            // doWarn is set here only when every option in the document is
                            // primary.
                            if (docAllDesignOptionIds.Count <= docPrimaryDesignOptionIds.Count)
                            {
                                doWarn = true;
                            }
                        }
                        else
                        {
                            // Don't do anything, this is OK as nothing exists yet
                        }
                    }
                }
                catch (Exception ex)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "* Exception checking primary DesignOptions for view [" + view.Name + "]");
                    RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message), 1, true);
                }

                // Maps the two flags to a summary. GoodEnough and AllGood both true give "same";
                // GoodEnough true alone gives "similar enough"; GoodEnough false gives
                // "incompatible". The summary is logged and also added to ErrorItems.
                errText
                    = returnError.GoodEnough
                    ? (returnError.AllGood ? "- Active and Match Design Options are the same" : "* Active and Match Design Options are similar enough")
                    : "**Active and Match Design Options are incompatible";

                RDALogger.LogMessage(RDALogger.MainLog, errText);
                returnError.ErrorItems.Add(errText);

                // A template on the target view is reported as an extra ErrorItems entry; it does
                // not change either flag.
                if (view.ViewTemplateId != ElementId.InvalidElementId)
                {
                    errText = "* Can't set DesignOptions: view [" + view.Name + "] has Template applied.";
                    RDALogger.LogMessage(RDALogger.MainLog, errText);
                    returnError.ErrorItems.Add(errText);
                }
            }

            // In the initial check only ShowMessage may have been set, and no summary entry is
            // added to ErrorItems.
            return returnError;
        }

        /// <summary>
        /// True: designOption is primary, false: otherwise
        /// Note: if the designOption is invalid, it's "Primary"
        /// </summary>
        public static bool IsDesignOptionPrimary(ElementId activeDesignOptionId, List<ElementId> primaryDesignOptionIds)
        {
            bool retVal = true;
            // With a null or InvalidElementId the result stays true, which is how the main model,
            // with no option active, counts as primary.
            if ((activeDesignOptionId != null) && (activeDesignOptionId != ElementId.InvalidElementId))
            {
                retVal = primaryDesignOptionIds.Contains(activeDesignOptionId);
            }
            return retVal;
        }

        /// <summary>
        /// Collects non-type Floor elements that pass an ElementDesignOptionFilter for the given
        /// option id. WherePasses narrows floorsByType in place before ToElements runs.
        /// </summary>
        public static List<Element> GetFloorsByDesignOption(Document doc, ElementId designOptionId)
        {
            FilteredElementCollector floorsByType = new FilteredElementCollector(doc)
                .OfClass(typeof(Floor))
                .WhereElementIsNotElementType();

            // The filter is built from the id exactly as passed; no check is made that the id
            // belongs to a DesignOption.
            ElementDesignOptionFilter designOptionFilter = new ElementDesignOptionFilter(designOptionId);
            floorsByType.WherePasses(designOptionFilter);

            return floorsByType.ToElements().ToList();
        }

        /// <summary>
        /// Despite the broad name, it returns only the ids of elements in the active design option
        /// that IsHidden reports as hidden in the view. When no option is active, it returns an
        /// empty list.
        /// </summary>
        public static List<ElementId> GetElementsByActiveDesignOption(View view)
        {
            ElementId activeDesignOptionId = DesignOption.GetActiveDesignOptionId(view.Document);

            List<ElementId> elementIds = new List<ElementId>();
            // Without an active option there is nothing to filter, so the list stays empty.
            if (activeDesignOptionId != null && activeDesignOptionId != ElementId.InvalidElementId)
            {
                ElementDesignOptionFilter designOptionFilter = new ElementDesignOptionFilter(activeDesignOptionId);
                FilteredElementCollector elementsByActiveDesignOption = new FilteredElementCollector(view.Document);
                elementsByActiveDesignOption.WherePasses(designOptionFilter);
                // Cast after Select is a no-op type step; the list holds the element ids.
                elementIds = elementsByActiveDesignOption
                    .Where(x => x.IsHidden(view))
                    .Select(x => x.Id)
                    .Cast<ElementId>()
                    .ToList();
            }

            return elementIds;
        }

        /// <summary>
        /// Lists every DesignOption in the view's document with its set's name and id and a primary
        /// flag. Any exception is logged and ends the loop early, so the caller gets the entries
        /// gathered up to that point, possibly an empty list.
        /// </summary>
        public static List<DocumentDesignOption> GetDocumentDesignOptions(View view)
        {
            Autodesk.Revit.DB.Document revitDocument = view.Document;

            List<DocumentDesignOption> retList = new List<DocumentDesignOption>();
            try
            {
                FilteredElementCollector designOptionSetCollector =
                    new FilteredElementCollector(revitDocument).OfClass(typeof(DesignOption));
                // Elements are read one by one; an option whose parameters or set cannot be read
                // stops the loop through the catch below.
                foreach (DesignOption designOption in designOptionSetCollector.Cast<DesignOption>())
                {
                    ElementId docDesignOptionId = designOption.Id;
                    string docDesignOptionName
                        = designOption.get_Parameter(BuiltInParameter.OPTION_NAME).AsString();
                    // The set id is read from the option's OPTION_SET_POSITION_NUM parameter as an
                    // element id and then resolved to the set element.
                    ElementId docDesignOptionSetId
                        = designOption.get_Parameter(BuiltInParameter.OPTION_SET_POSITION_NUM).AsElementId();
                    Element designOptionSet = revitDocument.GetElement(docDesignOptionSetId);
                    string docDesignOptionSetName
                        = designOptionSet.get_Parameter(BuiltInParameter.OPTION_SET_NAME).AsString();
                    // An option counts as primary when the set's
                    // SPECIFIED_DESIGN_OPTION_SET_OPTION_NUMBER parameter holds this option's id.
                    bool primary
                        = (designOptionSet.get_Parameter(BuiltInParameter.SPECIFIED_DESIGN_OPTION_SET_OPTION_NUMBER).AsElementId()
                        == designOption.Id);
                    retList.Add(new DocumentDesignOption(docDesignOptionSetName, docDesignOptionSetId, docDesignOptionName, docDesignOptionId, primary));
                }
            }
            catch (Exception ex)
            {
                // The partial list is still returned after logging; callers receive no error
                // signal.
                RDALogger.LogMessage(RDALogger.MainLog, "* Exception getting DocumentDesignOptions for view [" + view.Name + "]");
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message));
            }

            return retList;
        }


        /// <summary>
        /// Returns false for a null element. Otherwise the element must be not hidden, on a visible
        /// workset, visible under the design option rules and visible in the view's phase.
        /// &amp;&amp; stops at the first check that fails.
        /// </summary>
        public static bool IsElementVisibleInView(Autodesk.Revit.DB.Element el, Autodesk.Revit.DB.View view)
        {
            bool retVal = false;

            // Checks run cheapest first. The design option check may rebuild the document's option
            // list, so it comes after the hidden and workset checks.
            if (el != null)
            {
                // Check Hidden
                retVal = !el.IsHidden(view)

                            // Check Workset Visible
                            && ViewUtil.IsElementVisibleInWorksharing(el, view)

                            // Check DesignOption Visible
                            && ViewUtil.IsElementVisibleInDesignOption(el, view)

                            // Check Phase Visible
                            && ViewUtil.IsElementVisibleInPhase(el, view)

                            ;
            }
            return retVal;
        }

        /// <summary>
        /// Same checks as IsElementVisibleInView, but only for Floor elements; any other element,
        /// or null, returns false. useLinkedFloors is passed to the workset check to decide whether
        /// floors from linked documents count.
        /// </summary>
        public static bool IsFloorVisibleInView(Autodesk.Revit.DB.Element flr, Autodesk.Revit.DB.View view, bool useLinkedFloors = true)
        {
            bool retVal = false;
            // The as-cast turns a non-floor element into null, which gives the false result.
            Autodesk.Revit.DB.Floor floor = flr as Autodesk.Revit.DB.Floor;
            if (floor != null)
            {
                // Check Hidden
                retVal = !floor.IsHidden(view)

                            // Check Workset Visible
                            && ViewUtil.IsElementVisibleInWorksharing(floor, view, useLinkedFloors)

                            // Check DesignOption Visible
                            && ViewUtil.IsElementVisibleInDesignOption(floor, view)

                            // Check Phase Visible
                            && ViewUtil.IsElementVisibleInPhase(floor, view)

                            ;
            }
            return retVal;
        }


        /// <summary>
        /// Starts visible and turns false if the element's workset is hidden in the view. For
        /// elements from a linked document, Rooms are always false and Floors are false when
        /// useLinked is false.
        /// </summary>
        public static bool IsElementVisibleInWorksharing(Autodesk.Revit.DB.Element el, Autodesk.Revit.DB.View view, bool useLinked = true)
        {
            bool retVal = true;

            // IsWorksetVisible is asked with the element's own workset id.
            if (!view.IsWorksetVisible(el.WorksetId))
            {
                retVal = false;
            }

            // The linked-document rules are applied after the workset test, so they can only turn
            // a true result into false, never the reverse.
            if (el.Document.IsLinked)
            {
                if (el is Autodesk.Revit.DB.Architecture.Room)
                {
                    retVal = false;
                }
                if (el is Autodesk.Revit.DB.Floor && !useLinked)
                {
                    retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Decides phase visibility by each phase's position in the document's phase order. Visible
        /// means the view's phase is at or after the creation phase and before the demolition
        /// phase. Exceptions are logged, and the result keeps whatever value it had, starting from
        /// true.
        /// </summary>
        public static bool IsElementVisibleInPhase(Autodesk.Revit.DB.Element el, Autodesk.Revit.DB.View view)
        {
            bool retVal = true;
            List<Autodesk.Revit.DB.ElementId> allPhaseIds = new List<Autodesk.Revit.DB.ElementId>();

            try
            {
                // Only works on a document with Phases
                if (el.HasPhases())
                {
                    // Phase ids are listed in the order of Document.Phases, so an index stands for
                    // a position in that order.
                    Autodesk.Revit.DB.PhaseArray docPhaseArray = view.Document.Phases;
                    foreach (Autodesk.Revit.DB.Phase p in docPhaseArray)
                    {
                        allPhaseIds.Add(p.Id);
                    }

                    // An invalid creation phase is treated as index 0, so it never hides the
                    // element. An invalid demolition phase becomes int.MaxValue, so the element is
                    // never demolished. Example: phases [P0, P1, P2], created P1 (index 1),
                    // demolished P2 (index 2): views on P0 and P2 hide it, a view on P1 shows it.
                    int elCreatedIndex = (el.IsPhaseCreatedValid(el.CreatedPhaseId) ? allPhaseIds.IndexOf(el.CreatedPhaseId) : 0);
                    int elDemolishedIndex = (el.IsPhaseDemolishedValid(el.DemolishedPhaseId) ? allPhaseIds.IndexOf(el.DemolishedPhaseId) : int.MaxValue);
                    Autodesk.Revit.DB.ElementId viewPhaseId = ModelUtil.GetParameterAsId(view, Autodesk.Revit.DB.BuiltInParameter.VIEW_PHASE);
                    // IndexOf returns -1 when the view's phase is not among the document's phases.
                    // -1 is below every valid creation index, so the test below then hides the
                    // element.
                    int viewPhaseIndex = allPhaseIds.IndexOf(viewPhaseId);

                    // The view shows a phase before the element was created.
                    if (viewPhaseIndex < elCreatedIndex)
                    {
                        retVal = false;
                    }
                    // A demolition index of -1, meaning a valid phase id not found in the list,
                    // skips this test. Otherwise the element is hidden from its demolition phase
                    // onwards.
                    if (elDemolishedIndex != -1 && viewPhaseIndex >= elDemolishedIndex)
                    {
                        retVal = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // After an exception the result stays at its last value, so a failure early on
                // leaves the element visible.
                RDALogger.LogMessage(RDALogger.MainLog, "* Exception checking IsElementVisibleInPhase for view [" + view.Name + "]");
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message));
            }

            return retVal;
        }

        /// <summary>
        /// Main-model elements, with a null DesignOption, are always visible. An element in a
        /// secondary option is hidden only when it is a Floor or Room in the active option. An
        /// element in a primary option is hidden when another option of the same set is active.
        /// Exceptions in that lookup are ignored, leaving the element visible.
        /// </summary>
        public static bool IsElementVisibleInDesignOption(Autodesk.Revit.DB.Element el, Autodesk.Revit.DB.View view)
        {
            bool retVal = true;

            // The active option is document-wide, so every view of a document gets the same answer
            // for the same element.
            ElementId activeDOId = DesignOption.GetActiveDesignOptionId(view.Document);

            // Elements in the main model skip every check and stay visible.
            if (el.DesignOption != null)
            {
                string matchDesignOptionName = el.DesignOption.Name;

                // Check if it is a Secondary Design Option
                if (el.DesignOption.IsPrimary == false)
                {
                    // Floors and Rooms in the active secondary option are not visible
                    if (el.DesignOption.Id == activeDOId
                        && (el is Autodesk.Revit.DB.Floor || el is Autodesk.Revit.DB.Architecture.Room))
                    {
                        retVal = false;
                    }
                }
                else if (activeDOId != Autodesk.Revit.DB.ElementId.InvalidElementId)
                {
                    // Check if it is a Primary Design Option, but it is otherwise a different group
                    if (el.DesignOption.Id != activeDOId)
                    {
                        // DesignOptions not the same, but may be influenced by whether the option set is primary or secondary
                        try
                        {
                            // Rebuilding the option list here is the costly step; it runs only for
                            // primary-option elements when another option is active.
                            List<DocumentDesignOption> docdos = GetDocumentDesignOptions(view);

                            List<ElementId> primaryDesignOptionSetIds
                                = docdos.Where(d => d.isPrimary).Select(d => d.setId).ToList();

                            // First throws if no entry matches. The empty catch below turns that
                            // into a visible result.
                            ViewUtil.DocumentDesignOption activeDesignOption
                                = docdos.Where(d => d.optionId == activeDOId).First();
                            ViewUtil.DocumentDesignOption matchDesignOption
                                = docdos.Where(d => d.optionId == el.DesignOption.Id).First();

                            // In this case, we go by the match DO: do the Set Ids match?
                            if (el.DesignOption.Id != activeDOId
                                && (activeDesignOption.setId == matchDesignOption.setId))
                            {
                                // The active option replaces the primary option of its own set. So
                                // a primary-option element whose set also holds the active option
                                // is hidden, while primaries of other sets stay visible.
                                retVal = false;
                            }
                        }
                        catch { }
                    }
                }
            }

            return retVal;
        }
        #endregion


        /// <summary>
        /// Scans the Solids directly inside ge for horizontal planar faces and returns the highest
        /// one, or the lowest when top is false; its elevation comes back in z. Objects that are
        /// not Solid, such as nested instances, are skipped. Returns null when no face qualifies,
        /// and z then keeps its starting value.
        /// </summary>
        public static Face GetGeometryFace(GeometryElement ge, out double z, bool top = true)
        {
            Face retFace = null;
            // The starting z of -10000 or 10000, in internal units, is the bound a face must pass.
            // Faces beyond it in the wrong direction are never chosen.
            z = top ? -10000 : 10000;
            
            foreach (GeometryObject geomObj in ge)
            {
                Solid geomSolid = geomObj as Solid;
                if (geomSolid != null)
                {
                    foreach (Face geomFace in geomSolid.Faces)
                    {
                        if (geomFace is PlanarFace)
                        {
                            PlanarFace planarFace = geomFace as PlanarFace;
                            // A face counts as horizontal when its normal's Z is within 0.01 of +1
                            // or -1, which admits both up-facing and down-facing faces.
                            if (Math.Abs(planarFace.FaceNormal.Z - 1) < 0.01
                                || Math.Abs(planarFace.FaceNormal.Z + 1) < 0.01)
                            {
                                // For a horizontal face, the Z of its origin is the face's
                                // elevation. The strict comparison keeps the first face found when
                                // two faces share an elevation.
                                if (top ? planarFace.Origin.Z > z : planarFace.Origin.Z < z)
                                {
                                    z = planarFace.Origin.Z;
                                    retFace = planarFace;
                                }
                            }
                        }
                    }
                }
            }
            return retFace;
        }

        /// <summary>
        /// Works like GetGeometryFace on room.ClosedShell with top set to false, but does not
        /// return the elevation. Returns null when the shell has no horizontal planar face below
        /// 10000.
        /// </summary>
        public static Face GetBottomFaceOfRoom(Autodesk.Revit.DB.Architecture.Room room)
        {
            Face retFace = null;
            double z = 10000;
            // ClosedShell is the room's enclosing geometry; only the Solids directly inside it are
            // scanned.
            GeometryElement ge = room.ClosedShell;
            foreach (GeometryObject geomObj in ge)
            {
                Solid geomSolid = geomObj as Solid;
                if (geomSolid != null)
                {
                    foreach (Face geomFace in geomSolid.Faces)
                    {
                        if (geomFace is PlanarFace)
                        {
                            PlanarFace planarFace = geomFace as PlanarFace;
                            if (Math.Abs(planarFace.FaceNormal.Z - 1) < 0.01
                                || Math.Abs(planarFace.FaceNormal.Z + 1) < 0.01)
                            {
                                if (planarFace.Origin.Z < z)
                                {
                                    z = planarFace.Origin.Z;
                                    retFace = planarFace;
                                }
                            }
                        }
                    }
                }
            }
            return retFace;
        }

        /// <summary>
        /// Finds the lowest and highest elevations among horizontal planar faces of the Solids
        /// directly inside ge. Returns false when there is none; zmin and zmax are then left at
        /// double.MaxValue and double.MinValue, so callers must check the result before using them.
        /// </summary>
        public static bool GetGeometryExtents(GeometryElement ge, out double zmin, out double zmax)
        {
            bool retVal = false;
            // Starting at the extremes of double makes the first qualifying face set both bounds.
            zmin = double.MaxValue;
            zmax = double.MinValue;

            foreach (GeometryObject geomObj in ge)
            {
                Solid geomSolid = geomObj as Solid;
                if (geomSolid != null)
                {
                    foreach (Face geomFace in geomSolid.Faces)
                    {
                        if (geomFace is PlanarFace)
                        {
                            PlanarFace planarFace = geomFace as PlanarFace;
                            if (Math.Abs(planarFace.FaceNormal.Z - 1) < 0.01
                                || Math.Abs(planarFace.FaceNormal.Z + 1) < 0.01)
                            {
                                if (planarFace.Origin.Z < zmin)
                                {
                                    zmin = planarFace.Origin.Z;
                                }
                                if (planarFace.Origin.Z > zmax)
                                {
                                    zmax = planarFace.Origin.Z;
                                }
                                // Set once at least one horizontal face has been measured, which
                                // guarantees zmin <= zmax.
                                retVal = true;
                            }
                        }
                    }
                }
            }
            return retVal;
        }




        /// <summary>
        /// Runs in one transaction. For each level that has results, it creates a plan view named
        /// from the level if none exists, or else updates every existing plan view with that name.
        /// Either way it copies the phase filter and phase of viewSpd and checks design options
        /// against it. The transaction is committed only when something was created or updated, and
        /// rolled back otherwise.
        /// </summary>
        public static bool GetOrCreatePlanViewsForLevels(
            Autodesk.Revit.DB.Document revitDocument, ResultsDataUtil resultsUtil,
            Autodesk.Revit.DB.View3D viewSpd)
        {
            bool retVal = false;

            Autodesk.Revit.DB.FilteredElementCollector levelCollector =
                new Autodesk.Revit.DB.FilteredElementCollector(revitDocument);
            IList<Autodesk.Revit.DB.Element> allLevels = levelCollector.OfClass(typeof(Autodesk.Revit.DB.Level)).ToElements();

            Autodesk.Revit.DB.FilteredElementCollector viewCollector =
                new Autodesk.Revit.DB.FilteredElementCollector(revitDocument);
            IList<Autodesk.Revit.DB.Element> allViews = viewCollector.OfClass(typeof(Autodesk.Revit.DB.ViewPlan)).ToElements();

            var frecollector = new Autodesk.Revit.DB.FilteredElementCollector(revitDocument);
            // Only floor plan view family types are kept. The first one found is used for every
            // plan created here, and First throws if the document has none.
            var viewTypes
                = from elem in frecollector.OfClass(typeof(Autodesk.Revit.DB.ViewFamilyType))
                  let type = elem as ViewFamilyType
                  where type.ViewFamily == ViewFamily.FloorPlan
                  select type;
            ElementId viewTypeId = viewTypes.First().Id;

            using Autodesk.Revit.DB.Transaction newTrans
                = new Autodesk.Revit.DB.Transaction(revitDocument, ThresholdResultsResources.CreatePlanViewsRDA);
            // The collectors above read the document before the transaction starts. The views they
            // return are matched by name in the loop, so views created in this run are not among
            // them.
            newTrans.Start();

            int createCount = 0;
            int updatePFCount = 0;
            int updateOldCount = 0;

            bool setPhase;
            bool viewExists;
            // Only levels with results get plans created or updated; for the others the loop makes
            // no changes.
            ICollection<ElementId> levelIdsWithResults = resultsUtil.GetLevelIdsWithResults(true);

            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name + "for " + allLevels.Count.ToString() + " Levels", 0, false);
            foreach (Autodesk.Revit.DB.Level level in allLevels)
            {
                setPhase = false;
                viewExists = false;

                // The view name is built from the resource pattern, the prefix and the level name.
                // That exact string is what marks a plan as belonging to this feature.
                string planViewName = string.Format(ThresholdResultsResources.ViewPlanNameNew, ThresholdResultsResources.ViewNamePrefix, level.Name);
                IEnumerable<Element> fildered = allViews.Where(element => element.Name == planViewName);
                List<Autodesk.Revit.DB.ViewPlan> viewList
                    = fildered.Cast<Autodesk.Revit.DB.ViewPlan>().ToList();

                // Matching is by exact view name. A level can therefore match several plans with
                // the same name, and each of them is updated below.
                if (viewList.Count > 0) { viewExists = true; }

                if (levelIdsWithResults.Contains(level.Id))
                {
                    if (!viewExists)
                    {
                        // A new plan is given the target name and cleared of any template before
                        // the settings are copied. The phase and phase filter setters skip
                        // templated views, so this order lets them apply.
                        Autodesk.Revit.DB.ViewPlan newPlan = Autodesk.Revit.DB.ViewPlan.Create(revitDocument, viewTypeId, level.Id);
                        newPlan.Name = planViewName;
                        newPlan.ViewTemplateId = Autodesk.Revit.DB.ElementId.InvalidElementId;
                        // The phase filter is set before the phase, and design options are only
                        // checked and logged; a mismatch does not stop the view from being kept.
                        ViewUtil.SetPhaseFilterForView(newPlan, viewSpd);
                        ViewUtil.SetPhaseForView(newPlan, viewSpd);
                        ErrorHandler ehdo = ViewUtil.SetDesignOptionsForView(newPlan, viewSpd);
                        if (!ehdo.GoodEnough)
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, string.Format("* View [{0}] has possible mismatched Design Options", newPlan.Name));
                        }
                        createCount++;
                    }
                    else
                    {
                        // Existing plans are updated in place, and each one adds to the count that
                        // decides whether the transaction is committed.
                        foreach (Autodesk.Revit.DB.ViewPlan planView in viewList)
                        {
                            ViewUtil.SetPhaseFilterForView(planView, viewSpd);
                            ViewUtil.SetPhaseForView(planView, viewSpd);
                            ErrorHandler ehdo = ViewUtil.SetDesignOptionsForView(planView, viewSpd);
                            if (!ehdo.GoodEnough)
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, string.Format("* View [{0}] has possible mismatched Design Options", planView.Name));
                            }
                            updatePFCount++;
                        }
                    }
                }
                else
                {
                    // Levels without results leave their views untouched.
                    setPhase = true;
                }
            }

            // Rolling back when nothing was created or updated leaves the document and its undo
            // history unchanged.
            if (createCount > 0 || updatePFCount > 0 || updateOldCount > 0)
            {
                newTrans.Commit();
            }
            else
            {
                newTrans.RollBack();
            }

            return retVal;
        }


        /// <summary>
        /// Brings old result views to the current names inside one transaction group. Plan views
        /// with either old name pattern are renamed to the new name, or deleted when a view with
        /// the new name already exists. The old 3D view is handled the same way. Old room and floor
        /// schedules are then removed. On success the group is assimilated into one undo entry; on
        /// an exception at that level it is rolled back.
        /// </summary>
        public static void UpdateOldViews(Autodesk.Revit.DB.Document doc)
        {
            // Wrapping the view transaction and the schedule clean-up in one group lets a failure
            // in the schedule step roll back the view changes too.
            using (Autodesk.Revit.DB.TransactionGroup tg1 = new Autodesk.Revit.DB.TransactionGroup(doc, ThresholdResultsResources.UpdateOldViews))
            {
                try
                {
                    // The group must be started before the inner transaction and before the
                    // schedule calls run their own changes.
                    tg1.Start();
                    // Plan Views
                    Autodesk.Revit.DB.Transaction t1 = new Autodesk.Revit.DB.Transaction(doc, ThresholdResultsResources.UpdateOldViews);
                    try
                    {
                        t1.Start();

                        Autodesk.Revit.DB.FilteredElementCollector levelCollector =
                            new Autodesk.Revit.DB.FilteredElementCollector(doc);
                        IList<Autodesk.Revit.DB.Element> allLevels = levelCollector.OfClass(typeof(Autodesk.Revit.DB.Level)).ToElements();

                        Autodesk.Revit.DB.FilteredElementCollector viewCollector =
                            new Autodesk.Revit.DB.FilteredElementCollector(doc);
                        IList<Autodesk.Revit.DB.Element> allViews = viewCollector.OfClass(typeof(Autodesk.Revit.DB.ViewPlan)).ToElements();

                        foreach (Autodesk.Revit.DB.Level level in allLevels)
                        {
                            string newPlanViewName = string.Format(ThresholdResultsResources.ViewPlanNameNew, ThresholdResultsResources.ViewNamePrefix, level.Name);
                            // Two old naming patterns are checked for each level, both built from
                            // the level name alone, without the prefix.
                            List<string> oldPlanViewNames
                                = new List<string>() {
                                    string.Format(ThresholdResultsResources.ViewPlanNameNew0, level.Name),
                                    string.Format(ThresholdResultsResources.ViewPlanNameNew1, level.Name),
                                };

                            IEnumerable<Autodesk.Revit.DB.Element> fildered = allViews.Where(element => element.Name == newPlanViewName);
                            List<Autodesk.Revit.DB.ViewPlan> newViewList
                                = fildered.Cast<Autodesk.Revit.DB.ViewPlan>().ToList();

                            // Check for an Old Plan View and rename it, or even delete it
                            foreach (string oldViewName in oldPlanViewNames)
                            {
                                IEnumerable<Autodesk.Revit.DB.Element> filderedOld = allViews.Where(element => element.Name == oldViewName);
                                List<Autodesk.Revit.DB.ViewPlan> viewListOld
                                    = filderedOld.Cast<Autodesk.Revit.DB.ViewPlan>().ToList();
                                // Example: level L1 has two views under old names and no view
                                // under the new name. The first old view is renamed and added to
                                // newViewList, so the second one is deleted.
                                if (viewListOld.Count > 0)
                                {
                                    // New Plan Views exists, so just nuke the oldones
                                    foreach (Autodesk.Revit.DB.ViewPlan oldPlanView in viewListOld)
                                    {
                                        // newViewList grows as old views are renamed, so at most
                                        // one view per level ever ends up with the new name.
                                        if (newViewList.Any())
                                        {
                                            oldPlanView.Document.Delete(oldPlanView.Id);
                                        }
                                        else
                                        {
                                            // New Plan View doesn't exist, so rename the old ones
                                            oldPlanView.Name = newPlanViewName;
                                            // Adding the renamed view to newViewList is what makes
                                            // later old views for this level go down the delete
                                            // branch.
                                            newViewList.Add(oldPlanView);
                                        }
                                    }
                                }
                            }
                        }

                        // 3D Views
                        var viewCollector3D =
                            new FilteredElementCollector(doc);
                        IList<Element> allViews3D = viewCollector3D.OfClass(typeof(View3D)).ToElements();
                        
                        // 3D views are matched by two fixed resource names, not by level.
                        string new3DViewName = ThresholdResultsResources.LARViewName;
                        string old3DViewName = ThresholdResultsResources.LARViewName0;
                        IEnumerable<Element> fildered3D = allViews3D.Where(element => element.Name == new3DViewName);
                        List<View3D> newView3DList = fildered3D.Cast<View3D>().ToList();
                        
                        IEnumerable<Element> filderedOld3D = allViews3D.Where(element => element.Name == old3DViewName);
                        List<Autodesk.Revit.DB.View3D> oldView3DList
                            = filderedOld3D.Cast<Autodesk.Revit.DB.View3D>().ToList();
                        // If a 3D view with the new name exists, each old-named 3D view is
                        // deleted; otherwise each one is renamed to the new name.
                        foreach (Autodesk.Revit.DB.View3D oldView3D in oldView3DList)
                        {
                            if (newView3DList.Any())
                            {
                                oldView3D.Document.Delete(oldView3D.Id);
                            }
                            else
                            {
                                // New 3D View doesn't exist, so rename the old ones
                                oldView3D.Name = new3DViewName;
                            }
                        }
                        t1.Commit();
                    }
                    catch
                    {
                        // Any failure undoes every plan and 3D view change, and the schedule
                        // clean-up below still runs.
                        t1.RollBack();
                    }

                    // The schedule clean-up runs inside the group but outside t1, so its changes
                    // are kept even when t1 was rolled back.
                    ScheduleUtilBase.NukeOldRoomSchedules(doc, false);
                    ScheduleUtilBase.NukeOldFloorSchedules(doc, false);

                    // Assimilate merges the inner transactions into a single undo step named after
                    // the group.
                    tg1.Assimilate();
                }
                catch
                {
                    // Rolling back the group undoes t1 even if t1 had committed.
                    tg1.RollBack();
                }
            }
        }




    }
}
