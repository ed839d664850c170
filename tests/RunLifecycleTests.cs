using System;
using System.Diagnostics;
using System.Linq;
using DialogResult = System.Windows.Forms.DialogResult;
using Form = System.Windows.Forms.Form;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using CCManager;
using JobMonitor;
using LightThresholds;
using ThresholdResults;
using Xunit;
using Xunit.Abstractions;

namespace LightingAnalysis.Tests
{
    /// <summary>
    /// Jobs 4-8: a submitted run is monitored, charged, generated, reconnected, removed when failed, cancelled.
    /// </summary>
    public class RunLifecycleTests
    {
        readonly ITestOutputHelper output;

        public RunLifecycleTests(ITestOutputHelper output)
        {
            this.output = output;
            // xUnit builds a new instance for each test, so this reset runs before every test.
            LightAnalysis.raas = null; // a new session: the rendering client is made for this session's application
        }

        // Job 4: the command subscribes to Idling; Revit's idle loop alone takes the run to its charge.
        [Fact]
        public void IdlingMonitorsTheSubmittedRunUntilItIsPaidAndReady()
        {
            using var host = new TestHost();
            // Credits belong to the user across tests. Starting from zero and giving 10 makes the
            // charge show as a drop below 10.
            TestHost.SpendAllCredits();
            GiveCredits(10);
            AnalysisRunInfoLive run = Submit(host);
            string ts = run.GetAnalysisTimeStamp();
            Assert.True(host.UIApp.HasIdlingHandlers);

            var watch = Stopwatch.StartNew();
            // Idling is raised until the add-in unsubscribes, bounded at 90 s so a stuck run fails
            // instead of hanging.
            while (host.UIApp.HasIdlingHandlers && watch.Elapsed.TotalSeconds < 90)
            {
                host.UIApp.RaiseIdling();
                System.Threading.Thread.Sleep(250);
            }
            output.WriteLine("idle monitoring took " + watch.Elapsed.TotalSeconds + " s");

            Assert.False(host.UIApp.HasIdlingHandlers);      // released once nothing is pending
            Assert.True(run.AllJobsUploaded);
            Assert.Equal(run.RDAJobMonitor.Jobs.Select(j => j.Id),
                LARDataAccess.GetFloorJobsInfos(host.Doc, ts, run.Version).Select(f => f.JobId));
            Assert.Equal(AnalysisRunStatus.READY_TO_PRESENT, LARDataAccess.GetRunStatus(host.Doc, ts));
            Assert.InRange(TestHost.Credits(), 0, 9);            // charged
            // Leftover credits are spent so the next test starts at zero.
            TestHost.SpendAllCredits();
        }

        // Job 4 with two models open: the autosave the user accepts for one model marks only that model's runs saved.
        [Fact]
        public void AutosaveOfOneModelLeavesTheRunsOfAnotherModelUnsaved()
        {
            using var host = new TestHost();
            TestHost.SpendAllCredits();
            AnalysisRunInfoLive first = Submit(host);
            string otherPath = System.IO.Path.Combine(host.Folder, "Other.rvt");
            // A copy of the model opened as a second document. Runs are kept per document hash, so
            // the two models' runs stay apart.
            System.IO.File.Copy(host.ModelPath, otherPath);
            Document other = host.UIApp.OpenAndActivateDocument(otherPath).Document;
            Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, host.PressButton(f => DialogResult.OK));
            AnalysisRunInfoLive second = LightAnalysis.AnalysisMgr.GetAllAnalysisRunInfosForDoc(other.GetHashCode()).First();

            // Answers are used in the order the dialogs appear, so these three follow the first
            // model's dialogs, then the other model's.
            TaskDialog.QueueAnswer(TaskDialogResult.Close);   // the first model's runs are in the cloud: no autosave
            TaskDialog.QueueAnswer(TaskDialogResult.Ok);      // ... save it yourself
            TaskDialog.QueueAnswer(TaskDialogResult.Ok);      // the other model's: autosave
            LightAnalysis.OnIdleCheckForResults(host.UIApp, forceUpdate: false, noDelay: true);

