/*
 * xUnit tests for the add-in's result handling, run against the example model that TestHost opens
 * in a temporary folder. Each test builds an AnalysisRunInfoLive by hand and then drives one path.
 * DaylightingResultsManager reads EXR or SDF result files into level points, and ResultsDataUtil
 * stores them in the model and assigns them to rooms and floors. Room and whole-building figures
 * are then calculated, LARDataAccess keeps run settings by timestamp, and ExportUtil and
 * InitResults write CSV exports. Most tests call host.Reopen, so they check what the saved model
 * holds rather than what sits in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CCManager;
using LightThresholds;
using ThresholdResults;
using Xunit;
using User = LightThresholds.Properties.Settings;

namespace LightingAnalysis.Tests
{
    public class ThresholdResultsTests
    {
        /// <summary>
        /// Fixed element ids of the example model's levels, floors and rooms; they only mean
        /// something in the model TestHost opens.
        /// </summary>
        static readonly ElementId Level1 = new ElementId(10L), Level2 = new ElementId(11L);
        static readonly ElementId Floor1A = new ElementId(20L), Floor1B = new ElementId(21L), Floor2A = new ElementId(22L);
        static readonly ElementId OpenOffice = new ElementId(24L), Conference = new ElementId(25L), BreakRoom = new ElementId(26L), Lobby = new ElementId(27L);

        /// <summary>
        /// xUnit creates a new instance for each test, but MainLog is static, so the
        /// null-coalescing assignment builds the logger only once per test run.
        /// </summary>
        public ThresholdResultsTests()
        {
            // The add-in makes its logger (LightAnalysis.InitLogger) before it processes results; the library's
            // error paths record their error items in it.
            RDALogger.MainLog ??= new RDALogger();
        }

        /// <summary>
        /// Builds a rows x cols x 3 channel array indexed [row, column, colour]; value is called
        /// once per colour, three times per cell, so it must give the same answer each time.
        /// </summary>
        static float[,,] Channel(int rows, int cols, Func<int, int, float[]> value)
        {
            var data = new float[rows, cols, 3];
            for (int k = 0; k < rows; k++)
                for (int p = 0; p < cols; p++)
                    for (int c = 0; c < 3; c++)
                        data[k, p, c] = value(k, p)[c];
            return data;
        }

        /// <summary>
        /// A bare run with a fresh id, Medium quality and the given timestamp; callers fill in the
        /// jobs, version or results they need.
        /// </summary>
        static AnalysisRunInfoLive NewRun(Document doc, AnalysisType type, string timestamp, string name = "")
        {
            var run = new AnalysisRunInfoLive(Guid.NewGuid().ToString(), doc.GetHashCode());
            run.AnalysisType = type;
            run.JobQuality = AnalysisQuality.Medium;
            run.UserRunName = name;
            run.SetAnalysisTimeStamp(timestamp);
            return run;
        }

        [Fact]
        public void ResultFilesAreReadIntoPointsOnTheFloorsOfTheirLevels()
        {
            // The EXR floor is 0..40 in x, so column 0 at x = -2 falls off it; columns 1 and 2
            // give x = 3 and 8, and rows 0 and 1 give y = 3 and 8, which leaves four points.
            using var host = new TestHost();
            // EXR (v2) for floor 1A (x 0..40, y 0..30): a 3 x 4 grid 5 ft apart; column 0 lies off the floor
            // (scene geometry) and so do the last row and column. Plane 0: positions and the first time, plane 1: the second.
            float[] At(float x, float y, float z) => new[] { x, y, z };
            // Row 2 and column 3 are sent to (100, -50), outside every floor, so only the 2 x 2
            // block of cells is kept.
            var exrPositions = Channel(3, 4, (k, p) => p == 3 || k == 2 ? At(100, -50, 2.5f) : At(-2 + 5 * p, 3 + 5 * k, 2.5f));
            var exrTime1 = Channel(3, 4, (k, p) => { float v = 100 + 10 * (4 * k + p); return new[] { v, v, v }; });
            var exrTime2 = Channel(3, 4, (k, p) => new[] { 1000f, 500f, 0f });
            string exrFile = Path.Combine(host.Folder, "jobA.exr");
            // Each dictionary is one plane, and the position channel sits only in the first plane;
            // the second plane holds only the second time's result.
            EXR.EXRFile.Write(exrFile, new List<IDictionary<string, float[,,]>> {
                new Dictionary<string, float[,,]> { { "position", exrPositions }, { "result", exrTime1 } },
                new Dictionary<string, float[,,]> { { "result", exrTime2 } } });
            // SDF (v1) for floor 2A (level 2): a 2 x 3 grid; its first row's first two points are on the floor.
            var sdfPositions = Channel(2, 3, (k, p) => p == 2 || k == 1 ? At(100, -50, 14.5f) : At(10 + 5 * p, 10, 14.5f));
            string sdfFile = Path.Combine(host.Folder, "jobB.sdf");
            // The SDF format uses its own channel names for the same position and result data; its
            // two kept points are (10, 10) and (15, 10) at z 14.5.
            SDF.SDFFile.Write(sdfFile, new List<IDictionary<string, float[,,]>> {
                new Dictionary<string, float[,,]> { { "POSITION_XYZ_F", sdfPositions }, { "FOREGROUND_RGB_F", Channel(2, 3, (k, p) => new[] { 50f, 50f, 50f }) } },
                new Dictionary<string, float[,,]> { { "FOREGROUND_RGB_F", Channel(2, 3, (k, p) => new[] { 70f, 70f, 70f }) } } });

            var run = NewRun(host.Doc, AnalysisType.Custom, "01/02/2024 10:00:00");
            // A version-2 job's path is JSON naming its result file, while a version-1 job's path
            // is the file itself; both jobs start with PathProcessed false.
            run.FloorJobsInfos = new List<FloorJobInfo> {
                new FloorJobInfo("jobA", Floor1A, 2, "", "{\"JobId\":\"jobA\",\"ResultFile\":" + Newtonsoft.Json.JsonConvert.ToString(exrFile) + "}", false),
                new FloorJobInfo("jobB", Floor2A, 1, "", sdfFile, false) };
            run.Version = 2;

            // The result is true here, and each point is filed under the level of the floor whose
            // job produced it.
            Assert.True(new DaylightingResultsManager(host.Doc, run, new RecordedAnalysisInfo(), null).DownloadAndStorePointsResults());

            // Sorting by Y and then X puts the points in a fixed order for the comparisons that
            // follow.
            var level1 = run.ResultsDataMgr.GetLevelResultPoints(Level1).Cast<DaylightingResultPoint>().OrderBy(pt => pt.Location.Y).ThenBy(pt => pt.Location.X).ToList();
            Assert.Equal(new[] { "(3, 3, 2.5)", "(8, 3, 2.5)", "(3, 8, 2.5)", "(8, 8, 2.5)" }, level1.Select(pt => pt.Location.ToString()));
            Assert.Equal(new[] { 110.0, 120.0, 150.0, 160.0 }, level1.Select(pt => Math.Round(pt.Illuminance1, 6)));
            Assert.All(level1, pt => Assert.Equal(0.2126 * 1000 + 0.7152 * 500, pt.Illuminance2, 4));
            var level2 = run.ResultsDataMgr.GetLevelResultPoints(Level2).Cast<DaylightingResultPoint>().ToList();
            Assert.Equal(2, level2.Count);
            Assert.All(level2, pt => Assert.Equal((50.0, 70.0, 14.5), (Math.Round(pt.Illuminance1, 6), Math.Round(pt.Illuminance2, 6), pt.Location.Z)));
            // After reading, every job is marked processed.
            Assert.All(run.FloorJobsInfos, job => Assert.True(job.PathProcessed));

            // Reopening drops all in-memory state, so the counts that follow can only come from
            // points saved in the model.
            host.Reopen();   // the points are stored per level in the model
            var stored = new ResultsDataUtil(host.Doc);
            Assert.True(stored.LoadResultsFromStorage(AnalysisType.Custom));
            // The model holds 4 points on level 1 and 2 on level 2, the same as were read from the
            // files.
            Assert.Equal((4, 2), (stored.GetLevelResultPoints(Level1).Count, stored.GetLevelResultPoints(Level2).Count));
            Assert.Equal(160.0, stored.GetLevelResultPoints(Level1).Cast<DaylightingResultPoint>().Max(pt => pt.Illuminance1), 4);
        }

        [Theory]
        [InlineData(2)]
        [InlineData(1)]   // an SDF result file
        public void SolarAccessResultsKeepEachPointsSunlitHoursThroughStorage(int version)
        {
            using var host = new TestHost();
            var parameters = new ParameterUtil(host.UIApp, host.Doc);
            Assert.True(parameters.SetupSharedParametersForAggregateResults());
            parameters.SetLARRoomDefaultValues(true, true, false, true);
            // One plane an hour; two points in the Open Office: lux by hour 5000/3000/4001 and 0/4000/9000.
            float[][] lux = { new[] { 5000f, 3000f, 4001f }, new[] { 0f, 4000f, 9000f } };
            var planes = new List<IDictionary<string, float[,,]>>();
            for (int h = 0; h < 3; h++)
            {
                // A copy of the loop index for the lambda to read.
                int hour = h;
                // Only cells (0,0) and (0,1) carry lux, taken from the lux rows by point and hour;
                // every other cell is 0.
                var plane = new Dictionary<string, float[,,]> { { version == 1 ? "FOREGROUND_RGB_F" : "result", Channel(2, 3, (k, p) => { float v = k == 0 && p < 2 ? lux[p][hour] : 0; return new[] { v, v, v }; }) } };
                // Positions go into the first plane only, x = 5 and 10 at y = 5, both inside the
                // Open Office.
                if (h == 0)
                    plane[version == 1 ? "POSITION_XYZ_F" : "position"] = Channel(2, 3, (k, p) => k == 0 && p < 2 ? new[] { 5f + 5 * p, 5f, 2.5f } : new[] { 100f, -50f, 2.5f });
                planes.Add(plane);
            }
            string file = Path.Combine(host.Folder, version == 1 ? "sa.sdf" : "sa.exr");
            if (version == 1)
                SDF.SDFFile.Write(file, planes);
            else
                EXR.EXRFile.Write(file, planes);
            var run = NewRun(host.Doc, AnalysisType.SolarAccess, "01/02/2024 10:00:00");
            run.SolarAccessIllumThreshold = 4000;
            run.Version = version;
            // Version 2 wraps the file in JSON, as in the first test, and version 1 uses the bare
            // path.
            string path = version == 1 ? file : "{\"JobId\":\"sa\",\"ResultFile\":" + Newtonsoft.Json.JsonConvert.ToString(file) + "}";
            run.FloorJobsInfos = new List<FloorJobInfo> { new FloorJobInfo("sa", Floor1A, version, "", path, false) };

            Assert.True(new DaylightingResultsManager(host.Doc, run, new RecordedAnalysisInfo(), null).DownloadAndStorePointsResults());
            host.Reopen();

            // A new run object with the same timestamp, so everything it shows must come back from
            // the saved model.
            var reloaded = NewRun(host.Doc, AnalysisType.SolarAccess, "01/02/2024 10:00:00");
            reloaded.ResultsDataMgr = new ResultsDataUtil(host.Doc);
            // loadFromStorage: true reads the stored level points and assigns them to rooms.
            reloaded.ResultsDataMgr.InitResults(reloaded, false, out _, AnalysisView(host.Doc), loadFromStorage: true);
            var points = reloaded.ResultsDataMgr.GetRoomResultPoints(OpenOffice).Cast<AggregateResultPoint>().OrderBy(pt => pt.Location.X);
            // Sunlit means strictly above 4000 lux: 5000/3000/4001 gives 101, and 0/4000/9000
            // gives 001, because 4000 is not above the threshold.
            Assert.Equal(new[] { "101", "001" }, points.Select(pt => AggregateResultPoint.GetStringFromBitArray(pt.PassingHours)));   // sunlit: above 4000 lux
            // The order of calls matters: whole-building figures are built from room results, and
            // there are none before CalcRoomResults, so this call leaves the list empty.
            reloaded.ResultsDataMgr.CalcWholeBuildingResults(reloaded);   // no room has results yet: no whole-building percentages
            Assert.Empty(reloaded.WholeBuildingResults);
            Assert.True(reloaded.ResultsDataMgr.CalcRoomResults(reloaded));
            // For this data, with 2 and 1 sunlit hours at its two points, the Open Office value is
            // 2.
            Assert.Equal(2.0, reloaded.RoomResults[OpenOffice.Value]["RoomHoursValAboveSolarAccess"]);

            // The schedule's header, on a run without the hours of its day (the legend row stays empty).
            reloaded.PlaceNameOnSubmit = "Boston, MA";
            // A single environment gives the run a time and sky model for the summary.
            reloaded.Environments = new List<InsightRaaS.Environment> { new InsightRaaS.Environment { Time = "2010-12-21 12:00:00", SkyModel = new InsightRaaS.SkyModel { Type = "Perez" } } };
            reloaded.ResultsDataMgr.CalcWholeBuildingResults(reloaded);
            // Room and whole-building results are already calculated above, which the summary
            // uses; it returns true and adds a schedule to the model.
            Assert.True(new DaylightingResultsManager(host.Doc, reloaded, new RecordedAnalysisInfo(), AnalysisView(host.Doc)).DisplaySolarAccessSummary(false, false));
            // The schedule's text begins with the place name, followed by the whole-building line.
            Assert.Contains(new FilteredElementCollector(host.Doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>(),
                s => s.GetTableText().Contains("Solar Access - Location: Boston, MA" + Environment.NewLine + "Whole building: "));
        }

        [Fact]
        public void JobsWithoutReachableResultFilesGiveNoResults()
        {
            using var host = new TestHost();
            var run = NewRun(host.Doc, AnalysisType.Custom, "01/02/2024 10:00:00");
            // One job names a file that does not exist (version 1) and the other has an empty path
            // (version 2), so neither job has a result file to read.
            run.FloorJobsInfos = new List<FloorJobInfo> {
                new FloorJobInfo("gone", Floor1A, 1, "", Path.Combine(host.Folder, "gone.sdf"), false),
                new FloorJobInfo("empty", Floor1B, 2, "", "", false) };

            // With no file read, the call returns false.
            Assert.False(new DaylightingResultsManager(host.Doc, run, new RecordedAnalysisInfo(), null).DownloadAndStorePointsResults());
            Assert.All(run.FloorJobsInfos, job => Assert.False(job.PathProcessed));
            Assert.False(new ResultsDataUtil(host.Doc).LoadResultsFromStorage(AnalysisType.Custom));
        }

        [Fact]
        public void ARunStoredInTheModelIsReadBackAfterReopening()
        {
            using var host = new TestHost();
            Document doc = host.Doc;
            // Three runs, each keyed by its timestamp string; all the other settings are written
            // only for the first one.
            string[] stamps = { "03/01/2024 09:00:00", "03/01/2024 10:00:00", "03/01/2024 11:00:00" };
            var statuses = new[] { AnalysisRunStatus.JobPending, AnalysisRunStatus.READY_TO_PRESENT, AnalysisRunStatus.CompleteFailed };
            string ts = stamps[0];
            // All writes go into one transaction, which is committed before the model is saved and
            // reopened.
            using (var t = new Transaction(doc, "StoreRun"))
            {
                t.Start();
                for (int i = 0; i < stamps.Length; i++)
                {
                    LARDataAccess.SetTimeStamp(doc, stamps[i]);
                    LARDataAccess.SetRunStatus(doc, statuses[i], stamps[i]);
                }
                LARDataAccess.SetLARAnalysisType(doc, AnalysisType.LEED4.ToString(), ts);
                LARDataAccess.SetQualityFlag(doc, AnalysisQuality.Low.ToString(), ts);
                LARDataAccess.SetEnvironments(doc, new List<InsightRaaS.Environment> {
                    new InsightRaaS.Environment { Time = "2010-09-21 9:00:00", SkyModel = new InsightRaaS.SkyModel { Type = "Perez", DNI = 600, DHI = 100, GHI = 500 } },
                    new InsightRaaS.Environment { Time = "2010-09-21 15:00:00", SkyModel = new InsightRaaS.SkyModel { Type = "Perez", DNI = 550.5, DHI = 90, GHI = 450 } } }, ts);
                LARDataAccess.SetSkyModel(doc, "Perez", ts);
                LARDataAccess.SetAnalysisPlaneHeight(doc, 30.0, ts);
                LARDataAccess.SetMinThreshold(doc, 300.0, ts);
                LARDataAccess.SetMaxThreshold(doc, 3000.0, ts);
                LARDataAccess.SetSDAASEThresholds(doc, ts, 250, 40, 50, 70, 900, 200, 15);
                LARDataAccess.SetSolarAccessThresholds(doc, 4, 5000, ts);
                // The time zone is written as the integer -5 and read back as the double -5.0.
                LARDataAccess.SetRunInfoForInsight(doc, ts, "Office", "53159", "Boston, MA", 42.36, -71.06, -5);
                LARDataAccess.SetUserRunName(doc, "Morning study", ts);
                LARDataAccess.SetFloorJobInfo(doc, new List<FloorJobInfo> {
                    new FloorJobInfo("job-1", Floor1A, 2, "", "{\"JobId\":\"job-1\"}", true), new FloorJobInfo("job-2", Floor2A) }, ts, 2);
                t.Commit();
            }

            // Saving and reopening shows every value comes from the model's stored data.
            host.Reopen();
            doc = host.Doc;

            // The stored timestamps come back in the order they were written.
            Assert.Equal(stamps, LARDataAccess.GetListOfStoredAnalysisRunTimeStamps(doc));
            Assert.Equal(statuses.ToList(), stamps.Select(s => LARDataAccess.GetRunStatus(doc, s)).ToList());
            Assert.Equal(AnalysisType.LEEDv40, LARDataAccess.GetLARAnalysisType(doc, ts));
            Assert.Equal(AnalysisQuality.Low, LARDataAccess.GetQualityFlag(doc, ts));
            var environments = LARDataAccess.GetEnvironments(doc, ts);
            Assert.Equal(new[] { "2010-09-21 9:00:00", "2010-09-21 15:00:00" }, environments.Select(e => e.Time));
            Assert.Equal((550.5, 90.0, 450.0), (environments[1].SkyModel.DNI, environments[1].SkyModel.DHI, environments[1].SkyModel.GHI));
            Assert.Equal(("Perez", 30.0), (LARDataAccess.GetSkyModel(doc, ts), LARDataAccess.GetAnalysisPlaneHeightValue(doc, ts)));
            Assert.Equal((300.0, 3000.0), (LARDataAccess.GetMinThreshold(doc, ts), LARDataAccess.GetMaxThreshold(doc, ts)));
            LARDataAccess.GetSDAASEThresholds(doc, out int sdaIllum, out int sdaPct, out int sda2, out int sda3, out int aseIllum, out int aseHours, out int aseArea, ts);
            Assert.Equal((250, 40, 50, 70, 900, 200, 15), (sdaIllum, sdaPct, sda2, sda3, aseIllum, aseHours, aseArea));
            LARDataAccess.GetSolarAccessThresholds(doc, out int saHours, out int saIllum, ts);
            Assert.Equal((4, 5000), (saHours, saIllum));
            LARDataAccess.GetRunInfoForInsight(doc, ts, out string docName, out string station, out string place, out double lat, out double lon, out double tz);
            Assert.Equal(("Office", "53159", "Boston, MA", 42.36, -71.06, -5.0), (docName, station, place, lat, lon, tz));
            Assert.Equal("Morning study", LARDataAccess.GetUserRunName(doc, ts));
            var jobs = LARDataAccess.GetFloorJobsInfos(doc, ts, 2);
            // Floor ids come back as the raw values 20 and 22, Floor1A and Floor2A.
            Assert.Equal(new[] { ("job-1", 20L, "{\"JobId\":\"job-1\"}", true, 2), ("job-2", 22L, "", false, 2) },
                jobs.Select(j => (j.JobId, j.FloorId.Value, j.JobPathInfo, j.PathProcessed, j.Version)));
        }

        /// <summary>
        /// A run of the given type whose level-1 points are, in the model's rooms (level 1: Open Office x 0..25,
        /// Conference x 25..40 y 0..15, Break Room x 25..40 y 15..30, Lobby x 40..60; floor 1A x 0..40, 1B x 40..60):
        /// A in the Open Office, B on its border with the Conference room, C in the Break Room, D in the Lobby
        /// 0.5 ft from its edge, E in the middle of the Lobby. The Break Room is not included in daylighting.
        /// </summary>
        static AnalysisRunInfoLive RunWithRoomPoints(TestHost host, AnalysisType type, string timestamp, string name)
        {
            // Creates the shared parameters and room defaults that mark rooms for daylighting.
            var parameters = new ParameterUtil(host.UIApp, host.Doc);
            Assert.True(parameters.SetupSharedParametersForLeed());
            parameters.SetLARRoomDefaultValues(true, false, false, false);
            using (var t = new Transaction(host.Doc, "Exclude"))
            {
                t.Start();
                // Setting the Break Room's daylighting parameter to 0 leaves it out, so point C
                // belongs to no room's results.
                host.Doc.GetElement(BreakRoom).LookupParameter(ResourcesNL.DaylightingText).Set(0);
                t.Commit();
            }
            var run = NewRun(host.Doc, type, timestamp, name);
            run.ResultsDataMgr = new ResultsDataUtil(host.Doc);
            // Storing the five points on Level1 stands in for the file reading the other tests do.
            run.ResultsDataMgr.SetLevelResults(new List<ResultPointBase> {
                new DaylightingResultPoint(new XYZ(10, 10, 2.5), 100, 200),   // A
                new DaylightingResultPoint(new XYZ(25, 10, 2.5), 300, 400),   // B
                new DaylightingResultPoint(new XYZ(30, 20, 2.5), 500, 600),   // C
                new DaylightingResultPoint(new XYZ(45, 0.5, 2.5), 700, 800),  // D
                new DaylightingResultPoint(new XYZ(50, 15, 2.5), 900, 1000),  // E
            }, Level1);
            return run;
        }

        /// <summary>
        /// The first 3D view in the model, passed wherever the results need a view.
        /// </summary>
        static View3D AnalysisView(Document doc) => new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().First();

        /// <summary>
        /// A room or floor without points gives null, which becomes an empty array so the asserts
        /// compare either way.
        /// </summary>
        static string[] Illum1(IList<ResultPointBase> points) =>
            points?.Cast<DaylightingResultPoint>().Select(pt => pt.Illuminance1.ToString()).ToArray() ?? new string[0];

        [Fact]
        public void PointsGoToTheFirstIncludedRoomContainingThemAwayFromItsEdges()
        {
            using var host = new TestHost();
            var run = RunWithRoomPoints(host, AnalysisType.Custom, "01/02/2024 10:00:00", "");
            var data = run.ResultsDataMgr;

            // With no edge buffer set, B at x = 25 lies in both the Open Office and the Conference
            // room; it goes to the Open Office, the first room that holds it.
            data.InitResults(run, false, out bool warnNoRoomPoints, AnalysisView(host.Doc), loadFromStorage: false);
            Assert.False(warnNoRoomPoints);
            Assert.Equal(new[] { "100", "300" }, Illum1(data.GetRoomResultPoints(OpenOffice)));   // B: the first room holding it
            Assert.False(data.DoesRoomHaveResults(Conference));
            Assert.False(data.DoesRoomHaveResults(BreakRoom));                                   // not included in daylighting
            Assert.Equal(new[] { "700", "900" }, Illum1(data.GetRoomResultPoints(Lobby)));
            // Floor points ignore rooms, so floor 1A (x 0..40) still keeps C from the excluded
            // Break Room.
            Assert.Equal(new[] { "100", "300", "500" }, Illum1(data.GetFloorResultPoints(Floor1A)));
            Assert.True(data.CalcRoomResults(run));
            data.CalcWholeBuildingResults(run);   // the level's averages weigh the rooms with results by their area
            var withResults = new[] { OpenOffice, Lobby }.Select(id => (Autodesk.Revit.DB.Architecture.Room)host.Doc.GetElement(id)).ToList();
            // The level average is area-weighted over the Open Office and Lobby only, the two
            // rooms that have results.
            Assert.Equal(withResults.Sum(r => run.RoomResults[r.Id.Value]["AMAverage"] * r.Area) / withResults.Sum(r => r.Area), run.LevelResults[Level1.Value]["AMAverage"], 6);

            // With a 1 ft buffer, points closer than that to a room or floor edge are dropped: B
            // sits on the edge (0 ft) and D is 0.5 ft from the Lobby's y = 0 edge.
            data.EdgeBuffer = 1.0;
            data.InitResults(run, false, out warnNoRoomPoints, AnalysisView(host.Doc), loadFromStorage: false);
            Assert.Equal(new[] { "100" }, Illum1(data.GetRoomResultPoints(OpenOffice)));           // B lies on the edges of both rooms
            Assert.False(data.DoesRoomHaveResults(Conference));
            Assert.Equal(new[] { "900" }, Illum1(data.GetRoomResultPoints(Lobby)));                // D is 0.5 ft from the Lobby's edge
            // The buffer applies to floors as well: D is also dropped from floor 1B, leaving only
            // E.
            Assert.Equal(new[] { "900" }, Illum1(data.GetFloorResultPoints(Floor1B)));
        }

        [Fact]
        public void PointExportWritesFloorRoomAndAverageCsvFiles()
        {
            using var host = new TestHost();
            // A unique name, so the files this test writes into the shared export folder can be
            // found and deleted without touching anything else.
            string name = "T1Export" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = Path.Combine(LAUtility.LARInfoFileMgr.GetDefaultLAPath(), "Exports");
            try
            {
                var run = RunWithRoomPoints(host, AnalysisType.Custom, "01/02/2024 10:00:00", name);
                // export: true makes InitResults write the CSV files while it assigns the points.
                run.ResultsDataMgr.InitResults(run, false, out _, AnalysisView(host.Doc), loadFromStorage: false, export: true);

                // Each file is named with the run name, two underscores, the kind, an underscore
                // and the timestamp with '/' and ':' turned into '_', e.g. "01/02/2024 10:00:00"
                // becomes "01_02_2024 10_00_00".
                string Csv(string kind, string stamp) => File.ReadAllText(Path.Combine(folder, name + "__" + kind + "_" + stamp + ".csv")).Trim();
                // Every floor point is written, including C, with an empty column after FloorId,
                // and all numbers to two decimals.
                Assert.Equal(string.Join(Environment.NewLine,
                    "LevelId,LevelName,FloorId,,X,Y,Z,Illum0,Illum1",
                    "10,Level 1,20,,10.00,10.00,2.50,100.00,200.00",
                    "10,Level 1,20,,25.00,10.00,2.50,300.00,400.00",
                    "10,Level 1,20,,30.00,20.00,2.50,500.00,600.00",
                    "10,Level 1,21,,45.00,0.50,2.50,700.00,800.00",
                    "10,Level 1,21,,50.00,15.00,2.50,900.00,1000.00"), Csv("FloorPoints", "01_02_2024 10_00_00"));
                // Only points that were assigned to rooms are written, so C from the excluded
                // Break Room does not appear.
                Assert.Equal(string.Join(Environment.NewLine,
                    "LevelId,LevelName,RoomId,RoomName,X,Y,Z,Illum0,Illum1",
                    "10,Level 1,24,Open Office,10.00,10.00,2.50,100.00,200.00",
                    "10,Level 1,24,Open Office,25.00,10.00,2.50,300.00,400.00",
                    "10,Level 1,27,Lobby,45.00,0.50,2.50,700.00,800.00",
                    "10,Level 1,27,Lobby,50.00,15.00,2.50,900.00,1000.00"), Csv("RoomPoints", "01_02_2024 10_00_00"));
                // Averages per room: the Open Office gives (100 + 300) / 2 = 200 and (200 + 400) /
                // 2 = 300, and the Lobby gives (700 + 900) / 2 = 800 and (800 + 1000) / 2 = 900.
                Assert.Equal(string.Join(Environment.NewLine,
                    "LevelId,LevelName,RoomId,RoomName,Average0,Average1",
                    "10,Level 1,24,Open Office,200.00,300.00",
                    "10,Level 1,27,Lobby,800.00,900.00"), Csv("RoomAvg", "01_02_2024 10_00_00"));

                // The results as one CSV text, on a computer whose decimal separator is a comma.
                run.Environments = new List<InsightRaaS.Environment>();
                var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                // de-DE uses ',' as its decimal separator, which would clash with the CSV's
                // commas; the expected text still uses '.'.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                try
                {
                    // With no environments set, line index 4 is point D's row, written without
                    // fixed decimals.
                    Assert.Equal("Level 1,45,0.5,2.5,700,800", ExportUtil.FormatResultsForCsv(host.Doc, run).Split(new[] { Environment.NewLine }, StringSplitOptions.None)[4]);
                }
                finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }

                // A LEED run exports its points but no room averages.
                var leed = RunWithRoomPoints(host, AnalysisType.LEEDv40, "01/02/2024 11:00:00", name);
                // The same points under a LEED run type and a new timestamp, so its files have
                // different names from the Custom run's.
                leed.ResultsDataMgr.InitResults(leed, false, out _, AnalysisView(host.Doc), loadFromStorage: false, export: true);
                Assert.True(File.Exists(Path.Combine(folder, name + "__RoomPoints_01_02_2024 11_00_00.csv")));
                Assert.False(File.Exists(Path.Combine(folder, name + "__RoomAvg_01_02_2024 11_00_00.csv")));
            }
            finally
            {
                // Deletes only this test's files, even when an assert fails, because the folder
                // lies outside the host's temporary folder.
                foreach (string file in Directory.GetFiles(folder, name + "__*"))
                    File.Delete(file);
            }
        }
    }
}
