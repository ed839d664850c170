/*
 * Submits a lighting analysis to the cloud rendering service and, for recorded studies, replays
 * saved results in place of a live submission. RenderInCloud exports the 3D analysis view, builds
 * environments, and splits them into scenes of at most maxEnvironmentsPerSensor environments each.
 * AddSceneToHeader fills each scene with one or more renderings per floor from RenderFloor. The
 * header is then either uploaded or, when UseSavedResultsForStudy is set, used to create
 * placeholder jobs that ProcessRecordedResults later fills from result files.
 * WaitForAndProcessAutomatedStudyResults polls the document's analysis run until it completes.
 * Analysis runs are looked up by the Revit document's hash code, and most steps share
 * _revitDocument, analysisManager and RecordedAnalysisInfo.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using User = LightThresholds.Properties.Settings;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System;
using System.Collections.Generic;
using System.Reflection;
using CCManager;
using ThresholdResults;
using Task = System.Threading.Tasks.Task;
using Environment = InsightRaaS.Environment;
using Result = InsightRaaS.Result;
using LAUtility;
using InsightRaaS;
using LightThresholds.UI;
using JobMonitor;

namespace LightThresholds
{
    public partial class LightAnalysis
    {
        /// <summary>
        /// Checks <c>OnIdle</c> for analysis results to have completed. If the analysis is complete, it processes the results.
        /// </summary>
        /// <remarks>
        /// <para>We need to wait for the results to be completed before continuing in the current sequential analysis pathway.</para>
        /// <para>Responsible for:</para>
        /// <para>- Checking the job status of the analysis until it is complete</para>
        /// <para>- Processing the results when we detect the analysis is done</para>
        /// </remarks>
        /// <returns></returns>
        public LightAnalysisCalculationStatus WaitForAndProcessAutomatedStudyResults()
        {
            // Every exit path of the loop overwrites this value, so the initial Success is only a
            // default.
            LightAnalysisCalculationStatus ret = LightAnalysisCalculationStatus.Success;

            // make sure we wait for results before continuing
            bool waitingForResults = true;
            // Blocks the calling thread, polling once per second while the run is JobPending; the
            // loop only ends on a missing run, a placeholder run, a completed status or any other
            // status.
            while (waitingForResults)
            {
                // Analysis runs are keyed by the hash code of the Revit document object, so the
                // same key must be used everywhere runs are stored and read.
                int docId = _revitDocument.GetHashCode();
                List<AnalysisRunInfoLive> analysisInfos = analysisManager.GetAllAnalysisRunInfosForDoc(docId);

                // Have to have one analysis run
                if (analysisInfos.Count() <= 0)
                {
                    // An empty list means no run was ever registered for this document, so there
                    // is nothing to wait for.
                    RDALogger.LogMessage(RDALogger.MainLog, "Failed to start a lighting analysis job.", 0, false);

                    ret = LightAnalysisCalculationStatus.JobFailedToStart;
                    waitingForResults = false; // jump out of "results pending" loop
                }
                else
                {
                    // Only the first run is inspected; any further runs for the document are
                    // ignored here.
                    AnalysisRunInfoLive runJobsInfo = analysisInfos.First();

                    // A DocumentGuid equal to the RunNewAnalysis resource marks a run entry that
                    // never received a submitted job.
                    if (runJobsInfo.DocumentGuid == LightThresholdsResources.RunNewAnalysis)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "A valid analysis job should have been started but was not found.", 0, false);

                        ret = LightAnalysisCalculationStatus.InvalidAnalysisJob;
                        waitingForResults = false; // jump out of "results pending" loop
                    }
                    else
                    {
                        // Runs on every pass, before RunStatus is examined below.
                        OnIdleCheckForResults(_revitUIApp, true, false);

                        // If the job is done start processing the results. Need to use the view
                        // information for the job, not the current document view name.
                        if (runJobsInfo.RunStatus == AnalysisRunStatus.Complete
                            || runJobsInfo.RunStatus == AnalysisRunStatus.CompletedWithWarnings
                            || runJobsInfo.RunStatus == AnalysisRunStatus.CompletedWithErrors)
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "The analysis job completed and the results will now be processed.", 0, false);

                            // Complete, CompletedWithWarnings and CompletedWithErrors all lead
                            // here, and whatever RunAnalysis returns becomes this method's result.
                            ret = RunAnalysis(_revitUIApp);
                            waitingForResults = false; // jump out of "results pending" loop
                        }
                        else if (runJobsInfo.RunStatus == AnalysisRunStatus.JobPending)
                        {
                            // Job is still running - sleep it off
                            System.Threading.Thread.Sleep(1000);
                        }
                        else
                        {
                            // Any status that is neither one of the three completed states nor
                            // JobPending is treated as a failed job.
                            RDALogger.LogMessage(RDALogger.MainLog, "The analysis job failed and is no longer being processed.", 0, false);

                            ret = LightAnalysisCalculationStatus.AnalysisJobFailed;
                            waitingForResults = false; // jump out of "results pending" loop
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Recording happens only when the SaveRawResultsLocal setting is on, no journal is
        /// replaying and the study is not already using saved results, so a replay never overwrites
        /// its own recording.
        /// </summary>
        public static bool IsRecordingAnalysis()
        {
            return User.Default.SaveRawResultsLocal && !BrowserUtility.IsJournalReplaying() && !UseSavedResultsForStudy;
        }

        /// <summary>
        /// Both conditions are needed: a journal replay without UseSavedResultsForStudy still runs
        /// a live analysis.
        /// </summary>
        public static bool IsReplayingRecordedAnalysis()
        {
            return BrowserUtility.IsJournalReplaying() && UseSavedResultsForStudy;
        }

        public static string GetLocalResultsPath()
        {
            // Recorded results sit next to the document being replayed; otherwise results go to
            // the default location from LARInfoFileMgr.
            if (UseSavedResultsForStudy)
            {
                return Path.GetDirectoryName(_revitDocument.PathName);
            }
            else
            {
                return LARInfoFileMgr.GetDefaultLAPath();
            }
        }

        private RecordedAnalysisInfo LoadAnalysisInfo()
        {
            // Read the analysisInfo.json file if it exists
            RecordedAnalysisInfo info = new RecordedAnalysisInfo();
            // If the document path or analysisInfo.json does not exist, the default-constructed
            // info is returned unchanged.
            string docPath = _revitDocument.PathName;
            if (File.Exists(docPath))
            {
                string infoPath = Path.Combine(Path.GetDirectoryName(docPath), "analysisInfo.json");
                if (File.Exists(infoPath))
                {
                    string info_json = File.ReadAllText(infoPath);
                    // The existing instance is passed in together with the JSON text, and the
                    // returned object replaces it.
                    info = JSONHelper.FromJson<RecordedAnalysisInfo>(info, info_json);
                }
            }

            // An empty Version covers a missing document, a missing file and JSON without a
            // version; the info is still returned, and ProcessRecordedResults rejects any version
            // other than "1".
            if (String.IsNullOrEmpty(info.Version))
            {
                RDALogger.LogMessage(RDALogger.MainLog, "- LoadAnalysisInfo: failed to load recorded analysis info", 0, false);
            }

            return info;
        }

        private void OverrideAnalysisDisplayName(String analysisRunName)
        {
            // Queries the runs for this document with the same flag pattern that
            // ProcessRecordedResults uses, and acts only when exactly one run matches.
            List<AnalysisRunInfoLive> analysisInfos = analysisManager.GetAnalysisRunInfos(_revitDocument.GetHashCode(), false, true, false, false, false, false);
            if (analysisInfos.Count() == 1)
            {
                AnalysisRunInfoLive runJobsInfo = analysisInfos.First();
                // Hair-space characters (U+200A) in the recorded name are replaced with '?' before
                // the name is set as the job dialog's display string.
                analysisRunName = analysisRunName.Replace('\u200A', '?'); // Swap the funny characters back to what we expect
                runJobsInfo.AnalysisJobInfoStringOverride = analysisRunName;
            }
            else
            {
                RDALogger.LogMessage(RDALogger.MainLog, "- OverrideAnalysisDisplayName: expected a single analysis run", 0, false);
            }
        }

        /// <summary>
        /// Applies recorded job ids and result files to the placeholder jobs that RenderInCloud
        /// created in replay mode. It proceeds only when there is exactly one run, the file count
        /// equals the job count, Version is "1" and JobInfos has the same count; for example, 3
        /// jobs need 3 files and 3 JobInfos. Otherwise it logs, or silently skips on a JobInfos
        /// mismatch, and nothing is processed.
        /// </summary>
        private void ProcessRecordedResults(int numResultFiles, IEnumerable<string> resultFileEntries)
        {
            // get the analysis run that tracks the jobs
            List<AnalysisRunInfoLive> analysisInfos = analysisManager.GetAnalysisRunInfos(_revitDocument.GetHashCode(), false, true, false, false, false, false);
            if (analysisInfos.Count() == 1)
            {
                AnalysisRunInfoLive runJobsInfo = analysisInfos.First();
                // These jobs were created with the id "temp_id", one per rendering in the first
                // scene, and get their real ids below.
                int numJobs = runJobsInfo.RDAJobMonitor.Jobs.Count();
                if (numResultFiles == numJobs)
                {
                    if (RecordedAnalysisInfo.Version == "1")
                    {
                        if (RecordedAnalysisInfo.JobInfos.Count() == numJobs)
                        {
                            // The display name is overridden before any results are processed, so
                            // the job dialog shows the recorded name.
                            OverrideAnalysisDisplayName(RecordedAnalysisInfo.AnalysisNameInJobDlg);

                            List<String> resultFiles = resultFileEntries.ToList();
                            // Jobs are matched to JobInfos by index, so the recorded order must
                            // match the order in which the placeholder jobs were created.
                            for (int j = 0; j < numJobs; ++j)
                            {
                                // The cast result is used without a null check, so every job in
                                // the monitor is expected to be a RaasJob.
                                RaasJob raasJob = runJobsInfo.RDAJobMonitor.Jobs[j] as RaasJob;
                                raasJob.Id = RecordedAnalysisInfo.JobInfos[j].Id;
                                raasJob.Version = RecordedAnalysisInfo.JobInfos[j].Version;

                                switch (raasJob.Version)
                                {
                                    case 1:
                                        // For version 1 the file is named after the job id, for
                                        // example "abc" becomes "abc.sdf.json", and the local file
                                        // path itself is stored as the result URL.
                                        String jobFileName = raasJob.Id + ".sdf.json";
                                        String sdfPath = resultFiles.Find(path => path.EndsWith(jobFileName));
                                        // Find returns null when no path ends with the name, and
                                        // File.Exists(null) is false, so a missing file is logged
                                        // and the job keeps no result URL.
                                        if (File.Exists(sdfPath))
                                        {
                                            raasJob.FullImageRemoteUrl = sdfPath;
                                        }
                                        else
                                        {
                                            RDALogger.LogMessage(RDALogger.MainLog, "- ProcessRecordedResults: failed to find result file for SDF job (" + jobFileName + ")", 0, false);
                                        }
                                        break;
                                    case 2:
                                        // For version 2 the file "<id>.exr.json" holds the URL as
                                        // text, so its contents, not its path, become the result
                                        // URL.
                                        jobFileName = raasJob.Id + ".exr.json";
                                        String outPath = resultFiles.Find(path => path.EndsWith(jobFileName));
                                        if (File.Exists(outPath))
                                        {
                                            raasJob.FullImageRemoteUrl = File.ReadAllText(outPath);
                                        }
                                        else
                                        {
                                            RDALogger.LogMessage(RDALogger.MainLog, "- ProcessRecordedResults: failed to find result file for EXR job (" + jobFileName + ")", 0, false);
                                        }
                                        break;
                                    default:
                                        RDALogger.LogMessage(RDALogger.MainLog, "- ProcessRecordedResults: unknown job results version (" + raasJob.Version.ToString() + ")", 0, false);
                                        // Returns at once, so jobs already updated keep their new
                                        // ids and neither processing pass below runs.
                                        return;
                                }
                            }

                            // First processing pass, made while the jobs still carry their
                            // original completion states.
                            OnIdleCheckForResults(_revitUIApp, false, true);
                            
                            // Clean up completion status and analysis status, only the Results have been set
                            for (int j = 0; j < numJobs; ++j)
                            {
                                RaasJob raasJob = runJobsInfo.RDAJobMonitor.Jobs[j] as RaasJob;
                                // Forcing each job to Complete and the run back to JobPending
                                // makes the second pass treat the recorded results as freshly
                                // finished.
                                raasJob.CurrentCompletionState = JobBase.CompletionState.Complete;
                            }
                            runJobsInfo.RunStatus = AnalysisRunStatus.JobPending;

                            // Second pass, which consumes the results prepared by the loop above.
                            OnIdleCheckForResults(_revitUIApp, false, true); // process the recorded results
                        }
                    }
                    else
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "- ProcessRecordedResults: unknown analysis results info version (" + RecordedAnalysisInfo.Version + ")", 0, false);
                    }
                }
                else
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "- ProcessRecordedResults: result file count (" + numResultFiles.ToString() + ") does not match the number of jobs (" + numJobs.ToString() + ")", 0, false);
                }
            }
        }

        public RenderHeader CreateEmptyRenderHeader()
        {
            // The third argument to LogMessage is the indent or detail level used throughout this
            // file: 0 for top level, higher for nested steps.
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1, false);

            var productVersion = Config.ProductVersion;
            // In replay the user id comes from the recording, so the header matches the recorded
            // submission; live runs pass an empty id.
            string userId = UseSavedResultsForStudy ? RecordedAnalysisInfo.UserId : "";
            return raas.MakeEmptyRenderHeader(consumerServicesKey, productVersion, false, userId);
        }

        /// <summary>
        /// Returns false if anything throws, and the header may then already hold a partially
        /// filled scene.
        /// </summary>
        public bool AddSceneToHeader(AnalysisRunInfoLive analysisRunJobsInfo, IList<DisplayLevel> levelsToExport, ref List<Environment> environsForScene, ref RenderHeader header, int sceneIndex = 0)
        {
            bool ret = false;
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 2, false);

            try
            {
                // Create an empty scene if we need to, this allows us to split up the DX10 renders in the cloud.
                AddNewSceneIfNeeded(header, sceneIndex);
                // The scene id joins the document id and the index, so scene 1 of document "d"
                // gets "d-1".
                header.Scenes[sceneIndex].SceneInfo.SceneId = (currentDocumentId + "-" + sceneIndex);
                View3D viewFor3dRender = viewManager.GetOrCreateViewForAnalysis(_revitDocument, true);
                string viewNameFor3dRender = viewFor3dRender.Name;

                // AnalysisPlane should be vary with levels since there are levels that are above others
                double analysisPlane = 32.0;
                // The 32.0 default is overwritten in both branches; each setting is divided by 12,
                // so a setting of 30 gives a plane height of 2.5.
                if (analysisRunJobsInfo.AnalysisType == AnalysisType.SolarAccess)
                { 
                    analysisPlane = User.Default.SolarAccessPlaneHeight / 12.0;
                }
                else
                {
                    analysisPlane = User.Default.AnalysisPlaneHeight / 12.0;
                }

                foreach (DisplayLevel level in levelsToExport)
                {
                    ElementId lvlId = level.ID;
                    // use the view to filter out the floors
                    IList<Floor> levelFloors = dataUtil.GetFloorsAtLevel(lvlId, viewFor3dRender, User.Default.UseLinkedFloors);
                    foreach (Floor floor in levelFloors)
                    {
                        // for each floor, gets a large bounding box overlapping it, to send to the analysis grid
                        IList<Rendering> renderings = RenderFloor(floor, viewNameFor3dRender, analysisRunJobsInfo.JobQuality, analysisPlane);
                        foreach (var rendering in renderings)
                        {
                            // Every rendering in this scene shares the same environment list
                            // instance.
                            rendering.ImageInfo.Energy.Environments = environsForScene;
                            header.Scenes[sceneIndex].Renderings.Add(rendering);

                            // The floor id is added once per rendering, so a floor split into
                            // several boxes appears several times in AllFloors.
                            analysisRunJobsInfo.AllFloors.Add(floor.Id);
                        }
                    }
                }

                ret = true;
            }
            catch (Exception e)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 0, false);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, e.Message), 0, true);
                ret = false;
            }

            return ret;
        }

        private static void AddNewSceneIfNeeded(RenderHeader header, int sceneIndex)
        {
            // Adds at most one scene, so callers must pass consecutive indices; an index more than
            // one past the end still leaves Scenes[sceneIndex] out of range, which throws at the
            // SceneId assignment and is caught by AddSceneToHeader.
            if (header.Scenes.Count < (sceneIndex + 1))
            {
                Scene scene = new Scene();
                scene.SceneInfo = new SceneInfo();
                scene.Renderings = new List<Rendering>();
                header.Scenes.Add(scene);
            }
        }

        /// <summary>
        /// Exports the current document to SPD format, creates a SDF file to upload to the rendering cloud,
        /// and submits the SDF file to the cloud for rendering.
        /// </summary>
        /// <param name="analysisRunJobsInfo"></param>
        /// <returns></returns>
        public bool RenderInCloud(AnalysisRunInfoLive analysisRunJobsInfo)
        {
            // Returns true only once the render task is accepted (not faulted or canceled); a
            // failed save of the analysis data afterward does not change that.
            bool ret = false;
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0, false);

            try
            {
                // First, get the SPD
                RenderSetting settings = new RenderSetting();
                string spdOut = "";

                View3D viewFor3dRender = viewManager.GetOrCreateViewForAnalysis(_revitDocument, true);

                RDALogger.LogMessage(RDALogger.MainLog, "ExportCurrentDocumentToSpd(view = " + viewFor3dRender.Name + ")", 1, false);
                string productVersion = Config.ProductVersion;
                
                // spdOut and settings are filled through ref, and spdOut is the payload later
                // uploaded with the header.
                Result r = raas.ExportCurrentDocumentToSpd(ref spdOut, ref settings, new List<string> { viewFor3dRender.Name }, productVersion);
                RDALogger.LogMessage(RDALogger.MainLog, "- ExportCurrentDocumentToSpd.Result = " + r.Message, 1, false);

                if (!r.Error)
                {
                    // next, create environments, either from console or UserDef
                    string selectedWeatherStation = "";
                    // CreateEnvironments fills the environments field used below and reports the
                    // selected weather station.
                    if (CreateEnvironments(analysisRunJobsInfo.AnalysisType, out selectedWeatherStation))
                    {
                        int numFloors = 0;
                        foreach (DisplayLevel level in exportLevels)
                        {
                            ElementId lvlId = level.ID;
                            // The floor count uses _viewSpd, while AddSceneToHeader collects
                            // floors through the analysis view, so the two counts can differ.
                            numFloors += dataUtil.GetNumFloorsAtLevel(lvlId, _viewSpd, User.Default.UseLinkedFloors);
                        }
                        // The floor limit only applies with more than 24 environments; for
                        // example, 30 environments and 101 floors show the warning and return
                        // false before anything is submitted.
                        if (environments.Count > 24)
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "Checking for to many Floors", 2, false);
                            if (numFloors > 100)
                            {
                                UI.TaskDialogEx LargeScaleDlg = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                LargeScaleDlg.TitleAutoPrefix = false;
                                LargeScaleDlg.MainInstruction = LightThresholdsResources.WarnTooManyFloors;
                                LargeScaleDlg.MainContent = String.Format(LightThresholdsResources.WarnTooManyFloorsMsg, numFloors);
                                LargeScaleDlg.Show();
                                RDALogger.LogMessage(RDALogger.MainLog, String.Format("- Too many floors ({0}), exiting", numFloors), 2, false);
                                return false;
                            }
                            RDALogger.LogMessage(RDALogger.MainLog, String.Format("- {0} floors OK, continuing", numFloors), 2, false);
                        }

                        // Create the analysis jobs view on the job status info
                        analysisRunJobsInfo.InitAnalysis();
                        analysisRunJobsInfo.Environments = environments;
                        analysisRunJobsInfo.UserDefinedTimes = (analysisRunJobsInfo.AnalysisType == AnalysisType.PointInTimeLighting);
                        analysisRunJobsInfo.WeatherStationOnSubmit = selectedWeatherStation;

                        analysisRunJobsInfo.DocumentNameOnSubmit = Path.GetFileNameWithoutExtension(_revitDocument.PathName);
                        var loc = _revitDocument.ActiveProjectLocation.GetSiteLocation();
                        var siteLoc = _revitDocument.SiteLocation;
                        analysisRunJobsInfo.PlaceNameOnSubmit = GetPlaceName(loc);
                        // Site latitude and longitude are converted from Revit internal units to
                        // degrees before being stored.
                        analysisRunJobsInfo.LatitudeOnSubmit = UnitUtils.ConvertFromInternalUnits(loc.Latitude, UnitTypeId.Degrees);
                        analysisRunJobsInfo.LongitudeOnSubmit = UnitUtils.ConvertFromInternalUnits(loc.Longitude, UnitTypeId.Degrees);
                        analysisRunJobsInfo.TimezoneOnSubmit = loc.TimeZone;
                        analysisRunJobsInfo.AnalysisPlaneHeight = GetAnalysisPlaneHeight(analysisRunJobsInfo.AnalysisType);

                        // Create an empty render header
                        RenderHeader header = CreateEmptyRenderHeader();
                        // The user id comes from the header built just above, so it is empty in
                        // live runs and recorded in replay.
                        analysisRunJobsInfo.UserIdOnSubmit = header.UserInfo.UserId;

                        // Recording fields are filled only for live, non-journal runs, so a replay
                        // keeps the values loaded from analysisInfo.json.
                        if (!UseSavedResultsForStudy && !BrowserUtility.IsJournalReplaying())
                        {
                            RecordedAnalysisInfo.UserId = analysisRunJobsInfo.UserIdOnSubmit;
                            RecordedAnalysisInfo.AnalysisName = AnalysisUtil.AnalysisTypeDisplayNameMap[analysisRunJobsInfo.AnalysisType];
                            RecordedAnalysisInfo.AnalysisNameInJobDlg = analysisRunJobsInfo.ToString();
                            RecordedAnalysisInfo.AnalysisStartTime = analysisRunJobsInfo.AnalysisStartTime;
                        }

                        // The sky type is taken from the first environment; an empty environments
                        // list makes First throw, and the outer catch then returns false.
                        string skyType = environments.First() != null ? environments.First().SkyModel.Type.ToString() : ""; // there should only be one Environment
                        analysisRunJobsInfo.SkyType = skyType;

                        RDALogger.LogMessage(RDALogger.MainLog, "- DocumentNameOnSubmit: " + analysisRunJobsInfo.DocumentNameOnSubmit, 1, false);
                        RDALogger.LogMessage(RDALogger.MainLog, "- UserIdOnSubmit: " + analysisRunJobsInfo.UserIdOnSubmit, 1, false);
                        RDALogger.LogMessage(RDALogger.MainLog, "- Analysis Type: " + analysisRunJobsInfo.AnalysisType.ToString(), 1, false);
                        RDALogger.LogMessage(RDALogger.MainLog, "- JobQuality: " + analysisRunJobsInfo.JobQuality.ToString(), 1, false);
                        RDALogger.LogMessage(RDALogger.MainLog, "- Analysis Plane Height: " + analysisRunJobsInfo.AnalysisPlaneHeight.ToString(), 1, false);
                        RDALogger.LogMessage(RDALogger.MainLog, "- Number of Levels: " + exportLevels.Count.ToString(), 1, false);
                        RDALogger.LogMessage(RDALogger.MainLog, "- Number of Environments: " + analysisRunJobsInfo.Environments.Count.ToString(), 1, false);
                        RDALogger.LogMessage(RDALogger.MainLog, "- Number of Floors: " + numFloors.ToString(), 1, false);
                        RDALogger.LogMessage(RDALogger.MainLog, "- SkyModel Type: " + analysisRunJobsInfo.SkyType, 1, false);
                        RDALogger.LogMessage(RDALogger.MainLog, "- Weather Station ID: " + analysisRunJobsInfo.WeatherStationOnSubmit, 1, false);
                        RDALogger.LogMessage(RDALogger.MainLog, "- Site Latitude: " + analysisRunJobsInfo.LatitudeOnSubmit.ToString(), 1, false);
                        RDALogger.LogMessage(RDALogger.MainLog, "- Site Longitude: " + analysisRunJobsInfo.LongitudeOnSubmit.ToString(), 1, false);
                        RDALogger.LogMessage(RDALogger.MainLog, "- Site PlaceName: " + analysisRunJobsInfo.PlaceNameOnSubmit, 1, false);
                        RDALogger.LogMessage(RDALogger.MainLog, "- Site TimeZone: " + analysisRunJobsInfo.TimezoneOnSubmit.ToString(), 1, false);

                        // local variable initializations for scene splitting across environments
                        int numEnvs = environments.Count;
                        // Despite its name, endEnvIndex is used as a count for GetRange, not as an
                        // end index, and the initial 2 is replaced in the first iteration.
                        int startEnvIndex = 0; // 0 inclusive
                        int endEnvIndex = 2;   // 2 exclusive
                        int sceneIndex = 0;

                        // Splits environments into consecutive chunks, one scene each: with 5
                        // environments and maxEnvironmentsPerSensor of 2, the ranges are (0,2),
                        // (2,2) and (4,1), giving scenes 0, 1 and 2.
                        for (int i = 0; i < numEnvs; i += maxEnvironmentsPerSensor)
                        {
                            if (numEnvs - startEnvIndex < maxEnvironmentsPerSensor)
                            {
                                endEnvIndex = numEnvs - startEnvIndex;
                            }
                            else
                            {
                                endEnvIndex = maxEnvironmentsPerSensor;
                            }
                            // GetRange copies the chunk, so each scene gets its own environment
                            // list.
                            List<Environment> envsAdded = environments.GetRange(startEnvIndex, endEnvIndex);
                            // The start and scene index advance only on success; after a failure
                            // the next iteration retries the same range and scene index.
                            if (AddSceneToHeader(analysisRunJobsInfo, exportLevels, ref envsAdded, ref header, sceneIndex))
                            {
                                ++sceneIndex;
                                startEnvIndex += endEnvIndex;
                                if (numEnvs - startEnvIndex < maxEnvironmentsPerSensor)
                                {
                                    endEnvIndex = numEnvs - startEnvIndex;
                                }
                                else
                                {
                                    endEnvIndex = maxEnvironmentsPerSensor;
                                }
                            }
                        }

                        // Only the first scene is checked for renderings, and nothing is submitted
                        // when it has none.
                        if (header.Scenes.Any() && header.Scenes[0].Renderings.Any())
                        {
                            // A completed no-op task, so the replay path passes the status check
                            // below without any upload.
                            Task renderTask = Task.Delay(0);
                            if (UseSavedResultsForStudy)
                            {
                                // Add what we expect to get from recorded results
                                foreach (Rendering rendering in header.Scenes[0].Renderings)
                                {
                                    // Each placeholder job is typed Energy when the rendering
                                    // carries energy info, otherwise Illuminance, and only
                                    // renderings of the first scene get placeholders.
                                    RaasJob.JobType jobType = (rendering.ImageInfo.Energy != null) ? RaasJob.JobType.Energy : RaasJob.JobType.Illuminance;
                                    // The "temp_id" placeholders are replaced with recorded ids by
                                    // ProcessRecordedResults.
                                    RaasJob raasJob = new RaasJob("", "temp_id", jobType, header, analysisRunJobsInfo.RDAJobMonitor, "");
                                    analysisRunJobsInfo.RDAJobMonitor.Jobs.Add(raasJob);
                                }
                            }
                            else
                            {
                                // The "upload and submit" starts a Task that first uploads the file to the Rendering service and then submits
                                // the job to Nitrogen and returns immediately.
                                RDALogger.LogMessage(RDALogger.MainLog, "raas.UploadAndSubmitRenderAsync", 0, false);
                                // The task is inspected right away, so only a task already faulted
                                // or canceled at this point counts as a failed upload.
                                renderTask = raas.UploadAndSubmitRenderAsync(spdOut, header, false, analysisRunJobsInfo.RDAJobMonitor);
                                RDALogger.LogMessage(RDALogger.MainLog, "- TaskStatus = " + renderTask.Status.ToString(), 0, false);
                            }

                            if ((renderTask.Status != System.Threading.Tasks.TaskStatus.Faulted)
                                && (renderTask.Status != System.Threading.Tasks.TaskStatus.Canceled))
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "Rendering Task started successfully.", 0, false);
                                RDALogger.LogMessage(RDALogger.ProcLog, "Rendering Task started successfully.", 0, false);
                                analysisRunJobsInfo.RunStatus = AnalysisRunStatus.JobPending;

                                // store the JSON that we submitted, as well as the docId
                                analysisRunJobsInfo.JsonSubmittal = JSONHelper.ToJson<RenderHeader>(header);
                                // Storing data in the document needs a Revit transaction; if
                                // StoreCommonAnalysisData throws, the transaction is rolled back
                                // but the submission still counts as started.
                                using (Transaction trans = new Transaction(_revitDocument, LightThresholdsResources.SaveAnalysisStatus))
                                {
                                    trans.Start();
                                    try
                                    {
                                        StoreCommonAnalysisData(analysisRunJobsInfo);
                                        trans.Commit();
                                    }
                                    catch
                                    {
                                        RDALogger.LogMessage(RDALogger.MainLog, "**Exception trying to save AnalysisJobInfo", 0, true);
                                        RDALogger.LogMessage(RDALogger.ProcLog, "**Exception trying to save AnalysisJobInfo", 0, false);
                                        trans.RollBack();
                                    }                                  
                                }
                                ret = true;
                            }
                            else
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "**Upload failed. " + renderTask.ToString(), 0, true);

                                TaskDialogEx UploadFailedDlg = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                                // The exception text is appended to the message only when the task
                                // carries one.
                                if(renderTask.Exception != null)
                                {
                                    UploadFailedDlg.TitleAutoPrefix = false;
                                    UploadFailedDlg.MainInstruction = LightThresholdsResources.UploadFailedMessage
                                        + " " + renderTask.Exception.Message;
                                    UploadFailedDlg.Show();
                                }
                                else
                                {
                                    UploadFailedDlg.TitleAutoPrefix = false;
                                    UploadFailedDlg.MainInstruction = LightThresholdsResources.UploadFailedMessage;
                                    UploadFailedDlg.Show();
                                }                                
                            }
                        }
                        else
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "**No Renderings in Scene.", 0, true);

                            TaskDialogEx SceneFailedDlg = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                            SceneFailedDlg.TitleAutoPrefix = false;
                            SceneFailedDlg.MainInstruction = LightThresholdsResources.WarnFailedSceneRendering;
                            SceneFailedDlg.Show();
                        }
                    }
                    else
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "**Environments creation failed.", 0, true);

                        TaskDialogEx EnvFailedDlg = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                        EnvFailedDlg.TitleAutoPrefix = false;
                        EnvFailedDlg.MainInstruction = LightThresholdsResources.WarnFailedEnvironments;
                        EnvFailedDlg.Show();
                    }
                }
                else
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "**SPD export failed.", 0, true);

                    TaskDialogEx SpdFailedDlg = new TaskDialogEx(LightThresholdsResources.Title, IsUIMode);
                    SpdFailedDlg.TitleAutoPrefix = false;
                    SpdFailedDlg.MainInstruction = LightThresholdsResources.WarnFailedSPD + " " + r.Message;
                    SpdFailedDlg.Show();
                }
            }

            catch (Exception e)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 0, false);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, e.Message), 0, true);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Builds an energy rendering template for the named camera view with empty environment and
        /// sensor lists, ready to be filled by the caller.
        /// </summary>
        private Rendering CreateRendering(string viewName)
        {
            var rendering = new Rendering
            {
                ImageInfo = new ImageInfo
                {
                    Actions = new List<string> { "Render", "ToneMap" },
                    ImageParams = new ImageParams { ResultFileName = "" },
                    Render = new Render { RenderingType = "energy", RenderCameraName = viewName, ExposureType = "Advanced", RenderQuality = "best" },
                    Energy = new Energy { Environments = new List<Environment>(), Sensors = new List<Sensor>() },
                    ToneMap = new ToneMap(),
                    Storage = new Storage { StorageFolderUrl = "", Type = "Nitrogen" }
                }
            };
            return rendering;
        }

        /// <summary>
        /// Any exception is logged and the renderings collected so far are returned, so a failing
        /// floor adds fewer or no renderings instead of failing the scene.
        /// </summary>
        private List<Rendering> RenderFloor(Floor floor, string viewName, AnalysisQuality quality, double floorOffset)
        {
            List<Rendering> renderings = new List<Rendering>();
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + "(Floor: " + floor.Name + ")", 3, false);

            try
            {
                // get the geometry of the floor
                Options options = _revitUIApp.Application.Create.NewGeometryOptions();
                // Requests references along with the floor geometry, whose bounding box is taken
                // next.
                options.ComputeReferences = true;
                GeometryElement element = floor.get_Geometry(options);

                // get the bounding box of the floor geometry
                BoundingBoxXYZ bbox = element.GetBoundingBox();
                // AdjustBoundingBox may return several boxes for the given quality, and each box
                // becomes its own rendering.
                IList<BoundingBoxXYZ> boundingBoxes = AdjustBoundingBox(ref bbox, quality);

                foreach (BoundingBoxXYZ box in boundingBoxes)
                {
                    Rendering rend = MakeRenderingFromBoundingBox(viewName, box, quality, floorOffset);
                    // A null rendering for a box is skipped, so the list holds only usable
                    // renderings.
                    if (rend != null)
                    {
                        renderings.Add(rend);
                    }
                }
            }
            catch (Exception e)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 0, false);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, e.Message), 0, true);
            }

            return renderings;
        }
    }
}