            Assert.True(first.NeedSave);
            Assert.False(second.NeedSave);
            // Closed without saving so the copy stays unchanged.
            other.Close(false);
        }

        // Job 4, the charge: without credits the run waits ("pay later") and is charged once credits come;
        // a declined run is not charged and not made ready.
        [Fact]
        public void UnpaidRunWaitsForCreditsAndDeclinedRunIsNotCharged()
        {
            using (var host = new TestHost())
            {
                TestHost.SpendAllCredits();
                AnalysisRunInfoLive run = Submit(host);
                string ts = run.GetAnalysisTimeStamp();
                PollUntilJobsFinished(host, run);

                Assert.NotEqual(AnalysisRunStatus.READY_TO_PRESENT, LARDataAccess.GetRunStatus(host.Doc, ts));
                Assert.Contains(ts, LARDataAccess.GetListOfStoredAnalysisRunTimeStamps(host.Doc));
                // A run left unpaid stays pending, so later idle checks still look at it.
                Assert.Contains(run, LightAnalysis.AnalysisMgr.GetAnalysisRunInfos(host.Doc.GetHashCode(), pending: true));

                // Credits given after the jobs finished. The next forced check charges the run and
                // makes it ready.
                GiveCredits(10);
                LightAnalysis.OnIdleCheckForResults(host.UIApp, forceUpdate: true, noDelay: true);
                Assert.Equal(AnalysisRunStatus.READY_TO_PRESENT, LARDataAccess.GetRunStatus(host.Doc, ts));
                Assert.InRange(TestHost.Credits(), 0, 9);
                TestHost.SpendAllCredits();
            }
            using (var host = new TestHost())
            {
                GiveCredits(10);
                AnalysisRunInfoLive run = Submit(host);
                // Queued before polling because the charge dialog comes up while the jobs are
                // polled.
                TaskDialog.QueueAnswer(TaskDialogResult.CommandLink3); // Decline
                PollUntilJobsFinished(host, run);

                Assert.NotEqual(AnalysisRunStatus.READY_TO_PRESENT, LARDataAccess.GetRunStatus(host.Doc, run.GetAnalysisTimeStamp()));
                // Declining leaves all 10 credits.
                Assert.Equal(10, TestHost.Credits());
                TestHost.SpendAllCredits();
            }
        }

        // Job 5: the results of a paid run are generated into the model.
        [Fact]
        public void ResultsOfAPaidRunAreGeneratedIntoTheModel()
        {
            using var host = new TestHost();
            TestHost.SpendAllCredits();
            GiveCredits(10);
            // The first button press creates the analysis view. It is then changed to no phase
            // filter before submitting.
            host.PressButton(f => DialogResult.Cancel);   // the analysis view, given no phase filter by the user
            View3D analysisView = Elements<View3D>(host.Doc).Single(v => v.Name == ThresholdResultsResources.LARViewName);
            using (var t = new Transaction(host.Doc, "Phase Filter: None"))
            {
                t.Start();
                // An invalid element id stands for no phase filter.
                analysisView.get_Parameter(BuiltInParameter.VIEW_PHASE_FILTER).Set(ElementId.InvalidElementId);
                t.Commit();
            }
            AnalysisRunInfoLive run = Submit(host);
            string ts = run.GetAnalysisTimeStamp();
            PollUntilJobsFinished(host, run);
            TestHost.SpendAllCredits();

            Assert.Equal(LightAnalysisCalculationStatus.Success, RunForCaller(host)); // the most recent run: generate it

            Document doc = host.Doc;
            // Every room gets a within-both share between 1 and 100 %.
            Assert.All(Elements<Room>(doc), r => Assert.InRange(r.LookupParameter(ResourcesNL.BothPercentWithin).AsDouble(), 1, 100));
            Assert.All(Elements<Level>(doc), l => Assert.True(l.LookupParameter(ResourcesNL.FloorAreaIncluded).AsDouble() > 0));
            string table = Elements<ViewSchedule>(doc).Single(v => v.Name.Contains("Rooms")).GetTableText();
            Assert.Matches(@"Area within thresholds .*Both times: \d+%", table);   // whole-building results
            ViewPlan[] plans = ResultPlans(doc);
            // One result plan per level.
            Assert.Equal(Elements<Level>(doc).Length, plans.Length);
            foreach (ViewPlan plan in plans)
            {
                var sfm = Autodesk.Revit.DB.Analysis.SpatialFieldManager.GetSpatialFieldManager(plan);
                Assert.NotNull(sfm);
                Assert.Contains(sfm.GetPrimitiveIndices(), i => sfm.GetPrimitiveValues(i).Any(v => v.Values[0] > 0));
            }
            Assert.False(LARDataAccess.GetResultsInvalid(doc, ts));
            Assert.Equal(ts, LARDataAccess.GetRunResultsInMemory(doc));
        }

