/*
 * Hosts a Revit add-in that puts a ribbon button on the Analyze tab, runs a lighting analysis when
 * that button or an outside caller triggers it, and reacts to document open, document close and
 * view changes. Execute, DoExecute and AnalyzeLighting each copy the active application, UI
 * document and document into static fields here and into ThresholdResults.ModelUtil before
 * building a LightAnalysis and calling RunAnalysis, so those statics reflect the latest run.
 * OnStartup must run first: it builds the button and subscribes the three event handlers that
 * OnShutdown later removes. The closing handler asks the shared analysis manager for the closing
 * document's runs, warns when some jobs have not finished uploading, and removes the document's
 * runs from the manager. The partial LightAnalysis class holds static state shared by every run,
 * such as the weather-station prompt flags that the open and view-change handlers reset.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using System.Drawing;
using System.Linq;
using ThresholdResults;
using ClimateData;
using InsightRaaS;

namespace LightThresholds
{
    public partial class LightAnalysis
    {
        private static bool useOkToAbandon = false;
        private static int status_incr = 20;    //user updates 1st time when status changes by this amount

        /// <summary>
        /// Session handles kept statically on LightAnalysis, separate from the same-named static
        /// fields on LightAnalysisCommand that the command entry points assign.
        /// </summary>
        public static UIApplication _revitUIApp = null;
        public static UIDocument _revitUIDoc = null;
        public static Document _revitDocument = null;

        public static View3D _viewSpd = null;           // active View3D, opened Default 3D in ActiveView, or temporary one
        public static Dictionary<ElementId, int> _docRoomPhaseIds = new Dictionary<ElementId, int>();
        public static ErrorHandler errors = new ErrorHandler(""); // To show the Error information in an UI dialog

        /// <summary>
        /// Weather-station prompt flags; LightAnalysisCommand sets both show flags to true and both
        /// use flags to false whenever a document opens or the active view moves to a document with
        /// a different path, so each document prompts again.
        /// </summary>
        public static bool showBestPracticesForm = false;
        public static bool showDefaultStationIdForm = true;
        public static bool showSelectNearestStnForm = true;
        public static bool useDefaultStationId = false;
        public static bool useNearestStationId = false;

        private static double floorElBuffer = 2;    //Threshold floor selection floor el tolerance, delta (feet)

        private static double minGridSize = 110;
        private static double maxGridSize = 2000;

        public static bool autoSave = false;   //Indicates to run analysis periodically when changes occur
        private static EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs> idleHandler = null;

        public static RaaSClient raas = null;

        private static int maxEnvironmentsPerSensor = 200;
        private static ClimateServerUtil climateData = null;

        private static string consumerServicesKey = "LightAnalysis";

        private static AnalysisManager analysisManager = null;

        public static AnalysisViewManager viewManager = null;

        private static string currentDocumentId = string.Empty;
        private static bool raasConnectionError = false;

        /// <summary>
        /// Starts one minute before type initialisation rather than at it, so the time elapsed
        /// since lastCheck already reads at least one minute on first use.
        /// </summary>
        private static DateTime lastCheck = DateTime.Now.AddMinutes(-1);

        /// <summary>
        /// Analyze class struct to store the information of floors
        /// </summary>
        public struct FloorsWithElevation
        {
            /// <summary>
            /// Pairs a Floor with an elevation; as a struct it is copied by value, but the Floor
            /// reference inside a copy still points at the same element.
            /// </summary>
            public Floor floor;
            public double elevation;
            public FloorsWithElevation (Floor flr, double elev)
            {
                floor = flr;
                elevation = elev;
            }
        }
    }

    /// <summary>
    /// Manual transaction mode means Revit opens no transaction around Execute, so any model change
    /// has to start its own Transaction; NoCommandData keeps command data out of the journal.
    /// </summary>
    [JournalingAttribute(JournalingMode.NoCommandData)]
    [TransactionAttribute(TransactionMode.Manual)]
    public class LightAnalysisCommand : IExternalCommand, IExternalApplication
    {
        private static bool subscribed;
        /// <summary>
        /// Static because Revit can use different instances for OnStartup and for the command;
        /// Track3dSectionBox does nothing until a run has set _activeAddInId.
        /// </summary>
        public static AddInId _activeAddInId;
        public static View _activeView;
        public static Document _revitDocument;
        public static UIApplication _revitUIApp;
        public static UIDocument _revitUIDoc;

        /// <summary>
        /// Ribbon entry point: returns Cancelled when the environment check reports true, otherwise
        /// takes the application and active view from commandData, derives the document from the
        /// view, and hands both to DoExecute; any exception becomes Failed, with its text placed in
        /// message for Revit to show.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(
            Autodesk.Revit.UI.ExternalCommandData commandData,
            ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            // A true result ends the command as Cancelled before any session state is captured or
            // any analysis starts.
            if (FedRampSupportService.CheckFedRampEnvironment(true))
            {
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            Autodesk.Revit.UI.Result result = Autodesk.Revit.UI.Result.Succeeded;

            try
            {
                UIApplication uiApp = null;
                Document doc = null;
                View activeView = null;

                if (!subscribed)
                {
                    subscribed = true;
                }

                uiApp = commandData.Application;
                activeView = commandData.View;

                // doc stays null when Revit supplies no view, which is harmless because DoExecute
                // reads the document from the active UI document instead of its doc parameter.
                if (activeView != null)
                {
                    doc = activeView.Document;
                }

                result = DoExecute(uiApp, doc, activeView);
            }
            catch (Exception e)
            {
                message = e.Message;
                result = Autodesk.Revit.UI.Result.Failed;
            }

            return result;
        }


        /// <summary>
        /// Entry point for callers other than the ribbon: captures the same statics as DoExecute,
        /// runs a LightAnalysis built from the given settings with false as its second argument,
        /// and returns that status directly; any exception, including a null ActiveUIDocument when
        /// no document is open, comes back as Failed instead of being thrown.
        /// </summary>
        public static LightAnalysisCalculationStatus AnalyzeLighting(UIApplication uiApp, LightAnalysisSettings settings)
        {
            LightAnalysisCalculationStatus status = LightAnalysisCalculationStatus.Success;
            
            try
            {
                _revitUIApp = uiApp;
                _activeAddInId = _revitUIApp.ActiveAddInId;
                _revitUIDoc = _revitUIApp.ActiveUIDocument;
                _revitDocument = _revitUIDoc.Document;
                // ThresholdResults.ModelUtil keeps its own static copies, which are refreshed here
                // before the LightAnalysis is built so both classes point at the same document.
                ThresholdResults.ModelUtil._revitUIApp = _revitUIApp;
                ThresholdResults.ModelUtil._revitUIDoc = _revitUIDoc;
                ThresholdResults.ModelUtil._revitDocument = _revitDocument;

                LightAnalysis lightAnalysis = new LightAnalysis(settings, false);
                status = lightAnalysis.RunAnalysis(_revitUIApp);

            }
            catch (Exception) 
            {
                status = LightAnalysisCalculationStatus.Failed;
            }
            return status;
        }


        /// <summary>
        /// Detaches the three handlers added in OnStartup; a new delegate made from the same target
        /// and method compares equal, so each -= removes the original subscription.
        /// </summary>
        public Autodesk.Revit.UI.Result OnShutdown(UIControlledApplication application)
        {
            application.ControlledApplication.DocumentOpened -=
            new EventHandler<Autodesk.Revit.DB.Events.DocumentOpenedEventArgs>(CheckAutomationTriggersOnOpen);
            application.ControlledApplication.DocumentClosing -=
            new EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs>(CheckAnalysisRunningOnClose);
            application.ViewActivated -=
                new EventHandler<Autodesk.Revit.UI.Events.ViewActivatedEventArgs>(OnViewActivated);

            return Autodesk.Revit.UI.Result.Succeeded;
        }


        /// <summary>
        /// Implement this method to implement the external application which should be called when 
        /// Revit starts before a file or default template is actually loaded.
        /// </summary>
        /// <param name="application">An object that is passed to the external application 
        /// which contains the controlled application.</param>
        /// <returns></returns>
        /// <remarks>The succesful completion of this method is required for all Revit add-ins.</remarks>
        public Autodesk.Revit.UI.Result OnStartup(UIControlledApplication application)
        {
            // The button is created before any handler is attached, so a failure while building it
            // ends startup with no events subscribed.
            AddRibbonButton(application);

            // The handlers are instance methods, so Revit's events keep this application object
            // alive until OnShutdown removes them.
            application.ControlledApplication.DocumentOpened +=
            new EventHandler<Autodesk.Revit.DB.Events.DocumentOpenedEventArgs>(CheckAutomationTriggersOnOpen);
            application.ControlledApplication.DocumentClosing +=
            new EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs>(CheckAnalysisRunningOnClose);
            application.ViewActivated +=
                    new EventHandler<Autodesk.Revit.UI.Events.ViewActivatedEventArgs>(OnViewActivated);

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Adds the push button that appears on Revit ribbon.
        /// </summary>
        protected void AddRibbonButton(UIControlledApplication application)
        {
            RibbonPanel lightThresholdsPanel = null;
            // An Analyze-tab panel that already has the resource name is reused, so a second panel
            // with the same name is never created; a new one is made only when none matches.
            List<RibbonPanel> panels = application.GetRibbonPanels(Tab.Analyze);
            foreach (RibbonPanel panel in panels)
            {
                if (panel.Name == LightThresholdsResources.RibbonPanel)
                {
                    lightThresholdsPanel = panel;
                    break;
                }
            }

            if (null == lightThresholdsPanel)
            {
                lightThresholdsPanel = application.CreateRibbonPanel(Tab.Analyze, LightThresholdsResources.RibbonPanel);
            }
            // Revit loads the button's command class from this assembly path by the full type name
            // given below, so that string has to match this class's namespace and name exactly.
            string thisAssemblyPath = Assembly.GetExecutingAssembly().Location;

            PushButtonData buttonData = new PushButtonData(
                LightThresholdsResources.RibbonButtonName,
                LightThresholdsResources.RibbonButtonText,
                thisAssemblyPath,
                "LightThresholds.LightAnalysisCommand");

            // The resource icon becomes a GDI bitmap, then an HBITMAP, then a WPF BitmapSource,
            // the image type PushButtonData accepts; the same image serves as both the large and
            // the small button image.
            Icon icon = LightThresholdsResources.LightAnalysisIcon;
            BitmapSource bSource = Imaging.CreateBitmapSourceFromHBitmap(
                icon.ToBitmap().GetHbitmap(), IntPtr.Zero,
                Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            buttonData.LargeImage = bSource;
            buttonData.Image = bSource;

            // Pressing F1 while the button is highlighted opens the help URL taken from resources.
            ContextualHelp ch = new ContextualHelp(ContextualHelpType.Url, LightThresholdsResources.HelpLink);
            buttonData.SetContextualHelp(ch);
            // AddItem returns a general RibbonItem; the cast gives the PushButton so its tooltip
            // can be set.
            PushButton pushButton = lightThresholdsPanel.AddItem(buttonData) as PushButton;
            pushButton.ToolTip = LightThresholdsResources.RibbonTooltip;
        }

        /// <summary>
        /// Captures the active application, UI document and document into the statics here and in
        /// ModelUtil, runs a default-constructed LightAnalysis, and maps Success to Succeeded and
        /// every other status, or any exception, to Failed; the doc and view parameters are not
        /// read.
        /// </summary>
        public Autodesk.Revit.UI.Result DoExecute(UIApplication app, Document doc, View view)
        {
            Autodesk.Revit.UI.Result result = Autodesk.Revit.UI.Result.Succeeded;

            try
            {
                // Read things we need to do our job
                _activeAddInId = app.ActiveAddInId;
                _revitUIApp = app;
                _revitUIDoc = _revitUIApp.ActiveUIDocument;
                _revitDocument = _revitUIDoc.Document;
                ThresholdResults.ModelUtil._revitUIApp = _revitUIApp;
                ThresholdResults.ModelUtil._revitUIDoc = _revitUIDoc;
                ThresholdResults.ModelUtil._revitDocument = _revitDocument;

                LightAnalysis lightAnalysis = new LightAnalysis();
                LightAnalysisCalculationStatus lightAnalysisCalculationStatus = lightAnalysis.RunAnalysis(_revitUIApp);
                if (lightAnalysisCalculationStatus == LightAnalysisCalculationStatus.Success)
                {
                    result = Autodesk.Revit.UI.Result.Succeeded;
                }
                else
                {
                    result = Autodesk.Revit.UI.Result.Failed;
                }
            }
            catch
            {
                result = Autodesk.Revit.UI.Result.Failed;
            }

            return result;
        }

        /// <summary>
        /// Command-binding handler that treats the sender as the UIApplication and reruns DoExecute
        /// with the active document and view.
        /// </summary>
        public void Binding_Executed(object sender, Autodesk.Revit.UI.Events.ExecutedEventArgs e)
        {
            Autodesk.Revit.UI.UIApplication app = sender as Autodesk.Revit.UI.UIApplication;

            DoExecute(app, e.ActiveDocument, app.ActiveUIDocument.ActiveView);
        }

        /// <summary>
        /// Enables the bound command only when there is an active UI document with an active view
        /// and its document is a project rather than a family document; every other case keeps the
        /// false set first.
        /// </summary>
        public void Binding_CanExecute(object sender, Autodesk.Revit.UI.Events.CanExecuteEventArgs e)
        {
            e.CanExecute = false;

            Autodesk.Revit.UI.UIApplication app = sender as Autodesk.Revit.UI.UIApplication;

            if (app != null && app.ActiveUIDocument != null
                && app.ActiveUIDocument.ActiveView != null)
            {
                Document doc = app.ActiveUIDocument.Document;

                if (doc != null && doc.IsFamilyDocument == false)
                {
                    e.CanExecute = true;
                }
            }
        }

        /// <summary>
        /// Each opened document re-arms the station prompts, then both logs are saved before being
        /// renamed for the new document, so earlier entries are written under the previous
        /// document's name.
        /// </summary>
        private void CheckAutomationTriggersOnOpen(Object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs args)
        {
            LightAnalysis.showDefaultStationIdForm = true;
            LightAnalysis.showSelectNearestStnForm = true;
            LightAnalysis.useDefaultStationId = false;
            LightAnalysis.useNearestStationId = false;

            RDALogger.SaveLogFile(RDALogger.MainLog);
            RDALogger.SaveLogFile(RDALogger.ProcLog);

            RDALogger.SetLogDocName(RDALogger.MainLog, args.Document, Config.ProductVersion);
            RDALogger.SetLogDocName(RDALogger.ProcLog, args.Document, Config.ProductVersion);
        }


        /// <summary>
        /// Runs before a document closes, using the document's hash code as the key for every
        /// manager call. Runs whose jobs have not all uploaded are flagged for saving and reported
        /// to the user; if the close goes ahead, their jobs are cancelled and they are dropped. At
        /// the end every run for the key is removed and its check flags are reset.
        /// </summary>
        private void CheckAnalysisRunningOnClose(Object sender, Autodesk.Revit.DB.Events.DocumentClosingEventArgs args)
        {
            // Without a manager there are no tracked runs to inspect, so the close goes ahead
            // silently and no logs are written.
            if (LightAnalysis.AnalysisMgr == null)
                return; //Nothing to check

            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0, false);
            RDALogger.LogMessage(RDALogger.ProcLog, MethodBase.GetCurrentMethod().Name, 0, false);

            int key = args.Document.GetHashCode();
            List<AnalysisRunInfoLive> listSaveAnalysisRuns = new List<AnalysisRunInfoLive>();

            // The check is marked incomplete while dialogs may be showing, and marked complete
            // only at the end after the document's runs are removed.
            LightAnalysis.AnalysisMgr.SetCheckComplete(key, false);
            List<AnalysisRunInfoLive> li = LightAnalysis.AnalysisMgr.GetAnalysisRunInfos(key, false, true, true, false, true, false);

            if (li.Count > 0)
            {
                List<AnalysisRunInfoLive> liNotUploaded = new List<AnalysisRunInfoLive>();

                foreach (AnalysisRunInfoLive ri in li)
                {
                    // A run with jobs still uploading is added to the warning list and flagged for
                    // saving; runs that were already flagged are collected too.
                    if (ri.AllJobsUploaded == false)
                    {
                        liNotUploaded.Add(ri);
                        ri.NeedSave = true;
                    }
                    if (ri.NeedSave)
                    {
                        listSaveAnalysisRuns.Add(ri);
                    }
                }

                if (liNotUploaded.Count > 0)
                {
                    bool haveLost = false;

                    // Each event here is written to both the main log and the process log with the
                    // same text.
                    RDALogger.LogMessage(RDALogger.MainLog, "- **" + liNotUploaded.Count + " jobs not upload complete", 0, false);
                    RDALogger.LogMessage(RDALogger.ProcLog, "- **" + liNotUploaded.Count + " jobs not upload complete", 0, false);

                    // When the close can be cancelled the user chooses: the first command link
                    // cancels the close, and the second lets it proceed, after which the listed
                    // runs are treated as lost.
                    if (args.Cancellable)
                    {
                        TaskDialog closeDialog = new TaskDialog(LightThresholdsResources.Title);
                        closeDialog.TitleAutoPrefix = false;

                        closeDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1,
                            LightThresholdsResources.WarnOnClosingButton1, LightThresholdsResources.WarnOnClosingMessage1);
                        closeDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2,
                            LightThresholdsResources.WarnOnClosingButton2, LightThresholdsResources.WarnOnClosingMessage2);

                        // Both formats take the document title; each run still uploading then adds
                        // a line with its type's display name and short start time.
                        closeDialog.MainInstruction = string.Format(LightThresholdsResources.WarnOnClosing, args.Document.Title);
                        closeDialog.MainContent = string.Format(LightThresholdsResources.WarnOnClosingModel, args.Document.Title) + "\n\r";

                        foreach (AnalysisRunInfoLive ri in liNotUploaded)
                        {
                            closeDialog.MainContent += string.Format(
                                LightThresholdsResources.WarnOnClosingRuns,
                                AnalysisUtil.AnalysisTypeDisplayNameMap[ri.AnalysisType], ri.AnalysisStartTime.ToShortTimeString()) + "\n\r";

                            ri.NeedSave = true;
                        }
                        closeDialog.MainContent += "\n\r" + LightThresholdsResources.WarnOnClosingDetail;

                        // Any result other than the first command link, including dismissing the
                        // dialog, counts as proceeding with the close.
                        TaskDialogResult tResult = closeDialog.Show();
                        if (TaskDialogResult.CommandLink1 == tResult)
                        {
                            args.Cancel();
                            RDALogger.LogMessage(RDALogger.MainLog, "- User cancelled close doc", 0, false);
                            RDALogger.LogMessage(RDALogger.ProcLog, "- User cancelled close doc", 0, false);
                        }
                        else
                        {
                            haveLost = true;
                            RDALogger.LogMessage(RDALogger.MainLog, "- **User proceeded to close doc and lose model connection", 0, false);
                            RDALogger.LogMessage(RDALogger.ProcLog, "- **User proceeded to close doc and lose model connection", 0, false);
                        }
                    }
                    else //not cancelable
                    {
                        // A close that cannot be cancelled only gets an OK dialog, and the listed
                        // runs are always treated as lost.
                        TaskDialog closeDialog = new TaskDialog(LightThresholdsResources.Title);
                        closeDialog.TitleAutoPrefix = false;
                        closeDialog.MainInstruction = LightThresholdsResources.MessageOnClosing;

                        foreach (AnalysisRunInfoLive ri in liNotUploaded)
                        {
                            closeDialog.MainContent += string.Format(
                                LightThresholdsResources.MessageOnClosingRuns,
                               AnalysisUtil.AnalysisTypeDisplayNameMap[ri.AnalysisType], ri.AnalysisStartTime) + "\n\r";
                        }
                        closeDialog.CommonButtons = TaskDialogCommonButtons.Ok;
                        closeDialog.Show();
                        haveLost = true;
                        RDALogger.LogMessage(RDALogger.MainLog, "- **Doc close not cancellable, will lose model connection", 0, false);
                        RDALogger.LogMessage(RDALogger.ProcLog, "- **Doc close not cancellable, will lose model connection", 0, false);
                    }


                    if (haveLost)
                    {
                        foreach (AnalysisRunInfoLive ri in liNotUploaded)
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "- **Removing disconnected runs from model and monitor", 0, false);
                            RDALogger.LogMessage(RDALogger.ProcLog, "- **Removing disconnected runs from model and monitor", 0, false);

                            // Each lost run has its jobs cancelled and is removed from the manager
                            // before being flagged for saving.
                            ri.CancelJobs();
                            LightAnalysis.AnalysisMgr.RemoveAnalysisRunInfo(ri);
                            ri.NeedSave = true;
                        }
                    }
                }
                else //not lost
                {
                    // Here every listed run has finished uploading, so the dialog only lists them
                    // for information and the close proceeds.
                    TaskDialog closeDialog = new TaskDialog(LightThresholdsResources.Title);
                    closeDialog.TitleAutoPrefix = false;
                    closeDialog.MainInstruction = LightThresholdsResources.MessageOnClosing2;
                    foreach (AnalysisRunInfoLive ri in li)
                    {
                        closeDialog.MainContent += string.Format(
                            LightThresholdsResources.MessageOnClosing2Runs,
                            AnalysisUtil.AnalysisTypeDisplayNameMap[ri.AnalysisType], ri.AnalysisStartTime)
                            + "\n\r";
                    }
                    closeDialog.MainContent += "\n\r" + LightThresholdsResources.MessageOnClosing2Msg;
                    closeDialog.CommonButtons = TaskDialogCommonButtons.Ok;
                    closeDialog.Show();
                }
            }
            else
            {
                RDALogger.LogMessage(RDALogger.MainLog, "- No pending jobs on Doc Close", 0, false);
                RDALogger.LogMessage(RDALogger.ProcLog, "- No pending jobs on Doc Close", 0, false);
            }

            List<AnalysisRunInfoLive> docRuns;
            // Every run still recorded for this key is then removed from the manager, and the two
            // flags below are set for the key before both logs are saved.
            docRuns = LightAnalysis.AnalysisMgr.GetAllAnalysisRunInfosForDoc(key);
            foreach (AnalysisRunInfoLive ri in docRuns)
            {
                LightAnalysis.AnalysisMgr.RemoveAnalysisRunInfo(ri);
            }
            LightAnalysis.AnalysisMgr.SetCheckComplete(key, true);
            LightAnalysis.AnalysisMgr.SetInitCheckDone(key, false);

            RDALogger.SaveLogFile(RDALogger.MainLog);
            RDALogger.SaveLogFile(RDALogger.ProcLog);
        }

        /// <summary>
        /// Activating a 3D view updates section-box tracking; a first activation, or a switch to a
        /// document with a different path, re-arms the station prompts and renames the logs just as
        /// opening a document does.
        /// </summary>
        private void OnViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
        {
            if (e.CurrentActiveView is View3D)
            {
                Document doc = e.Document;
                Track3dSectionBox(doc, e.CurrentActiveView);
            }

            // Reset this each time Revit changes docs
            if (e.PreviousActiveView == null || e.CurrentActiveView.Document.PathName != e.PreviousActiveView.Document.PathName)
            {
                // Two unsaved documents both have an empty PathName, so switching directly between
                // them does not reach this reset.
                LightAnalysis.showDefaultStationIdForm = true;
                LightAnalysis.showSelectNearestStnForm = true;
                LightAnalysis.useDefaultStationId = false;
                LightAnalysis.useNearestStationId = false;

                RDALogger.SaveLogFile(RDALogger.MainLog);
                RDALogger.SaveLogFile(RDALogger.ProcLog);

                RDALogger.SetLogDocName(RDALogger.MainLog, e.CurrentActiveView.Document, Config.ProductVersion);
                RDALogger.SetLogDocName(RDALogger.ProcLog, e.CurrentActiveView.Document, Config.ProductVersion);
            }
        }



        /// <summary>
        /// Does nothing until a command run has set _activeAddInId. Registers the daylighting
        /// status updater once, then tracks this view and turns section triggers on when it shows
        /// analysis results, or clears the tracked view and turns them off otherwise.
        /// </summary>
        public void Track3dSectionBox(Document doc, View view)
        {
            if (_activeAddInId != null)
            {
                if (ModelDataUtil.daylightStatusUpdater == null)
                    ModelDataUtil.RegisterDaylightingAnalysisStatusUpdater(doc, _activeAddInId);

                if (ThresholdResults.AVFUtil.AreResultsInView(view))
                {
                    ModelDataUtil.daylightStatusUpdater.TrackedView = view;
                    ModelDataUtil.daylightStatusUpdater.SetSectTriggers(doc, true, true);
                }
                else
                {
                    ModelDataUtil.daylightStatusUpdater.TrackedView = null;
                    ModelDataUtil.daylightStatusUpdater.SetSectTriggers(doc, false, true);
                }
            }
        }

        /// <summary>
        /// Returns the logger error handler's item list when a handler exists, otherwise a new
        /// empty list, never null for a missing handler.
        /// </summary>
        public static IList<string> GetErrorMessage()
        {
            if (ThresholdResults.RDALogger.errorHandler != null)
                return ThresholdResults.RDALogger.errorHandler.ErrorItems;
            else
            {
                IList<string> allErrorLines = new List<string>();
                return allErrorLines;
            }
        }
    }
}
