/*
 * Exercises the add-in's entry points on a TestHost model: direct AnalyzeLighting calls, the
 * ribbon button with its idle-time job watch, 3D view activation, the log command, and start-up
 * and shut-down. Each test builds its own TestHost in a using declaration, so the host is disposed
 * when the test ends. Most tests first give the current Windows user 100000 credits through
 * MeteringClient, so the run is not held back by its price. Results are read back through
 * LARDataAccess, often on the reopened document, so the checks see what the run left in the model.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using WinForms = System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CCManager;
using LightThresholds;
using LightThresholds.UI;
using ThresholdResults;
using Xunit;
using User = LightThresholds.Properties.Settings;

namespace LightingAnalysis.Tests
{
    /// <summary>The add-in's entry points: start-up, the ribbon button, a calling program's run, the log flush.</summary>
    public class CommandJobsTests
    {
        /// <summary>
        /// Name of the room parameter a run fills; it is looked up by this text on each room
        /// element.
        /// </summary>
        const string TotalWithin = "Total % within threshold";

        /// <summary>
        /// WhereElementIsNotElementType drops room types, so each element returned is a placed room
        /// that can carry result parameters.
        /// </summary>
        static Element[] Rooms(Document doc) =>
            new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Rooms).WhereElementIsNotElementType().ToArray();

        /// <summary>
        /// Deletes every Floor in one transaction, which leaves a run with nothing to analyse.
        /// </summary>
        static void RemoveFloors(Document doc)
        {
            using var t = new Transaction(doc, "remove floors");
            t.Start();
            // The ids are copied to a list first, so the collector is not being enumerated while
            // its elements are deleted.
            foreach (ElementId id in new FilteredElementCollector(doc).OfClass(typeof(Floor)).ToElementIds().ToList())
                doc.Delete(id);
            t.Commit();
        }

        /// <summary>
        /// A direct daylighting run at medium quality must succeed and leave one stored run, ready
        /// to present, with a positive value in at least one room.
        /// </summary>
        [Fact]
        public void AnalyzeLightingStoresAReadyRunWithRoomResultsInTheSavedModel()
        {
            using var host = new TestHost();
            MeteringClient.GiveCredits(Environment.UserName, 100000);

            var status = LightAnalysisCommand.AnalyzeLighting(host.UIApp,
                new LightAnalysisSettings(AnalysisType.Daylighting, AnalysisQuality.Medium));

            Assert.Equal(LightAnalysisCalculationStatus.Success, status);
            // The checks below run on the reopened document, so they see what the run stored
            // rather than objects the add-in still holds.
            host.Reopen();
            string run = Assert.Single(LARDataAccess.GetListOfStoredAnalysisRunTimeStamps(host.Doc));
            Assert.Equal(AnalysisRunStatus.READY_TO_PRESENT, LARDataAccess.GetRunStatus(host.Doc, run));
            // Rooms without the parameter or without a value are skipped; the rest are read as
            // doubles.
            var values = Rooms(host.Doc).Select(r => r.LookupParameter(TotalWithin)).Where(p => p != null && p.HasValue).Select(p => p.AsDouble()).ToList();
            Assert.NotEmpty(values);
            Assert.Contains(values, v => v > 0);
        }

        // A LEED 2009 run is generated as an illuminance run: its schedule gets the whole-building results.
        [Fact]
        public void AnalyzeLightingOfALeed2009RunFillsTheRoomSchedule()
        {
            using var host = new TestHost();
            MeteringClient.GiveCredits(Environment.UserName, 100000);

            var status = LightAnalysisCommand.AnalyzeLighting(host.UIApp,
                new LightAnalysisSettings(AnalysisType.LEED2009, AnalysisQuality.High));

            Assert.Equal(LightAnalysisCalculationStatus.Success, status);
            // Single fails unless exactly one schedule's name contains Rooms, so the run must have
            // made exactly that one schedule.
            string table = new FilteredElementCollector(host.Doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>()
                .Single(v => v.Name.Contains("Rooms")).GetTableText();
            // The case-insensitive pattern accepts text such as "Both times: 75%" anywhere in the
            // table.
            Assert.Matches(@"(?i)both times: \d+%", table);   // the whole-building results
        }

        // A new user's settings: the run saves and reloads them first and keeps their dates and texts, so a
        // Solar Access run on 21 December finds its hours of sun.
        [Fact]
        public void AnalyzeLightingOfASolarAccessRunOnANewUsersSettingsStoresTheRoomsSolarAccess()
        {
            using var host = new TestHost();
            MeteringClient.GiveCredits(Environment.UserName, 100000);
            // The per-user local application data folder, under which .NET keeps the user.config
            // files of application settings.
            string settingsFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Only user.config files in folders whose names start with the test assembly's name
            // are deleted, so other programs' settings stay.
            foreach (string file in Directory.GetFiles(settingsFolder, "user.config", SearchOption.AllDirectories)
                .Where(f => Path.GetFileName(Path.GetDirectoryName(f)).StartsWith(typeof(TestHost).Assembly.GetName().Name)))
                File.Delete(file);   // the test runner's saved settings: none, as for a new user
            // Reload rereads the settings after the files are gone, so User.Default holds its
            // defaults when the run starts.
            User.Default.Reload();

            var status = LightAnalysisCommand.AnalyzeLighting(host.UIApp,
                new LightAnalysisSettings(AnalysisType.SolarAccess, AnalysisQuality.SolarAccess));

            // After the run, the new-user values must still be in place: Solar Access on 21
            // December, first analysis time 9:00 on 21 September, the Perez sky and lux.
            Assert.Equal((new DateTime(2010, 12, 21), new DateTime(2010, 9, 21, 9, 0, 0), "Perez", "lux"),
                (User.Default.SolarAccessDate, User.Default.AnalysisTime1, User.Default.SkyModel, User.Default.ThresholdUnit));
            Assert.Equal(LightAnalysisCalculationStatus.Success, status);
            host.Reopen();
            // The ?. turns a missing parameter into null, and the lifted null > 0 is false, so
            // such rooms do not match.
            Assert.Contains(Rooms(host.Doc), r => r.LookupParameter(ResourcesNL.RoomHoursValAboveSolarAccess)?.AsInteger() > 0);
        }

        [Fact]
        public void AnalyzeLightingOfAModelWithoutFloorsFailsWithItsErrorLine()
        {
            using var host = new TestHost();
            RemoveFloors(host.Doc);

            // Counted before the run because the error log may already hold such lines; the run
            // must add exactly one.
            int before = LightAnalysisCommand.GetErrorMessage().Count(line => line.Contains("No floors defined"));

            // Default settings suffice: with the floors gone the run stops before it stores
            // anything.
            var status = LightAnalysisCommand.AnalyzeLighting(host.UIApp, new LightAnalysisSettings());

            Assert.Equal(LightAnalysisCalculationStatus.NoFloorsDefined, status);
            Assert.Equal(before + 1, LightAnalysisCommand.GetErrorMessage().Count(line => line.Contains("No floors defined")));
            Assert.Empty(LARDataAccess.GetListOfStoredAnalysisRunTimeStamps(host.Doc));
        }

        [Fact]
        public void RibbonButtonSubmitsANewRunAndMonitorsItOnIdling()
        {
            using var host = new TestHost();
            MeteringClient.GiveCredits(Environment.UserName, 100000);

            // The delegate answers each form the button opens with OK, so a new run is started.
            Result result = host.PressButton(form => WinForms.DialogResult.OK);   // Run New Analysis, Start

            Assert.Equal(Result.Succeeded, result);
            string run = Assert.Single(LARDataAccess.GetListOfStoredAnalysisRunTimeStamps(host.Doc));
            // The run is only submitted: it waits as JobPending, yet the rooms already carry the
            // result parameter and a schedule exists.
            Assert.Equal(AnalysisRunStatus.JobPending, LARDataAccess.GetRunStatus(host.Doc, run));
            Assert.All(Rooms(host.Doc), r => Assert.NotNull(r.LookupParameter(TotalWithin)));
            Assert.NotEmpty(new FilteredElementCollector(host.Doc).OfClass(typeof(ViewSchedule)).ToElements());
            // The button leaves an idling handler registered to watch the submitted jobs.
            Assert.True(host.UIApp.HasIdlingHandlers);

            // Revit's idle loop: the handler's first check (at most every 20 s) stores the submitted jobs' ids
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // The loop ends when the handler unregisters, when job infos appear for the run (-1
            // passed as version), or after 30 s, longer than the handler's 20 s interval.
            while (host.UIApp.HasIdlingHandlers && LARDataAccess.GetFloorJobsInfos(host.Doc, run, -1).Count == 0 && watch.Elapsed.TotalSeconds < 30)
            {
                // RaiseIdling fires the idling event as Revit's idle loop would; the 250 ms sleep
                // lets real time pass toward the handler's interval.
                host.UIApp.RaiseIdling();
                Thread.Sleep(250);
            }
            Assert.NotEmpty(LARDataAccess.GetFloorJobsInfos(host.Doc, run, -1));
            Assert.True(host.UIApp.HasIdlingHandlers);   // jobs still running: it keeps watching
        }

        [Fact]
        public void ActivatingA3DViewTracksTheSectionBoxOfTheViewWithResults()
        {
            using var host = new TestHost();
            MeteringClient.GiveCredits(Environment.UserName, 100000);
            // A finished run is needed first, so that one 3D view holds results and the others do
            // not.
            Assert.Equal(LightAnalysisCalculationStatus.Success, LightAnalysisCommand.AnalyzeLighting(host.UIApp, new LightAnalysisSettings()));
            string run = LARDataAccess.GetRunResultsInMemory(host.Doc);
            var views = new FilteredElementCollector(host.Doc).OfClass(typeof(View3D)).Cast<View3D>().ToList();
            // Single requires exactly one 3D view with results; First takes any view without them.
            View3D withResults = views.Single(AVFUtil.AreResultsInView), plain = views.First(v => !AVFUtil.AreResultsInView(v));
            var addIn = new LightAnalysisCommand();

            // Tracking a view without results, then toggling the box of the results view, must
            // leave the results valid.
            addIn.Track3dSectionBox(host.Doc, plain);          // a 3D view without results is activated
            ToggleSectionBox(withResults);
            Assert.False(LARDataAccess.GetResultsInvalid(host.Doc, run));

            // a second model of the session, whose updater is registered too, is closed: the updater serves this one on
            string other = Path.Combine(host.Folder, "Other.rvt");
            // The second model is a copy of this one, placed in the host's folder.
            File.Copy(host.ModelPath, other);
            Document otherDoc = host.UIApp.OpenAndActivateDocument(other).Document;
            // The updater is registered for the second model as well, so closing that model is the
            // case under test.
            ModelDataUtil.RegisterDaylightingAnalysisStatusUpdater(otherDoc, host.UIApp.ActiveAddInId);
            otherDoc.Close(false);

            // Once the results view itself is tracked, toggling its section box must mark the
            // results invalid but not the schedule.
            addIn.Track3dSectionBox(host.Doc, withResults);    // the view with results is activated
            ToggleSectionBox(withResults);
            Assert.True(LARDataAccess.GetResultsInvalid(host.Doc, run));
            Assert.False(LARDataAccess.GetScheduleOutdated(host.Doc, run));   // the section box, not the rooms, changed
        }

        /// <summary>
        /// Flips the view's section box inside its own transaction, the model change the tracking
        /// reacts to.
        /// </summary>
        static void ToggleSectionBox(View3D view)
        {
            using var t = new Transaction(view.Document, "section box");
            t.Start();
            view.IsSectionBoxActive = !view.IsSectionBoxActive;
            t.Commit();
        }

        [Fact]
        public void LogCommandFlushesBothLogs()
        {
            using var host = new TestHost();
            // One second earlier, so a log written in the same second as the start, under coarse
            // file times, still counts.
            DateTime start = DateTime.Now.AddSeconds(-1);
            RemoveFloors(host.Doc);
            // Without floors the run stops at NoFloorsDefined, yet it still writes the main log.
            LightAnalysisCommand.AnalyzeLighting(host.UIApp, new LightAnalysisSettings());   // a short run writes the main log
            LightAnalysis.SubscribeToIdling(host.UIApp);                                      // starts the process log
            // Revit makes the command from its class name, as the add-in manifest gives it
            var command = (IExternalCommand)Activator.CreateInstance(typeof(LightAnalysisCommand).Assembly.GetType("LightThresholds.LightResults"));
            string message = "";

            // The command data carries the host's UI application and active view; the element set
            // is empty.
            Assert.Equal(Result.Succeeded, command.Execute(new ExternalCommandData { Application = host.UIApp, View = host.UIDoc.ActiveView }, ref message, new ElementSet()));
            string logs = Path.Combine(LAUtility.LARInfoFileMgr.GetDefaultLAPath(), "Office");
            // Exactly two PostAnalysis logs written since the start must be in the Office folder:
            // the main log and the process log.
            Assert.Equal(2, Directory.GetFiles(logs, "PostAnalysis_*.txt").Count(f => File.GetLastWriteTime(f) >= start));
        }

        [Fact]
        public void StartUpFailsAtTheRibbonIconOnMonoAndShutDownStillSucceeds()
        {
            using var host = new TestHost();
            var app = new UIControlledApplication(host.UIApp);
            var addIn = new LightAnalysisCommand();

            var failure = Assert.Throws<FileNotFoundException>(() => addIn.OnStartup(app));   // WPF is not part of Mono
            // The missing assembly's name may be in the message or in FileName, so both are
            // searched.
            Assert.Contains("PresentationCore", failure.Message + failure.FileName);
            // OnShutdown must return Succeeded even though OnStartup threw part way through.
            Assert.Equal(Result.Succeeded, addIn.OnShutdown(app));
        }
    }
}