        // Job 5's gate: a run not paid for gets no results, however often they are asked for.
        [Fact]
        public void AnUnpaidRunGetsNoResults()
        {
            using var host = new TestHost();
            TestHost.SpendAllCredits();
            AnalysisRunInfoLive run = Submit(host);
            string ts = run.GetAnalysisTimeStamp();
            PollUntilJobsFinished(host, run);

            // Asked twice, so a repeated request cannot produce results the first one refused.
            for (int request = 1; request <= 2; request++)
            {
                Assert.Equal(LightAnalysisCalculationStatus.Success, RunForCaller(host));
                Assert.True(ts != LARDataAccess.GetRunResultsInMemory(host.Doc), "results generated for an unpaid run, request " + request);
                Assert.Empty(ResultPlans(host.Doc));
            }
        }

        // Job 6: a run submitted in one session is reconnected when the command starts in the next one.
        [Fact]
        public void PendingRunIsReconnectedWhenTheCommandStartsAfterReopening()
        {
            using var first = new TestHost();
            AnalysisRunInfoLive submitted = Submit(first);
            LightAnalysis.OnIdleCheckForResults(first.UIApp, forceUpdate: true, noDelay: true); // job ids stored
            string[] jobIds = submitted.RDAJobMonitor.Jobs.Select(j => j.Id).ToArray();
            string ts = submitted.GetAnalysisTimeStamp();
            first.Doc.Save();

            // The service results path points at the first session's folder, so the reopened
            // model's jobs are known to the service.
            using var next = new TestHost(first.ModelPath);      // Revit started again on the saved model
            System.Environment.SetEnvironmentVariable("LIGHTING_RAAS_RESULTS", System.IO.Path.Combine(first.Folder, "raas"));
            LightAnalysis.raas = null;
            // Nothing is monitored until the command starts.
            Assert.False(next.UIApp.HasIdlingHandlers);
            Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, next.PressButton(f => DialogResult.Cancel));

            AnalysisRunInfoLive run = LightAnalysis.AnalysisMgr.GetAllAnalysisRunInfosForDoc(next.Doc.GetHashCode()).Single();
            Assert.Equal(ts, run.GetAnalysisTimeStamp());
            Assert.True(run.ReconnectedRun);
            Assert.Equal(jobIds, run.RDAJobMonitor.Jobs.Select(j => j.Id));
            Assert.True(next.UIApp.HasIdlingHandlers);

