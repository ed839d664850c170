/*
 * Drives whole analysis runs through LightAnalysis and checks what is submitted, priced and
 * charged. Submit points ModelUtil's static application, UI document and document at the host,
 * then runs a UI-mode analysis whose dialogs are all answered OK. RunOf fetches the single run the
 * analysis manager holds for the document, keyed by its hash code, and SubmittedRenderings decodes
 * the request JSON stored with that run, so grid tests read exactly what was sent. Finish then
 * polls the jobs to their end, after LoseJobsAtTheService may have removed some. Tests that move
 * credits empty the balance in finally, so no balance carries over to the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using CCManager;
using InsightRaaS;
using LightThresholds;
using LightThresholds.UI;
using Newtonsoft.Json.Linq;
using ThresholdResults;
using Xunit;
using User = LightThresholds.Properties.Settings;
using RevitTaskDialog = Autodesk.Revit.UI.TaskDialog;
using RevitTaskDialogResult = Autodesk.Revit.UI.TaskDialogResult;

namespace LightingAnalysis.Tests
{
    /// <summary>
    /// The rules of the add-in: sensor grids laid over the floors, the skies of each analysis type, the points
    /// priced, and the charge of a finished run. A run is submitted as the ribbon button does it (UI mode, its
    /// two dialogs answered OK), so that no 20 s automation loop is entered; the jobs are then polled as the
    /// idle handler does, without its delay.
    /// </summary>
    public class LightThresholdsRulesTests
    {
        /// <summary>
        /// Credits are given to and debited from the current Windows user, the same user
        /// MeteringClient is asked about throughout.
        /// </summary>
        static readonly string UserId = System.Environment.UserName;

        // ---- sensor grids -------------------------------------------------------------------------------

        [Fact]
        public void SensorGridsCoverEachFloorWithinTheGridSizeLimitsAtThePlaneHeight()
        {
            // Floor 20 made 2500 ft long: more than the 2000 points a grid may have at 1 point per foot (High)
            string model = ModelWithFloorBox(20, new XYZ(-2460, 0, -1), new XYZ(40, 30, 0));
            // The host takes the edited model, in which floor 20 spans 2500 ft in X and 30 ft in
            // Y.
            using var host = new TestHost(model);
            // The host works from its own copy, as ModelWithFloorBox's summary says, so the
            // temporary folder is removed at once.
            Directory.Delete(Path.GetDirectoryName(model), true);
            // A 36 in analysis plane, checked below as 3.0 ft above each floor's top.
            User.Default.AnalysisPlaneHeight = 36;

            Submit(host, AnalysisType.Custom, AnalysisQuality.High);

            AnalysisRunInfoLive run = RunOf(host);
            List<Rendering> renderings = SubmittedRenderings(host, run);
            // One rendering per AllFloors entry, in the same order, so index i pairs a rendering
            // with its floor.
            Assert.Equal(run.AllFloors.Count, renderings.Count);
            // Floor 20 appears twice in AllFloors because its grid is split; with 5 renderings,
            // the other three floors give one each.
            Assert.Equal(2, run.AllFloors.Count(id => id.Value == 20));   // the long floor is split in two grids
            Assert.Equal(5, renderings.Count);

            for (int i = 0; i < renderings.Count; i++)
            {
                Sensor sensor = renderings[i].ImageInfo.Energy.Sensors.Single();
                // Every grid must be between 110 and 2000 points on each side.
                Assert.InRange(sensor.GridWidth, 110, 2000);
                Assert.InRange(sensor.GridHeight, 110, 2000);
                // BottomLeft is a space-separated x y z text; index 2 is the height, compared to 6
                // decimals.
                Assert.Equal(FloorTop(host, run.AllFloors[i]) + 3.0, Point(sensor.BottomLeft)[2], 6);   // 36 in above the floor
            }

            // The sensors of the renderings that belong to floor 20, one per grid.
            List<Sensor> longFloor = Enumerable.Range(0, renderings.Count).Where(i => run.AllFloors[i].Value == 20)
                .Select(i => renderings[i].ImageInfo.Energy.Sensors[0]).ToList();
            // The two grids' widths in feet add up to the floor's full 2500 ft, so the split keeps
            // the whole length.
            Assert.Equal(2500, longFloor.Sum(s => Point(s.BottomRight)[0] - Point(s.BottomLeft)[0]), 6);
            // At 1 point per foot, 2500 ft splits into 2000 + 500 points: a full grid and the
            // remainder.
            Assert.Equal(new[] { 2000, 500 }, longFloor.Select(s => s.GridWidth).OrderByDescending(w => w));
            Assert.All(longFloor, s => Assert.Equal(110, s.GridHeight));   // 30 ft deep: widened to the smallest grid
        }

        // ---- skies of each analysis type ---------------------------------------------------------------

        [Fact]
        public void UserDefinedSkiesComeFromTheSettings()
        {
            // Each part uses a fresh TestHost, so the Custom and DaylightFactor runs are checked
            // separately.
            using (var host = new TestHost())
            {
                User.Default.AnalysisTime1 = new DateTime(2010, 3, 10);             // hour 0: taken as 9:00
                User.Default.AnalysisTime2 = new DateTime(2010, 3, 10, 14, 0, 0);
                (User.Default.DNI1, User.Default.DHI1, User.Default.GHI1) = (700, 80, 450);
                (User.Default.DNI2, User.Default.DHI2, User.Default.GHI2) = (300, 120, 260);
                User.Default.SkyModel = "CIEOvercast";

                // A Custom run takes both times and both irradiance sets from the settings.
                List<InsightRaaS.Environment> custom = Submitted(host, AnalysisType.Custom, AnalysisQuality.High).Environments;

                // Times go out as yyyy-MM-dd H:mm:ss text; the first time's hour 0 becomes 9:00,
                // while the second keeps its 14:00.
                Assert.Equal(new[] { "2010-03-10 9:00:00", "2010-03-10 14:00:00" }, custom.Select(e => e.Time));
                Assert.Equal(("CIEOvercast", 700.0, 80.0, 450.0), Sky(custom[0]));
                Assert.Equal(("CIEOvercast", 300.0, 120.0, 260.0), Sky(custom[1]));
            }
            using (var host = new TestHost())
            {
                (User.Default.DNI2, User.Default.DHI2, User.Default.GHI2) = (300, 120, 260);

                // The second irradiance set is set again; the remaining settings are left from the
                // first part.
                List<InsightRaaS.Environment> daylightFactor = Submitted(host, AnalysisType.DaylightFactor, AnalysisQuality.High).Environments;

                // Daylight Factor does not use the settings' dates: both skies are at noon on 21
                // June.
                Assert.Equal(new[] { "2010-06-21 12:00:00", "2010-06-21 12:00:00" }, daylightFactor.Select(e => e.Time));
                // Both skies use the second irradiance set and the daylight factor sky model from
                // the resources.
                Assert.All(daylightFactor, e => Assert.Equal((ResourcesNL.SkyModelDaylightFactor, 300.0, 120.0, 260.0), Sky(e)));
            }
        }

        [Fact]
        public void LeedSkiesAreTheClearestDaysOfTheClimateData()
        {
            using (var host = new TestHost())
            {
                AnalysisRunInfoLive run = Submitted(host, AnalysisType.LEED2009, AnalysisQuality.High);
                // The climate data is loaded from the weather station stored with the run at
                // submission, so expectations come from the data the run used.
                ClimateData.ClimateServerUtil climate = Climate(run);
                ClimateData.WeatherDataHour am = BestHour(climate, 9, 21, 9), pm = BestHour(climate, 9, 21, 15);

                // the clearest 9:00 and 15:00 within two weeks of 21 September, as the climate server has them
                Assert.Equal(new[] { climate.GetDateTimeString(am), climate.GetDateTimeString(pm) }, run.Environments.Select(e => e.Time));
                // LEED 2009 sends the Perez sky with those clearest hours' irradiances unchanged.
                Assert.Equal((ResourcesNL.SkyModelPerez, am.dni, am.dhi, am.ghi), Sky(run.Environments[0]));
                Assert.Equal((ResourcesNL.SkyModelPerez, pm.dni, pm.dhi, pm.ghi), Sky(run.Environments[1]));
            }
            using (var host = new TestHost())
            {
                AnalysisRunInfoLive run = Submitted(host, AnalysisType.LEEDv40, AnalysisQuality.High);
                ClimateData.ClimateServerUtil climate = Climate(run);
                ClimateData.WeatherDataHour sep9 = BestHour(climate, 9, 21, 9), sep15 = BestHour(climate, 9, 21, 15);
                ClimateData.WeatherDataHour mar9 = BestHour(climate, 3, 21, 9), mar15 = BestHour(climate, 3, 21, 15);
                // Averages round up: DNI 700 and 650 give 675, while 701 and 650 give 675.5, sent
                // as 676.
                Func<double, double, double> mean = (a, b) => Math.Ceiling((a + b) / 2);

                // the equinoxes' clearest days averaged, dated 21 September
                Assert.Equal(new[] { "2010-09-21 9:00:00", "2010-09-21 15:00:00" }, run.Environments.Select(e => e.Time));
                // Each LEED v4 sky averages the September and March clearest hours at the same
                // time of day.
                Assert.Equal((ResourcesNL.SkyModelPerez, mean(sep9.dni, mar9.dni), mean(sep9.dhi, mar9.dhi), mean(sep9.ghi, mar9.ghi)),
                    Sky(run.Environments[0]));
                Assert.Equal((ResourcesNL.SkyModelPerez, mean(sep15.dni, mar15.dni), mean(sep15.dhi, mar15.dhi), mean(sep15.ghi, mar15.ghi)),
                    Sky(run.Environments[1]));
            }
        }

        [Fact]
        public void HourlySkiesOfSdaAndSolarAccess()
        {
            using (var host = new TestHost())
            {
                AnalysisRunInfoLive run = Submitted(host, AnalysisType.sDA, AnalysisQuality.SDA);
                // The same climate query the run is expected to make: 20 days, 5 a season, hours 8
                // to 18, direct normal and diffuse horizontal irradiance, and the settings' sDA
                // threshold.
                IList<ClimateData.WeatherDataHour> hours = Climate(run).GetSpatialDaylightAutonomyQuadMedWxDaysHours(20, 5, 8, 18,
                    ClimateData.ClimateServerUtil.WxData.kDirectNmlIrradiance | ClimateData.ClimateServerUtil.WxData.kDiffuseHrzIrradiance,
                    true, User.Default.SDAIllumThresh);

                // the daylit hours 8:00-18:00 of 5 median days a season, each in the middle of its hour
                Assert.Equal(20, hours.Select(h => h.mo * 100 + h.dy).Distinct().Count());
                // Each hour is sent at half past in 2010: month 3, day 21, hour 10 gives
                // 2010-03-21 10:30:00.
                Assert.Equal(hours.Select(h => new DateTime(2010, h.mo, h.dy, h.hd, 30, 0).ToString("yyyy-MM-dd H:mm:ss")),
                    run.Environments.Select(e => e.Time));
                // Direct and diffuse irradiance are raised to at least 1, so an hour with 0 DNI is
                // sent as 1; GHI is passed unchanged.
                Assert.Equal(hours.Select(h => (ResourcesNL.SkyModelPerez, Math.Max(h.dni, 1), Math.Max(h.dhi, 1), h.ghi)),
                    run.Environments.Select(Sky));
            }
            using (var host = new TestHost())
            {
                User.Default.SolarAccessDate = new DateTime(2010, 12, 21);
                User.Default.SolarAccessStartTime = new DateTime(2010, 12, 21, 6, 0, 0);
                User.Default.SolarAccessEndTime = new DateTime(2010, 12, 21, 19, 0, 0);
                // The Solar Access plane height, kept apart from AnalysisPlaneHeight.
                User.Default.SolarAccessPlaneHeight = 24;

                AnalysisRunInfoLive run = Submitted(host, AnalysisType.SolarAccess, AnalysisQuality.SolarAccess);
                ClimateData.ClimateServerUtil climate = Climate(run);
                // Range(6, 13) gives hours 6 through 18, the starts of the hours from 6:00 up to
                // the 19:00 end; an hour counts as sunlit when its start has positive DNI.
                List<int> sunlit = Enumerable.Range(6, 13).Where(h => climate.GetDirectNormalIrradiance(new DateTime(2010, 12, 21, h, 0, 0)) > 0).ToList();

                // each hour from the start to the end time with direct sun, in the middle of the hour, under a clear sky
                Assert.InRange(sunlit.Count, 1, 12);
                // Only sunlit hours become skies, each at half past: hour 12 is sent as 2010-12-21
                // 12:30:00.
                Assert.Equal(sunlit.Select(h => "2010-12-21 " + h + ":30:00"), run.Environments.Select(e => e.Time));
                // The skies do not follow the weather: each is CIE clear with 1000 direct, 1
                // diffuse and 1000 global.
                Assert.All(run.Environments, e => Assert.Equal((ResourcesNL.SkyModelCIEClear, 1000.0, 1.0, 1000.0), Sky(e)));
                // solar access grids lie at its own plane height: 24 in above the floor
                List<Rendering> renderings = SubmittedRenderings(host, run);
                // 2.0 ft above each floor top is the 24 in Solar Access plane.
                for (int i = 0; i < renderings.Count; i++)
                    Assert.Equal(FloorTop(host, run.AllFloors[i]) + 2.0, Point(renderings[i].ImageInfo.Energy.Sensors[0].BottomLeft)[2], 6);
            }
        }

        // ---- points priced ------------------------------------------------------------------------------

        [Fact]
        public void PricedPointsAreTheAreaOfTheVisibleFloorsOverTheGridSquare()
        {
            using var host = new TestHost();
            LightAnalysis analysis = Submit(host, AnalysisType.Custom, AnalysisQuality.High);
            // Pricing takes the model's levels as DisplayLevels.
            List<DisplayLevel> levels = Levels(host);
            try
            {
                // 4 floors: 2 × (40 × 30 + 20 × 30) sq ft; a 1 ft grid at High, a 2 ft grid at Low
                Assert.Equal(3600, analysis.GetTotalRenderPointsForPricing(AnalysisQuality.High, levels));
                Assert.Equal(900, analysis.GetTotalRenderPointsForPricing(AnalysisQuality.Low, levels));

                // With no credits, GetCost still returns true and quotes the price, with nothing
                // available and hasService false.
                TestHost.SpendAllCredits();
                Assert.True(analysis.GetCost(levels, AnalysisQuality.High, out int cost, out int available, out int totalAvailable, out bool hasService));
                // 3.6 thousand points at 2 credits a thousand is 7.2, quoted as 8, so the price is
                // rounded up.
                Assert.Equal((8, 0, 0, false), (cost, available, totalAvailable, hasService));   // 3600 points at 2 credits a 1000

                // After 20 credits are given, the quote is unchanged and both available and total
                // are 20; hasService is not checked here.
                MeteringClient.GiveCredits(UserId, 20);
                Assert.True(analysis.GetCost(levels, AnalysisQuality.High, out cost, out available, out totalAvailable, out hasService));
                Assert.Equal((8, 20, 20), (cost, available, totalAvailable));

                // a floor hidden in the analysis view is not analysed, so not priced
                using (var t = new Transaction(host.Doc, "hide"))
                {
                    t.Start();
                    // _viewSpd is the analysis view; hiding floor 21 there takes its area out of
                    // the count.
                    LightAnalysis._viewSpd.HideElements(new List<ElementId> { new ElementId(21L) });
                    t.Commit();
                }
                // 3600 - 3000 = 600 sq ft, the area of floor 21, one of the 20 × 30 floors.
                Assert.Equal(3000, analysis.GetTotalRenderPointsForPricing(AnalysisQuality.High, levels));
            }
            finally
            {
                // The balance is emptied even when an assertion fails, so the next test starts
                // from zero.
                TestHost.SpendAllCredits();
            }
        }

        // ---- the charge of a finished run ---------------------------------------------------------------

        [Fact]
        public void FinishedRunIsChargedAndReadyWhenTheCreditsCoverIt()
        {
            using var host = new TestHost();
            LightAnalysis analysis = Submit(host, AnalysisType.Custom, AnalysisQuality.High);
            AnalysisRunInfoLive run = RunOf(host);
            // The price is quoted before the balance is set, so cost does not depend on the
            // credits given below.
            analysis.GetCost(Levels(host), AnalysisQuality.High, out int cost, out _, out _, out _);
            try
            {
                TestHost.SpendAllCredits();
                // One credit more than the price.
                MeteringClient.GiveCredits(UserId, cost + 1);

                // Polls until every job is finished; the last poll finalizes the run and charges
                // it.
                Finish(host, run);

                Assert.Equal(AnalysisRunStatus.READY_TO_PRESENT, LARDataAccess.GetRunStatus(host.Doc, run.GetAnalysisTimeStamp()));
                Assert.Equal(1, TestHost.Credits());   // the price quoted before the run is what is debited
            }
            finally
            {
                TestHost.SpendAllCredits();
            }
        }

        [Fact]
        public void FinishedRunIsNeitherChargedNorReadyWithoutEnoughCredits()
        {
            using var host = new TestHost();
            LightAnalysis analysis = Submit(host, AnalysisType.Custom, AnalysisQuality.High);
            AnalysisRunInfoLive run = RunOf(host);
            analysis.GetCost(Levels(host), AnalysisQuality.High, out int cost, out _, out _, out _);
            try
            {
                TestHost.SpendAllCredits();
                // One credit short of the price.
                MeteringClient.GiveCredits(UserId, cost - 1);

                Finish(host, run);

                string ts = run.GetAnalysisTimeStamp();
                Assert.Equal(AnalysisRunStatus.JobPending, LARDataAccess.GetRunStatus(host.Doc, ts));   // kept, to be paid later
                IList<FloorJobInfo> stored = LARDataAccess.GetFloorJobsInfos(host.Doc, ts, run.Version);
                // Every job of the monitor has stored info, each with a job path.
                Assert.Equal(run.RDAJobMonitor.Jobs.Count, stored.Count);
                Assert.All(stored, f => Assert.False(string.IsNullOrEmpty(f.JobPathInfo)));   // finalized: its results are kept
                Assert.Contains(ts, LARDataAccess.GetListOfStoredAnalysisRunTimeStamps(host.Doc));
                // The same run object stays in the manager, so a later poll can still charge it.
                Assert.Same(run, RunOf(host));
                // Nothing is debited: the balance stays at cost - 1.
                Assert.Equal(cost - 1, TestHost.Credits());
            }
            finally
            {
                TestHost.SpendAllCredits();
            }
        }

        [Fact]
        public void PartialResultsAreChargedForTheFloorsThatFinished()
        {
            using var host = new TestHost();
            LightAnalysis analysis = Submit(host, AnalysisType.Custom, AnalysisQuality.High);
            AnalysisRunInfoLive run = RunOf(host);
            analysis.GetCost(Levels(host), AnalysisQuality.High, out int fullCost, out _, out _, out _);
            // The first floor of the run is taken as the one whose job is lost, the first job in
            // the monitor.
            ElementId lostFloor = run.AllFloors[0];
            // Points of the floors that finished: 3600 minus the lost floor's area at one point
            // per square foot, e.g. 3600 - 1200 = 2400 for a 40 × 30 floor.
            int pointsDone = 3600 - (int)host.Doc.GetElement(lostFloor).get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            // The price of those points comes from the same metering call the run is checked
            // against.
            MeteringClient.GetJobPriceAndAvailableCredits(UserId, AnalysisQuality.High, pointsDone, out _, out _, out int partialCost, out _);
            try
            {
                TestHost.SpendAllCredits();
                MeteringClient.GiveCredits(UserId, fullCost + 1);
                // One job is lost, so the run ends with partial results and asks whether to
                // process them.
                LoseJobsAtTheService(host, run, 1);
                RevitTaskDialog.QueueAnswer(RevitTaskDialogResult.Yes);   // "process the partial results?"

                Finish(host, run);

                Assert.Equal(AnalysisRunStatus.READY_TO_PRESENT, LARDataAccess.GetRunStatus(host.Doc, run.GetAnalysisTimeStamp()));
                Assert.True(partialCost < fullCost);
                // Only the partial price is taken from the fullCost + 1 given.
                Assert.Equal(fullCost + 1 - partialCost, TestHost.Credits());
            }
            finally
            {
                TestHost.SpendAllCredits();
            }
        }

        [Fact]
        public void RunIsRemovedWhenAllItsJobsFailedOrItsPartialResultsAreDeclined()
        {
            // Two passes: first every job is lost, then one job is lost and the partial results
            // are declined.
            foreach (bool allLost in new[] { true, false })
            {
                // The using declaration inside the loop disposes each pass's host at the end of
                // that pass.
                using var host = new TestHost();
                Submit(host, AnalysisType.Custom, AnalysisQuality.High);
                AnalysisRunInfoLive run = RunOf(host);
                try
                {
                    TestHost.SpendAllCredits();
                    MeteringClient.GiveCredits(UserId, 100);
                    LoseJobsAtTheService(host, run, allLost ? run.RDAJobMonitor.Jobs.Count : 1);
                    if (!allLost)
                        RevitTaskDialog.QueueAnswer(RevitTaskDialogResult.No);    // "process the partial results?"

                    Finish(host, run);

                    // In both passes the run leaves the model and the manager, and the 100 credits
                    // stay untouched.
                    Assert.DoesNotContain(run.GetAnalysisTimeStamp(), LARDataAccess.GetListOfStoredAnalysisRunTimeStamps(host.Doc));
                    Assert.Empty(LightAnalysis.AnalysisMgr.GetAllAnalysisRunInfosForDoc(host.Doc.GetHashCode()));
                    Assert.Equal(100, TestHost.Credits());
                }
                finally
                {
                    TestHost.SpendAllCredits();
                }
            }
        }

        // ---- helpers ------------------------------------------------------------------------------------

        /// <summary>
        /// Starts a new analysis as the ribbon button does (LightAnalysisCommand.DoExecute), with the settings'
        /// type and quality as the dialog's choice: the run list and the settings dialog are answered OK.
        /// </summary>
        static LightAnalysis Submit(TestHost host, AnalysisType type, AnalysisQuality quality)
        {
            // Set before the analysis is created, so it works on this host's application, UI
            // document and document.
            ModelUtil._revitUIApp = host.UIApp;
            ModelUtil._revitUIDoc = host.UIDoc;
            ModelUtil._revitDocument = host.Doc;
            // true makes this a UI-mode analysis; Finish uses false for a calling program's run.
            var analysis = new LightAnalysis(new LightAnalysisSettings(type, quality), true);

            // The delegate answers each form opened during RunAnalysis with OK.
            Assert.Equal(LightAnalysisCalculationStatus.Success, TestHost.AnswerDialogs(form => DialogResult.OK, () => analysis.RunAnalysis(host.UIApp)));
            return analysis;
        }

        static AnalysisRunInfoLive Submitted(TestHost host, AnalysisType type, AnalysisQuality quality)
        {
            Submit(host, type, quality);
            return RunOf(host);
        }

        /// <summary>
        /// Polls the run's jobs as the idle handler and the automation loop do, without the 20 s delay, as a
        /// calling program's run (not in UI mode) until they are finished: the last poll finalizes and charges.
        /// </summary>
        static void Finish(TestHost host, AnalysisRunInfoLive run)
        {
            // The instance is discarded; it is created so the polls below run as a calling
            // program's run, not in UI mode.
            new LightAnalysis(new LightAnalysisSettings(run.AnalysisType, run.JobQuality), false);
            // the job monitor also polls on its own: check once more after the jobs are seen finished
            bool finished;
            int poll = 0;
            do
            {
                // finished is read before the poll, so after the jobs are seen finished the loop
                // still makes one more poll, and that poll finalizes and charges.
                finished = run.RDAJobMonitor.Jobs.All(j => j.IsFinished);
                LightAnalysis.OnIdleCheckForResults(host.UIApp, true, true);
            }
            while (!finished && ++poll < 5);
            // At most 5 polls are made; by then every job must be finished.
            Assert.All(run.RDAJobMonitor.Jobs, j => Assert.True(j.IsFinished));
        }

        /// <summary>The rendering service loses the first jobs of the run (they end in error when polled).</summary>
        static void LoseJobsAtTheService(TestHost host, AnalysisRunInfoLive run, int count)
        {
            // Deleting a job's JSON under the host's raas/jobs folder makes the service lose it;
            // Take picks the first count jobs in monitor order.
            foreach (var job in run.RDAJobMonitor.Jobs.Take(count))
                File.Delete(Path.Combine(host.Folder, "raas", "jobs", job.Id + ".json"));
        }

        static List<DisplayLevel> Levels(TestHost host)
        {
            // Each Level becomes a DisplayLevel with its name, elevation and id, the form the
            // pricing calls take.
            return new FilteredElementCollector(host.Doc).OfClass(typeof(Level)).Cast<Level>()
                .Select(l => new DisplayLevel(l.Name, l.Elevation, l.Id)).ToList();
        }

        static ClimateData.ClimateServerUtil Climate(AnalysisRunInfoLive run)
        {
            var climate = new ClimateData.ClimateServerUtil();
            // The weather station stored on submission is loaded; the test fails if its data
            // cannot be loaded.
            Assert.True(climate.LoadWeatherData(run.WeatherStationOnSubmit));
            return climate;
        }

        static ClimateData.WeatherDataHour BestHour(ClimateData.ClimateServerUtil climate, int month, int day, int hour)
        {
            ClimateData.WeatherDataHour best = null;
            // GetBestDay fills best by ref and returns a success flag, which must be true.
            Assert.True(climate.GetBestDay(new DateTime(2010, month, day), hour, ref best));
            return best;
        }

        static (string, double, double, double) Sky(InsightRaaS.Environment environment)
        {
            // Sky type and the direct normal, diffuse horizontal and global horizontal irradiances
            // as one tuple, so a whole sky compares in one assertion.
            return (environment.SkyModel.Type, environment.SkyModel.DNI, environment.SkyModel.DHI, environment.SkyModel.GHI);
        }

        /// <summary>The renderings of the request the run stored as submitted, in submission order.</summary>
        static List<Rendering> SubmittedRenderings(TestHost host, AnalysisRunInfoLive run)
        {
            // The request JSON stored under the run's time stamp is read into a RenderHeader.
            RenderHeader header = JSONHelper.FromJson(new RenderHeader(), LARDataAccess.GetJsonString(host.Doc, run.GetAnalysisTimeStamp()));
            // The renderings of all scenes, flattened in scene order.
            return header.Scenes.SelectMany(s => s.Renderings).ToList();
        }

        static double FloorTop(TestHost host, ElementId floorId)
        {
            // A floor's top is the Z of its geometry's bounding box maximum, in feet.
            return host.Doc.GetElement(floorId).get_Geometry(new Options()).GetBoundingBox().Max.Z;
        }

        static AnalysisRunInfoLive RunOf(TestHost host)
        {
            // Runs are keyed by the document's hash code; Single fails unless exactly one run is
            // held.
            return LightAnalysis.AnalysisMgr.GetAllAnalysisRunInfosForDoc(host.Doc.GetHashCode()).Single();
        }

        static double[] Point(string text)
        {
            // Parsed with the invariant culture, so a decimal point reads the same under any
            // locale.
            return text.Split(' ').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>A copy of the example model whose floor has the given box (a file the test host copies).</summary>
        static string ModelWithFloorBox(long floorId, XYZ min, XYZ max)
        {
            // The example model file is JSON text, so the floor's box can be edited directly.
            JObject model = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Office.rvt")));
            // The floor is found by its IdValue; Single requires exactly one such element.
            JObject floor = model["Elements"].Cast<JObject>().Single(e => (long)e["IdValue"] == floorId);
            floor["BoxMin"] = new JObject { ["X"] = min.X, ["Y"] = min.Y, ["Z"] = min.Z };
            floor["BoxMax"] = new JObject { ["X"] = max.X, ["Y"] = max.Y, ["Z"] = max.Z };
            // A new GUID-named folder for each call, so no two models share a path.
            string folder = Path.Combine(Path.GetTempPath(), "LightingAnalysisTests", "models-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The copy keeps the file name Office.rvt.
            string path = Path.Combine(folder, "Office.rvt");
            File.WriteAllText(path, model.ToString());
            return path;
        }
    }
}
