/*
 * Tests the lighting add-in end to end through TestHost, in four areas: converting stored data
 * from an older layout, reloading saved runs, recording and replaying a study, and exporting point
 * results to CSV. TestHost stands in for the user: pressing the ribbon button takes a callback
 * that answers each shown form, TaskDialog answers are queued beforehand, and the idle check is
 * called directly instead of waiting for Revit's Idling. ReadyRun is the shared start: it gives
 * credits, submits a run and polls until the run is paid and READY_TO_PRESENT. RecordStudy and the
 * CSV test then call AnalyzeLighting with a user setting turned on. Much of the state is
 * process-wide: user settings, the run manager keyed by the document's hash code, the answer
 * queue, environment variables and static LightAnalysis fields. The tests reset settings and clear
 * answers after use, and they delete the raw result and CSV files they write outside the test
 * folder once those are checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using CCManager;
using LightThresholds;
using LightThresholds.UI;
using ThresholdResults;
using Xunit;
using User = LightThresholds.Properties.Settings;
using Form = System.Windows.Forms.Form;

namespace LightingAnalysis.Tests
{
    /// <summary>Jobs 11-14: model check and conversion, recording and replaying a study, CSV point export.</summary>
    public class ModelAndStudyTests
    {
        // Legacy schemas the converter reads (GUIDs and fields as ExtensibleStorageUtil knows them).
        static readonly Guid LeedParamsV1 = new Guid("14491FC1-6D67-4403-A2DF-EE6AC4D53BF8");
        /// <summary>
        /// The test writes a level's point under V1, and the command must remove it from V1 and
        /// rewrite it under V2. ResultPointV1 is the sub-schema of V1's point array.
        /// </summary>
        static readonly Guid LevelResultsV1 = new Guid("387322BC-5685-4369-8C9D-C00E553E53F5");
        static readonly Guid LevelResultsV2 = new Guid("485B3E7B-826D-4FAF-BB13-765D5D747AEB");
        static readonly Guid ResultPointV1 = new Guid("B0608221-C3D5-4D49-9704-A2B56365396B");

        /// <summary>
        /// Builds a model the way an older add-in stored it: thresholds on the project information,
        /// run settings through ExtensibleStorageUtil, one result point on a level and a plan view
        /// under the older name. Starting the command must then turn all of it into a single stored
        /// run.
        /// </summary>
        [Fact]
        public void ModelCheckConvertsOlderStorageAndViews()
        {
            using var host = new TestHost();
            Document doc = host.Doc;
            Level level = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().First();
            // Only the floor's id is used, for the one floor job record written below.
            ElementId floorId = new FilteredElementCollector(doc).OfClass(typeof(Floor)).FirstElement().Id;
            using (var t = new Transaction(doc, "older add-in version"))
            {
                t.Start();
                // The field names and spec types must match what the converter reads. Thresholds
                // are set from lux into internal units, and the converted run reports them as 250
                // and 2500.
                Schema parms = LegacySchema(LeedParamsV1, "LEEDAnalysisParameters", b =>
                {
                    b.AddSimpleField("MinThreshold", typeof(double)).SetSpec(SpecTypeId.Illuminance);
                    b.AddSimpleField("MaxThreshold", typeof(double)).SetSpec(SpecTypeId.Illuminance);
                    b.AddSimpleField("DaylightStatus", typeof(int));
                    b.AddSimpleField("AnalysisDate", typeof(string));
                });
                var p = new Entity(parms);
                p.Set("MinThreshold", 250.0, UnitTypeId.Lux);
                p.Set("MaxThreshold", 2500.0, UnitTypeId.Lux);
                // The converted run keeps Complete as its run status, while its results are marked
                // invalid and the document's daylighting status is set to InValid.
                p.Set("DaylightStatus", (int)AnalysisResultsStatus.Complete);
                p.Set("AnalysisDate", "2015-03-01 10:00");
                doc.ProjectInformation.SetEntity(p);

                // The analysis type is written as the string IlluminanceStatic, yet the converted
                // run reports AnalysisType.Custom.
                ExtensibleStorageUtil.SetAnalysisType(doc, "IlluminanceStatic");
                ExtensibleStorageUtil.SetQualityFlag(doc, "low");
                ExtensibleStorageUtil.SetAnalysisTimes(doc, "09/21/2010 09:00", "09/21/2010 15:00", true);
                ExtensibleStorageUtil.SetSolarValues(doc, 500, 600, 100, 450, 550, 90);
                ExtensibleStorageUtil.SetAnalysisPlaneHeight(doc, 2.5);
                ExtensibleStorageUtil.SetAnalysisId(doc, "legacy-analysis");
                ExtensibleStorageUtil.SetFloorJobInfo(doc, new List<FloorJobInfo> { new FloorJobInfo("legacy-job", floorId, 1, "", "old.sdf", true) });

                Schema point = LegacySchema(ResultPointV1, "LEEDAnalysisResults", b =>
                {
                    b.AddSimpleField("Location", typeof(XYZ)).SetSpec(SpecTypeId.Length);
                    b.AddSimpleField("Illuminance", typeof(double)).SetSpec(SpecTypeId.Illuminance);
                });
                Schema levelSchema = LegacySchema(LevelResultsV1, "LEEDAnalysisResultsLevel", b =>
                {
                    // The array's sub-schema GUID must be that of the point schema built just
                    // above, or the point entity could not be stored in the array.
                    b.AddArrayField("LevelResults", typeof(Entity)).SetSubSchemaGUID(ResultPointV1);
                    b.AddSimpleField("ResultsCurrent", typeof(bool));
                });
                var pt = new Entity(point);
                pt.Set("Location", new XYZ(10, 20, 3), UnitTypeId.Feet);
                pt.Set("Illuminance", 450.0, UnitTypeId.Lux);
                var levelResults = new Entity(levelSchema);
                levelResults.Set<IList<Entity>>("LevelResults", new List<Entity> { pt });
                levelResults.Set("ResultsCurrent", true);
                level.SetEntity(levelResults);

                ViewFamilyType planType = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                    .First(v => v.ViewFamily == ViewFamily.FloorPlan);
                // The view is named with the older format, which takes only the level name.
                // Afterwards no view may carry that name, and one named with the current format,
                // which adds the view name prefix, must exist.
                ViewPlan.Create(doc, planType.Id, level.Id).Name = string.Format(ThresholdResultsResources.ViewPlanNameNew0, level.Name);
                t.Commit();
            }

            // The user starts the command on the older model and closes the run list.
            Assert.Equal(Result.Succeeded, host.PressButton(form => DialogResult.Cancel));

            // Conversion yields exactly one stored run, and every later LARDataAccess query
            // identifies that run by this timestamp string.
            string stamp = Assert.Single(LARDataAccess.GetListOfStoredAnalysisRunTimeStamps(doc));
            Assert.StartsWith("10/25/2016 ", stamp);     // a historical run
            Assert.Equal(AnalysisType.Custom, LARDataAccess.GetLARAnalysisType(doc, stamp));
            Assert.Equal(AnalysisRunStatus.Complete, LARDataAccess.GetRunStatus(doc, stamp));
            Assert.Equal((250.0, 2500.0), (LARDataAccess.GetMinThreshold(doc, stamp), LARDataAccess.GetMaxThreshold(doc, stamp)));
            Assert.True(LARDataAccess.GetResultsInvalid(doc, stamp));
            Assert.Equal("legacy-job", Assert.Single(LARDataAccess.GetFloorJobsInfos(doc, stamp, 1)).JobId);
            Assert.Equal(2, LARDataAccess.GetEnvironments(doc, stamp).Count);
            Assert.Equal((int)AnalysisResultsStatus.InValid, ExtensibleStorageUtil.GetDaylightingAnalysisStatus(doc));
            // The converted run is also loaded into the in-memory run manager, which lists runs by
            // the document's hash code.
            Assert.Contains(LightAnalysis.AnalysisMgr.GetAllAnalysisRunInfosForDoc(doc.GetHashCode()), r => r.GetAnalysisTimeStamp() == stamp);

            // level results: the old point kept in the current schema, its illuminance as the second time's value
            Assert.False(level.GetEntity(Schema.Lookup(LevelResultsV1)).IsValid());
            Entity converted = level.GetEntity(Schema.Lookup(LevelResultsV2));
            Entity convertedPoint = Assert.Single(converted.Get<IList<Entity>>("LevelResults"));
            Assert.Equal((0.0, 450.0), (convertedPoint.Get<double>("Illuminance9am"), convertedPoint.Get<double>("Illuminance3pm")));

            // the old plan view has the current name
            Assert.Contains(new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).ToElements(),
                v => v.Name == string.Format(ThresholdResultsResources.ViewPlanNameNew, ThresholdResultsResources.ViewNamePrefix, level.Name));
            Assert.DoesNotContain(new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).ToElements(),
                v => v.Name == string.Format(ThresholdResultsResources.ViewPlanNameNew0, level.Name));
        }

        /// <summary>
        /// Checks that runs are rebuilt from the model's storage after Reopen. The manager then
        /// holds a new object whose type, status, quality, thresholds, environments and job ids
        /// equal the saved run's, with the submitting user and version 2 filled in.
        /// </summary>
        [Fact]
        public void ModelCheckLoadsTheRunsSavedInTheModel()
        {
            using var host = new TestHost();
            AnalysisRunInfoLive run = ReadyRun(host);
            host.Reopen();

            Assert.Equal(Result.Succeeded, host.PressButton(form => DialogResult.Cancel));

            AnalysisRunInfoLive loaded = Assert.Single(LightAnalysis.AnalysisMgr.GetAllAnalysisRunInfosForDoc(host.Doc.GetHashCode()));
            Assert.NotSame(run, loaded);
            Assert.Equal(run.GetAnalysisTimeStamp(), loaded.GetAnalysisTimeStamp());
            Assert.Equal((AnalysisType.Custom, AnalysisRunStatus.READY_TO_PRESENT, run.JobQuality), (loaded.AnalysisType, loaded.RunStatus, loaded.JobQuality));
            Assert.Equal((run.MinThreshold, run.MaxThreshold), (loaded.MinThreshold, loaded.MaxThreshold));
            Assert.Equal(run.Environments.Count, loaded.Environments.Count);
            Assert.Equal(run.FloorJobsInfos.Select(j => j.JobId), loaded.FloorJobsInfos.Select(j => j.JobId));
            Assert.Equal((Environment.UserName, 2), (loaded.UserIdOnSubmit, loaded.Version));
        }

        /// <summary>
        /// Generating results with SaveRawResultsLocal on writes analysisInfo.json and one
        /// &lt;jobId&gt;.exr.json per job into the host's folder. The raw .exr files go to the
        /// add-in's default path, which is outside the test folder, so they are deleted here.
        /// </summary>
        [Fact]
        public void RecordingAStudyWritesItsFilesBesideTheModel()
        {
            using var host = new TestHost();
            AnalysisRunInfoLive run = RecordStudy(host);

            RecordedAnalysisInfo info = ReadRecordedInfo(host.Folder);
            Assert.Equal(("1", Environment.UserName, AnalysisUtil.AnalysisTypeDisplayNameMap[AnalysisType.Custom]), (info.Version, info.UserId, info.AnalysisName));
            // Cost and credits are only bounded: any positive cost below the 1000 credits ReadyRun
            // gives passes.
            Assert.True(info.AnalysisCost > 0 && info.AvailableCredits > info.AnalysisCost);
            Assert.Equal(run.FloorJobsInfos.Select(j => j.JobId).OrderBy(id => id), info.JobInfos.Select(j => j.Id).OrderBy(id => id));
            Assert.All(info.JobInfos, j => Assert.Equal(2, j.Version));
            foreach (RecordedAnalysisInfo.JobInfo job in info.JobInfos)
            {
                string text = File.ReadAllText(Path.Combine(host.Folder, job.Id + ".exr.json"));
                Assert.Contains(job.Id, text);
                // A job file must contain no "http" text anywhere.
                Assert.DoesNotContain("http", text);
            }
            Assert.All(info.JobInfos, job => Assert.True(File.Exists(RawResultFile(job.Id))));   // the raw results kept on this computer
            DeleteRawResults(info);
        }

        /// <summary>
        /// Replays a recorded study on a second host. The recording's json files are copied beside
        /// the new model, the service results folder points at the recording's, and a journal is
        /// set as replaying. Pressing Start must then give a ready run built from the recorded job
        /// ids.
        /// </summary>
        [Fact]
        public void ReplayingARecordedStudyUsesItsRecordedResults()
        {
            using var recording = new TestHost();
            RecordStudy(recording);
            RecordedAnalysisInfo recorded = ReadRecordedInfo(recording.Folder);
            DeleteRawResults(recorded);   // not used: the service still has the results

            // The replay server: the model with the recorded files beside it, Revit replaying a journal.
            using var server = new TestHost();
            Environment.SetEnvironmentVariable("LIGHTING_RAAS_RESULTS", Path.Combine(recording.Folder, "raas"));   // the same cloud service
            // Counting the service folder's files before the run lets the count afterwards show
            // that the replay added nothing there.
            int serviceFiles = Directory.GetFiles(Path.Combine(recording.Folder, "raas"), "*", SearchOption.AllDirectories).Length;
            foreach (string file in Directory.GetFiles(recording.Folder, "*.json"))
                File.Copy(file, Path.Combine(server.Folder, Path.GetFileName(file)));
            Autodesk.Revit.ApplicationServices.Application.ReplayingJournal = Path.Combine(server.Folder, "journal.txt");

            Assert.Equal(Result.Succeeded, server.PressButton(form => DialogResult.OK));   // Run New Analysis, Start

            AnalysisRunInfoLive run = Assert.Single(LightAnalysis.AnalysisMgr.GetAllAnalysisRunInfosForDoc(server.Doc.GetHashCode()));
            Assert.Equal(AnalysisRunStatus.READY_TO_PRESENT, run.RunStatus);
            // The ids must match in the recorded order, both in memory and in the run stored in
            // the model, which is read with version 2.
            Assert.Equal(recorded.JobInfos.Select(j => j.Id), run.FloorJobsInfos.Select(j => j.JobId));
            Assert.Equal(recorded.JobInfos.Select(j => j.Id),
                LARDataAccess.GetFloorJobsInfos(server.Doc, run.GetAnalysisTimeStamp(), 2).Select(j => j.JobId));
            Assert.Equal(serviceFiles, Directory.GetFiles(Path.Combine(recording.Folder, "raas"), "*", SearchOption.AllDirectories).Length);   // nothing sent to the service

            // The journal then opens the run's results.
            Assert.Equal(Result.Succeeded, server.PressButton(TestHost.SelectFirstRun));
            // Opening the results sets the document's in-memory results to this run's timestamp
            // and fills room parameters. At least one room must have a positive share within both
            // thresholds.
            Assert.Equal(run.GetAnalysisTimeStamp(), LARDataAccess.GetRunResultsInMemory(server.Doc));
            Assert.Contains(new FilteredElementCollector(server.Doc).OfClass(typeof(Autodesk.Revit.DB.Architecture.Room)).ToElements(),
                room => room.LookupParameter(ResourcesNL.BothPercentWithin)?.AsDouble() > 0);
            LightAnalysis.autoSave = false;   // the journal's answers chose to save the model (kept by the add-in for the session)
        }

        /// <summary>
        /// Point results are exported for one analysis after SavePointResultsLocal is set, and the
        /// setting then clears itself. A SolarAccess run writes no CSV files, even with the setting
        /// on.
        /// </summary>
        [Fact]
        public void PointResultsAreExportedToCsvOnceAndNeverForAggregateTypes()
        {
            using var host = new TestHost();
            AnalysisRunInfoLive run = ReadyRun(host);
            User.Default.SavePointResultsLocal = true;

            Assert.Equal(LightAnalysisCalculationStatus.Success, LightAnalysisCommand.AnalyzeLighting(host.UIApp, new LightAnalysisSettings()));

            // Each kind of export is a separate file named after the run. Reading a file deletes
            // it, so exports do not pile up in the shared default folder.
            string[] floorPoints = ReadAndDeleteCsv(run, "FloorPoints");
            string[] roomPoints = ReadAndDeleteCsv(run, "RoomPoints");
            string[] roomAverages = ReadAndDeleteCsv(run, "RoomAvg");
            // Floor rows keep an empty fourth header, so both point layouts have nine columns:
            // level id and name, element id and name, X, Y, Z and one illuminance for each time.
            Assert.Equal("LevelId,LevelName,FloorId,,X,Y,Z,Illum0,Illum1", floorPoints[0]);
            Assert.Equal("LevelId,LevelName,RoomId,RoomName,X,Y,Z,Illum0,Illum1", roomPoints[0]);
            Assert.Equal("LevelId,LevelName,RoomId,RoomName,Average0,Average1", roomAverages[0]);
            Assert.True(floorPoints.Length > 1 && roomPoints.Length > 1);
            Assert.All(floorPoints.Skip(1).Concat(roomPoints.Skip(1)), row => Assert.Equal(9, row.Split(',').Length));
            // one average row for each room with points
            Assert.Equal(roomPoints.Skip(1).Select(row => row.Split(',')[2]).Distinct().OrderBy(id => id),
                roomAverages.Skip(1).Select(row => row.Split(',')[2]).OrderBy(id => id));
            Assert.False(User.Default.SavePointResultsLocal);   // a one-shot setting

            System.Threading.Thread.Sleep(1000);   // runs are keyed by their start time (seconds)
            AnalysisRunInfoLive solarAccess = ReadyRun(host, AnalysisType.SolarAccess);
            User.Default.SavePointResultsLocal = true;

            // The manager lists the newest run first, so AnalyzeLighting now works on the solar
            // access run.
            Assert.Same(solarAccess, LightAnalysis.AnalysisMgr.GetAllAnalysisRunInfosForDoc(host.Doc.GetHashCode()).First());
            Assert.Equal(LightAnalysisCalculationStatus.Success, LightAnalysisCommand.AnalyzeLighting(host.UIApp, new LightAnalysisSettings()));

            // Kind "*" turns the file name into a wildcard that matches every export kind for this
            // run, so an empty result means no export of any kind was written.
            Assert.Empty(Directory.GetFiles(ExportFolder, CsvName(solarAccess, "*")));
            Assert.False(User.Default.SavePointResultsLocal);
        }

        /// <summary>
        /// Exports go under the add-in's default path, not the host's folder, so they outlive the
        /// host unless deleted.
        /// </summary>
        static string ExportFolder => Path.Combine(LAUtility.LARInfoFileMgr.GetDefaultLAPath(), "Exports");

        /// <summary>
        /// The type's display name and a double underscore come first, then the kind, then the
        /// timestamp with every ':' and '/' turned into '_' so it can be part of a file name.
        /// </summary>
        static string CsvName(AnalysisRunInfoLive run, string kind) =>
            AnalysisUtil.AnalysisTypeDisplayNameMap[run.AnalysisType] + "__" + kind + "_" + run.GetAnalysisTimeStamp().Replace(":", "_").Replace("/", "_") + ".csv";

        /// <summary>
        /// File.ReadAllLines throws if the export is missing, so an absent file fails the test at
        /// this point.
        /// </summary>
        static string[] ReadAndDeleteCsv(AnalysisRunInfoLive run, string kind)
        {
            string path = Path.Combine(ExportFolder, CsvName(run, kind));
            string[] lines = File.ReadAllLines(path);
            File.Delete(path);
            return lines;
        }

        /// <summary>
        /// A submitted run whose jobs are complete and paid: the ribbon button (Run New Analysis, Start), then the
        /// monitoring checks the program makes on Idling, accepting the charge of credits the test gives.
        /// </summary>
        static AnalysisRunInfoLive ReadyRun(TestHost host, AnalysisType type = AnalysisType.Custom)
        {
            // The credits go to the current Windows user, the same id a run records as its
            // submitter, so the charge accepted later can be paid.
            MeteringClient.GiveCredits(Environment.UserName, 1000);
            Assert.Equal(Result.Succeeded, host.PressButton(form =>
            {
                // Only the analysis settings form gets a type, set through its first combo box by
                // display name; every other form is simply answered OK.
                if (form is LeedAnalysisForm)
                    form.Controls.OfType<ComboBox>().First().SelectedItem = AnalysisUtil.AnalysisTypeDisplayNameMap[type];
                return DialogResult.OK;
            }));
            // The newest run is first in the manager's list, so this is the run just submitted.
            AnalysisRunInfoLive run = LightAnalysis.AnalysisMgr.GetAllAnalysisRunInfosForDoc(host.Doc.GetHashCode()).First();
            Assert.Equal(type, run.AnalysisType);
            // At most five forced polls are made, stopping as soon as the run is ready. The
            // assertion after the loop fails if five were not enough.
            for (int poll = 0; poll < 5 && run.RunStatus != AnalysisRunStatus.READY_TO_PRESENT; poll++)
            {
                // Answers are cleared before each one is queued, so an answer one poll left unused
                // is not taken by a different dialog in the next poll.
                TaskDialog.ClearAnswers();
                TaskDialog.QueueAnswer(TaskDialogResult.CommandLink2);   // accept the charge, without saving
                LightAnalysis.OnIdleCheckForResults(host.UIApp, forceUpdate: true, noDelay: true);
            }
            // Cleared again so that no leftover answer reaches the caller's next dialog.
            TaskDialog.ClearAnswers();
            Assert.Equal(AnalysisRunStatus.READY_TO_PRESENT, run.RunStatus);
            return run;
        }

        /// <summary>A ready run's results generated (by a calling program) with SaveRawResultsLocal: the study recorded beside the model.</summary>
        static AnalysisRunInfoLive RecordStudy(TestHost host)
        {
            LightAnalysis.RecordedAnalysisInfo = null;   // the record of a new Revit session
            AnalysisRunInfoLive run = ReadyRun(host);
            // With this user setting on, the next AnalyzeLighting writes the recorded files that
            // the recording tests read.
            User.Default.SaveRawResultsLocal = true;
            TaskDialog.QueueAnswer(TaskDialogResult.Yes);   // keep the raw results
            Assert.Equal(LightAnalysisCalculationStatus.Success, LightAnalysisCommand.AnalyzeLighting(host.UIApp, new LightAnalysisSettings()));
            TaskDialog.ClearAnswers();
            return run;
        }

        /// <summary>
        /// Raw results are stored as &lt;jobId&gt;.exr in the add-in's default path.
        /// </summary>
        static string RawResultFile(string jobId) => Path.Combine(LAUtility.LARInfoFileMgr.GetDefaultLAPath(), jobId + ".exr");

        /// <summary>
        /// Only files named by the recorded job ids are deleted. File.Delete raises no error when a
        /// file is already gone.
        /// </summary>
        static void DeleteRawResults(RecordedAnalysisInfo info)
        {
            foreach (RecordedAnalysisInfo.JobInfo job in info.JobInfos)
                File.Delete(RawResultFile(job.Id));
        }

        /// <summary>
        /// Uses the data contract JSON serializer, so the file's member names must match
        /// RecordedAnalysisInfo's data contract.
        /// </summary>
        static RecordedAnalysisInfo ReadRecordedInfo(string folder)
        {
            using var stream = File.OpenRead(Path.Combine(folder, "analysisInfo.json"));
            return (RecordedAnalysisInfo)new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(RecordedAnalysisInfo)).ReadObject(stream);
        }

        /// <summary>
        /// Revit keeps registered schemas for the whole session, and another test may already have
        /// built this GUID, so the registered schema is returned if there is one. Otherwise a
        /// public schema is built with the given name and fields.
        /// </summary>
        static Schema LegacySchema(Guid guid, string name, Action<SchemaBuilder> addFields)
        {
            Schema schema = Schema.Lookup(guid);
            if (schema != null)
                return schema;
            SchemaBuilder builder = ExtensibleStorageUtil.CreatePublicSchemaBuilder(guid, name);
            addFields(builder);
            return builder.Finish();
        }
    }
}