            TestHost.SpendAllCredits();
            GiveCredits(10);
            PollUntilJobsFinished(next, run);                    // and monitored to the end
            Assert.Equal(AnalysisRunStatus.READY_TO_PRESENT, LARDataAccess.GetRunStatus(next.Doc, ts));
            TestHost.SpendAllCredits();
        }

        // Job 7: a run whose jobs failed is removed when the user picks it and answers Yes.
        [Fact]
        public void FailedRunIsRemovedWhenChosenInTheList()
        {
            using var first = new TestHost();
            AnalysisRunInfoLive submitted = Submit(first);
            LightAnalysis.OnIdleCheckForResults(first.UIApp, forceUpdate: true, noDelay: true);
            string ts = submitted.GetAnalysisTimeStamp();
            first.Doc.Save();

            // No results path is set this time, so the service does not know the stored jobs and
            // the run counts as failed.
            using var next = new TestHost(first.ModelPath);      // the service no longer knows the jobs: they failed
            LightAnalysis.raas = null;
            Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, next.PressButton(TestHost.SelectFirstRun)); // the failed run

            Assert.DoesNotContain(ts, LARDataAccess.GetListOfStoredAnalysisRunTimeStamps(next.Doc));
            Assert.Empty(LightAnalysis.AnalysisMgr.GetAllAnalysisRunInfosForDoc(next.Doc.GetHashCode()));
        }

        // Job 8: cancelling a running analysis cancels its jobs at the service and removes the run.
        [Fact]
        public void CancellingARunningAnalysisCancelsItsJobsAndRemovesTheRun()
        {
            using var host = new TestHost();
            TestHost.SpendAllCredits();
            GiveCredits(10);
            AnalysisRunInfoLive run = Submit(host);
            // One idle check stores the job ids while the jobs are still queued.
            LightAnalysis.OnIdleCheckForResults(host.UIApp, forceUpdate: false, noDelay: true); // the jobs stored, queued
            string ts = run.GetAnalysisTimeStamp();

            // Queued before the button press because the cancel question comes up while the run is
            // picked from the list.
            TaskDialog.QueueAnswer(TaskDialogResult.CommandLink2); // cancel the analysis
            var shown = new System.Collections.Generic.List<Form>();
            Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, host.PressButton(f =>
            {
                shown.Add(f);
                return TestHost.SelectFirstRun(f);   // the running run
            }));

            Assert.All(run.RDAJobMonitor.Jobs, j => Assert.Equal(JobBase.CompletionState.Canceled, j.CurrentCompletionState));
            var service = new InsightRaaS.RaaSClient(host.UIApp);
            Assert.All(run.RDAJobMonitor.Jobs, j => Assert.Equal(InsightRaaS.RaasJob.RemoteStatus.Canceled, service.ReconnectToJob(j.Id, null)));
            // A cancelled run is not charged.
            Assert.Equal(10, TestHost.Credits());
            Assert.DoesNotContain(shown, f => f is SummaryForm);   // no results of the cancelled run
            Assert.DoesNotContain(ts, LARDataAccess.GetListOfStoredAnalysisRunTimeStamps(host.Doc));
            Assert.DoesNotContain(run, LightAnalysis.AnalysisMgr.GetAllAnalysisRunInfosForDoc(host.Doc.GetHashCode()));
            TestHost.SpendAllCredits();
        }

        // ---- helpers ----

        static string UserId => System.Environment.UserName;

        static T[] Elements<T>(Document doc) where T : Element =>
            new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToArray();

        static ViewPlan[] ResultPlans(Document doc) =>
            Elements<ViewPlan>(doc).Where(v => v.Name.StartsWith(ThresholdResultsResources.ViewNamePrefix)).ToArray();

        /// <summary>A calling program's run (AnalyzeLighting's path) on the model's most recent run.</summary>
        static LightAnalysisCalculationStatus RunForCaller(TestHost host) =>
            new LightAnalysis(new LightAnalysisSettings(), false).RunAnalysis(host.UIApp);

        /// <summary>Polls as the idle handler does, without its 20 s gate, until the run's jobs are finished.</summary>
        static void PollUntilJobsFinished(TestHost host, AnalysisRunInfoLive run)
        {
            // At most 5 forced polls. The assertion after the loop reports unfinished jobs.
            for (int i = 0; i < 5; i++)
            {
                LightAnalysis.OnIdleCheckForResults(host.UIApp, forceUpdate: true, noDelay: true);
                if (run.RDAJobMonitor.Jobs.All(j => j.IsFinished))
                    break;
            }
            Assert.All(run.RDAJobMonitor.Jobs, j => Assert.True(j.IsFinished));
        }

        static void GiveCredits(double credits) => MeteringClient.GiveCredits(UserId, credits);

        /// <summary>Submits a new analysis ("Run New Analysis", then Start with the default settings).</summary>
        static AnalysisRunInfoLive Submit(TestHost host)
        {
            Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, host.PressButton(f => DialogResult.OK));
            // The most recent run comes first in the list.
            AnalysisRunInfoLive run = LightAnalysis.AnalysisMgr.GetAllAnalysisRunInfosForDoc(host.Doc.GetHashCode()).First();
            Assert.NotEmpty(run.RDAJobMonitor.Jobs);
            return run;
        }
    }
}
