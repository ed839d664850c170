/*
 * Reconnects a model's analysis runs to their remote floor jobs and turns finished jobs into
 * stored run state. ReconnectPendingJobs is the entry point. On its first pass for a document, it
 * sorts uncompleted and schedule-out-of-date runs by the user who submitted them. Then, for each
 * pending run whose job monitor is missing or empty, it calls ReconnectJobsToRaaS to query each
 * floor job and RefreshJobMonitor to add one monitor job per floor job ID. When the counts match,
 * it calls ReconnectRaasJobsInJobMonitor to update job states and set RunStatus. FinalizeAnalysis
 * later tallies the monitor job states, asks whether to keep partial results, and writes the floor
 * job info in a transaction. The methods share the static analysisManager, AnalysisMgr and
 * viewManager, and each run's NeedSave, OKToAbandon and RunStatus flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.IO;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ThresholdResults;
using JobMonitor;
using User = LightThresholds.Properties.Settings;

namespace LightThresholds
{
    public partial class LightAnalysis
    {

        #region private

        /// <summary>
        /// Tallies the completion state of every monitor job, charges points once per fully
        /// successful floor, and stores the floor job info in the document. It returns false when
        /// every job errored or the user declines partial results, and true otherwise. That
        /// includes the case where an exception was caught and logged part way through, with the
        /// counts left as they stood at that point.
        /// </summary>
        private static bool FinalizeAnalysis(Document doc, AnalysisRunInfoLive runJobsInfo,out int completeJobs, out int errorJobs, out int canceledJobs, out int totalPoints, out string errorResponse)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);
            RDALogger.LogMessage(RDALogger.ProcLog, MethodBase.GetCurrentMethod().Name, 1);

            // All out parameters are assigned up front so the early returns below leave them
            // defined.
            errorJobs = canceledJobs = completeJobs = 0;
            errorResponse = string.Empty;
            bool processRun = true;
            // Several jobs can belong to one floor, so this list makes a floor's points count only
            // once. Example: floor A has two complete jobs. The first adds A and calls
            // GetChargePointsForFloor; the second takes the else branch and only raises
            // completeJobs, giving completeJobs 2 with A charged once.
            IList <ElementId> floorIdsDone = new List<ElementId>();
            totalPoints = 0;

            // The view manager is static and created lazily, so it is shared across calls and
            // documents.
            if (viewManager == null)
            {
                viewManager = new AnalysisViewManager();
            }
            View3D resultV3D = viewManager.GetOrCreateViewForAnalysis(doc);

            try
            {
                // Index j selects both the monitor job and FloorJobsInfos[j], so the two lists
                // must be in the same order and FloorJobsInfos must be at least as long as the job
                // list.
                int numJobs = runJobsInfo.RDAJobMonitor.Jobs.Count;
                for (int j = 0; j < numJobs; j++)
                {
                    InsightRaaS.RaasJob raasJob = runJobsInfo.RDAJobMonitor.Jobs[j] as InsightRaaS.RaasJob;
                    if (raasJob.CurrentCompletionState == JobBase.CompletionState.Complete)
                    {
                        FloorJobInfo floorJobInfo = runJobsInfo.FloorJobsInfos[j];
                        if (!floorIdsDone.Contains(floorJobInfo.FloorId))
                        {
                            // A floor counts as done only if all of its jobs succeeded. In the
                            // failure branch the floor is not added to floorIdsDone, so another
                            // complete job of the same floor reaches this check again.
                            if (runJobsInfo.DidAllJobsForFloorSucceed(floorJobInfo.FloorId))
                            {
                                completeJobs += 1;
                                floorIdsDone.Add(floorJobInfo.FloorId);
                                Autodesk.Revit.DB.Floor floor = doc.GetElement(floorJobInfo.FloorId) as Floor;

                                // Set version number if needed
                                runJobsInfo.SetResultsVersion();

                                // Charge points are summed per floor using the run's job quality,
                                // never per job.
                                totalPoints += GetChargePointsForFloor(floor, runJobsInfo.JobQuality);
                            }
                            else
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "**At least one job for Floor is CurrentCompletionState not Complete", 1, true);
                                RDALogger.LogMessage(RDALogger.ProcLog, "**At least one job for Floor is CurrentCompletionState not Complete", 1, false);
                                errorJobs += 1;
                                runJobsInfo.OKToAbandon = true; // so we don't ask the question AnalysisWillBeDeleted
                                runJobsInfo.MarkAllJobsForFloorError(floorJobInfo.FloorId);
                            }
                        }
                        else
                        {
                            completeJobs += 1;
                        }

                    }
                    else if (raasJob.CurrentCompletionState == JobBase.CompletionState.Error)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "**At least one run is Error CompletionState", 1, true);
                        RDALogger.LogMessage(RDALogger.ProcLog, "**At least one run is Error CompletionState", 1, false);
                        errorResponse = raasJob.Message;
                        runJobsInfo.NeedSave = false;
                        runJobsInfo.OKToAbandon = true; // so we don't ask the question AnalysisWillBeDeleted				
                        errorJobs += 1;
                    }
                    else if (raasJob.CurrentCompletionState == JobBase.CompletionState.Canceled)
                    {
                        canceledJobs += 1;
                        runJobsInfo.NeedSave = false; // no need to save
                        runJobsInfo.OKToAbandon = true; // so we don't ask the question AnalysisWillBeDeleted
                    }

                } // for all running jobs

                // Decides how to continue from errorJobs alone. Example with 3 jobs: 3 errors
                // returns false with no dialog. 1 error shows the Yes/No dialog. 2 cancels and 1
                // error also shows the dialog, because cancels are not in errorJobs.
                if (errorJobs > 0)
                {
                    if (errorJobs == numJobs)
                    {
                        processRun = false;
                        RDALogger.LogMessage(RDALogger.MainLog, "  ProcessRun set to false, all jobs are error", 1);
                        RDALogger.LogMessage(RDALogger.ProcLog, "  ProcessRun set to false, all jobs are error", 1);

                        return processRun;
                    }
                    else
                    {

                        TaskDialog processPartialResults = new TaskDialog(LightThresholdsResources.Title);
                        processPartialResults.TitleAutoPrefix = false;
                        processPartialResults.MainInstruction = LightThresholdsResources.AnalysisPartialDialog;
                        processPartialResults.MainContent = LightThresholdsResources.AnalysisPartialMsg;
                        // No is the default button, so accepting the default drops the partial
                        // results.
                        processPartialResults.CommonButtons = TaskDialogCommonButtons.No | TaskDialogCommonButtons.Yes;
                        processPartialResults.DefaultButton = TaskDialogResult.No;
                        TaskDialogResult dlgResult = processPartialResults.Show();
                        // Any result other than No proceeds with storing results.
                        processRun = dlgResult != TaskDialogResult.No;

                        RDALogger.LogMessage(RDALogger.MainLog, "  ProcessRun set by user to " + processRun.ToString(), 1);
                        RDALogger.LogMessage(RDALogger.ProcLog, "  ProcessRun set by user to " + processRun.ToString(), 1);

                        if (!processRun)
                        {
                            return processRun;
                        }
                    }
                }

                // Document changes must happen inside an open transaction, so the stored floor job
                // info is written and committed as one step.
                using (Transaction t2 = new Transaction(doc, LightThresholdsResources.StoreDaylightingResultRefs))
                {
                    t2.Start();

                    runJobsInfo.SaveRemoteImagePaths();
                    // NeedSave is set true here even if the error or cancel branches above had
                    // cleared it, because processing has been chosen.
                    runJobsInfo.NeedSave = true;
                    LARDataAccess.SetFloorJobInfo(doc, runJobsInfo.FloorJobsInfos, runJobsInfo.GetAnalysisTimeStamp(), runJobsInfo.Version);

                    t2.Commit();

                }

            }
            catch (Exception ex)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 1, false);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 1, true);
            }


            return processRun;
        }
        /// <summary>
        /// Makes sure the run's job monitor holds one RaasJob for each floor job ID, adding missing
        /// ones in the Unknown state. It returns false when any floor job has an empty ID, but that
        /// entry is still processed and can still get a monitor job.
        /// </summary>
        private static bool RefreshJobMonitor(AnalysisRunInfoLive pendingRunJobsInfo, bool updateStatus = false)
        {
            // The user's run name is preferred for logging; the display name of the analysis type
            // is the fallback.
            string runName = string.IsNullOrEmpty(pendingRunJobsInfo.UserRunName) ? AnalysisUtil.AnalysisTypeDisplayNameMap[pendingRunJobsInfo.AnalysisType] : pendingRunJobsInfo.UserRunName;
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + " for " + runName, 1);

            bool ok2Continue = true;
            bool didAddJob = false;

            int i = 0;

            int numFlrJobs = pendingRunJobsInfo.FloorJobsInfos.Count;
            foreach (FloorJobInfo res in pendingRunJobsInfo.FloorJobsInfos)
            {
                i += 1;
                didAddJob = false;
                RDALogger.LogMessage(RDALogger.MainLog, "Checking FloorJobsData " + i.ToString() + " of " + numFlrJobs.ToString(), 2);

                // An empty JobId only clears the return value; it does not skip the search or the
                // add below.
                if (res.JobId == string.Empty)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "- **JobID is empty", 2, true);
                    ok2Continue = false;
                }

                // Linear search by Id. With n floor jobs and m monitor jobs, this costs up to n
                // times m comparisons.
                for (int j = 0; j < pendingRunJobsInfo.RDAJobMonitor.Jobs.Count(); j++)
                {
                    string id = (pendingRunJobsInfo.RDAJobMonitor.Jobs[j] as InsightRaaS.RaasJob).Id;
                    if (res.JobId == id)
                    {
                        didAddJob = true;
                        RDALogger.LogMessage(RDALogger.MainLog, "- Found job with JobID in JobMonitor", 2);
                        break;
                    }
                }
                // Floor jobs that share an ID get only one monitor job, because the second search
                // finds the job just added. The monitor count then ends up smaller than the floor
                // job count.
                if (!didAddJob)
                {
                    pendingRunJobsInfo.RDAJobMonitor.Jobs.Add(new InsightRaaS.RaasJob("", res.JobId,
                        InsightRaaS.RaasJob.JobType.PhotonMap, null, pendingRunJobsInfo.RDAJobMonitor, ""));

                    // Last() is the job just added. Its Unknown state lets
                    // ReconnectRaasJobsInJobMonitor query it, since that method only skips
                    // Canceled and Error jobs.
                    pendingRunJobsInfo.RDAJobMonitor.Jobs.Last().CurrentCompletionState = JobMonitor.JobBase.CompletionState.Unknown;

                    RDALogger.LogMessage(RDALogger.MainLog, "- Added new job and JobID to JobMonitor", 2);
                }
            }

            return ok2Continue;
        }
        /// <summary>
        /// Runs a one-time check of stored runs after a model opens, then reconnects pending runs
        /// to their remote jobs. It returns true when at least one pending run had a monitor job
        /// for every floor job and went through ReconnectRaasJobsInJobMonitor, whatever the remote
        /// states turned out to be.
        /// </summary>
        private static bool ReconnectPendingJobs(UIApplication uiApp, Document document, InsightRaaS.RenderHeader header)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

            string UserId = header.UserInfo.UserId;

            string titleMsg = "";
            string termMsg = "";
            string noUserTerms = "";
            string nonUserTerms = "";
            bool userFoundCanceled = false;

            List<string> nonUserIdsFound = new List<string>();

            // Per-document state in the analysis manager is keyed by the document's hash code.
            bool termCheckDone = analysisManager.GetCheckComplete(document.GetHashCode());
            bool initCheckDone = analysisManager.GetInitCheckDone(document.GetHashCode());

            if (termCheckDone && !initCheckDone)
            { // This happens when model is first opened	
                RDALogger.SetMainProcess(RDALogger.MainLog, MainProcessType.InitOnDocOpened);

                List<AnalysisRunInfoLive> deleteInfos = new List<AnalysisRunInfoLive>();
                List<AnalysisRunInfoLive> rsltUnCompletedRuns = analysisManager.GetAnalysisRunInfos(document.GetHashCode(), true, true, true);
                List<AnalysisRunInfoLive> scheduleOutOfDateInfos = analysisManager.GetAnalysisRunInfos(document.GetHashCode(), true, false, false, true);
                if (rsltUnCompletedRuns.Count > 0)
                {
                    foreach (AnalysisRunInfoLive rsltUnCompletedInfo in rsltUnCompletedRuns)
                    {
                        // Runs submitted by the current user are listed in noUserTerms. Runs
                        // submitted by anyone else go to deleteInfos and nonUserTerms, and their
                        // submitter IDs are collected without duplicates. A null submitter ID is
                        // listed as a run but adds no ID.
                        if (rsltUnCompletedInfo.UserIdOnSubmit == UserId)
                        {
                            noUserTerms += "   " + String.Format(LightThresholdsResources.CheckCompleteRuns, AnalysisUtil.AnalysisTypeDisplayNameMap[rsltUnCompletedInfo.AnalysisType], rsltUnCompletedInfo.AnalysisStartTime.ToShortDateString()) + "\n\r";
                        }
                        else
                        { // tell their UserID to run ThresholdRooms to view Charge Points which they own
                            deleteInfos.Add(rsltUnCompletedInfo);
                            nonUserTerms += "   " + String.Format(LightThresholdsResources.CheckCompleteRuns, AnalysisUtil.AnalysisTypeDisplayNameMap[rsltUnCompletedInfo.AnalysisType], rsltUnCompletedInfo.AnalysisStartTime.ToShortDateString()) + "\n\r";
                            if (rsltUnCompletedInfo.UserIdOnSubmit != null)
                            {
                                if (!nonUserIdsFound.Contains(rsltUnCompletedInfo.UserIdOnSubmit))
                                {
                                    nonUserIdsFound.Add(rsltUnCompletedInfo.UserIdOnSubmit);
                                }
                            }
                        }
                    }

                    // Only the length of noUserTerms matters here. If the current user owns
                    // uncompleted runs, the check-complete flag follows the
                    // UpdatePendingJobsOnOpen setting; otherwise it is set true.
                    if (noUserTerms.Length > 0)
                    {
                        AnalysisMgr.SetCheckComplete(document.GetHashCode(), User.Default.UpdatePendingJobsOnOpen);
                    }
                    else
                    {
                        AnalysisMgr.SetCheckComplete(document.GetHashCode(), true);
                    }
                }

                if (scheduleOutOfDateInfos.Count > 0)
                {
                    // One transaction covers every schedule flag written in the loop.
                    using (Transaction t = new Transaction(document, LightThresholdsResources.SetRoomParams))
                    {
                        t.Start();
                        foreach (AnalysisRunInfoLive scheduleOutOfDateInfo in scheduleOutOfDateInfos)
                        {
                            // An out-of-date run with a null submitter, or one submitted by the
                            // current user, gets its schedule marked outdated. A run submitted by
                            // anyone else is only listed for the notice below.
                            if (scheduleOutOfDateInfo.UserIdOnSubmit != null && scheduleOutOfDateInfo.UserIdOnSubmit != UserId)
                            {
                                deleteInfos.Add(scheduleOutOfDateInfo);
                                nonUserTerms += "   " + String.Format(LightThresholdsResources.CheckCompleteRuns, AnalysisUtil.AnalysisTypeDisplayNameMap[scheduleOutOfDateInfo.AnalysisType], scheduleOutOfDateInfo.AnalysisStartTime.ToShortDateString()) + "\n\r";
                                if (!nonUserIdsFound.Contains(scheduleOutOfDateInfo.UserIdOnSubmit))
                                {
                                    nonUserIdsFound.Add(scheduleOutOfDateInfo.UserIdOnSubmit);
                                }
                            }
                            else
                            {
                                LARDataAccess.SetScheduleOutdated(document, true, scheduleOutOfDateInfo.GetAnalysisTimeStamp());
                            }
                        }

                        t.Commit();
                    }
                }



                // The notice lists other users' runs first, then each distinct submitter ID on its
                // own line.
                if (nonUserTerms.Length > 0)
                {
                    titleMsg = LightThresholdsResources.CheckCompleteNonUser + "\n\r";
                    titleMsg += nonUserTerms;
                    titleMsg += LightThresholdsResources.CheckCompleteNonUsers + "\n\r";
                    foreach (string nonUserId in nonUserIdsFound)
                    {
                        titleMsg += String.Format(LightThresholdsResources.CheckCompleteNonUserIds, nonUserId) + "\n\r";
                    }

                    UI.TaskDialogEx nonUserPendingTermsDlg = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                    nonUserPendingTermsDlg.TitleAutoPrefix = false;
                    nonUserPendingTermsDlg.MainInstruction = String.Format(LightThresholdsResources.CheckNonuserMessage);
                    nonUserPendingTermsDlg.MainContent = titleMsg;
                    if (userFoundCanceled)
                    {
                        nonUserPendingTermsDlg.MainContent += "\n\r" + LightThresholdsResources.CheckCompleteNonuserInfo;
                        nonUserPendingTermsDlg.CommonButtons = TaskDialogCommonButtons.No | TaskDialogCommonButtons.Yes;
                        TaskDialogResult nonUserCancelscode = nonUserPendingTermsDlg.Show();
                        if (TaskDialogResult.Yes == nonUserCancelscode) // Delete Run Results since user already canceled this run   
                        {
                            using (Transaction t = new Transaction(document, LightThresholdsResources.RemoveCanceledRun))
                            {
                                t.Start();
                                foreach (AnalysisRunInfoLive deleteInfo in deleteInfos)
                                {
                                    LARDataAccess.RemoveAnalysisRun(document, deleteInfo.GetAnalysisTimeStamp());
                                    analysisManager.RemoveAnalysisRunInfo(deleteInfo);
                                }
                                t.Commit();
                            }

                        }
                    }
                    else
                    {
                        // Shown with an OK button only, so the notice is informational.
                        nonUserPendingTermsDlg.CommonButtons = TaskDialogCommonButtons.Ok;
                        nonUserPendingTermsDlg.Show();
                    }
                }

                AnalysisMgr.SetInitCheckDone(document.GetHashCode(), true);
            }

            // From here on the code runs on every call, not only after the model opens.
            bool runCompleted = false;
            titleMsg = termMsg = "";

            // subscribe to job events 
            // keep in mind we only want to subscribe to uiApp.Idling if there are pending jobs that we want to update
            List<AnalysisRunInfoLive> pendingRunInfos = analysisManager.GetAnalysisRunInfos(document.GetHashCode(), false, true);
            List<AnalysisRunInfoLive> rsltDeletedRuns = analysisManager.GetAnalysisRunInfos(document.GetHashCode(), false, false, true);
            List<AnalysisRunInfoLive> deleteInfos2 = new List<AnalysisRunInfoLive>();
            List<string> runsAlreadyCompleted = new List<string>();


            if (pendingRunInfos.Count > 0)
            {
                SubscribeToIdling(uiApp);

                foreach (AnalysisRunInfoLive pendingRunJobsInfo in pendingRunInfos)
                {
                    // Only runs whose monitor is missing or empty are reconnected; runs whose
                    // monitor already holds jobs are left as they are.
                    if (pendingRunJobsInfo.RDAJobMonitor == null || pendingRunJobsInfo.RDAJobMonitor.Jobs.Count < 1)
                    {
                        // reconnect to the jobs now
                        if (pendingRunJobsInfo.RDAJobMonitor == null)
                        {
                            pendingRunJobsInfo.InitJobMonitor();
                        }
                        if (pendingRunJobsInfo.UserIdOnSubmit != UserId)
                        {
                            // this will prevent asking user if they want to abandon the run later on if they happen to delete the Floor
                            pendingRunJobsInfo.OKToAbandon = true;
                        }

                        // A run with no floor job list has nothing to reconnect and is queued for
                        // removal instead.
                        IList<FloorJobInfo> floorJobsInfo = pendingRunJobsInfo.FloorJobsInfos;
                        if (floorJobsInfo != null)
                        {
                            // Order matters here. ReconnectJobsToRaaS queries each floor job and
                            // can set RunStatus to Abandoned through its dialogs.
                            // RefreshJobMonitor then fills the monitor. The status and count
                            // checks below read the result of both calls.
                            ReconnectJobsToRaaS(pendingRunJobsInfo, User.Default.UpdatePendingJobsOnOpen);

                            RefreshJobMonitor(pendingRunJobsInfo, User.Default.UpdatePendingJobsOnOpen);

                            // Equal counts mean every floor job ID got its own monitor job.
                            // Example: 3 floor jobs with distinct IDs and an empty monitor give 3
                            // monitor jobs. Two floor jobs that share an ID give fewer, and the
                            // run is skipped.
                            if (pendingRunJobsInfo.RunStatus == AnalysisRunStatus.Abandoned)
                            {
                                // mark for deletion
                                deleteInfos2.Add(pendingRunJobsInfo);
                            }
                            else if (floorJobsInfo.Count == pendingRunJobsInfo.RDAJobMonitor.Jobs.Count)
                            {
                                // Run Completed
                                runsAlreadyCompleted.Add(AnalysisUtil.AnalysisTypeDisplayNameMap[pendingRunJobsInfo.AnalysisType]);
                                // This flag records that the run was reconnected; the remote jobs
                                // may still be queued or active.
                                runCompleted = true;

                                // Marks the run as reconnected and suppresses the upload-complete
                                // message, since the upload happened in an earlier session.
                                pendingRunJobsInfo.ReconnectedRun = true;
                                pendingRunJobsInfo.ShowUploadCompleteMsg = false;
                                // A run with no recorded submitter is assigned to the current
                                // user, so later owner checks and dialogs treat that user as its
                                // owner.
                                if (pendingRunJobsInfo.UserIdOnSubmit == null)
                                {
                                    pendingRunJobsInfo.UserIdOnSubmit = UserId;
                                }

                                // Queries the monitor jobs now and sets the run's status once none
                                // are still pending.
                                ReconnectRaasJobsInJobMonitor(pendingRunJobsInfo, User.Default.UpdatePendingJobsOnOpen);
                            }
                        }
                        else
                        {
                            // delete unused rundoc
                            deleteInfos2.Add(pendingRunJobsInfo);
                        }
                    }
                }
                // One transaction covers all removals. The warning is then shown with the model's
                // file name and one line per run.
                if (deleteInfos2.Count() > 0)
                {
                    string ansMsg = "";
                    using (Transaction t = new Transaction(document, LightThresholdsResources.RemoveCanceledRun))
                    {
                        t.Start();
                        foreach (AnalysisRunInfoLive deleteInfo in deleteInfos2)
                        {
                            // Each listed run shows its user name if set, otherwise the analysis
                            // type, followed by its timestamp.
                            string runName = string.IsNullOrEmpty(deleteInfo.UserRunName) ? AnalysisUtil.AnalysisTypeDisplayNameMap[deleteInfo.AnalysisType] : deleteInfo.UserRunName;
                            ansMsg += "   " + String.Format(LightThresholdsResources.WarnRemovingRunAnalysis, runName, deleteInfo.GetAnalysisTimeStamp()) + "\n\r";

                            // If this is not the case, then we're trying to delete a run that contains run information except for 
                            // FloorJobsInfo. This happens due to a race condition between Subscribe to Idling and AddLightingData.
                            // Inevitably we don't want to delete this info. It will clean itself up in a few seconds.
                            if (deleteInfo.FloorJobsInfos == null || deleteInfo.FloorJobsInfos.Count == 0)
                            {
                                LARDataAccess.RemoveAnalysisRun(document, deleteInfo.GetAnalysisTimeStamp());
                                analysisManager.RemoveAnalysisRunInfo(deleteInfo);
                            }
                            // Runs that still hold floor job info are listed but not removed. All
                            // queued runs are marked OKToAbandon.
                            deleteInfo.OKToAbandon = true; // set this so we don't ask question later

                        }
                        t.Commit();
                    }

                    titleMsg = String.Format(LightThresholdsResources.WarnRemovingRunMsg);
                    ansMsg = String.Format(LightThresholdsResources.WarnRemovingRunModel, Path.GetFileNameWithoutExtension(document.PathName)) + "\n\r" + ansMsg;

                    UI.TaskDialogEx removeTshDialog = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                    removeTshDialog.TitleAutoPrefix = false;
                    removeTshDialog.MainInstruction = titleMsg;
                    ansMsg += "\n\r" + LightThresholdsResources.WarnRemovingRunNote;
                    removeTshDialog.MainContent = ansMsg;
                    removeTshDialog.CommonButtons = TaskDialogCommonButtons.Ok;
                    removeTshDialog.Show();
                }
            }
            return runCompleted;
        }
        /// <summary>
        /// Reconnects each floor job of the run and updates its status; reports failed or cancelled jobs to the user who submitted the run.
        /// </summary>
        /// <param name="runJobsInfo">The analysis run whose floor jobs are reconnected.</param>
        /// <param name="updateStatus">Whether to query the current status of each job.</param>
        /// <returns>True if at least one job was reported complete.</returns>
        public static bool ReconnectJobsToRaaS(AnalysisRunInfoLive runJobsInfo, bool updateStatus = true)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);

            // allCompleted becomes true as soon as any one floor job is reported complete, not
            // only when all of them are.
            bool allCompleted = false;
            int asyncJobErrors = 0;
            int asyncJobCancels = 0;
            
            IList<FloorJobInfo> jobsdata = runJobsInfo.FloorJobsInfos;
            if (jobsdata != null)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "Checking " + jobsdata.Count.ToString() + " FloorJobsData", 1);

                int floorJobNumber = 0;
                foreach (FloorJobInfo res in jobsdata)
                {
                    floorJobNumber += 1;
                    // This break reacts to a status set before the call or by the caller. The
                    // status is changed in this method only after the loop ends.
                    if (runJobsInfo.RunStatus == AnalysisRunStatus.Deleted ||
                        runJobsInfo.RunStatus == AnalysisRunStatus.Abandoned)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "**RunStatus is [" + runJobsInfo.RunStatus.ToString() + ']', 2, true);
                        break;
                    }
                    // An empty JobId is marked Error without contacting the service, and counts
                    // toward asyncJobErrors below.
                    if (res.JobId == string.Empty)
                    {
                        res.Status = JobStatus.Error;
                        RDALogger.LogMessage(RDALogger.MainLog, "**JobId empty", 2, true);
                    }
                    else
                    {
                        // When updateStatus is false, each floor keeps its stored status, and that
                        // status is still counted below.
                        if (updateStatus)
                        {
                            string runName = ThresholdResults.AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType];
                            if (!string.IsNullOrEmpty(runJobsInfo.UserRunName))
                            { runName = runJobsInfo.UserRunName; }

                            RDALogger.LogMessage(RDALogger.MainLog, "ReconnectToJob() " + floorJobNumber.ToString() + " for [" + runName + ']', 2);

                            try
                            {
                                // The service result is cast to JobStatus and stored on the floor
                                // job info.
                                res.Status = (JobStatus)raas.ReconnectToJob(res.JobId, runJobsInfo.RDAJobMonitor);                            
                                if (res.Status == JobStatus.Complete)
                                {
                                    allCompleted = true;

                                    string uid = runJobsInfo.UserIdOnSubmit;
                                }
                            }
                            catch (WebException webex)
                            {
                                res.Status = JobStatus.Complete;

                                allCompleted = true;

                                RDALogger.LogMessage(RDALogger.MainLog, "**Web Exception in " + MethodBase.GetCurrentMethod().Name, 2, false);
                                RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, webex.Message), 2, true);
                            }
                            catch (Exception ex)
                            {
                                res.Status = JobStatus.Complete;

                                allCompleted = true;

                                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 2, false);
                                RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 2, true);
                            }
                        }
                    }
                    // Statuses are counted for every floor processed, whether they were queried
                    // now or kept from before.
                    if (res.Status == JobStatus.Error)
                    {
                        asyncJobErrors += 1;
                        RDALogger.LogMessage(RDALogger.MainLog, "**JobStatus.Error in " + MethodBase.GetCurrentMethod().Name, 2, true);
                    }
                    if (res.Status == JobStatus.Cancelled)
                    {
                        asyncJobCancels += 1;
                        RDALogger.LogMessage(RDALogger.MainLog, "**JobStatus.Cancelled in " + MethodBase.GetCurrentMethod().Name, 2, true);
                    }
                } // for all Floor jobs of analysis   

                // Reporting happens on any error, or on cancels when the run itself was not
                // canceled as a whole. A run canceled as a whole with no errors stays silent.
                if (asyncJobErrors > 0 || (asyncJobCancels > 0 && runJobsInfo.RunStatus != ThresholdResults.AnalysisRunStatus.Canceled))
                {
                    string runName = string.IsNullOrEmpty(runJobsInfo.UserRunName) ? AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType] : runJobsInfo.UserRunName;
                    RDALogger.LogMessage(RDALogger.MainLog, "**Errors in " + MethodBase.GetCurrentMethod().Name, 1, true);
                    RDALogger.LogMessage(RDALogger.MainLog, "- RunName is " + runName, 2);
                    RDALogger.LogMessage(RDALogger.MainLog, "- RunStatus is " + runJobsInfo.RunStatus.ToString(), 2);
                    RDALogger.LogMessage(RDALogger.MainLog, "- " + asyncJobErrors.ToString() + " Jobs have Errors, " + asyncJobCancels.ToString() + " Jobs are Cancelled.", 2);

                    // Only the submitter sees these dialogs. For anyone else the run status is
                    // left unchanged.
                    if (runJobsInfo.UserIdOnSubmit != null && runJobsInfo.UserIdOnSubmit == AnalysisMgr.CurrUserId)
                    {
                        UI.TaskDialogEx viewIrseFailingDlg = new UI.TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                        viewIrseFailingDlg.TitleAutoPrefix = false;
                        // Example: 4 floor jobs with 1 error and 1 cancel give a failing count of
                        // 2 of 4, which takes the Yes/No branch.
                        viewIrseFailingDlg.MainInstruction = String.Format(LightThresholdsResources.WarnJobsFailing, (asyncJobErrors + asyncJobCancels), jobsdata.Count());
                        // When every floor failed or was canceled, there is nothing to keep: the
                        // user can only acknowledge, and the run is abandoned.
                        if ((asyncJobErrors + asyncJobCancels) >= jobsdata.Count())
                        { // complete failure
                            viewIrseFailingDlg.MainContent = String.Format(LightThresholdsResources.WarnJobsFailedMsg, runName);
                            viewIrseFailingDlg.CommonButtons = TaskDialogCommonButtons.Ok;
                            TaskDialogResult viewIrseFailingRslt = viewIrseFailingDlg.Show();
                            runJobsInfo.RunStatus = AnalysisRunStatus.Abandoned;
                        }
                        else
                        {
                            viewIrseFailingDlg.MainContent = String.Format(LightThresholdsResources.WarnJobsFailingMsg, runName);
                            viewIrseFailingDlg.CommonButtons = TaskDialogCommonButtons.No | TaskDialogCommonButtons.Yes;
                            TaskDialogResult viewIrseFailingRslt = viewIrseFailingDlg.Show();
                            // Choosing No marks every floor job as Error, including ones that
                            // succeeded, and abandons the run. Yes leaves statuses as they are, so
                            // the partial results are kept.
                            if (viewIrseFailingRslt == TaskDialogResult.No)
                            {
                                foreach (FloorJobInfo res in jobsdata)
                                {
                                    res.Status = JobStatus.Error;
                                }

                                runJobsInfo.RunStatus = AnalysisRunStatus.Abandoned;
                            }
                        }
                    }
                }
            }

            return allCompleted;
        }
        /// <summary>
        /// Update status of pending jobs and set the run status once all jobs are finished.
        /// </summary>
        public static void ReconnectRaasJobsInJobMonitor(AnalysisRunInfoLive runJobsInfo, bool update = true, bool checkJobIdsOnOpen = false)
        {
            // RDAJobMonitor must not be null, because its job count is read before anything else.
            // When update is false, the status loop is skipped and only the image paths are saved.
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);
            RDALogger.LogMessage(RDALogger.ProcLog, MethodBase.GetCurrentMethod().Name, 1);

            // Starts true and is cleared by any job that is Unknown, Queued or Active. Complete
            // has no case, so complete jobs leave it unchanged.
            bool allJobsCompleted = true;
            int numErrs = 0;
            int numCancelled = 0;
            int numJobs = runJobsInfo.RDAJobMonitor.Jobs.Count;
            if (update)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "- Updating " + numJobs.ToString() + " JobMonitor jobs", 1);
                RDALogger.LogMessage(RDALogger.ProcLog, "- Updating " + numJobs.ToString() + " JobMonitor jobs", 1);

                for (int i = 0; i < numJobs; i++)
                {
                    InsightRaaS.RaasJob raasJob = runJobsInfo.RDAJobMonitor.Jobs[i] as InsightRaaS.RaasJob;

                    // Canceled and Error are final, so those jobs are not queried again; every
                    // other state is refreshed.
                    if ((raasJob.CurrentCompletionState != JobBase.CompletionState.Canceled &&
                        raasJob.CurrentCompletionState != JobBase.CompletionState.Error) && update)
                    {
                        try
                        {
                            raasJob.UpdateStatus(true, null, AnalysisRunInfoLive.MessageTarget);

                            if (raasJob.CurrentCompletionState == JobBase.CompletionState.Unknown)
                            {
                                string uid = runJobsInfo.UserIdOnSubmit;
                            }
                        }
                        catch (Exception ex)
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "**Exception for job " + i.ToString() + " in " + MethodBase.GetCurrentMethod().Name, 2, false);
                            RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 2, true);
                            RDALogger.LogMessage(RDALogger.ProcLog, "**Exception for job " + i.ToString() + " in " + MethodBase.GetCurrentMethod().Name, 2, false);
                            RDALogger.LogMessage(RDALogger.ProcLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message), 2, false);
                            // A failed update is recorded as Unknown, which keeps the run from
                            // being finalized on this pass.
                            raasJob.CurrentCompletionState = JobBase.CompletionState.Unknown;
                        }
                    }

                    // Each job adjusts the run flags. Unknown stops saving for now. Canceled and
                    // Error still allow saving and are counted. Queued and Active only mark the
                    // run as still pending.
                    switch (raasJob.CurrentCompletionState)
                    {
                        case JobBase.CompletionState.Unknown:
                            runJobsInfo.OKToAbandon = true;
                            runJobsInfo.ShowUploadCompleteMsg = false;
                            runJobsInfo.NeedSave = false;
                            allJobsCompleted = false;
                            break;
                        case JobBase.CompletionState.Canceled:
                            runJobsInfo.OKToAbandon = true;
                            runJobsInfo.ShowUploadCompleteMsg = false;
                            runJobsInfo.NeedSave = true;
                            numCancelled++;
                            break;
                        case JobBase.CompletionState.Error:
                            runJobsInfo.OKToAbandon = true;
                            runJobsInfo.NeedSave = true;
                            numErrs++;
                            break;
                        case JobBase.CompletionState.Queued:
                        case JobBase.CompletionState.Active:
                            allJobsCompleted = false;
                            break;
                    }

                }

                // The status is set only when no job is pending and the run was not canceled as a
                // whole.
                if (allJobsCompleted && runJobsInfo.RunStatus != ThresholdResults.AnalysisRunStatus.Canceled)
                {
                    // Example with 5 jobs: 1 error gives MissingResult, 5 errors or cancels give
                    // Abandoned, and 0 gives Completed.
                    if (numErrs + numCancelled > 0)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "** numErrs: " + numErrs.ToString() + ", numCancelled: " + numCancelled.ToString(), 2, true);
                        RDALogger.LogMessage(RDALogger.ProcLog, "** numErrs: " + numErrs.ToString() + ", numCancelled: " + numCancelled.ToString(), 2, false);

                        if ((numErrs + numCancelled) == numJobs)
                        {
                            runJobsInfo.RunStatus = ThresholdResults.AnalysisRunStatus.Abandoned;
                        }
                        else
                        {
                            runJobsInfo.RunStatus = ThresholdResults.AnalysisRunStatus.MissingResult;
                        }
                    }
                    else
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "- All jobs for run complete", 2);
                        RDALogger.LogMessage(RDALogger.ProcLog, "- All jobs for run complete", 2);
                        runJobsInfo.RunStatus = ThresholdResults.AnalysisRunStatus.Completed;
                    }
                }
            }

            // Remote image paths are saved on every call, whether or not statuses were updated.
            runJobsInfo.SaveRemoteImagePaths();
        }

        #endregion

    }
}
