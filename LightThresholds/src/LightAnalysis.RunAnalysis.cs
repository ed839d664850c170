/*
 * Drives one daylighting-analysis session against the active Revit document: it caches the
 * application, UI document and document in fields, logs the user and threshold settings, switches
 * to the analysis view and, during journal replay, detects saved results on disk. Unless saved
 * results are in use, it then needs a cloud login and a live RaaS connection. After a model check
 * it either submits a new cloud analysis inside a single TransactionGroup or generates results for
 * an existing run the user picked. State flows through class fields such as analysisManager,
 * RecordedAnalysisInfo, UseSavedResultsForStudy, _viewSpd and the logger. After the main try
 * block, successful new analyses in non-UI mode wait for automated results, and saved results
 * found during replay are processed last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using InsightRaaS;
using ThresholdResults;
using User = LightThresholds.Properties.Settings;

namespace LightThresholds
{
    using UI;

    //Light Thresholds main driver

    public partial class LightAnalysis
    {
        /// <summary>
        /// Prompt user for analysis settings and start job in cloud
        /// </summary>
        public LightAnalysisCalculationStatus RunAnalysis(UIApplication uiApp)
        {
            // The status starts as Success and is overwritten only by failure branches. Paths
            // where the user cancels a dialog, or where a later check clears can_continue, leave
            // it as Success.
            LightAnalysisCalculationStatus returnVal = LightAnalysisCalculationStatus.Success;
            // These three fields are assigned before anything else because the rest of the method
            // reads the document and UI document through them rather than through the uiApp
            // parameter.
            _revitUIApp = uiApp;
            _revitUIDoc = _revitUIApp.ActiveUIDocument;
            _revitDocument = _revitUIDoc.Document;

            // The version is written and saved before the Reload below. Reload re-reads the
            // persisted settings and would drop an unsaved in-memory change.
            User.Default.ProductVersion = Config.ProductVersion;
            User.Default.Save();

            //Init main process log
            InitLogger(ref RDALogger.MainLog, MainProcessType.STARTUP);

            //Get settings 
            User.Default.Reload();
            // The settings are dumped after InitLogger has set up MainLog and after Reload, so the
            // log shows the persisted values at STARTUP level. This method only logs these flags;
            // it does not read them itself.
            RDALogger.LogMessage(RDALogger.MainLog, "User Settings:", (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- LogDebugFile: " + User.Default.LogDebugFile.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- DisableInWorkshared: " + User.Default.DisableInWorkshared.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- OverrideLightingScheme: " + User.Default.OverrideLightingScheme.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- OverrideBackgroundStyle: " + User.Default.OverrideBackgroundStyle.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- DisableSectionBox: " + User.Default.DisableSectionBox.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- TurnOffVisibility: " + User.Default.TurnOffVisibility.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- ManagePhaseFilter: " + User.Default.ManagePhaseFilter.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- ManageDesignOptions: " + User.Default.ManageDesignOptions.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- OverrideViewTemplate: " + User.Default.OverrideViewTemplate.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- TrackModelChanges: " + User.Default.TrackModelChanges.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- Synch3dViews: " + User.Default.Synch3dViews.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- UpdatePendingJobsOnOpen: " + User.Default.UpdatePendingJobsOnOpen.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- SaveRawResultsLocal: " + User.Default.SaveRawResultsLocal.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- SavePointResultsLocal: " + User.Default.SavePointResultsLocal.ToString(), (int)RDALogger.MessageType.STARTUP);

            // The daylight threshold values are only recorded in the startup log here. Nothing in
            // this method compares against them.
            RDALogger.LogMessage(RDALogger.MainLog, "Threshold Settings:", (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- ASEArPctThresh: " + User.Default.ASEArPctThresh.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- ASEIllumThresh: " + User.Default.ASEIllumThresh.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- ASENumHrThresh: " + User.Default.ASENumHrThresh.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- SDAAPct2Thresh: " + User.Default.SDAAPct2Thresh.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- SDAAPct3Thresh: " + User.Default.SDAAPct3Thresh.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- SDAIllumThresh: " + User.Default.SDAIllumThresh.ToString(), (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- SDAPctHrThresh: " + User.Default.SDAPctHrThresh.ToString(), (int)RDALogger.MessageType.STARTUP);

            // The document's hash code is the per-document key the analysis manager uses for its
            // check flags below. It is taken once here; later lines call GetHashCode again on the
            // same document object.
            int currDocHashCode = _revitDocument.GetHashCode();

            // Room-phase information for the whole document. Its Count is logged, and whether it
            // has any entries decides the phase switch performed after level selection.
            _docRoomPhaseIds = ResultsDataUtil.GetPhaseRoomCount(_revitDocument);
            // Placed valid rooms across the whole document, with no view or level filter. In this
            // method the result only feeds the count logged below.
            _docPlacedValidRooms = ResultsDataUtil.GetPlacedValidRooms(_revitDocument, null, null, false);


            // The analysis view is fetched or created first, because its design options and,
            // later, its phase and visible floors all come from this view.
            _viewSpd = viewManager.GetOrCreateViewForAnalysis(_revitDocument);
            _spdDesignOptions = ViewUtil.GetDocumentDesignOptions(_viewSpd);

            // Views are compared by Name rather than by element id. The active view is replaced
            // and redrawn only when the names differ, so repeated runs already on the analysis
            // view skip the refresh.
            if (_revitUIDoc.ActiveView.Name != _viewSpd.Name)
            {
                _revitUIDoc.ActiveView = _viewSpd;

                _revitUIDoc.RefreshActiveView();
            }

            RDALogger.LogMessage(RDALogger.MainLog, "Room and Phase Info:", (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- Room Phase count: " + _docRoomPhaseIds.Count, (int)RDALogger.MessageType.STARTUP);
            RDALogger.LogMessage(RDALogger.MainLog, "- Doc Placed Valid Room count: " + _docPlacedValidRooms.Count, (int)RDALogger.MessageType.STARTUP);
            
            //When on server, check for saved results and load analysis infos in mem if this is so
            UseSavedResultsForStudy = false;
            // Both stay at 0 and null unless journal replay finds saved result files.
            // ProcessRecordedResults at the end receives them only when UseSavedResultsForStudy is
            // true, and in that case both have been set.
            int savedResultsCount = 0;
            IEnumerable<string> efiles = null;

            // Saved results are only looked for while a journal is replaying. The folder is the
            // one holding the document's file, and analysisInfo.json must sit there before any
            // subfolders are searched.
            if (BrowserUtility.IsJournalReplaying())
            {
                //Check if saved analysis results available
                string folder = Path.GetDirectoryName(_revitDocument.PathName);
                if (File.Exists(Path.Combine(folder, "analysisInfo.json")))
                {
                    // This LINQ query is deferred: Count() below walks the directory tree once,
                    // and enumerating efiles again later repeats the walk. The search is recursive
                    // and keeps only files that DaylightingResultsManager recognises as
                    // lighting-study result info.
                    efiles =  Directory.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories).Where(s => DaylightingResultsManager.IsLightingStudyResultInfoFile(s));
                    savedResultsCount = efiles.Count();
                    // Saved results are used only when at least one result-info file was found.
                    // For example, analysisInfo.json with zero matching files leaves the flag
                    // false, and the normal cloud path runs.
                    UseSavedResultsForStudy = savedResultsCount > 0;

                    if(UseSavedResultsForStudy)
                    {
                        // In replay with saved results, any existing recorded info is replaced
                        // with the loaded one, so later processing works from disk data.
                        RecordedAnalysisInfo = LoadAnalysisInfo();
                    }
                }
            }
            else if (RecordedAnalysisInfo == null)
            {
                //We are not on a server and starting results session
                RecordedAnalysisInfo = new RecordedAnalysisInfo();
                // Outside replay, a fresh recorded-info object is created only when none exists
                // yet. Across repeated calls the same instance and its JobInfos list are kept and
                // reused.
                RecordedAnalysisInfo.Version = "1";
                RecordedAnalysisInfo.JobInfos = new List<RecordedAnalysisInfo.JobInfo>();
            }

            // Marks entry into the cloud and model part of the run at VERBOSE level.
            RDALogger.LogMessage(RDALogger.MainLog, MethodInfo.GetCurrentMethod().Name, (int)RDALogger.MessageType.VERBOSE);
            // Set to true only when the new-analysis branch is entered. Together with Success and
            // non-UI mode, it gates the automated wait for results after the try block.
            bool modelChangeTrackingUpdated = false;
            try
            {
                // The RaaS client is created lazily on the first call and reused on later calls.
                if (raas == null)
                {
                    raas = new RaaSClient(_revitUIApp);
                }

                // With saved results, the || short-circuits, so LoginToCloud is never called and
                // the connection test below is skipped as well. Otherwise a failed login falls to
                // the CloudLoginFailed branch at the bottom.
                if (UseSavedResultsForStudy || LoginToCloud(_revitUIApp))
                {
                    //Test network connection
                    if (UseSavedResultsForStudy || IsConnectionToRaaS(null))
                    {
                        //Create empty header
                        RenderHeader header = CreateEmptyRenderHeader();

                        // The header's user id is the value compared against the manager's
                        // remembered user to detect a login change.
                        string userId = header.UserInfo.UserId;
                        RDALogger.LogMessage(RDALogger.MainLog, "Current UserId: " + userId, (int)RDALogger.MessageType.VERBOSE);

                        //Get user info
                        bool userChanged = false;
                        // On the first run CurrUserId is null or empty, so the message reads as
                        // initialization. A later run with a different id logs the previous id
                        // instead. Either way the per-document flags are reset.
                        if (analysisManager.CurrUserId != userId)
                        {
                            string logMessage = string.IsNullOrEmpty(analysisManager.CurrUserId) ? " - Initializing manager UserId." : " - User login changed from: " + analysisManager.CurrUserId;
                            RDALogger.LogMessage(RDALogger.MainLog, logMessage, (int)RDALogger.MessageType.VERBOSE);
                            //User changed, reset InitCheckDone and CheckComplete, set new UserId
                            
                            analysisManager.SetCheckComplete(currDocHashCode, true);
                            // For this document's hash, check-complete is set to true and
                            // init-check-done to false, and the new id is remembered. userChanged
                            // is then passed into DoModelCheck.
                            analysisManager.SetInitCheckDone(currDocHashCode, false);
                            analysisManager.CurrUserId = userId;
                            userChanged = true;
                        }

                        // The whole analysis path depends on the model check. When it returns
                        // false, the else branch further down logs and shows the login-failed
                        // message.
                        if (ModelDataUtil.DoModelCheck(_revitUIApp, userChanged))
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "DoModelCheck() OK in " + MethodInfo.GetCurrentMethod().Name, (int)RDALogger.MessageType.VERBOSE);

                            // v3100viewsUpdated is a class field, so UpdateOldViews runs at most
                            // once for the lifetime of this instance, on the first run whose model
                            // check passes.
                            if (!v3100viewsUpdated)
                            {
                                ViewUtil.UpdateOldViews(_revitDocument);
                                v3100viewsUpdated = true;
                            }

                            //if model passes checks, reconnect pending jobs
                            //don't monitor when using saved results
                            if (!UseSavedResultsForStudy)
                            {
                                // Pending jobs are reconnected with the freshly built header. This
                                // is skipped during saved-results replay, where no cloud
                                // monitoring happens.
                                ReconnectPendingJobs(_revitUIApp, _revitDocument, header);
                            }

                            // Later steps check can_continue in sequence. Dialog cancels and
                            // failed checks clear it, which ends the run without an error status.
                            bool can_continue = true;

                            //Save document before checking floor data
                            if (_revitDocument.PathName.Length < 1)
                            {
                                // An empty PathName means the document has never been saved. The
                                // user is told, then the SaveAs dialog opens. A cancel throws, the
                                // exception is caught and logged, and PathName stays empty.
                                RDALogger.LogMessage(RDALogger.MainLog, "**File not saved.", (int)RDALogger.MessageType.ERROR);
                                //Prompt user to save document
                                TaskDialogEx taskDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                taskDialog.TitleAutoPrefix = false;
                                taskDialog.CommonButtons = TaskDialogCommonButtons.Ok;
                                taskDialog.MainInstruction = LightThresholdsResources.SaveDocument;
                                taskDialog.Show();

                                //user cancel will throw exception
                                try
                                {
                                    //this call initiates the SaveAs dialog
                                    _revitUIDoc.SaveAs();
                                }
                                catch
                                {
                                    RDALogger.LogMessage(RDALogger.MainLog, "**User canceled SaveAs().", (int)RDALogger.MessageType.ERROR);
                                }
                            }
                            
                            // Proceeds only when the document now has a path, whether it existed
                            // before or came from the SaveAs above. Otherwise the run ends with
                            // InvalidModel.
                            if (_revitDocument.PathName.Length > 1 & can_continue)
                            {
                                //Get FloorGeomData from Floor elements in model
                                ICollection<Element> floorsInView = GetUsableFloors(_revitDocument, User.Default.UseLinkedFloors);
                                if (floorsInView.Count < 1)
                                {
                                    RDALogger.LogMessage(RDALogger.MainLog, "**No floors defined.", (int)RDALogger.MessageType.ERROR, true);

                                    returnVal = LightAnalysisCalculationStatus.NoFloorsDefined;

                                    TaskDialogEx taskDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                    taskDialog.TitleAutoPrefix = false;
                                    taskDialog.MainInstruction = LightThresholdsResources.WarnNoFloors;
                                    taskDialog.CommonButtons = TaskDialogCommonButtons.Ok;
                                    taskDialog.Show();
                                }
                                else
                                {
                                    //Get FloorGeomData from Room elements in model
                                    ICollection<Element> roomsInView = GetUsableRooms(_revitDocument, User.Default.UseLinkedRooms);

                                    // showForm ends the run quietly when either the best-practices
                                    // form or the run list is dismissed. In that case the method
                                    // returns Success with nothing submitted.
                                    bool showForm = true;
                                    // Shown only in UI mode and while the field asks for it. OK
                                    // stores the user's show-next-time choice in the field, and
                                    // any other dialog result cancels the run.
                                    if (IsUIMode && showBestPracticesForm)
                                    {
                                        RDALogger.LogMessage(RDALogger.MainLog, "Show Best Practices Form", (int)RDALogger.MessageType.VERBOSE);
                                        //Show LEED Best practices form
                                        Process uiProcess = Process.GetCurrentProcess();
                                        // Revit's main window handle is wrapped so it can be
                                        // passed to ShowDialog as the owner, which makes the form
                                        // modal to Revit.
                                        IntPtr mainWindowHandle = uiProcess.MainWindowHandle;

                                        BestPracticesForm bestPracticesForm = new BestPracticesForm();
                                        if (bestPracticesForm.ShowDialog(new JtWindowHandle(mainWindowHandle)) == DialogResult.OK)
                                        {
                                            showBestPracticesForm = bestPracticesForm.GetShowNextTime();
                                        }
                                        else
                                        {
                                            showForm = false;
                                        }
                                    }
                                    
                                    //Get GbXML id for current document
                                    Guid gbxmlGuid = ExportUtils.GetGBXMLDocumentId(_revitDocument);
                                    // The gbXML document id, kept as a string, is the key under
                                    // which a new run is added to the manager, and it is also
                                    // logged on submission.
                                    currentDocumentId = gbxmlGuid.ToString();
                                    
                                    // The list form receives the manager, whose runs it lists, and
                                    // the document, which it needs for its results grid.
                                    AnalysisListSelect listForm = new AnalysisListSelect();

                                    //Assign a reference of the manager
                                    listForm.AnalysisMgr = analysisManager;
                                    //Assign a reference of the document for the results grid
                                    listForm.RevitDoc = _revitDocument;

                                    if (showForm)
                                    {
                                        // listResult defaults to OK, so non-UI mode later follows
                                        // the process-results path. The default runInfo is a
                                        // placeholder built from the RunNewAnalysis resource, the
                                        // same value the new-analysis test below compares against.
                                        DialogResult listResult = DialogResult.OK;
                                        AnalysisRunInfoLive runInfo = new AnalysisRunInfoLive(LightThresholdsResources.RunNewAnalysis, (int)AnalysisType.IncompleteCalc);
                                        if (IsUIMode)
                                        {
                                            Process uiProcess = Process.GetCurrentProcess();
                                            IntPtr mainWindowHandle = uiProcess.MainWindowHandle;

                                            listResult = listForm.ShowDialog(new JtWindowHandle(mainWindowHandle));

                                            // Both OK and Yes accept the selection. Later, Yes
                                            // leads to viewing results and OK leads to processing
                                            // them. Any other result clears showForm.
                                            if (listResult == System.Windows.Forms.DialogResult.OK || listResult == System.Windows.Forms.DialogResult.Yes)
                                            {
                                                runInfo = listForm.GetSelectedRun();
                                            }
                                            else
                                            {
                                                showForm = false;
                                            }
                                        }
                                        else
                                        {
                                            // Without UI, the run is not chosen by the user: the
                                            // first entry of this document's run list is taken.
                                            // With an empty list the placeholder stays, which
                                            // leads into a new analysis.
                                            int docHashCode = _revitDocument.GetHashCode();

                                            List<AnalysisRunInfoLive> runInfos = analysisManager.GetAllAnalysisRunInfosForDoc(docHashCode);
                                            if (runInfos.Count() > 0)
                                            {
                                                // always use the most recent analysis
                                                runInfo = runInfos.First();
                                            }
                                        }

                                        if (showForm)
                                        {
                                            // A DocumentGuid equal to the RunNewAnalysis resource
                                            // means a new analysis should be created rather than
                                            // an existing run opened.
                                            if (runInfo.DocumentGuid == LightThresholdsResources.RunNewAnalysis)
                                            {
                                                //User has selected to perform a new analysis
                                                RDALogger.SetMainProcess(RDALogger.MainLog, MainProcessType.PROC_NEW_ANALYSIS);
                                                
                                                // Marks this call as a new-analysis submission. The
                                                // server wait after the try block requires this
                                                // flag.
                                                modelChangeTrackingUpdated = true;
                                                // A fresh error handler is created for each new
                                                // analysis.
                                                errors = new ErrorHandler("");
                                                
                                                // The site of the active project location is kept so
                                                // the place name can be derived from it when the
                                                // run's details are filled in.
                                                SiteLocation site = _revitDocument.ActiveProjectLocation.GetSiteLocation();

                                                SiteLocation oldSite = _revitDocument.SiteLocation;

                                                if (can_continue)
                                                {
                                                    RDALogger.LogMessage(RDALogger.MainLog, "GBXML Document Id: " + currentDocumentId.ToString(), (int)RDALogger.MessageType.VERBOSE);
                                                    RDALogger.LogMessage(RDALogger.MainLog, "Document Title: " + _revitDocument.Title, (int)RDALogger.MessageType.VERBOSE);

                                                    // dataUtil is bound to the document and the analysis
                                                    // view, and is used below to count floors per
                                                    // selected level.
                                                    dataUtil = new ResultsDataUtil(_revitDocument, _viewSpd);

                                                    //AnalysisType select
                                                    if (InitLeedAnalysisForm(roomsInView.Count > 0))
                                                    {
                                                        //Initialize analysis settings from dialog choices
                                                        AnalysisType analysisType = AnalysisSettings.AnalysisType;
                                                        // Type and quality start from AnalysisSettings. In
                                                        // UI mode the dialog's choices replace them. In
                                                        // non-UI mode the settings values are used as they
                                                        // are.
                                                        CCManager.AnalysisQuality analysisQuality = AnalysisSettings.AnalysisQuality;

                                                        if (IsUIMode)
                                                        {
                                                            Process uiProcess = Process.GetCurrentProcess();
                                                            IntPtr mainWindowHandle = uiProcess.MainWindowHandle;

                                                            // OK or Yes takes the dialog's type and quality. Any
                                                            // other result clears can_continue, which leads to
                                                            // the user-canceled branch and a reset of the view
                                                            // properties.
                                                            DialogResult result = analysisForm.ShowDialog(new JtWindowHandle(mainWindowHandle));

                                                            if (result == DialogResult.OK || result == DialogResult.Yes)
                                                            {
                                                                analysisType = analysisForm.GetAnalysisType();

                                                                analysisQuality = analysisForm.GetQuality();
                                                            }
                                                            else
                                                            {
                                                                can_continue = false;
                                                            }
                                                        }

                                                        if (can_continue)
                                                        {
                                                            RDALogger.LogMessage(RDALogger.MainLog, "Start Analysis", (int)RDALogger.MessageType.STARTUP);

                                                            //Success: Proceed to transaction and new job create
                                                            TransactionGroup t = new TransactionGroup(_revitDocument, LightThresholdsResources.PerformDaylightingAnalysis);

                                                            // If the group cannot start, nothing is created and
                                                            // the run ends with
                                                            // FailedToStartJobCreationTransaction.
                                                            if (t.Start() == TransactionStatus.Started)
                                                            {
                                                                RDALogger.LogMessage(RDALogger.MainLog, "TransactionGroup started", (int)RDALogger.MessageType.STARTUP);

                                                                try
                                                                {
                                                                    //create job in memory and add to manager
                                                                    AnalysisRunInfoLive llInfo = analysisManager.AddAnalysisRunInfo(currentDocumentId, _revitDocument.GetHashCode());
                                                                    if (llInfo != null)
                                                                    {
                                                                        // Marks the run as freshly created rather than
                                                                        // restored through reconnection.
                                                                        llInfo.ReconnectedRun = false;
                                                                        RDALogger.LogMessage(RDALogger.MainLog, "AnalysisJob Created", (int)RDALogger.MessageType.COMMENTED);

                                                                        if (can_continue)
                                                                        {
                                                                            try
                                                                            {
                                                                                RDALogger.LogMessage(RDALogger.MainLog, "Get selections from Analysis dialog.", (int)RDALogger.MessageType.COMMENTED);
                                                                                // The levels to export come from the settings
                                                                                // dialog. Their ids then restrict the room search to
                                                                                // the analysis view and those levels.
                                                                                exportLevels = analysisForm.GetSelectedLevels();

                                                                                RDALogger.LogMessage(RDALogger.MainLog, "Checking for Rooms in Spd view Phase for export Levels", (int)RDALogger.MessageType.COMMENTED);

                                                                                List<ElementId> levelIds = exportLevels.Select(l => l.ID).ToList();

                                                                                _runPlacedValidRooms = ResultsDataUtil.GetPlacedValidRooms(_revitDocument, _viewSpd, levelIds);
                                                                                
                                                                                // If the document has rooms in some phase but none
                                                                                // are visible in the view's phase at the selected
                                                                                // levels, the view is switched to a valid room
                                                                                // phase. Example: rooms exist only in one phase
                                                                                // while the view shows another, so the list is empty
                                                                                // and the phase changes.
                                                                                if (_docRoomPhaseIds.Any() && !_runPlacedValidRooms.Any())
                                                                                {
                                                                                    //We do not have Rooms in the current view phase, switch to a valid room phase
                                                                                    try
                                                                                    {
                                                                                        ElementId roomPhaseId = ViewUtil.GetValidRoomPhase(_viewSpd, User.Default.ForceBestRoomPhase);
                                                                                        ViewUtil.SetPhaseForView(_viewSpd, roomPhaseId);
                                                                                    }
                                                                                    catch
                                                                                    {
                                                                                        // The log treats an exception from the phase
                                                                                        // selection as the user cancelling, and the run
                                                                                        // stops without an error status.
                                                                                        RDALogger.LogMessage(RDALogger.MainLog, "* Run cancelled by user in GetValidRoomPhase()", (int)RDALogger.MessageType.COMMENTED);

                                                                                        can_continue = false;
                                                                                    }
                                                                                }
                                                                            }
                                                                            catch
                                                                            {
                                                                                // Any exception while reading the dialog selections
                                                                                // shows a warning and stops the run. The registered
                                                                                // run is removed and the group rolled back further
                                                                                // down.
                                                                                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in get dialog selections or placename.", (int)RDALogger.MessageType.COMMENTED, true);

                                                                                TaskDialogEx taskDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                                                                taskDialog.TitleAutoPrefix = false;
                                                                                taskDialog.MainInstruction = LightThresholdsResources.WarnUnableToGetDialogSelections;
                                                                                taskDialog.Show();

                                                                                can_continue = false;
                                                                            }
                                                                        }

                                                                        if (can_continue)
                                                                        {
                                                                            try
                                                                            {
                                                                                RDALogger.LogMessage(RDALogger.MainLog, "Checking for Floors in Spd view for export Levels", (int)RDALogger.MessageType.COMMENTED);
                                                                                // Floors are summed level by level, but the loop
                                                                                // stops at the first level that has any, because
                                                                                // only "more than zero" matters. Example: levels
                                                                                // with 0, 2 and 5 floors stop after the second level
                                                                                // with a count of 2.
                                                                                int numFloorsAtExportLevel = 0;
                                                                                foreach (DisplayLevel displayLevel in exportLevels)
                                                                                {
                                                                                    ElementId eid = displayLevel.ID;
                                                                                    numFloorsAtExportLevel += dataUtil.GetNumFloorsAtLevel(eid, _viewSpd, User.Default.UseLinkedFloors);
                                                                                    if (numFloorsAtExportLevel > 0)
                                                                                    {
                                                                                        break;
                                                                                    }
                                                                                }

                                                                                if (numFloorsAtExportLevel > 0)
                                                                                {
                                                                                    // The run takes its quality and type, a place name
                                                                                    // from the site, the document's file name without
                                                                                    // extension from PathName, and the current
                                                                                    // environments field, all before the cloud
                                                                                    // submission reads them.
                                                                                    llInfo.JobQuality = analysisQuality;
                                                                                    llInfo.AnalysisType = analysisType;
                                                                                    llInfo.PlaceNameOnSubmit = GetPlaceName(site);
                                                                                    llInfo.DocumentNameOnSubmit = Path.GetFileNameWithoutExtension(_revitDocument.PathName);
                                                                                    llInfo.Environments = environments;
                                                                                }
                                                                                else
                                                                                {
                                                                                    // The selected levels have no floors visible in the
                                                                                    // analysis view, so the user is warned and the run
                                                                                    // stops.
                                                                                    RDALogger.LogMessage(RDALogger.MainLog, "**No Floors visible in the Model View for selected Levels", (int)RDALogger.MessageType.COMMENTED, true);

                                                                                    TaskDialogEx taskDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                                                                    taskDialog.TitleAutoPrefix = false;
                                                                                    taskDialog.MainInstruction = LightThresholdsResources.WarnNoFloorsVisibleMain;
                                                                                    taskDialog.MainContent = LightThresholdsResources.WarnNoFloorsVisible; ;
                                                                                    taskDialog.Show();

                                                                                    can_continue = false;
                                                                                }
                                                                            }
                                                                            catch
                                                                            {
                                                                                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in checking for Floors on exportLevels.", (int)RDALogger.MessageType.COMMENTED, true);

                                                                                TaskDialogEx taskDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                                                                taskDialog.TitleAutoPrefix = false;
                                                                                taskDialog.MainInstruction = LightThresholdsResources.WarnUnableToGetDialogSelections;
                                                                                taskDialog.Show();

                                                                                can_continue = false;
                                                                            }
                                                                        }

                                                                        if (can_continue)
                                                                        {
                                                                            //shared parameter setup
                                                                            if (!SetupSharedParameters(llInfo.AnalysisType))
                                                                            {
                                                                                RDALogger.LogMessage(RDALogger.MainLog, "Setup shared parameters failed.", (int)RDALogger.MessageType.COMMENTED);

                                                                                TaskDialogEx taskDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                                                                taskDialog.TitleAutoPrefix = false;
                                                                                taskDialog.MainInstruction = LightThresholdsResources.WarnSetupSharedParamsFailed;
                                                                                taskDialog.Show();

                                                                                can_continue = false;
                                                                            }
                                                                        }

                                                                        if (can_continue)
                                                                        {
                                                                            //schedule view creation
                                                                            if (!SetupRoomSchedule(llInfo, false))
                                                                            {
                                                                                RDALogger.LogMessage(RDALogger.MainLog, "Schedule creation failed.", (int)RDALogger.MessageType.COMMENTED);

                                                                                TaskDialogEx taskDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                                                                taskDialog.TitleAutoPrefix = false;
                                                                                taskDialog.MainInstruction = LightThresholdsResources.WarnNoSchedule;
                                                                                taskDialog.Show();

                                                                                can_continue = false;
                                                                            }
                                                                        }

                                                                        if (can_continue)
                                                                        {
                                                                            // On a successful submission, Assimilate merges the
                                                                            // group's transactions into a single one that stays
                                                                            // in the model. This happens before the
                                                                            // informational dialog is shown.
                                                                            if (RenderInCloud(llInfo))
                                                                            {
                                                                                TaskDialogEx taskDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);

                                                                                t.Assimilate();

                                                                                taskDialog.TitleAutoPrefix = false;
                                                                                taskDialog.MainInstruction = LightThresholdsResources.UploadingMsg;
                                                                                taskDialog.CommonButtons = TaskDialogCommonButtons.Ok;
                                                                                taskDialog.Show();

                                                                                RDALogger.LogMessage(RDALogger.MainLog, "RenderInCloud() successful, model uploading...", (int)RDALogger.MessageType.VERBOSE);
                                                                                RDALogger.LogMessage(RDALogger.ProcLog, "RenderInCloud() successful, model uploading...", (int)RDALogger.MessageType.VERBOSE);

                                                                                //On successfull render job submission, let us know upload is complete
                                                                                llInfo.ShowUploadCompleteMsg = true;

                                                                                llInfo.NeedSave = true;

                                                                                //monitor jobs if we are not server and prompt user that monitoring had failed
                                                                                if (!UseSavedResultsForStudy && IsUIMode && !SubscribeToIdling(_revitUIApp))
                                                                                {
                                                                                    taskDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                                                                    taskDialog.TitleAutoPrefix = false;
                                                                                    taskDialog.MainInstruction = LightThresholdsResources.WarnFailedToSubscribeIdling;
                                                                                    taskDialog.Show();
                                                                                }

                                                                                // The daylighting view properties are reset once the
                                                                                // submission is done.
                                                                                viewManager.ResetDaylightingViewProperties(_revitDocument);

                                                                                RDALogger.LogMessage(RDALogger.MainLog, "Process Complete", (int)RDALogger.MessageType.VERBOSE);

                                                                                if (IsUIMode)
                                                                                {
                                                                                    // The status updater is registered only in UI mode
                                                                                    // and only when TrackModelChanges is on.
                                                                                    if (User.Default.TrackModelChanges)
                                                                                    {
                                                                                        ModelDataUtil.RegisterDaylightingAnalysisStatusUpdater(_revitDocument, _revitUIApp.ActiveAddInId);
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                RDALogger.LogMessage(RDALogger.MainLog, "**Render in cloud failed.", (int)RDALogger.MessageType.ERROR, true);
                                                                                RDALogger.LogMessage(RDALogger.ProcLog, "**Render in cloud failed.", (int)RDALogger.MessageType.ERROR, false);

                                                                                // A failed submission rolls back the whole group and
                                                                                // returns at once. This skips SaveLogFile below and
                                                                                // the post-processing after the try block.
                                                                                t.RollBack();

                                                                                return LightAnalysisCalculationStatus.RenderInCloudFailed;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            //No more checks and already created a job, remove from in memory joblist
                                                                            analysisManager.RemoveAnalysisRunInfo(llInfo);

                                                                            t.RollBack();
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        RDALogger.LogMessage(RDALogger.MainLog, "**Could not create analysis job.", (int)RDALogger.MessageType.ERROR, true);

                                                                        returnVal = LightAnalysisCalculationStatus.FailedToCreateAnalysisJob;

                                                                        TaskDialogEx taskDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                                                        taskDialog.TitleAutoPrefix = false;
                                                                        taskDialog.MainInstruction = LightThresholdsResources.WarnNoAnalysisJob;
                                                                        taskDialog.Show();

                                                                        t.RollBack();
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    // The exception is logged, reported and rolled back,
                                                                    // but not rethrown. Control then reaches the
                                                                    // SaveLogFile call after the model-check branch.
                                                                    RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodInfo.GetCurrentMethod().Name, (int)RDALogger.MessageType.ERROR);
                                                                    RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), (int)RDALogger.MessageType.ERROR, true);
                                                                    RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.LogMultiline, ex.Message), (int)RDALogger.MessageType.ERROR, false);

                                                                    returnVal = LightAnalysisCalculationStatus.UnexpectedErrorWhileCreatingAnalysisJob;


                                                                    TaskDialogEx taskDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                                                    taskDialog.TitleAutoPrefix = false;
                                                                    taskDialog.MainInstruction = LightThresholdsResources.WarnUnexpected;
                                                                    taskDialog.Show();

                                                                    t.RollBack();
                                                                }

                                                            }
                                                            else
                                                            {
                                                                RDALogger.LogMessage(RDALogger.MainLog, "Unable to start a new transaction.", (int)RDALogger.MessageType.VERBOSE);

                                                                returnVal = LightAnalysisCalculationStatus.FailedToStartJobCreationTransaction;

                                                                TaskDialogEx taskDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                                                taskDialog.TitleAutoPrefix = false;
                                                                taskDialog.MainInstruction = LightThresholdsResources.WarnNoTransaction;
                                                                taskDialog.Show();
                                                            }
                                                        }
                                                        else
                                                        {
                                                            RDALogger.LogMessage(RDALogger.MainLog, "User canceled analysis.", (int)RDALogger.MessageType.ERROR);

                                                            viewManager.ResetDaylightingViewProperties(_revitDocument);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        RDALogger.LogMessage(RDALogger.MainLog, "Failed to initialize analysis settings dialog.", (int)RDALogger.MessageType.VERBOSE);

                                                        returnVal = LightAnalysisCalculationStatus.FailedToInitializeSettingsDialog;
                                                    }
                                                }
                                            }
                                            else if (runInfo != null)
                                            {
                                                //User has selected an existing analysis run
                                                string activeModelTS = analysisManager.GetJobInMemory(_revitDocument.GetHashCode());

                                                // NOTE: if the timestamps are equal, the selected run is the one active in the model
                                                bool isActiveModelRun = (runInfo.GetAnalysisTimeStamp().CompareTo(activeModelTS) == 0);

                                                // Marks the process as selecting an existing
                                                // analysis, and the error handler is reset as in the
                                                // new-analysis branch.
                                                RDALogger.SetMainProcess(RDALogger.MainLog, MainProcessType.PROC_SELECT_ANALYSIS);

                                                errors = new ErrorHandler("");

                                                //Get string name representation for analysis type
                                                string analysisType = AnalysisUtil.AnalysisTypeDisplayNameMap[runInfo.AnalysisType];

                                                // use custom run name if available
                                                if (!string.IsNullOrEmpty(runInfo.UserRunName))
                                                {
                                                    analysisType = runInfo.UserRunName;
                                                }

                                                RDALogger.LogMessage(RDALogger.MainLog, "Selected run: " + analysisType, (int)RDALogger.MessageType.VERBOSE);
                                                RDALogger.LogMessage(RDALogger.ProcLog, "Selected run: " + analysisType, (int)RDALogger.MessageType.VERBOSE);

                                                //User Selected an analysis run that was not active in the model
                                                if ((runInfo.RunStatus == AnalysisRunStatus.CompleteReconnectedSuccessful && !isActiveModelRun) || (runInfo.RunStatus == AnalysisRunStatus.RenderingSubmitted || runInfo.RunStatus == AnalysisRunStatus.RenderingStarted))
                                                {
                                                    //get actual status from results with job status versus waiting for poll results to notify us for the new status change
                                                    bool jobsMonitoring = ReconnectJobsToRaaS(runInfo, true);
                                                }

                                                //Do not run results if the run failed
                                                if (runInfo.RunStatus != AnalysisRunStatus.CompleteFailed)
                                                {
                                                    RDALogger.LogMessage(RDALogger.MainLog, "RunStatus is [" + runInfo.RunStatus.ToString() + "] for run: [" + analysisType + "]", (int)RDALogger.MessageType.STARTUP);

                                                    //attempt to reconnect in progress jobs
                                                    ReconnectRaasJobsInJobMonitor(runInfo, true);

                                                    // Yes views results and OK processes them. Both call
                                                    // GenerateResults with the same arguments, but they
                                                    // log different process types, and only OK registers
                                                    // the change updater. In non-UI mode listResult is
                                                    // still OK.
                                                    if (listResult == DialogResult.Yes)
                                                    {
                                                        RDALogger.SetMainProcess(RDALogger.MainLog, isActiveModelRun ? 
                                                            MainProcessType.VIEW_RESULTS_IN_FROM_ACTIVE_MODEL : MainProcessType.VIEW_RESULTS_FROM_CLOUD);

                                                        // A false result shows a message in UI mode, saves
                                                        // the log as an error and returns
                                                        // FailedToGenerateResults immediately.
                                                        if (LightResults.GenerateResults(_revitUIApp, runInfo, isActiveModelRun, _viewSpd, IsUIMode) == false)
                                                        {
                                                            RDALogger.LogMessage(RDALogger.MainLog, "**Failed to Export Results.", (int)RDALogger.MessageType.VERBOSE, true);
                                                            if (IsUIMode)
                                                            {
                                                                MessageBox.Show(LightThresholdsResources.FailedToExportResults);
                                                            }
                                                            RDALogger.SaveLogFile(RDALogger.MainLog, MainProcessType.ERROR);
                                                            return LightAnalysisCalculationStatus.FailedToGenerateResults;
                                                        }

                                                        RDALogger.LogMessage(RDALogger.MainLog, "Process Complete", (int)RDALogger.MessageType.VERBOSE);
                                                    }

                                                    // The process type depends on whether the chosen run
                                                    // is the one active in the model or is fetched from
                                                    // the cloud.
                                                    if (listResult == DialogResult.OK)
                                                    {
                                                        RDALogger.SetMainProcess(RDALogger.MainLog, isActiveModelRun ? 
                                                            MainProcessType.PROC_RESULTS_IN_FROM_ACTIVE_MODEL : MainProcessType.PROC_RESULTS_FROM_CLOUD);

                                                        if (LightResults.GenerateResults(_revitUIApp, runInfo, isActiveModelRun, _viewSpd, IsUIMode) == false)
                                                        {
                                                            RDALogger.LogMessage(RDALogger.MainLog, "**Failed to Generate Results.", (int)RDALogger.MessageType.VERBOSE, true);

                                                            if (IsUIMode)
                                                            {
                                                                MessageBox.Show(LightThresholdsResources.FailedToGenerateResults);
                                                            }
                                                            RDALogger.SaveLogFile(RDALogger.MainLog, MainProcessType.ERROR);
                                                            return LightAnalysisCalculationStatus.FailedToGenerateResults;
                                                        }

                                                        RDALogger.LogMessage(RDALogger.MainLog, "Process Complete", (int)RDALogger.MessageType.VERBOSE);

                                                        // As with a new submission, model-change tracking is
                                                        // registered only when TrackModelChanges is on. In
                                                        // this branch it does not depend on UI mode.
                                                        if (User.Default.TrackModelChanges)
                                                        {
                                                            ModelDataUtil.RegisterDaylightingAnalysisStatusUpdater(_revitDocument, _revitUIApp.ActiveAddInId);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    //If we did not have a valid render after a submit or reconnect the run is marked as failed
                                                    RDALogger.LogMessage(RDALogger.MainLog, "**RunStatus is [CompleteFailed] for run: [" + analysisType + "]", (int)RDALogger.MessageType.ERROR, true);

                                                    //lets also count failed jobs for this run, they may have 0 jobids
                                                    int numFailedJobsInRun = 0;
                                                    // Floor jobs whose JobId equals string.Empty are
                                                    // counted as failed without an id; a null JobId is
                                                    // not counted. Example: four floor jobs with one
                                                    // empty id gives 1 of 4, which adds the extra line
                                                    // to the dialog.
                                                    foreach (FloorJobInfo floorJobInfo in runInfo.FloorJobsInfos)
                                                    {
                                                        if (floorJobInfo.JobId == string.Empty) numFailedJobsInRun++;
                                                    }

                                                    int numTotalJobsInRun = runInfo.FloorJobsInfos.Count;

                                                    //prompt user to remove this fail job
                                                    TaskDialogEx taskDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);

                                                    taskDialog.TitleAutoPrefix = false;
                                                    taskDialog.MainInstruction = string.Format(LightThresholdsResources.WarnTitleFail, analysisType);
                                                    taskDialog.MainContent = string.Format(LightThresholdsResources.WarnJobsFailing, numTotalJobsInRun, numTotalJobsInRun); ;
                                                    if (numFailedJobsInRun > 0)
                                                    {
                                                        taskDialog.MainContent += "\n" + string.Format(LightThresholdsResources.WarnJobsFailingNoIds, numFailedJobsInRun, numTotalJobsInRun);
                                                    }

                                                    taskDialog.MainContent += "\n\n" + LightThresholdsResources.WarnJobsFailingToBeRemovedFromRunList;

                                                    // Yes is the default button. Only a Yes answer
                                                    // removes the run; any other answer keeps it in the
                                                    // list.
                                                    taskDialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                                                    taskDialog.DefaultButton = TaskDialogResult.Yes;
                                                    TaskDialogResult dialogResult = taskDialog.Show();

                                                    if (dialogResult == TaskDialogResult.Yes)
                                                    {
                                                        RDALogger.LogMessage(RDALogger.MainLog, "- User chose to remove failed run", (int)RDALogger.MessageType.STARTUP);

                                                        //remove Renderings from model here
                                                        Transaction t = ModelUtil.StartModify(_revitDocument, LightThresholdsResources.RemoveCanceledRun);

                                                        try
                                                        {
                                                            LARDataAccess.RemoveAnalysisRun(_revitDocument, runInfo.GetAnalysisTimeStamp());

                                                            //remove job from in memory joblist
                                                            analysisManager.RemoveAnalysisRunInfo(runInfo);

                                                            ModelUtil.EndModify(_revitDocument, t, false);
                                                        }
                                                        catch
                                                        {
                                                            //failed to remove run
                                                            ModelUtil.EndModify(_revitDocument, t, true);
                                                            RDALogger.LogMessage(RDALogger.MainLog, "**Exception for RemoveAnalysisRun", (int)RDALogger.MessageType.ERROR, true);
                                                        }
                                                    }
                                                }
                                            }
                                        }                                        
                                    }
                                }
                            }
                            else
                            {
                                // The document still has no usable path, so the status becomes
                                // InvalidModel.
                                RDALogger.LogMessage(RDALogger.MainLog, "Invalid model path name", (int)RDALogger.MessageType.VERBOSE);
                                returnVal = LightAnalysisCalculationStatus.InvalidModel;
                            }
                        }
                        else
                        {
                            // Reached when DoModelCheck returns false.
                            RDALogger.LogMessage(RDALogger.MainLog, "**Login failed.", (int)RDALogger.MessageType.VERBOSE, true);
                            if (IsUIMode)
                            {
                                MessageBox.Show(LightThresholdsResources.LoginFailed);
                            }
                        }

                        // The main log is saved here after either outcome of the model check,
                        // except on the early returns inside.
                        RDALogger.SaveLogFile(RDALogger.MainLog, MainProcessType.NONE);
                    }
                    else
                    {
                        // Without a RaaS connection, the user is told, the status becomes
                        // RaaSConnectionFailed and the log is saved as an error.
                        RDALogger.LogMessage(RDALogger.MainLog, "**No Connection to RaaS.", (int)RDALogger.MessageType.VERBOSE, true);
                        returnVal = LightAnalysisCalculationStatus.RaaSConnectionFailed;

                        TaskDialogEx taskDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                        taskDialog.TitleAutoPrefix = false;
                        taskDialog.MainInstruction = LightThresholdsResources.WarnNoRaaSConnection;
                        taskDialog.MainContent = LightThresholdsResources.WarnNoRaaSConnectionMsg;
                        taskDialog.CommonButtons = TaskDialogCommonButtons.Ok;

                        TaskDialogResult tResult = taskDialog.Show();

                        RDALogger.SaveLogFile(RDALogger.MainLog, MainProcessType.ERROR);
                    }
                }
                else
                {
                    // LoginToCloud returned false, so the status becomes CloudLoginFailed; no
                    // dialog is shown from this branch.
                    RDALogger.LogMessage(RDALogger.MainLog, "Cloud login failed", (int)RDALogger.MessageType.VERBOSE);
                    returnVal = LightAnalysisCalculationStatus.CloudLoginFailed;
                }
            }
            catch (Exception ex)
            {
                // Any exception not caught deeper ends the method here with Failed. It skips both
                // the automated wait and the saved-results processing below.
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in: " + MethodInfo.GetCurrentMethod().Name, (int)RDALogger.MessageType.VERBOSE);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), (int)RDALogger.MessageType.VERBOSE, true);

                RDALogger.SaveLogFile(RDALogger.MainLog, MainProcessType.ERROR);

                TaskDialogEx taskDialog = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                taskDialog.TitleAutoPrefix = false;
                taskDialog.MainContent = ex.Message;
                taskDialog.Show();

                return LightAnalysisCalculationStatus.Failed;
            }

            //return OK as we may not have had raass exceptions due to rendering submission
            bool isSuccessfull = returnVal == LightAnalysisCalculationStatus.Success;
            // The automated wait runs only in non-UI mode, after a successful call that went down
            // the new-analysis path, and its status replaces returnVal.
            if (isSuccessfull && !IsUIMode && modelChangeTrackingUpdated)
            {
                //This is the main driver when running on server
                returnVal = WaitForAndProcessAutomatedStudyResults();
            }

            // Saved results are processed after any automated wait, whatever returnVal is, using
            // the count and lazy file query built at the start.
            if (UseSavedResultsForStudy)
            {
                ProcessRecordedResults(savedResultsCount, efiles);
            }

            return returnVal;
        }
    }
}
