/*
 * Finishes an analysis run once its jobs have reported back. DoJobsComplete saves the run status
 * and calls FinalizeAnalysis to count complete, errored and canceled jobs and points, then picks
 * one of four outcomes from those counts. When some jobs completed and the run can be processed,
 * it gets a user id, price and credits (live, or from RecordedAnalysisInfo when
 * UseSavedResultsForStudy is set) and asks the user through DisplayAnalysisCompleteMessage. It
 * then acts on the answer by debiting the account and marking the run READY_TO_PRESENT. The static
 * flags raasConnectionError and autoSave carry state between calls: the first limits the
 * login-failure dialog to the first failure in a row, and the completion dialog sets the second,
 * which decides whether the follow-up dialog appears.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using InsightRaaS;
using JobMonitor;
using LAUtility;
using ThresholdResults;
using LightThresholds.UI;

namespace LightThresholds
{
    public partial class LightAnalysis
    {
        /// <summary>
        /// Returns true when the user accepted a free run, or when DebitAccount returned true for a
        /// paid run; every other path returns false. fromGenerate only affects whether the failure
        /// dialog is shown after a connection error. Runs where all jobs failed, or where
        /// FinalizeAnalysis refuses processing, may be deleted from the document before returning.
        /// </summary>
        public static bool DoJobsComplete(Autodesk.Revit.DB.Document doc, AnalysisRunInfoLive runJobsInfo, bool fromGenerate = false)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodInfo.GetCurrentMethod().Name, 1);
            RDALogger.LogMessage(RDALogger.ProcLog, MethodInfo.GetCurrentMethod().Name, 1);
            bool jobRun = false;
            // Read before FinalizeAnalysis runs; the branches below compare the returned counts
            // against this total.
            int totalJobs = runJobsInfo.RDAJobMonitor.Jobs.Count;

            // Save the current run status
            using (Transaction t = new Transaction(doc))
            {
                // The current status is written and committed in its own transaction before
                // finalization, so it is stored whichever branch follows.
                t.Start(LightThresholdsResources.SaveAnalysisStatus);
                LARDataAccess.SetRunStatus(doc, runJobsInfo.RunStatus, runJobsInfo.GetAnalysisTimeStamp());
                t.Commit();
            }

            int completeJobs, numErrors, numCanceled, runPoints;
            string error;
            // processRun and the four out values choose the branch below; error is passed on to
            // the messages shown to the user.
            bool processRun = FinalizeAnalysis(doc, runJobsInfo, out completeJobs, out numErrors, out numCanceled, out runPoints, out error);

            bool nuked = false;

            RDALogger.LogMessage(RDALogger.MainLog, "- num FloorJobsData: " + runJobsInfo.FloorJobsInfos.Count().ToString(), 2, false);
            RDALogger.LogMessage(RDALogger.MainLog, "- numComplete: " + completeJobs.ToString(), 2, false);
            RDALogger.LogMessage(RDALogger.MainLog, "- numErrors: " + numErrors.ToString(), 2, false);
            RDALogger.LogMessage(RDALogger.MainLog, "- numCanceled: " + numCanceled.ToString(), 2, false);
            RDALogger.LogMessage(RDALogger.MainLog, "- totalPoints: " + runPoints.ToString(), 2, false);

            // A null or empty error is logged as "none".
            string errorResponse = String.IsNullOrEmpty(error) ? "none" : error;
            RDALogger.LogMessage(RDALogger.MainLog, "- errorResponse: " + errorResponse, 2, false);

            /************ All Errors *************/
            if (totalJobs > 0 && (numErrors + numCanceled) == totalJobs)
            {
                // nuked turns true only when processRun is false. For example, if 3 of 3 jobs
                // errored but processRun is true, nuked stays false, so the run is logged but not
                // removed.
                nuked = processRun ? nuked : true;
                RDALogger.LogMessage(RDALogger.MainLog, "**All jobs in error or cancelled from FinalizeAnalysis() in " + MethodInfo.GetCurrentMethod().Name, 1, true);
                RDALogger.LogMessage(RDALogger.ProcLog, "**All jobs in error or cancelled from FinalizeAnalysis() in " + MethodInfo.GetCurrentMethod().Name, 1);
            }

            /************************ Some Errors ************************/
            else if ((totalJobs > 0 && completeJobs > 0) && processRun)
            {
                // Get the userId
                string userId = string.Empty;
                // In saved-results mode the user id comes from the recorded info and no service
                // call is made.
                if (UseSavedResultsForStudy)
                {
                    userId = RecordedAnalysisInfo.UserId;
                    RDALogger.LogMessage(RDALogger.ProcLog, "raas.GetUserId(): " + userId, 1);
                }
                else
                {
                    try
                    {
                        // A successful call clears raasConnectionError, so the next failure will
                        // show the login dialog again.
                        userId = raas.GetUserId();
                        raasConnectionError = false;
                        RDALogger.LogMessage(RDALogger.ProcLog, "raas.GetUserId(): " + userId, 1);
                    }
                    catch (Exception exc)
                    {
                        // Only the first failure in a row shows the dialog; later ones are only
                        // logged until a call succeeds.
                        if (raasConnectionError == false)
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "**Exception for GetUserId() in " + MethodInfo.GetCurrentMethod().Name, 1);
                            RDALogger.LogMessage(RDALogger.MainLog, String.Format(LightThresholdsResources.ExceptionLogMessage, exc.Message), 1, true);

                            TaskDialogEx dlg = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                            dlg.TitleAutoPrefix = false;
                            dlg.MainInstruction = LightThresholdsResources.UnableToReachLogIn;

                            dlg.Show();
                            // Set after the dialog so that the check below skips the whole pricing
                            // and dialog block and falls through to the failure message.
                            raasConnectionError = true;
                            RDALogger.LogMessage(RDALogger.ProcLog, "**Exception for GetUserId() in " + MethodInfo.GetCurrentMethod().Name, 1);
                            RDALogger.LogMessage(RDALogger.ProcLog, exc.Message, 3, true);
                        }
                        else
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "**Exception (RaasConnectionError for GetUserId()) in " + MethodInfo.GetCurrentMethod().Name, 1, true);
                            RDALogger.LogMessage(RDALogger.ProcLog, "**Exception (RaasConnectionError for GetUserId()) in " + MethodInfo.GetCurrentMethod().Name, 1);
                        }
                    }
                }

                // process the run if there is no connection error
                if (raasConnectionError == false)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "CurrUserId is " + analysisManager.CurrUserId, 0);

                    int accountAvailableCredits;
                    int accountTotalAvailableCredits;
                    int analysisCost;
                    string accountId;

                    // The recorded values replace the metering call, so a saved study replays the
                    // same price and credits.
                    if (UseSavedResultsForStudy)
                    {
                        analysisCost = RecordedAnalysisInfo.AnalysisCost;
                        accountAvailableCredits = RecordedAnalysisInfo.AvailableCredits;
                        accountTotalAvailableCredits = RecordedAnalysisInfo.TotalAvailableCredits;
                        accountId = RecordedAnalysisInfo.AccountId;
                    }
                    else
                    {
                        // Prices the run from JobQuality and runPoints and fills all four out
                        // values.
                        CCManager.MeteringClient.GetJobPriceAndAvailableCredits(userId, runJobsInfo.JobQuality, runPoints, out accountAvailableCredits, out accountTotalAvailableCredits, out analysisCost, out accountId);
                    }

                    // special credit codes (below -1) override the total
                    if (accountAvailableCredits < 0 && accountAvailableCredits != -1)
                    {
                        // For example, a returned available value of -3 replaces the total with
                        // -3, which the completion dialog shows as unlimited credits. A value of
                        // -1 leaves the total as returned.
                        accountTotalAvailableCredits = accountAvailableCredits;
                    }

                    // record the values for later replay
                    if (!UseSavedResultsForStudy && !BrowserUtility.IsJournalReplaying())
                    {
                        // Written only in a live run that is not replaying a journal. AccountId is
                        // not stored here.
                        RecordedAnalysisInfo.AnalysisCost = analysisCost;
                        RecordedAnalysisInfo.AvailableCredits = accountAvailableCredits;
                        RecordedAnalysisInfo.TotalAvailableCredits = accountTotalAvailableCredits;
                    }

                    // The total (possibly replaced by a special code above) is passed as the
                    // available figure, and the start time is formatted as short date plus short
                    // time.
                    AnalysisCompleteResponse msgSaveRun = DisplayAnalysisCompleteMessage(doc, AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType], doc.Title, error, numErrors, completeJobs, totalJobs, runJobsInfo.AnalysisStartTime.ToShortDateString() + " " + runJobsInfo.AnalysisStartTime.ToShortTimeString(), analysisCost, accountTotalAvailableCredits);
                    RDALogger.LogMessage(RDALogger.MainLog, "AnalysisCompleteResponse is [" + msgSaveRun.ToString() + "]", 1);
                    RDALogger.LogMessage(RDALogger.ProcLog, "AnalysisCompleteResponse is [" + msgSaveRun.ToString() + "]", 1);

                    switch (msgSaveRun)
                    {
                        case AnalysisCompleteResponse.freeAnalsis:
                            // A free run still calls DebitAccount with zero points and the queued
                            // job ids. jobRun is set true without checking that call's result.
                            string[] queuedJobGuids = getJobIds(runJobsInfo);
                            CCManager.MeteringClient.DebitAccount(userId, runJobsInfo.JobQuality, 0, queuedJobGuids, out accountAvailableCredits, out analysisCost);
                    
                            jobRun = true;
                            // set status to ready and save
                            using (Transaction t = new Transaction(doc))
                            {
                                t.Start(LightThresholdsResources.SaveAnalysisStatus);
                                try
                                {
                                    // The status change and its commit happen before any dialog,
                                    // so the run is stored as ready even if the user only closes
                                    // the dialog.
                                    runJobsInfo.RunStatus = AnalysisRunStatus.READY_TO_PRESENT;
                                    LARDataAccess.SetRunStatus(doc, runJobsInfo.RunStatus, runJobsInfo.GetAnalysisTimeStamp());
                                    t.Commit();

                                    // autoSave is false when the user picked the
                                    // accept-without-saving link, or in non-UI mode. Only then are
                                    // the dialog shown and NeedSave/OKToAbandon set; with autoSave
                                    // true both flags keep their earlier values.
                                    if (autoSave == false)
                                    {

                                        TaskDialogEx dlg = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                        dlg.TitleAutoPrefix = false;
                                        dlg.MainInstruction = LightThresholdsResources.CompleteAndFreeDialog;
                                        dlg.MainContent = "";
                                        dlg.CommonButtons = TaskDialogCommonButtons.Ok;

                                        TaskDialogResult dlgres = dlg.Show();
                                        runJobsInfo.NeedSave = true;
                                        runJobsInfo.OKToAbandon = true;


                                    }
                                }
                                catch (Exception exp)
                                {
                                    // If SetRunStatus or the dialog throws before Commit, the
                                    // transaction is left uncommitted and disposed by the using
                                    // block, and the error is logged and the process log saved.
                                    RDALogger.LogMessage(RDALogger.MainLog, "**Exception for SaveAndSetReady() in " + MethodInfo.GetCurrentMethod().Name, 1);
                                    RDALogger.LogMessage(RDALogger.MainLog, String.Format(LightThresholdsResources.ExceptionLogMessage, exp.Message), 1, true);
                                    RDALogger.LogMessage(RDALogger.ProcLog, "**Exception for SaveAndSetReady() in " + MethodInfo.GetCurrentMethod().Name, 1);
                                    RDALogger.LogMessage(RDALogger.ProcLog, String.Format(LightThresholdsResources.ExceptionLogMessage, exp.Message), 1);
                                    RDALogger.SaveLogFile(RDALogger.ProcLog, MainProcessType.Analysis);
                                }
                            }
                            break;

                        case AnalysisCompleteResponse.declineAnalysis:
                            // Declining clears NeedSave. OKToAbandon becomes true only when the
                            // static useOkToAbandon flag is set.
                            runJobsInfo.NeedSave = false;
                            runJobsInfo.OKToAbandon = false;
                            if (useOkToAbandon == true)
                                runJobsInfo.OKToAbandon = true;
                            break;

                        case AnalysisCompleteResponse.payForAnalysis:
                            // charge account
                            try
                            {
                                // jobRun takes the debit result directly. NeedSave is set true
                                // first and reset to false below if payment fails.
                                jobRun = CCManager.MeteringClient.DebitAccount(userId, runJobsInfo.JobQuality, runPoints, getJobIds(runJobsInfo), out accountAvailableCredits, out analysisCost);
                                runJobsInfo.NeedSave = true;
                                using (Transaction t = new Transaction(doc))
                                {
                                    t.Start(LightThresholdsResources.SaveAnalysisStatus);

                                    // save it
                                    try
                                    {
                                        // Commit happens only on a successful debit. On the
                                        // payment-problem path the transaction is started but
                                        // never committed.
                                        if (jobRun == true)
                                        {
                                            // set status to ready and save
                                            runJobsInfo.OKToAbandon = true;
                                            runJobsInfo.RunStatus = AnalysisRunStatus.READY_TO_PRESENT;
                                            LARDataAccess.SetRunStatus(doc, runJobsInfo.RunStatus, runJobsInfo.GetAnalysisTimeStamp());
                                            t.Commit();

                                            bool askSave = false;

                                            // askSave mirrors !autoSave: the paid-confirmation
                                            // dialog appears only when the user did not choose
                                            // accept-and-save.
                                            if (autoSave == false)
                                            {
                                                askSave = true;
                                            }

                                            if (askSave == true)
                                            {
                                                TaskDialogEx dlg = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                                dlg.TitleAutoPrefix = false;
                                                dlg.MainInstruction = LightThresholdsResources.CompleteAndPaidDialog;
                                                dlg.MainContent = LightThresholdsResources.CompleteAndPaidMsg;
                                                dlg.CommonButtons = TaskDialogCommonButtons.Ok;

                                                TaskDialogResult dlgres = dlg.Show();
                                                runJobsInfo.NeedSave = true;
                                            }
                                        }
                                        // payment problem
                                        else if (jobRun == false)
                                        {
                                            // A false debit result shows the unable-to-pay dialog
                                            // and leaves the stored status unchanged.
                                            TaskDialogEx dlg = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                            dlg.TitleAutoPrefix = false;
                                            dlg.MainInstruction = LightThresholdsResources.UnableToPay;
                                            dlg.MainContent = LightThresholdsResources.UnableToPayMsg;
                                            dlg.CommonButtons = TaskDialogCommonButtons.Ok;

                                            TaskDialogResult dlgres = dlg.Show();
                                            runJobsInfo.NeedSave = false;
                                        }
                                    }
                                    catch (Exception exp)
                                    {
                                        // The log text tells whether the exception happened after
                                        // a paid or an unpaid debit.
                                        string runResult = jobRun ? "paid" : "unpaid";
                                        RDALogger.LogMessage(RDALogger.MainLog, "**Exception for SaveAndSetReady() for " + runResult + "run in " + MethodInfo.GetCurrentMethod().Name, 1);
                                        RDALogger.LogMessage(RDALogger.MainLog, String.Format(LightThresholdsResources.ExceptionLogMessage, exp.Message), 1, true);
                                        RDALogger.LogMessage(RDALogger.ProcLog, "**Exception for SaveAndSetReady() for " + runResult + "run in " + MethodInfo.GetCurrentMethod().Name, 1);
                                        RDALogger.LogMessage(RDALogger.ProcLog, String.Format(LightThresholdsResources.ExceptionLogMessage, exp.Message), 1);
                                        RDALogger.SaveLogFile(RDALogger.ProcLog, MainProcessType.Analysis);
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                // A DebitAccount exception shows the same unable-to-pay dialog as
                                // a false result, and jobRun stays false.
                                RDALogger.LogMessage(RDALogger.MainLog, "**Exception for DebitAccount() in " + MethodInfo.GetCurrentMethod().Name, 1);
                                RDALogger.LogMessage(RDALogger.MainLog, String.Format(LightThresholdsResources.ExceptionLogMessage, exc.Message), 1, true);

                                TaskDialogEx dlg = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                dlg.TitleAutoPrefix = false;
                                dlg.MainInstruction = LightThresholdsResources.UnableToPay;
                                dlg.MainContent = LightThresholdsResources.UnableToPayMsg;
                                dlg.CommonButtons = TaskDialogCommonButtons.Ok;

                                TaskDialogResult dlgres = dlg.Show();
                                runJobsInfo.NeedSave = false;

                                RDALogger.LogMessage(RDALogger.ProcLog, "**Exception for DebitAccount() in " + MethodInfo.GetCurrentMethod().Name, 1);
                                RDALogger.LogMessage(RDALogger.ProcLog, String.Format(LightThresholdsResources.ExceptionLogMessage, exc.Message), 1);
                                RDALogger.SaveLogFile(RDALogger.ProcLog, MainProcessType.Analysis);
                            }
                            break;

                        case AnalysisCompleteResponse.unpaidAnalysis:
                            // An unpaid answer debits nothing and leaves the run status as saved
                            // at the top.
                            runJobsInfo.NeedSave = false;
                            break;
                    }
                }
                // show the failure unless the run was generated in memory
                else if (fromGenerate == false || (fromGenerate == true && runJobsInfo.InMemory == false))
                {
                    // The condition reduces to "not from generate, or not in memory", so only
                    // in-memory generated runs skip this dialog.
                    DisplayAnalysisFailedMessage(doc.Title, error, numErrors, totalJobs);
                }
            }
            else if (totalJobs > 0 && processRun == false)
            {
                // Jobs exist, not all of them failed, but FinalizeAnalysis refused processing, so
                // the run is marked for removal.
                RDALogger.LogMessage(RDALogger.MainLog, "**Nuking run for numJobs > 0 && !processRun in " + MethodInfo.GetCurrentMethod().Name, 1, true);
                nuked = true;
            }
            else if (totalJobs > 0)
            {
                // Remaining case with jobs: processRun is true but no job completed and not all
                // failed, for example 4 jobs with 1 error, 0 canceled and 0 complete. With zero
                // jobs, no branch runs and nothing is shown or removed.
                DisplayAnalysisFailedMessage(doc.Title, error, numErrors, totalJobs);
            }

            if (nuked == true)
            {
                // Runs already READY_TO_PRESENT or UNFINISHED are kept even when nuked is true.
                if (runJobsInfo.RunStatus != AnalysisRunStatus.READY_TO_PRESENT &&
                    runJobsInfo.RunStatus != AnalysisRunStatus.UNFINISHED)
                {
                    // The user-given run name is preferred; the analysis type display name is used
                    // when it is empty.
                    string runName = string.IsNullOrEmpty(runJobsInfo.UserRunName) ? AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType] : runJobsInfo.UserRunName;
                    RDALogger.LogMessage(RDALogger.MainLog, @"**Nuking Unpaid [CompleteFailed run] [" + runName + "] in " + MethodInfo.GetCurrentMethod().Name, 1, true);
                    TaskDialogEx dlg = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                    dlg.TitleAutoPrefix = false;
                    dlg.MainInstruction = string.Format(LightThresholdsResources.WarnAllJobsFailed, runName);
                    dlg.MainContent = LightThresholdsResources.WarnDeleteRuns;
                    dlg.Show();

                    runJobsInfo.OKToAbandon = true;
                    // Set to FAILED before removal so the in-memory object reflects the outcome.
                    runJobsInfo.RunStatus = AnalysisRunStatus.FAILED;

                    // Removal uses the static _revitDocument through ModelUtil rather than a
                    // using-block Transaction. On failure the catch passes true to EndModify.
                    Transaction t = ModelUtil.StartModify(_revitDocument, LightThresholdsResources.RemoveCanceledRun);
                    try
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "RemoveAnalysisRun() in " + MethodInfo.GetCurrentMethod().Name, 2);
                        LARDataAccess.RemoveAnalysisRun(_revitDocument, runJobsInfo.GetAnalysisTimeStamp());
                        ModelUtil.EndModify(_revitDocument, t);
                    }
                    catch
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "**Exception for RemoveAnalysisRun() in " + MethodInfo.GetCurrentMethod().Name, 2, true);
                        ModelUtil.EndModify(_revitDocument, t, true);
                    }
                    // The run is dropped from analysisManager even when the document removal
                    // threw.
                    analysisManager.RemoveAnalysisRunInfo(runJobsInfo);
                }
            }

            // The process log is saved at the end of every path through the method.
            RDALogger.SaveLogFile(RDALogger.ProcLog, MainProcessType.Analysis);
            return jobRun;
        }

        /// <summary>
        /// Marks the run ready and writes the status through LARDataAccess.SetRunStatus, which the
        /// code above calls only inside a started transaction.
        /// </summary>
        private static void StoreAndSetReady(Document doc, AnalysisRunInfoLive runJobsInfo)
        {
            runJobsInfo.RunStatus = AnalysisRunStatus.READY_TO_PRESENT;

            LARDataAccess.SetRunStatus(doc, runJobsInfo.RunStatus, runJobsInfo.GetAnalysisTimeStamp());
        }


        /// <summary>
        /// Builds the failure text from the document title and error. When numJobs is above 200,
        /// the too-many-jobs warning is appended.
        /// </summary>
        private static void DisplayAnalysisFailedMessage(string docTitle, string error, int errors, int numJobs)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "**" + MethodInfo.GetCurrentMethod().Name, 1, true);

            StringBuilder message = new StringBuilder();

            message.AppendLine(string.Format(LightThresholdsResources.UnableToConnectRenderMessage, docTitle));
            message.AppendLine();
            message.AppendLine(error);
            if (numJobs > 200)
            {
                message.AppendLine();
                message.AppendLine(LightThresholdsResources.WarnTooManyJobs);
            }

            TaskDialogEx dlg = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
            dlg.MainInstruction = message.ToString();
            // += appends the reconnect tip to whatever MainContent already holds.
            dlg.MainContent += LightThresholdsResources.UnableToReconnectTip3;
            dlg.TitleAutoPrefix = false;
            dlg.CommonButtons = TaskDialogCommonButtons.Ok;
            dlg.Show();
        }

        /// <summary>
        /// Shows the completion summary with credit details and maps the chosen command link to a
        /// response. It also sets the static autoSave flag, which DoJobsComplete reads when it acts
        /// on the response.
        /// </summary>
        private static AnalysisCompleteResponse DisplayAnalysisCompleteMessage(Document doc, string analysisType, string docTitle, string error, int errors, int completeJobs, int numJobs, string timeSubmitted, int cost, int available)
        {
            RDALogger.LogMessage(RDALogger.ProcLog, MethodInfo.GetCurrentMethod().Name, 0);
            RDALogger.LogMessage(RDALogger.MainLog, MethodInfo.GetCurrentMethod().Name, 0);
            RDALogger.LogMessage(RDALogger.MainLog, "- Analysis Type: " + analysisType, 1);
            RDALogger.LogMessage(RDALogger.MainLog, "- NumJobs: " + numJobs.ToString() + ", CompleteJobs: " + completeJobs.ToString(), 1);
            RDALogger.LogMessage(RDALogger.MainLog, "- Cost: " + cost.ToString() + ", Available: " + available.ToString(), 1);

            string errorString = String.IsNullOrEmpty(error) ? "none" : error;
            RDALogger.LogMessage(RDALogger.MainLog, "- Error: " + errorString, 1);

            // freeAnalsis is the default answer if the dialog result matches none of the cases
            // below.
            AnalysisCompleteResponse ret = AnalysisCompleteResponse.freeAnalsis;
            bool allowed = false;

            // Payment is allowed when the cost is strictly below the available credits, or
            // available is a negative code other than -1. For example, cost 10 with 10 available
            // is not allowed, while cost 10 with -2 is allowed.
            if (cost < available || (available < 0 && available != -1))
            {
                allowed = true;
                RDALogger.LogMessage(RDALogger.MainLog, "User has enough credits in " + MethodInfo.GetCurrentMethod().Name, 1);
            }

            StringBuilder message = new StringBuilder();

            message.AppendLine(String.Format(LightThresholdsResources.AnalysisCompleteMessage, analysisType, docTitle, timeSubmitted));
            message.AppendLine();

            message.AppendLine(string.Format(LightThresholdsResources.AnalysisGridsSuccessful, completeJobs, numJobs));

            message.AppendLine();

            if (errors > 0)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "** " + errors.ToString() + " of " + numJobs.ToString() + " jobs in Error in " + MethodInfo.GetCurrentMethod().Name, 1, true);

                // The partial-failure lines appear only when some jobs succeeded. When errors
                // equals numJobs they are skipped, though the 200-job warning can still be added.
                if (errors < numJobs)
                {
                    message.AppendLine(LightThresholdsResources.OnlySuccessfulJobs);
                    message.AppendLine(string.Format("  {0}/{1} grid errors: {2}", errors, numJobs, error));
                    message.AppendLine();
                }

                if (numJobs > 200)
                {
                    message.AppendLine();
                    message.AppendLine(LightThresholdsResources.WarnTooManyJobs);
                }
            }

            TaskDialogEx dlg = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
            dlg.TitleAutoPrefix = false;
            // Cancellation is turned off so the user must pick one of the command links.
            dlg.AllowCancellation = false;

            message.AppendLine(String.Format(LightThresholdsResources.RequiredCredits, cost));

            // Zero or more is shown as a number, -2 as education credits and -3 as unlimited. Any
            // other negative value, including -1, is shown as no service.
            if (available >= 0)
            {
                RDALogger.LogMessage(RDALogger.MainLog, available.ToString() + " credits available in " + MethodInfo.GetCurrentMethod().Name, 2);
                message.AppendLine(String.Format(LightThresholdsResources.AvailableCredits, available));
            }
            else if (available == -2)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "Education credits (" + available.ToString() + ") available in " + MethodInfo.GetCurrentMethod().Name, 2);
                message.AppendLine(String.Format(LightThresholdsResources.AvailableCredits, LightThresholdsResources.CreditsEducation));
            }
            else if (available == -3)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "Unlimited credits (" + available.ToString() + ") available in " + MethodInfo.GetCurrentMethod().Name, 2);
                message.AppendLine(String.Format(LightThresholdsResources.AvailableCredits, LightThresholdsResources.CreditsUnlimited));
            }
            else
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**User has no service (" + available.ToString() + ") in " + MethodInfo.GetCurrentMethod().Name, 2, true);
                message.AppendLine(String.Format(LightThresholdsResources.AvailableCredits, LightThresholdsResources.CreditsNoService));
            }

            // A free run gets three links without explanations. A payable run gets the same three
            // links with explanations. Otherwise only the close and decline links are offered, so
            // CommandLink1 cannot be chosen there in UI mode.
            if (cost == 0)
            {
                dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, LightThresholdsResources.CompleteAcceptAndSaveButton);
                dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, LightThresholdsResources.CompleteAcceptButton);
                dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, LightThresholdsResources.CompleteDeclineButton);
            }
            else if (allowed == true)
            {
                dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, LightThresholdsResources.CompleteAcceptAndSaveButton, LightThresholdsResources.CompleteAcceptAndSaveMsg);
                dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, LightThresholdsResources.CompleteAcceptButton, LightThresholdsResources.CompleteChargeMeMsg);
                dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, LightThresholdsResources.CompleteDeclineButton, LightThresholdsResources.CompleteDeclineMsg);
            }
            else
            {
                message.AppendLine(LightThresholdsResources.TooFewCredits);
                dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, LightThresholdsResources.CompleteCloseButton, LightThresholdsResources.CompletePayLaterMsg);  // Close
                dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, LightThresholdsResources.CompleteDeclineButton, LightThresholdsResources.CompleteDeclineMsg); // Cancel
            }

            RDALogger.LogMessage(RDALogger.MainLog, "User message:", 1);
            RDALogger.LogMessage(RDALogger.MainLog, String.Format(LightThresholdsResources.LogMultiline, message.ToString()), 0);
            RDALogger.LogMessage(RDALogger.ProcLog, "User message:", 1);
            RDALogger.LogMessage(RDALogger.ProcLog, String.Format(LightThresholdsResources.LogMultiline, message.ToString()), 0);

            dlg.MainInstruction = message.ToString();
            TaskDialogResult res = dlg.Show();
            // Outside UI mode the shown result is replaced by CommandLink2. For example, cost 5
            // with 20 available yields payForAnalysis with autoSave false.
            if (IsUIMode == false)
            {
                res = TaskDialogResult.CommandLink2; // accept without saving when not in UI mode
            }

            switch (res)
            {
                // CommandLink1 and CommandLink2 map to the same responses; they differ only in the
                // autoSave value they leave behind.
                case TaskDialogResult.CommandLink1:
                    autoSave = true;
                    if (cost == 0)
                    {
                        ret = AnalysisCompleteResponse.freeAnalsis;
                    }
                    else if (allowed == true)
                    {
                        ret = AnalysisCompleteResponse.payForAnalysis;
                    }
                    else
                    {
                        ret = AnalysisCompleteResponse.unpaidAnalysis;
                    }
                    break;

                case TaskDialogResult.CommandLink2:
                    autoSave = false;
                    if (cost == 0)
                    {
                        ret = AnalysisCompleteResponse.freeAnalsis;
                    }
                    else if (allowed == true)
                    {
                        ret = AnalysisCompleteResponse.payForAnalysis;
                    }
                    else
                    {
                        ret = AnalysisCompleteResponse.unpaidAnalysis;
                    }
                    break;

                // Declining always clears autoSave, whatever the cost.
                case TaskDialogResult.CommandLink3:
                    ret = AnalysisCompleteResponse.declineAnalysis;
                    autoSave = false;
                    break;
            }
            // A result outside the three links returns the default freeAnalsis and leaves autoSave
            // unchanged.
            return ret;
        }
    }
}
