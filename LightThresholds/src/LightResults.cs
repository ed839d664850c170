/*
 * Turns a cloud daylighting analysis run into results inside the open Revit model. GenerateResults
 * first brings the run's status up to date from its job monitor, then decides whether results may
 * be generated and whether they must be downloaded. After that it fixes the phase, phase filter
 * and design options of the results view and fetches or reuses point results. It then computes
 * room and whole-building figures, colours the model through AVF and stores markers saying this
 * run's results are current. Both stages share one transaction group that is started, assimilated
 * and restarted, so an exception undoes only the stage still open. Execute only saves the logs.
 */
using System;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System.Drawing;
using System.Drawing.Imaging;

using JobMonitor;
using User = LightThresholds.Properties.Settings;
using InsightRaaS;
using ThresholdResults;
using Result = Autodesk.Revit.UI.Result;


namespace LightThresholds
{
    /// <summary>
    /// Manual mode means Revit opens no transaction around Execute; GenerateResults opens its own
    /// transaction group and transactions on the document.
    /// </summary>
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]

    class LightResults : IExternalCommand
    {
        #region IExternalCommand Members
        /// <summary>
        /// Writes the main and process logs for the post-analysis stage and reports success;
        /// commandData, message and elements are not read.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            Result retVal = Result.Succeeded;
            RDALogger.SaveLogFile(RDALogger.MainLog, MainProcessType.PostAnalysis);
            RDALogger.SaveLogFile(RDALogger.ProcLog, MainProcessType.PostAnalysis);

            return retVal;
        }

        /// <summary>
        /// Returns true unless an exception reaches the outer catch or the LEED-style summary
        /// reports false. thisRunInMemory skips the zero-job check, and isUIMode decides whether
        /// dialogs may be shown or must be skipped.
        /// </summary>
        public static bool GenerateResults(UIApplication revitApp, AnalysisRunInfoLive runJobsInfo, bool thisRunInMemory, View3D viewSpd, bool isUIMode)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodInfo.GetCurrentMethod().Name, 0, false);

            bool retVal = true;
            // debugDump gates the connection-failure dialog in the default status case; while it
            // is false that case only stops generation.
            bool debugDump = false;
            Document revitDoc = revitApp.ActiveUIDocument.Document;

            UIApplication rvtApp = revitApp;

            // One group covers two stages: syncing run status, then generating results. Each stage
            // is started and assimilated on its own, so the catch at the end rolls back only the
            // stage still open.
            TransactionGroup tg = new TransactionGroup(revitDoc, LightThresholdsResources.GenerateDisplayResults);
            tg.Start();
            try
            {

                // A run that is not already in memory needs at least one job to inspect. With
                // none, the user is told, OKToAbandon is set and the throw sends control to the
                // outer catch, which also shows the exception text, rolls back and returns false.
                if (!thisRunInMemory && runJobsInfo.RDAJobMonitor.Jobs.Count() < 1)
                {
                    // unexpected run state
                    UI.TaskDialogEx taskDialog = new UI.TaskDialogEx(LightThresholdsResources.Title, isUIMode);
                    taskDialog.TitleAutoPrefix = false;
                    taskDialog.MainInstruction = String.Format(LightThresholdsResources.ResultsUnavailableUser, runJobsInfo.UserIdOnSubmit);
                    taskDialog.Show();
                    runJobsInfo.OKToAbandon = true;
                    RDALogger.LogMessage(RDALogger.MainLog, "**Zero job count in JobInfo", 1, true);
                    throw (new System.Exception("zero job count in JobInfo"));
                }

                if (tg.HasStarted())
                {
                    // check for any jobs not completed if we are polling to check from ASE
                    if (runJobsInfo.RunStatus == AnalysisRunStatus.Processing)
                    {
                        // allComplete starts true and is cleared by the first job still
                        // unresolved; errCount counts failed jobs seen before that point.
                        bool allComplete = true;
                        int errCount = 0;
                        int count = runJobsInfo.RDAJobMonitor.Jobs.Count;
                        RDALogger.LogMessage(RDALogger.MainLog, "RunStatus is Processing for " + count.ToString() + " JobMonitor jobs", 1, false);
                        for (int jobNumber = 0; jobNumber < count; jobNumber++)
                        {
                            RaasJob httpJob = runJobsInfo.RDAJobMonitor.Jobs[jobNumber] as RaasJob;
                            // The scan stops at the first job that is abandoned or undetermined.
                            // Its index is passed to SaveJobId, and NeedSave is set only when that
                            // call succeeds.
                            if (httpJob.CurrentCompletionState == JobBase.CompletionState.Abandon || httpJob.CurrentCompletionState == JobBase.CompletionState.Undetermined)
                            {
                                allComplete = false;

                                if (!runJobsInfo.SaveJobId(jobNumber))
                                {
                                    break;
                                }

                                runJobsInfo.NeedSave = true;
                                break;
                            }
                            else if (httpJob.CurrentCompletionState == JobBase.CompletionState.Error)
                            {
                                // A failed job counts as finished, so the loop keeps going and
                                // allComplete can stay true with errors present.
                                errCount++;
                            }
                        }
                        if (allComplete)
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "All jobs are complete.", 1, false);

                            if (errCount > 0)
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "**" + errCount.ToString() + " jobs of " + count.ToString() + " in error", 1, true);
                                // if all came back with error
                                if (errCount == count)
                                {
                                    runJobsInfo.RunStatus = AnalysisRunStatus.AnalysisRequestFailure;
                                }
                                else
                                {
                                    runJobsInfo.RunStatus = AnalysisRunStatus.AnalysisComplete;
                                }
                            }
                            else
                            {
                                runJobsInfo.RunStatus = AnalysisRunStatus.UpdatingData;
                            }
                        }
                    }

                    // Check to see if the analysis run is processing and all jobs are complete
                    // if so sync with the cloud server and update local status

                    if (runJobsInfo.RunStatus == AnalysisRunStatus.UpdatingData || runJobsInfo.RunStatus == AnalysisRunStatus.AnalysisComplete)
                    {
                        // Runs both for a status just set by the loop above and for one already
                        // stored on the run before this call.
                        LightAnalysis.DoJobsComplete(revitDoc, runJobsInfo, true);
                    }

                }
                // Merges the status-stage transactions into one undo entry and closes the group,
                // so SaveProject runs outside it.
                tg.Assimilate();

                    if (LightAnalysis.autoSave) {
                        RDALogger.LogMessage(RDALogger.MainLog, "autosave is True, running SaveProject() in " + MethodInfo.GetCurrentMethod().Name, 0, false);
                        List<AnalysisRunInfoLive> saveContainer = new List<AnalysisRunInfoLive>();
                        LightAnalysis.SaveProject(revitDoc, runJobsInfo);
                    }

                // The same group object is restarted for the results stage; a rollback in the
                // catch affects only work from here on.
                tg.Start();
                if (tg.HasStarted())
                {
                    int heartBeat = 0;
                    // The manager works on the run, the recorded-analysis info and the results
                    // view passed in as viewSpd.
                    DaylightingResultsManager resultsMgr = new DaylightingResultsManager(revitDoc, runJobsInfo, LightAnalysis.RecordedAnalysisInfo, viewSpd);

                    //probably already Cleared in RecordAnalysisResults
                    if (LightAnalysis.IsRecordingAnalysis())
                    {
                        // When a recording session is active, earlier results are cleared and the
                        // recording is labelled with the run's text.
                        resultsMgr.ClearPreviousAnalysisResults();
                        LightAnalysis.RecordedAnalysisInfo.AnalysisNameInJobDlg = runJobsInfo.ToString();

                    }
                    bool resultsAlreadyDownloaded = false;

                    // The run's time stamp is compared against the stamps stored in the document
                    // to tell whether its data is current.
                    string thisRunStamp = runJobsInfo.GetAnalysisTimeStamp();

                    // ----
                    // now determine if we even need to download results
                    bool downloadResults = true;
                    // Only ReadyForDisplayResults can lead to a download; every other status
                    // leaves downloadResults false and relies on data already held.
                    if (runJobsInfo.RunStatus != AnalysisRunStatus.ReadyForDisplayResults)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "- AnalysisRunStatus is not Paid", 1, false);

                        downloadResults = false;
                    }

                    else
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "- AnalysisRunStatus is Paid", 1, false);

                        // already loaded in memory?
                        string inMemoryStamp = ThresholdResults.LARDataAccess.GetRunResultsInMemory(revitDoc);
                        // Example: if the document's in-memory stamp equals this run's stamp and
                        // results exist for the analysis type, the download is skipped and
                        // InMemory is set. If the stamps match but no results exist, InMemory is
                        // cleared and the download stays on. If the stamps differ, InMemory keeps
                        // its current value.
                        if (inMemoryStamp.CompareTo(thisRunStamp) == 0)
                        {
                            if(runJobsInfo.ResultsDataMgr.DoResultsExist(runJobsInfo.AnalysisType))
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "- AnalysisRun is in memory and results exist", 1, false);
                                downloadResults = false; //That's right we already have the results and they are uptodate
                                runJobsInfo.InMemory = true;
                            } else {
                                RDALogger.LogMessage(RDALogger.MainLog, "* AnalysisRun is in memory but results to not exist", 1, false);
                                runJobsInfo.InMemory = false;
                            }

                        }
                        else
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "- AnalysisRun is not in memory", 1, false);

                        }
                    }


                    // ----
                    // check for whether analysis was run for current view
                    resultsAlreadyDownloaded = !ThresholdResults.LARDataAccess.GetScheduleOutdated(revitDoc, thisRunStamp);

                    // ---
                    // check if run is current or out of date
                    bool generateResults = true;
                    RDALogger.LogMessage(RDALogger.MainLog, "- AnalysisRunStatus is " + runJobsInfo.RunStatus.ToString(), 1, false);

                    // The status picks whether results are generated; only ReadyForDisplayResults
                    // and Paid can leave generateResults true.
                    switch (runJobsInfo.RunStatus)
                    {
                        case AnalysisRunStatus.Undetermined:
                            {
                                // should not be possible to get here - job died before completing
                                UI.TaskDialogEx taskDialog = new UI.TaskDialogEx(LightThresholdsResources.Title, isUIMode);
                                taskDialog.TitleAutoPrefix = false;
                                taskDialog.MainInstruction = "Results Unavailable";
                                taskDialog.MainContent = LightThresholdsResources.ResultsUnavailable;
                                taskDialog.Show();

                                generateResults = false;
                                break;
                            }

                        case AnalysisRunStatus.Processing:
                            {
                                // Without a UI the pending dialog cannot be shown, so a run that
                                // is still processing just stops here.
                                if (!isUIMode)
                                {
                                    generateResults = false;
                                    break;
                                }


                                // The pending dialog is taken from LightAnalysis, not the method
                                // of the same name in this class.
                                PendingAnalysisResponse pendingResponse = LightAnalysis.DisplayAnalysisPendingTaskDialog(revitDoc, runJobsInfo);


                                // Each of the three listed responses stops generation; any other
                                // response leaves generateResults true.
                                switch (pendingResponse)
                                {
                                    case PendingAnalysisResponse.quitPlugin:
                                    case PendingAnalysisResponse.waitForAnalysis:
                                    case PendingAnalysisResponse.cancelAnalysis:
                                        {
                                            generateResults = false;
                                            break;
                                        }
                                }
                                break;
                            }

                        case AnalysisRunStatus.AnalysisComplete:
                        case AnalysisRunStatus.UpdatingData:
                            {
                                    // Both statuses have just been handed to DoJobsComplete in the
                                    // status stage, so no display is attempted in this call.
                                    generateResults = false;
                                break;
                            }



                        case AnalysisRunStatus.ReadyForDisplayResults:
                            {
                                // heartBeat is set to 0 above, so at that value a ready run keeps
                                // generateResults true without the out-of-date prompt.
                                if (heartBeat == 1)
                                {
                                    if (!isUIMode)
                                    {
                                        generateResults = false;
                                        break;
                                    }
                                    TaskDialog taskDialog = new TaskDialog(LightThresholdsResources.Title);
                                    taskDialog.TitleAutoPrefix = false;
                                    taskDialog.MainInstruction = "Results out of date";
                                    taskDialog.MainContent = LightThresholdsResources.OutdatedResultsMessage;
                                    taskDialog.CommonButtons = TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel;
                                    TaskDialogResult dialogResult = taskDialog.Show();
                                    if (dialogResult == TaskDialogResult.Cancel)
                                    {
                                        generateResults = false;
                                        break;
                                    }
                                }
                                break;
                            }
                        case AnalysisRunStatus.Paid: // if it already been notified we have paid
                            {
                                // A Paid run never sets downloadResults, so it generates only when
                                // its results are already marked as loaded.
                                if (!runJobsInfo.InMemory)
                                {
                                    generateResults = false;
                                }
                                break;
                            }
                        default:
                            {
                                if (isUIMode && debugDump)
                                {
                                    TaskDialog taskDialog = new TaskDialog(LightThresholdsResources.Title);
                                    taskDialog.TitleAutoPrefix = false;
                                    taskDialog.MainInstruction = "Model upload failure";
                                    taskDialog.MainContent = "Unable to connect to a required web service.  This is likely a network issue, please check firewall settings allow all required Autodesk services.";
                                    taskDialog.Show();

                                }
                                generateResults = false;
                                break;
                            }
                    }



                    // This setting is read per run and can be turned off below for analysis types
                    // that use aggregate parameters.
                    bool savePointsResultsLocal = User.Default.SavePointResultsLocal;
                    bool spdPhaseNeedsSave = false;
                    RDALogger.LogMessage(RDALogger.MainLog, "- generateResults is " + generateResults.ToString(), 1, false);

                    if (generateResults)
                    {
                        //if it is daylight factor we can just reset AnalysisType to point - for consistency with all that code
                        if (runJobsInfo.SkyType == ResourcesNL.SkyModelDaylightFactor)
                        {
                            runJobsInfo.AnalysisType = AnalysisType.Point;
                        }
                        RDALogger.LogMessage(RDALogger.MainLog, "- AnalysisType is " + runJobsInfo.AnalysisType.ToString(), 1, false);
                        ErrorHandler errHandlerFindDesignOption = new ErrorHandler("");

                        ParameterUtil paramUtil = new ParameterUtil(rvtApp, revitDoc);
                        switch (runJobsInfo.AnalysisType)
                        {
                            case AnalysisType.Point:
                            case AnalysisType.Contour:
                            case AnalysisType.Daylight:
                            case AnalysisType.LEED2009:

                                paramUtil.SetupSharedParametersForLeed();
                                ViewSchedule leedRoomSchedule = ScheduleUtilBase.GetLARSchedule(revitDoc, LightThresholdsResources.LEEDRoomScheduleName);
                                // Whenever the LEED room schedule exists, or model-change tracking
                                // is off, resultsAlreadyDownloaded is forced to false.
                                if (leedRoomSchedule != null || !User.Default.TrackModelChanges)
                                {
                                    resultsAlreadyDownloaded = false;
                                }
                                break;

                            case AnalysisType.SolarAccess:
                                paramUtil.SetupSharedParametersForAggregateResults();
                                // Solar access results go into aggregate parameters, so point
                                // results are not saved locally for it.
                                savePointsResultsLocal = false;
                                break;

                            case AnalysisType.SdaAse:
                            case AnalysisType.Daylight2:
                                paramUtil.SetupSharedParametersForAggregateResults();
                                savePointsResultsLocal = false;
                                break;

                        }



                        // If the run's stored phase no longer resolves to an element, a valid room
                        // phase is picked from the view and the run is marked for saving. An
                        // invalid id is treated as never set, so nothing is logged for it.
                        Element resultsSpd = viewSpd.Document.GetElement(runJobsInfo.SpdPhaseId);
                        if (resultsSpd == null)
                        {
                            if (runJobsInfo.SpdPhaseId != ElementId.InvalidElementId)
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "* Spd Phase of Run no longer exists", 1, false);
                            }
                            // pick a new Spd Phase for the run
                            RDALogger.LogMessage(RDALogger.MainLog, "- Setting Run Spd Phase to current _ILMV Phase, or best Phase, or cancelling", 1, false);


                            runJobsInfo.SpdPhaseId = ViewUtil.GetValidRoomPhase(viewSpd);
                            spdPhaseNeedsSave = true;
                        }
                        else
                        {
                            // A phase that exists but has no rooms is kept and only logged.
                            if (!ViewUtil.DoesPhaseHaveRooms(viewSpd.Document, runJobsInfo.SpdPhaseId))
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "* Spd Phase of Run has no Rooms, using anyway", 1, false);

                            }
                        }

                        // The view's phase is set to the run's phase whether it was kept or
                        // replaced.
                        ViewUtil.SetPhaseForView(viewSpd, runJobsInfo.SpdPhaseId);

                        Element spdPhasefilter = viewSpd.Document.GetElement(runJobsInfo.SpdPhaseFilterId);
                        if (spdPhasefilter == null)
                        {
                            if (runJobsInfo.SpdPhaseFilterId != ElementId.InvalidElementId)
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "* PhaseFilter of Run no longer exists", 1, false);
                            }// pick a new Spd PhaseFilter for the run
                            RDALogger.LogMessage(RDALogger.MainLog, "- Setting Run PhaseFilter to current _ILMV PhaseFilter", 1, false);

                            // A missing phase filter is replaced by the filter the view already
                            // uses, which makes the view's setting the run's setting.
                            runJobsInfo.SpdPhaseFilterId = ModelUtil.GetParameterAsId(viewSpd, BuiltInParameter.VIEW_PHASE_FILTER);
                            spdPhaseNeedsSave = true;
                        }
                        ViewUtil.SetPhaseFilterForView(viewSpd, runJobsInfo.SpdPhaseFilterId);

                        // The run's active and primary design options are applied to the view. The
                        // mismatch warning appears only when the result is not good enough and the
                        // user setting to manage design options is on.
                        ErrorHandler errHandlerSetDesignOptions =  ViewUtil.SetDesignOptionsForView(viewSpd, runJobsInfo.SpdDesignOptionActiveId, runJobsInfo.SpdPrimaryDesignOptionIds);
                        if(!errHandlerSetDesignOptions.GoodEnough && User.Default.ManageDesignOptions)
                        {
                            ErrorHandler.WarnDesignOptionsMismatch(viewSpd, errHandlerSetDesignOptions);
                        }
                        // The replaced phase or filter ids are stored in their own transaction. A
                        // failure is logged and rolled back, and generation continues with the ids
                        // already applied to the view.
                        if (spdPhaseNeedsSave)
                        {
                            using (Transaction t = new Transaction(revitDoc, LightThresholdsResources.SaveAnalysisStatus))
                            {
                                t.Start();
                                try
                                {
                                    LightAnalysis.StoreSpdViewInfoForRun(runJobsInfo);
                                    t.Commit();
                                }
                                catch
                                {
                                    RDALogger.LogMessage(RDALogger.MainLog, "**Exception trying to update AnalysisJobInfo", 1, true);
                                    t.RollBack();
                                }
                            }
                        }



                        // Change the phase of the Rooms Schedule (if any)
                        string leedRoomScheduleName = String.Format(LightThresholdsResources.RoomScheduleName, LightThresholdsResources.ViewNamePrefix);

                        // Any existing rooms and workplane schedules get the results view's phase,
                        // so their rows match the phase just chosen.
                        ViewSchedule roomsViewSchedule = ScheduleUtilBase.GetLARSchedule(revitDoc, leedRoomScheduleName);
                        if (roomsViewSchedule != null)
                        {
                            ViewUtil.SetPhaseForView(roomsViewSchedule, viewSpd);
                        }
                        string leedWorkplaneScheduleName = String.Format(LightThresholdsResources.FloorScheduleName, LightThresholdsResources.ViewNamePrefix);

                        ViewSchedule workplaneViewSchedule = ScheduleUtilBase.GetLARSchedule(revitDoc, leedWorkplaneScheduleName);
                        if (workplaneViewSchedule != null)
                        {
                            ViewUtil.SetPhaseForView(workplaneViewSchedule, viewSpd);
                        }

                        if (downloadResults)
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "- downloadResults is True", 1, false);

                                // Get (download, store, extract) the job result data
                                bool haveResults = false;

                            try
                            {
                                // The flags come from the recording state, the local results
                                // folder and the replay state; the first argument is always true
                                // here.
                                haveResults = resultsMgr.DownloadAndStorePointsResults(true, LightAnalysis.IsRecordingAnalysis(), LightAnalysis.GetLocalResultsPath(), LightAnalysis.IsReplayingRecordedAnalysis());
                            } catch (Exception ex)
                            {
                                // can be a network issue or failure on service
                                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in DownloadAndStorePointsResults()", 1, true);
                                // Any download exception is rethrown with the resource message, so
                                // the outer catch rolls back this stage and returns false.
                                throw new Exception(String.Format(LightThresholdsResources.FailedToDownloadException, ex.Message));
                            }

                            if (!haveResults)
                            {
                                // can be a network issue or failure on service
                                RDALogger.LogMessage(RDALogger.MainLog, "**DownloadAndStorePointsResults() failed", 1, true);
                                // A download that returns false is handled like an exception.
                                throw new Exception(LightThresholdsResources.FailedToDownload);
                            }
                        }

                        // regardless of previous we must update
                        bool resultsChanged = false;
                        // InitResults runs whether or not a download happened. It receives the
                        // inverse of downloadResults and reports through resultsChanged whether
                        // the data changed, which the summary calls below use.
                        runJobsInfo.ResultsDataMgr.InitResults(runJobsInfo, isUIMode, out resultsChanged, viewSpd, !downloadResults, savePointsResultsLocal);

                        // given results we must now do any further calcs for them to be complete
                        // for LEED this is sensor selection and Daylight Autonomy calcs
                        runJobsInfo.ResultsDataMgr.CalcRoomResults(runJobsInfo);
                        // Whole-building figures come after room figures, which follow the order
                        // given in the comment above.
                        runJobsInfo.ResultsDataMgr.CalcWholeBuildingResults(runJobsInfo);



                        // The local point-results setting is switched off and saved after every
                        // generation, so the next run starts with it off unless the user turns it
                        // on again.
                        User.Default.SavePointResultsLocal = false;
                        User.Default.Save();


                        
                        if (LightAnalysis.IsRecordingAnalysis())
                        {
                            // The analysis info is saved only during a recording session, after
                            // the results have been initialised and calculated.
                            resultsMgr.SaveAnalysisInfo(LightAnalysis.RecordedAnalysisInfo);
                        }

                        // Result data is updated before plan views and AVF display, which use it.
                        resultsMgr.UpdateResultData(true);

                        // Plan views for levels are found or created from the result data and the
                        // results view.
                        ViewUtil.GetOrCreatePlanViewsForLevels(revitDoc, runJobsInfo.ResultsDataMgr, viewSpd);

                        // for avf set max illumination for coloration
                        if (runJobsInfo.AnalysisType == AnalysisType.Point)
                        {
                            // Point runs, including remapped daylight-factor runs, colour on a
                            // scale with a maximum of 100; other types use the user's lux clip
                            // value.
                            AVFUtil.SetMaxIllumForAvf(100);
                        } else
                        {
                            AVFUtil.SetMaxIllumForAvf(User.Default.LuxClip);
                        }

                        // AVF must be set up before this call is local too
                        bool displayAVF = User.Default.Synch3dViews;

                        // The maximum set just above must be in place before this call. The user's
                        // setting for synchronising 3D views decides the flag passed in.
                        resultsMgr.DisplayResultsAVF(displayAVF);


                        // The status updater is registered once, only while the active view is 3D
                        // and an add-in id is known. It is then pointed at that view and its
                        // triggers are set.
                        if (revitDoc.ActiveView.ViewType == ViewType.ThreeD && LightAnalysisCommand._activeAddInId != null)
                        {
                            if (null == ModelDataUtil.daylightStatusUpdater)
                            {
                                ModelDataUtil.RegisterDaylightingAnalysisStatusUpdater(revitDoc, LightAnalysisCommand._activeAddInId);
                            }
                            ModelDataUtil.daylightStatusUpdater.TrackedView = revitDoc.ActiveView;
                            ModelDataUtil.daylightStatusUpdater.SetSectTriggers(revitDoc, true, true);
                        }

                        // Only the LEED-style summary result feeds into the return value; the
                        // solar access and sDA/ASE summaries do not change it.
                        switch (runJobsInfo.AnalysisType)
                        {
                            // Spatial Daylight Autonomy or regular Daylight
                            case AnalysisType.Point: // no longer used LEED Illuminance
                            case AnalysisType.Contour:// no longer used LEED Daylight Performance
                            case AnalysisType.Daylight: // no longer used LEED Direct Sunlight
                            case AnalysisType.LEED2009:
                                retVal = retVal && resultsMgr.DisplaySummary(resultsChanged, isUIMode);
                                break;
                                    case AnalysisType.SolarAccess:
                                resultsMgr.DisplaySolarAccessSummary(resultsChanged, isUIMode);
                            break;

                            case AnalysisType.SdaAse:
                            case AnalysisType.Daylight2:
                                resultsMgr.DisplaySdaAseSummary(resultsChanged, isUIMode);
                            break;
                        }


                        // Record that we have Paid and have results updated

                        // NOTE - success of download is based on whether the result data was stored
                        // the next time we try to open the results they will not be available and will trigger a download
                        using (Transaction t = new Transaction(revitDoc, LightThresholdsResources.SaveAnalysisStatus))
                        {
                            // All three document markers are written in one transaction: results
                            // valid, schedule current, and this stamp as the in-memory run. A
                            // later call with the same stamp then skips the download when results
                            // exist.
                            RDALogger.LogMessage(RDALogger.MainLog, LightThresholdsResources.SaveAnalysisStatus + " in " + MethodInfo.GetCurrentMethod().Name, 0, false);

                            t.Start();
                            ThresholdResults.LARDataAccess.SetResultsInvalid(revitDoc, false, thisRunStamp);
                            ThresholdResults.LARDataAccess.SetScheduleOutdated(revitDoc, false, thisRunStamp);
                            ThresholdResults.LARDataAccess.SetRunResultsInMemory(revitDoc, thisRunStamp);
                            t.Commit();
                            // The manager's in-memory record is keyed by the document's hash code,
                            // so it follows this document object rather than the file.
                            LightAnalysis.AnalysisMgr.SetRunInMemory(revitDoc.GetHashCode(), thisRunStamp);
                        }

                    }

                }

                

                // Closes the results stage. A later exception in SaveProject reaches the catch
                // after both stages have already been assimilated.
                tg.Assimilate();

                // The same autosave step as after the status stage; it runs even when
                // generateResults was false.
                if (LightAnalysis.autoSave)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "autosave is True, running SaveProject() in " + MethodInfo.GetCurrentMethod().Name, 0, false);
                    List<AnalysisRunInfoLive> saveContainer = new List<AnalysisRunInfoLive>();
                    LightAnalysis.SaveProject(revitDoc, runJobsInfo);
                }
            }
            catch (System.Exception ex)
            {
                // The message is shown only in UI mode and always logged.
                if (isUIMode)
                {
                    TaskDialog.Show(LightThresholdsResources.Title, ex.Message);
                }
                RDALogger.LogMessage(RDALogger.MainLog, "**Main Exception in " + MethodInfo.GetCurrentMethod().Name, 0, false);
                RDALogger.LogMessage(RDALogger.MainLog, String.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 0, true);

                retVal = false;

                // Undoes only the transactions of the group stage still open; a status stage
                // already assimilated stays in the document.
                tg.RollBack();
            }
            return retVal;
        }

     

        /// <summary>
        /// Shows the run's progress with one command link. Every path returns waitForAnalysis,
        /// whether the link is chosen, the dialog is cancelled or any other result comes back.
        /// </summary>
        public static PendingAnalysisResponse DisplayAnalysisPendingTaskDialog(Autodesk.Revit.DB.Document revitDoc, AnalysisRunInfoLive runJobsInfo)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodInfo.GetCurrentMethod().Name, 0, false);
            RDALogger.LogMessage(RDALogger.ProcLog, MethodInfo.GetCurrentMethod().Name, 0, false);


            PendingAnalysisResponse retValue = PendingAnalysisResponse.waitForAnalysis;

            int completedJobCount;
            int jobCount;
            // Builds the progress text and fills the completed and total job counts, which this
            // method does not use further.
            StringBuilder message = LightAnalysis.BuildAnalysisRunningMessage(revitDoc, runJobsInfo, out completedJobCount, out jobCount);

            TaskDialog taskDialog = new TaskDialog(LightThresholdsResources.Title);
            taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, LightThresholdsResources.ResultsPendingButton1);
            taskDialog.DefaultButton = TaskDialogResult.CommandLink1;
            taskDialog.TitleAutoPrefix = false;
            taskDialog.MainInstruction = message.ToString();
            TaskDialogResult result = taskDialog.Show();
            // This test assigns the same value that retValue already holds.
            if (result == TaskDialogResult.CommandLink1 || result == TaskDialogResult.Cancel)
            {
                retValue = PendingAnalysisResponse.waitForAnalysis;
            }


            return retValue;
        }


        #endregion
    }
}
