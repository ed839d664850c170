/*
 * Brings a Revit model's stored lighting-analysis data up to date and loads its stored analysis
 * runs into the shared analysis manager. DoModelCheck drives the sequence. It converts legacy
 * extensible-storage layouts, turns a single historical result into a timestamp-keyed run record,
 * and warns the user to reopen if anything changed. It then reads each stored timestamp back into
 * an AnalysisRunInfoLive with thresholds, view settings, floor jobs and whole-building results. A
 * static status updater is registered per document and removed as documents close.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;
using InsightRaaS;
using RTH = ThresholdResults;

using User = LightThresholds.Properties.Settings;
using TaskDialogEx = LightThresholds.UI.TaskDialogEx;
using LightThresholds.UI;
using Environment = InsightRaaS.Environment;

namespace LightThresholds
{
    /// <summary>
    /// Every member is static, so the shared status updater and the IsUIMode flag serve all open
    /// documents at once.
    /// </summary>
    public class ModelDataUtil
    {
        /// <summary>
        /// Creates the updater once per session and registers it with this document if it isn't
        /// already registered; the third RegisterUpdater argument marks it as optional. It also
        /// hooks DocumentClosing so that the registration is removed when this document closes.
        /// </summary>
        public static void RegisterDaylightingAnalysisStatusUpdater(Document document, AddInId thisAppId)
        {
            RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);
            // The same instance, and so the same updater id, is reused for every document that
            // registers it.
            if (daylightStatusUpdater == null)
            {
                daylightStatusUpdater = new DaylightAnalysisStatusUpdater(thisAppId);
            }
            if (!UpdaterRegistry.IsUpdaterRegistered(daylightStatusUpdater.GetUpdaterId(), document))
            {
                UpdaterRegistry.RegisterUpdater(daylightStatusUpdater, document, true);
            }
            // The handler is attached on every call, including calls where the updater was already
            // registered.
            document.DocumentClosing += UnregisterDaylightingAnalysisStatusUpdater;
        }


        /// <summary>
        /// Runs as the DocumentClosing handler. It removes the updater from the closing document
        /// only, then clears the shared field once the updater id is registered nowhere, so the
        /// next registration builds a fresh instance.
        /// </summary>
        public static void UnregisterDaylightingAnalysisStatusUpdater(object source, DocumentClosingEventArgs args)
        {
            if (daylightStatusUpdater != null)
            {
                UpdaterRegistry.UnregisterUpdater(daylightStatusUpdater.GetUpdaterId(), args.Document);
                if (!UpdaterRegistry.IsUpdaterRegistered(daylightStatusUpdater.GetUpdaterId()))
                    daylightStatusUpdater = null;
            }

        }

        /// <summary>
        /// Shared by all documents; null until the first registration and null again after the last
        /// registered document closes.
        /// </summary>
        public static DaylightAnalysisStatusUpdater daylightStatusUpdater;

        /// <summary>
        /// Does nothing while no updater exists, so it only has an effect after
        /// RegisterDaylightingAnalysisStatusUpdater has run.
        /// </summary>
        public static void AddRoomTriggersToUpdater(Document document)
        {
            RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);
            if (daylightStatusUpdater != null)
            {
                daylightStatusUpdater.AddRoomTriggers(document);
            }
        }

        /// <summary>
        /// Passed to TaskDialogEx and checked before asking about ASE thresholds, so it decides
        /// whether this class may prompt the user.
        /// </summary>
        public static bool IsUIMode
        {
            get; set;
        }

        /// <summary>
        /// Returns false, and converts nothing, when the DisableInWorkshared setting is on and the
        /// model is workshared; otherwise it runs every step and returns true. The order matters:
        /// legacy storage is converted first, so LoadRunInfosFromStorageToManager reads the
        /// converted timestamp records, and analysis results are converted last in their own
        /// transaction.
        /// </summary>
        public static bool DoModelCheck(UIApplication uiApp, bool userLoginChanged)
        {
            RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);
            bool ok = true;
            // Works on the active document only, so ActiveUIDocument must be non-null when this is
            // called.
            Document document = uiApp.ActiveUIDocument.Document;
            if (User.Default.DisableInWorkshared && document.IsWorkshared)
            {
                ok = false;
                // The detach dialog is shown and ok stays false, so none of the conversion below
                // runs for this document.
                DetachWorkshared detach = new DetachWorkshared();
                detach.Show();  //do you really want to convert from slave...
            }

            if (ok)
            {
                // Both checks run before the if, so the historical-results check still runs when
                // the first check already converted something.
                bool convertedModel1 = CheckConvertModel(document);
                bool convertedModel2 = CheckConvertModelForHistoricalResults(document);

                if (convertedModel1 || convertedModel2)
                {
                    // One warning covers both kinds of conversion and tells the user to reopen the
                    // model.
                    TaskDialogEx tdWarn = new TaskDialogEx(LightThresholdsResources.Title, ModelDataUtil.IsUIMode);
                    tdWarn.TitleAutoPrefix = false;
                    tdWarn.MainInstruction = LightThresholdsResources.WarnReopenAfterConvert;
                    tdWarn.CommonButtons = TaskDialogCommonButtons.Ok;
                    tdWarn.Show();

                }

                // userLoginChanged only matters when the manager already holds runs for this
                // document; in that case those runs are reconnected instead of reloaded.
                LoadRunInfosFromStorageToManager(document, userLoginChanged);

                // Stored analysis results are converted only after the run records are loaded, in
                // a transaction separate from the earlier conversions.
                using (Transaction transConvert = new Transaction(document, LightThresholdsResources.ConvertRDAData))
                {
                    transConvert.Start();
                    RTH.ExtensibleStorageUtil.ConvertAnalysisResultsIfNeeded(document);
                    transConvert.Commit();
                }
            }
            return ok;
        }

        /// <summary>
        /// Acts only when the older job schema exists. It reads the list of stored run timestamps,
        /// loads each run without reconnecting, and writes that run's floor job infos back through
        /// SetFloorJobInfo. convertedModel is never set, so the result is false in every case.
        /// </summary>
        private static bool CheckUpdateModel(Document document)
        {
            RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);
            bool convertedModel = false;

            Schema oldSchema = RTH.AnalaysisJobInfo.GetOldJobSchema();
            if (oldSchema != null)
            {
                using (Transaction transUpdate = new Transaction(document, "UpdateJobInfos"))
                {
                    transUpdate.Start();
                    List<string> timeStamps = RTH.LARDataAccess.GetListOfStoredAnalysisRunTimeStamps(document);
                    transUpdate.Commit();
                    foreach (string timeStamp in timeStamps)
                    {
                        // reconnect is false here, so no RaaS lookup happens while the floor job
                        // infos are rewritten.
                        RTH.AnalysisRunInfoLive runJobsInfo = LoadRunInfoFromStorage(timeStamp, document, false);
                        RTH.LARDataAccess.SetFloorJobInfo(document, runJobsInfo.FloorJobsInfos, timeStamp);
                    }
                }
            }

            return convertedModel;
        }

        /// <summary>
        /// Runs the three legacy conversions in one transaction and reports whether any of them
        /// changed something. datedDocument comes from ConvertOldFloorJobInfo and is enough on its
        /// own to trigger the reopen warning, even when that call returned false.
        /// </summary>
        private static bool CheckConvertModel(Document document)
        {
            bool convertedModel = false;
            bool datedDocument = false;

            using (Transaction transConvert = new Transaction(document, LightThresholdsResources.ConvertRDAData))
            {
                transConvert.Start();
                // Each result goes into its own variable before they are combined, so all three
                // conversions run; short-circuiting them with || first would skip the later ones.
                bool convertedModel1 = RTH.ExtensibleStorageUtil.ConvertDaylightingAnalysisInfo(document);
                bool convertedModel3 = RTH.ExtensibleStorageUtil.ConvertLEEDParameterSchema(document);
                bool convertedModel2 = RTH.ExtensibleStorageUtil.ConvertOldFloorJobInfo(document, out datedDocument);

                transConvert.Commit();

                convertedModel = (convertedModel2 || datedDocument || convertedModel1 || convertedModel3);
            }

            return convertedModel;
        }

        /// <summary>
        /// Turns a single pre-existing daylighting result into a timestamp-keyed run record,
        /// choosing the run status from the stored analysis status. Example: a model whose status
        /// is IncompleteResults gets a run marked Error, while a Complete one goes through the full
        /// conversion, including results. Returns whether a record was written.
        /// </summary>
        private static bool CheckConvertModelForHistoricalResults(Document document)
        {
            bool convert = false;
            RTH.AnalysisResultsStatus daSt = (RTH.AnalysisResultsStatus)RTH.ExtensibleStorageUtil.GetDaylightingAnalysisStatus(document);
            using (Transaction transConvert = new Transaction(document, LightThresholdsResources.ConvertRDAData))
            {
                transConvert.Start();
                // InValid, and any status not listed, falls to default and writes nothing; this is
                // what keeps an already converted model from being converted again.
                switch (daSt)
                {
                    case RTH.AnalysisResultsStatus.PendingRevitRun:
                        // A result still waiting on its Revit run is recorded as Pending.
                        convert = DoConvertPendingToLARDataAccessStorage(document, RTH.AnalysisRunStatus.Pending);
                        break;
                    case RTH.AnalysisResultsStatus.PendingCCReview:
                    case RTH.AnalysisResultsStatus.IncompleteResults:
                        // Results awaiting review or left incomplete are both recorded as Error.
                        convert = DoConvertPendingToLARDataAccessStorage(document, RTH.AnalysisRunStatus.Error);
                        break;
                    case RTH.AnalysisResultsStatus.Complete:
                        convert = DoConvertToLARDataAccessStorage(document);
                        break;
                    default:
                        // no convert needed
                        break;
                }

                if (convert)
                {
                    // set to invalid to prevent re-checking for a pending or incomplete job.
                    RTH.ExtensibleStorageUtil.SetDaylightingAnalysisStatus(document, (int)RTH.AnalysisResultsStatus.InValid);
                }

                // The commit runs whether or not anything was converted; when convert is false, no
                // writes were made here.
                transConvert.Commit();
            }

            return convert;
        }

        /// <summary>
        /// Converts a pending or failed run. Floor job infos are only read for the four illuminance
        /// types, so for solar access and the direct types the list stays empty and nothing is
        /// written. When floors exist, it creates a historical timestamp and stores under it the
        /// type, status, quality, thresholds, JSON, floors, plane height, environments, sky model
        /// and user-defined-times flag.
        /// </summary>
        private static bool DoConvertPendingToLARDataAccessStorage(Document document, RTH.AnalysisRunStatus runStatus)
        {
            bool converted = false;
            IList<RTH.FloorJobInfo> floorJobInfo = new List<RTH.FloorJobInfo>();
            RTH.AnalysisType analysisType = RTH.ExtensibleStorageUtil.GetPendingAnalysisType(document);

            switch (analysisType)
            {
                case RTH.AnalysisType.IlluminanceDaylightFactor:
                case RTH.AnalysisType.IlluminanceDFFuture:
                case RTH.AnalysisType.IlluminanceStatic:
                case RTH.AnalysisType.IlluminanceIESSky:
                    floorJobInfo = RTH.ExtensibleStorageUtil.GetFloorJobInfo(document);
                    break;
                case RTH.AnalysisType.SolarAccess:
                case RTH.AnalysisType.DirectIlluminance:
                case RTH.AnalysisType.DirectSunlight:
                    // do nothing
                    break;
                default:
                    break;
            }

            // Because only the illuminance types can fill floorJobInfo, only the first branch of
            // the switch below can run in practice. environments therefore always holds the two
            // entries built from pending storage before First() is read.
            if (floorJobInfo.Count > 0)
            {
                string timestamp = ConvertCommonData(document, analysisType, runStatus);
                ConvertCommonPendingData(document, timestamp);

                RTH.LARDataAccess.SetFloorJobInfo(document, floorJobInfo, timestamp);

                List<Environment> environments = new List<Environment>();
                bool userDefined = false;
                // Starting value only; the out parameter of GetPendingAnalysisPlaneHeight replaces
                // it in the illuminance branch.
                double analysisPlaneHeight = 32.0;
                switch (analysisType)
                {
                    case RTH.AnalysisType.IlluminanceDaylightFactor:
                    case RTH.AnalysisType.IlluminanceDFFuture:
                    case RTH.AnalysisType.IlluminanceStatic:
                    case RTH.AnalysisType.IlluminanceIESSky:
                        RTH.ExtensibleStorageUtil.GetPendingAnalysisPlaneHeight(document, out analysisPlaneHeight);
                        environments = GetEnvironmentsFromPendingExtensibleStorageUtil(document, out userDefined);
                        break;
                    case RTH.AnalysisType.SolarAccess:
                    case RTH.AnalysisType.DirectIlluminance:
                    case RTH.AnalysisType.DirectSunlight:
                        analysisPlaneHeight = RTH.LARDataAccess.GetAnalysisPlaneHeightValue(document, true);
                        break;
                    default:
                        break;
                }


                RTH.LARDataAccess.SetAnalysisPlaneHeight(document, analysisPlaneHeight, timestamp);

                RTH.LARDataAccess.SetEnvironments(document, environments, timestamp);
                // The sky model string is the Type of the first environment's SkyModel; for the
                // lists built in this file, that is the schedule environment with a freshly
                // constructed SkyModel.
                var skyModel = ((environments.First() != null) && (environments.First().SkyModel != null)) ? environments.First().SkyModel.Type.ToString() : "";
                RTH.LARDataAccess.SetSkyModel(document, skyModel, timestamp);

                RTH.LARDataAccess.SetUserDefinedTimes(document, userDefined, timestamp);

                converted = true;
            }

            return converted;
        }

        /// <summary>
        /// Writes the fields shared by the pending and complete conversions under a new historical
        /// timestamp, and returns that timestamp as the key for all later writes of the same run.
        /// </summary>
        private static string ConvertCommonData(Document document, RTH.AnalysisType analysisType, RTH.AnalysisRunStatus runStatus)
        {
            RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name + ":  " + analysisType.ToString(), 1);

            // Historical results do not have unique time stamps, because they do not have unique content (only the header info has any sort of user knowledge). Because the time stamps are used as
            // unique identifiers for all analyses within the model, a new historical time stamp must be created which is distinguished from actual time stamps. This will allow multiple historical
            // results to be stored side by side within the model if the user so chooses in the future.
            string timestamp = CreateHistoricalTimeStamp();

            RTH.LARDataAccess.SetTimeStamp(document, timestamp);
            RTH.LARDataAccess.SetLARAnalysisType(document, analysisType.ToString(), timestamp);
            RTH.LARDataAccess.SetRunStatus(document, runStatus, timestamp);

            // Both flags start true for every converted run, pending or complete, and the model's
            // existing analysis id is copied across unchanged.
            RTH.LARDataAccess.SetResultsInvalid(document, true, timestamp);
            RTH.LARDataAccess.SetScheduleOutdated(document, true, timestamp);
            RTH.LARDataAccess.SetAnalysisId(document, RTH.ExtensibleStorageUtil.GetAnalysisId(document), timestamp);

            return timestamp;
        }

        /// <summary>
        /// Copies the pending-run quality flag and min/max thresholds into the run record, then
        /// stores the JSON string under the timestamp. ConvertCommonCompleteData is the same step
        /// but reads the completed-run values.
        /// </summary>
        private static void ConvertCommonPendingData(Document document, string timestamp)
        {
            CCManager.AnalysisQuality quality = RTH.ExtensibleStorageUtil.GetPendingQualityFlag(document);
            RTH.LARDataAccess.SetQualityFlag(document, quality.ToString(), timestamp);

            double minThreshold, maxThreshold;
            RTH.ExtensibleStorageUtil.GetPendingThresholdValues(document, out minThreshold, out maxThreshold);

            RTH.LARDataAccess.SetMinThreshold(document, minThreshold, timestamp);
            RTH.LARDataAccess.SetMaxThreshold(document, maxThreshold, timestamp);

            // now that the floors info has been converted, create the json
            string json = RTH.LARDataAccess.GetJsonString(document, true);
            RTH.LARDataAccess.SetJsonString(document, json, timestamp);
        }

        /// <summary>
        /// Builds two environments from the pending solar values and analysis times: index 0 is the
        /// schedule environment and index 1 the design environment. Callers read the sky model from
        /// index 0, so this order must be kept. userDefined is passed straight through from
        /// GetPendingAnalysisTimes.
        /// </summary>
        private static List<Environment> GetEnvironmentsFromPendingExtensibleStorageUtil(Document document, out bool userDefined)
        {
            List<Environment> environments = new List<Environment>();

            string scheduleTime, designTime;
            double scheduleGHI, scheduleDNI, scheduleDHI, designGHI, designDNI, designDHI;

            RTH.ExtensibleStorageUtil.GetPendingSolarValues(document, out scheduleGHI, out scheduleDNI, out scheduleDHI, out designGHI, out designDNI, out designDHI);
            RTH.ExtensibleStorageUtil.GetPendingAnalysisTimes(document, out scheduleTime, out designTime, out userDefined);
            Environment scheduleEnvironment = new Environment();
            Environment designEnvironment = new Environment();
            SkyModel scheduleSky = new SkyModel();
            SkyModel designSky = new SkyModel();
            scheduleSky.DHI = scheduleDHI;
            scheduleSky.DNI = scheduleDNI;
            scheduleSky.GHI = scheduleGHI;
            scheduleEnvironment.SkyModel = scheduleSky;
            designSky.DHI = designDHI;
            designSky.DNI = designDNI;
            designSky.GHI = designGHI;
            designEnvironment.SkyModel = designSky;
            scheduleEnvironment.Time = scheduleTime;
            designEnvironment.Time = designTime;

            environments.Add(scheduleEnvironment);
            environments.Add(designEnvironment);

            return environments;
        }

        /// <summary>
        /// Keeps only the current hour, minute and second and places them on a fixed base date, so
        /// a call at 14:05:09 yields that date followed by 14:05:09. The escaped slashes are
        /// written literally rather than as the culture's date separator. Two calls at the same
        /// time of day, on any day, produce the same string.
        /// </summary>
        private static string CreateHistoricalTimeStamp()
        {
            string result;
            DateTime dateZero = new DateTime(2016, 10, 25);
            DateTime dateNow = DateTime.Now;
            dateNow = dateZero.AddHours(dateNow.Hour);
            dateNow = dateNow.AddMinutes(DateTime.Now.Minute);
            dateNow = dateNow.AddSeconds(DateTime.Now.Second);

            result = dateNow.ToString("MM\\/dd\\/yyyy HH:mm:ss"); ;
            return result;
        }

        /// <summary>
        /// Converts a completed run. The stored type is a string parsed by
        /// GetAnalysisTypeFromString, so an unrecognised name becomes NoAnalysis and nothing is
        /// written. Unlike the pending path, floors are stored before the threshold and JSON step,
        /// and the plane height is written only in the illuminance branch. The run is also marked
        /// as the in-memory run when results for its type still exist.
        /// </summary>
        private static bool DoConvertToLARDataAccessStorage(Document document)
        {
            bool converted = false;
            IList<RTH.FloorJobInfo> floorJobInfo = new List<RTH.FloorJobInfo>();
            string analysisTypeString = RTH.ExtensibleStorageUtil.GetAnalysisType(document);
            RTH.AnalysisType analysisType = GetAnalysisTypeFromString(analysisTypeString);

            switch (analysisType)
            {
                case RTH.AnalysisType.IlluminanceDaylightFactor:
                case RTH.AnalysisType.IlluminanceDFFuture:
                case RTH.AnalysisType.IlluminanceStatic:
                case RTH.AnalysisType.IlluminanceIESSky:
                    floorJobInfo = RTH.ExtensibleStorageUtil.GetFloorJobInfo(document);
                    break;
                case RTH.AnalysisType.SolarAccess:
                case RTH.AnalysisType.DirectIlluminance:
                case RTH.AnalysisType.DirectSunlight:
                    // do nothing
                    break;
                default:
                    break;
            }

            // As in the pending path, only illuminance types can reach this block, so the
            // illuminance branch supplies both environments before First() is read.
            if (floorJobInfo.Count > 0)
            {
                string timeStamp = ConvertCommonData(document, analysisType, RTH.AnalysisRunStatus.Complete);
                double analysisPlaneHeight;
                RTH.LARDataAccess.SetFloorJobInfo(document, floorJobInfo, timeStamp);
                ConvertCommonCompleteData(document, timeStamp);

                List<Environment> environments = new List<Environment>();
                bool userDefined = false;
                string skyModel;
                switch (analysisType)
                {
                    case RTH.AnalysisType.IlluminanceDaylightFactor:
                    case RTH.AnalysisType.IlluminanceDFFuture:
                    case RTH.AnalysisType.IlluminanceStatic:
                    case RTH.AnalysisType.IlluminanceIESSky:
                        RTH.ExtensibleStorageUtil.GetAnalysisPlaneHeight(document, out analysisPlaneHeight);
                        RTH.LARDataAccess.SetAnalysisPlaneHeight(document, analysisPlaneHeight, timeStamp);
                        environments = GetEnvironmentsFromExtensibleStorageUtil(document, out userDefined);
                        break;
                    case RTH.AnalysisType.SolarAccess:
                    case RTH.AnalysisType.DirectIlluminance:
                    case RTH.AnalysisType.DirectSunlight:
                        // nothing to store yet
                        break;
                    default:
                        break;
                }
                RTH.LARDataAccess.SetEnvironments(document, environments, timeStamp);
                skyModel = ((environments.First() != null) && (environments.First().SkyModel != null)) ? environments.First().SkyModel.Type.ToString() : "";
                RTH.LARDataAccess.SetSkyModel(document, skyModel, timeStamp);

                RTH.LARDataAccess.SetUserDefinedTimes(document, userDefined, timeStamp);

                // The second constructor argument is null; only DoResultsExist is used from this
                // object.
                RTH.ResultsDataUtil resultData = new RTH.ResultsDataUtil(document, null);
                // Only a run whose results are still present becomes the in-memory run;
                // LoadRunInfosFromStorageToManager later reads this timestamp back through
                // GetRunResultsInMemory.
                if (resultData.DoResultsExist(analysisType))
                {
                    RTH.LARDataAccess.SetRunResultsInMemory(document, timeStamp);
                }

                converted = true;
            }

            return converted;
        }

        /// <summary>
        /// Mirror of ConvertCommonPendingData that reads the completed-run quality flag and
        /// thresholds instead of the pending ones.
        /// </summary>
        private static void ConvertCommonCompleteData(Document document, string timestamp)
        {
            CCManager.AnalysisQuality quality = RTH.ExtensibleStorageUtil.GetQualityFlag(document);
            RTH.LARDataAccess.SetQualityFlag(document, quality.ToString(), timestamp);

            double minThreshold, maxThreshold;
            RTH.ExtensibleStorageUtil.GetThresholdValues(document, out minThreshold, out maxThreshold);

            RTH.LARDataAccess.SetMinThreshold(document, minThreshold, timestamp);
            RTH.LARDataAccess.SetMaxThreshold(document, maxThreshold, timestamp);

            // now that the floors info has been converted, create the json
            string json = RTH.LARDataAccess.GetJsonString(document, true);
            RTH.LARDataAccess.SetJsonString(document, json, timestamp);
        }

        /// <summary>
        /// Same as the pending builder but reads the completed-run solar values and times; index 0
        /// is again the schedule environment and index 1 the design environment.
        /// </summary>
        private static List<Environment> GetEnvironmentsFromExtensibleStorageUtil(Document document, out bool userDefined)
        {
            List<Environment> environments = new List<Environment>();

            string scheduleTime, designTime;
            double scheduleGHI, scheduleDNI, scheduleDHI, designGHI, designDNI, designDHI;

            RTH.ExtensibleStorageUtil.GetSolarValues(document, out scheduleGHI, out scheduleDNI, out scheduleDHI, out designGHI, out designDNI, out designDHI);
            RTH.ExtensibleStorageUtil.GetAnalysisTimes(document, out scheduleTime, out designTime, out userDefined);
            Environment scheduleEnvironment = new Environment();
            Environment designEnvironment = new Environment();
            SkyModel scheduleSky = new SkyModel();
            SkyModel designSky = new SkyModel();
            scheduleSky.DHI = scheduleDHI;
            scheduleSky.DNI = scheduleDNI;
            scheduleSky.GHI = scheduleGHI;
            scheduleEnvironment.SkyModel = scheduleSky;
            designSky.DHI = designDHI;
            designSky.DNI = designDNI;
            designSky.GHI = designGHI;
            designEnvironment.SkyModel = designSky;
            scheduleEnvironment.Time = scheduleTime;
            designEnvironment.Time = designTime;

            environments.Add(scheduleEnvironment);
            environments.Add(designEnvironment);

            return environments;
        }

        /// <summary>
        /// Maps a stored enum name back to AnalysisType by exact, case-sensitive comparison with
        /// each member name. Example: "SolarAccess" gives SolarAccess, while "solarAccess", an
        /// empty string or any other name gives NoAnalysis. A null string throws, because CompareTo
        /// is called on it.
        /// </summary>
        public static RTH.AnalysisType GetAnalysisTypeFromString(string analysisTypeString)
        {
            RTH.AnalysisType analysisType = RTH.AnalysisType.NoAnalysis;

            if (analysisTypeString.CompareTo(nameof(RTH.AnalysisType.DirectIlluminance)) == 0)
            {
                analysisType = RTH.AnalysisType.DirectIlluminance;
            }
            else if (analysisTypeString.CompareTo(nameof(RTH.AnalysisType.DirectSunlight)) == 0)
            {
                analysisType = RTH.AnalysisType.DirectSunlight;
            }
            else if (analysisTypeString.CompareTo(nameof(RTH.AnalysisType.IlluminanceDaylightFactor)) == 0)
            {
                analysisType = RTH.AnalysisType.IlluminanceDaylightFactor;
            }
            else if (analysisTypeString.CompareTo(nameof(RTH.AnalysisType.IlluminanceDFFuture)) == 0)
            {
                analysisType = RTH.AnalysisType.IlluminanceDFFuture;
            }
            else if (analysisTypeString.CompareTo(nameof(RTH.AnalysisType.IlluminanceIESSky)) == 0)
            {
                analysisType = RTH.AnalysisType.IlluminanceIESSky;
            }
            else if (analysisTypeString.CompareTo(nameof(RTH.AnalysisType.IlluminanceStatic)) == 0)
            {
                analysisType = RTH.AnalysisType.IlluminanceStatic;
            }
            else if (analysisTypeString.CompareTo(nameof(RTH.AnalysisType.SolarAccess)) == 0)
            {
                analysisType = RTH.AnalysisType.SolarAccess;
            }
            else
            {
                analysisType = RTH.AnalysisType.NoAnalysis;
            }

            return analysisType;
        }

        /// <summary>
        /// Acts only when the submitting user is unknown, meaning null or the literal "Unknown". It
        /// asks LightAnalysis to reconnect the run's jobs to RaaS; if that fails, the current user
        /// is recorded as the submitter, so later calls see a known id and skip this step.
        /// </summary>
        public static void AttemptReconnect(RTH.AnalysisRunInfoLive runJobsInfo)
        {
            RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 1);

            if (runJobsInfo.UserIdOnSubmit == null || runJobsInfo.UserIdOnSubmit == "Unknown")
            {
                // Attemp to reconnect to RaaS to find the user id
                bool connect = LightAnalysis.ReconnectJobsToRaaS(runJobsInfo, true);
                if (!connect)   // Cant't reconnect to RaaS so lets assume the current user submitted it
                                    //    used in UpdateAnalysisDetails of AnalysisRunInfoLive
                {
                    runJobsInfo.UserIdOnSubmit = LightAnalysis.AnalysisMgr.CurrUserId;
                }
            }
        }


        /// <summary>
        /// Fills the analysis manager for this document at most once. The document's hash code is
        /// the key, so the manager keeps runs separately per open document. When runs are already
        /// present nothing is reloaded, and a login change only reconnects them.
        /// </summary>
        private static void LoadRunInfosFromStorageToManager(Document document, bool userLoginChanged)
        {
            RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);

            int docInt = document.GetHashCode();
            List<RTH.AnalysisRunInfoLive> runInfos = LightAnalysis.AnalysisMgr.GetAllAnalysisRunInfosForDoc(docInt);
            // With no stored timestamps the loop adds nothing and the check is still marked
            // complete, so the next call finds zero runs and reads storage again.
            if (runInfos.Count == 0)    // if no runInfos already exist, lets create them
            {
                using (Transaction transGetRunInfos = new Transaction(document, LightThresholdsResources.ConvertRDAData))
                {
                    transGetRunInfos.Start();
                    // The timestamp list is read inside a transaction that is committed before any
                    // run is loaded.
                    List<string> timeStamps = RTH.LARDataAccess.GetListOfStoredAnalysisRunTimeStamps(document);
                    transGetRunInfos.Commit();

                    foreach (string timeStamp in timeStamps)
                    {
                        RTH.AnalysisRunInfoLive runJobsInfo = LoadRunInfoFromStorage(timeStamp, document);

                        // A run without a user-given name is logged under the display name mapped
                        // from its analysis type.
                        string analysisTypeDisplayName = string.IsNullOrEmpty(runJobsInfo.UserRunName) ? RTH.AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType] : runJobsInfo.UserRunName;
                        RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, "JobInfo to Add: " + analysisTypeDisplayName + " [" + timeStamp + "]", 1);
                        LightAnalysis.AnalysisMgr.AddAnalysisRunInfo(runJobsInfo);
                    }

                    // Set only after the loop has added every run for this document.
                    LightAnalysis.AnalysisMgr.SetCheckComplete(docInt, true);
                    string timestampInMemory = RTH.LARDataAccess.GetRunResultsInMemory(document);    // will be empty string if not in storage
                    LightAnalysis.AnalysisMgr.SetRunInMemory(docInt, timestampInMemory);
                }
            }
            else if (userLoginChanged)
            {
                // Existing records are kept; each one whose submitter is still unknown gets
                // another reconnection attempt.
                foreach (RTH.AnalysisRunInfoLive runInfo in runInfos)
                {
                    AttemptReconnect(runInfo);
                }
            }
        }

        /// <summary>
        /// Builds one live run record from the storage kept under timeStamp. Any exception while
        /// reading is logged and the partly filled record is still returned, so callers always get
        /// an object. Order matters: the JSON header sets Version, which GetFloorJobsInfos uses to
        /// read floors, and UserIdOnSubmit, which both the ASE prompt in LoadThresholdsFromStorage
        /// and AttemptReconnect check.
        /// </summary>
        private static RTH.AnalysisRunInfoLive LoadRunInfoFromStorage(string timeStamp, Document doc, bool reconnect = true)
        {
            RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name + " for job timeStamp: " + timeStamp, 1);
            // The record is keyed by the model's gbXML document id and by the same document hash
            // code the analysis manager uses.
            RTH.AnalysisRunInfoLive runJobsInfo = new RTH.AnalysisRunInfoLive(ExportUtils.GetGBXMLDocumentId(doc).ToString(), doc.GetHashCode());
            try
            {
                // UI & Status
                runJobsInfo.SetAnalysisTimeStamp(timeStamp);
                runJobsInfo.AnalysisType = RTH.LARDataAccess.GetLARAnalysisType(doc, timeStamp);
                runJobsInfo.JobQuality = RTH.LARDataAccess.GetQualityFlag(doc, timeStamp);
                runJobsInfo.RunStatus = RTH.LARDataAccess.GetRunStatus(doc, timeStamp);

                runJobsInfo.AnalysisPlaneHeight = RTH.LARDataAccess.GetAnalysisPlaneHeightValue(doc, timeStamp);
                runJobsInfo.Environments = RTH.LARDataAccess.GetEnvironments(doc, timeStamp);
                runJobsInfo.SkyType = RTH.LARDataAccess.GetSkyModel(doc, timeStamp);
                // Copies the run's stored sky type onto every environment, so all of them carry
                // the same type.
                foreach (Environment env in runJobsInfo.Environments)
                {
                    env.SkyModel.Type = runJobsInfo.SkyType;
                }

                string documentName, weatherStation, placeName;
                double latitude, longitude, timezone;
                RTH.LARDataAccess.GetRunInfoForInsight(doc, timeStamp, out documentName, out weatherStation, out placeName, out latitude, out longitude, out timezone);
                runJobsInfo.DocumentNameOnSubmit = documentName;
                runJobsInfo.WeatherStationOnSubmit = weatherStation;
                runJobsInfo.PlaceNameOnSubmit = placeName;
                runJobsInfo.LatitudeOnSubmit = latitude;
                runJobsInfo.LongitudeOnSubmit = longitude;
                runJobsInfo.TimezoneOnSubmit = timezone;
                foreach (Environment env in runJobsInfo.Environments)
                {
                    // Latitude comes first, then longitude, each with four decimals: 51.5 and
                    // -0.12 give "51.5000 -0.1200". Convert.ToInt32 rounds halves to the even
                    // neighbour, so a time zone of 5.5 gives 6 and 4.5 gives 4.
                    env.Location = string.Format("{0} {1}", latitude.ToString("F4"), longitude.ToString("F4"));
                    env.TimeZoneOffset = System.Convert.ToInt32(timezone);
                }
                runJobsInfo.UserRunName = RTH.LARDataAccess.GetUserRunName(doc, timeStamp);

                // grab some info from the Json
                string json = RTH.LARDataAccess.GetJsonString(doc, timeStamp);
                // An empty JSON string leaves Version unchanged and UserIdOnSubmit unset.
                if (json.Length > 0)
                {
                    runJobsInfo.JsonSubmittal = json;
                    // A malformed header only logs a message; the rest of the record still loads.
                    try
                    {
                        RenderHeader header = new RenderHeader();
                        header = JSONHelper.FromJson<RenderHeader>(header, json);

                        if (header != null)
                        {
                            if (header.UserInfo != null)
                            {
                                runJobsInfo.UserIdOnSubmit = header.UserInfo.UserId;
                            }
                            RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, "- header.ProductVersion is " + header.ProductVersion, 1);
                            double version;
                            // Only the part before the first dot is parsed: "4.2.1" gives 4 and so
                            // Version 2, while "3.9" gives 3 and so Version 1. A non-numeric major
                            // part leaves Version unchanged, and a null ProductVersion throws into
                            // the catch below.
                            if (double.TryParse(header.ProductVersion.Split('.')[0], out version))
                            {
                                runJobsInfo.Version = version >= 4 ? 2 : 1;
                                RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, "- Setting version to v" + runJobsInfo.Version + " from JsonSubmittal ProductVersion " + header.ProductVersion, 1);
                            }
                        }
                    }
                    catch
                    {
                        RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, "* Exception in setting Run version from header.ProductVersion", 1);
                    }
                }
                else
                {
                    RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, "* JsonSubmittal is empty, can't set Run version from header.ProductVersion", 1);
                }

                // Thresholds load before whole-building results; for the direct types this step
                // can also prompt the user and rewrite the stored ASE thresholds.
                LoadThresholdsFromStorage(doc, ref runJobsInfo);
                LoadSpdViewInfoFromStorage(doc, ref runJobsInfo);

                // Other run statuses skip reading whole-building results.
                if (runJobsInfo.RunStatus == RTH.AnalysisRunStatus.Complete)
                {
                    LoadWholeBuildingResultsFromStorage(doc, ref runJobsInfo);
                }

                IList<RTH.FloorJobInfo> floorsInfo = RTH.LARDataAccess.GetFloorJobsInfos(doc, timeStamp, runJobsInfo.Version);

                // AllFloors is rebuilt only when stored floors exist; it then lists each floor id
                // in FloorJobsInfos order.
                if (floorsInfo.Count > 0)
                {
                    runJobsInfo.FloorJobsInfos = floorsInfo;

                    if (runJobsInfo.AllFloors == null)
                    {
                        runJobsInfo.AllFloors = new List<ElementId>();
                    }
                    else
                    {
                        runJobsInfo.AllFloors.Clear();
                    }
                    foreach (RTH.FloorJobInfo info in runJobsInfo.FloorJobsInfos)
                    {
                        runJobsInfo.AllFloors.Add(info.FloorId);
                    }
                }

                // Reconnection comes last, so a submitter id already read from the JSON header
                // avoids a RaaS lookup.
                if (reconnect)
                    AttemptReconnect(runJobsInfo);
            }
            catch (Exception ex)
            {
                RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name);
                RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, string.Format(LightThresholdsResources.ExceptionLogMessage, ex.Message));
            }
            return runJobsInfo;
        }

        /// <summary>
        /// Restores the phase and design-option settings stored for this run's space view. Each
        /// stored id is checked against the current model: if its element no longer exists, the id
        /// becomes InvalidElementId, while the stored name is kept. The -1 and empty starting
        /// values are replaced by the out parameters.
        /// </summary>
        private static void LoadSpdViewInfoFromStorage(Document doc, ref RTH.AnalysisRunInfoLive runJobsInfo)
        {
            RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 1);

            string timestamp = runJobsInfo.GetAnalysisTimeStamp();


            long phaseFilteredId = -1;
            string phaseFilteredName = "";
            long phaseId = -1;
            string phaseName = "";
            long designOptionId = -1;
            string designOptionName = "";
            List<long> primaryDesignOptionIds = new List<long>();
            List<string> primaryDesignOptionNames = new List<string>();
            RTH.LARDataAccess.GetSpdViewPhaseDOSettings(doc, out phaseFilteredId, out phaseFilteredName, out phaseId, out phaseName, out designOptionId, out designOptionName, out primaryDesignOptionIds, out primaryDesignOptionNames, timestamp);
            runJobsInfo.SpdPhaseFilterId = (doc.GetElement(new ElementId(phaseFilteredId)) == null) ? ElementId.InvalidElementId : new ElementId(phaseFilteredId);
            runJobsInfo.SpdPhaseFilterName = phaseFilteredName;
            runJobsInfo.SpdPhaseId = (doc.GetElement(new ElementId(phaseId)) == null) ? ElementId.InvalidElementId : new ElementId(phaseId);
            runJobsInfo.SpdPhaseName = phaseName;
            runJobsInfo.SpdDesignOptionActiveId = (doc.GetElement(new ElementId(designOptionId)) == null) ? ElementId.InvalidElementId : new ElementId(designOptionId);
            runJobsInfo.SpdDesignOptionActiveName = designOptionName;

            // Primary design options are appended, so the id and name lists stay parallel. A
            // missing element adds InvalidElementId with the name "MISSING"; a found one adds its
            // current name from the model rather than a stored name.
            for (int ii = 0; ii < primaryDesignOptionIds.Count(); ii++)
            {
                Element keeper = doc.GetElement(new ElementId(primaryDesignOptionIds[ii]));
                if (keeper != null)
                {
                    runJobsInfo.SpdPrimaryDesignOptionIds.Add(new ElementId(primaryDesignOptionIds[ii]));
                    runJobsInfo.SpdPrimaryDesignOptionNames.Add(keeper.Name);
                }
                else
                {
                    runJobsInfo.SpdPrimaryDesignOptionIds.Add(ElementId.InvalidElementId);
                    runJobsInfo.SpdPrimaryDesignOptionNames.Add("MISSING");
                }
            }
        }

        /// <summary>
        /// Copies this run's stored thresholds into the record according to its analysis type.
        /// Illuminance types get min and max, solar access gets hours and lux, and the two direct
        /// types get the SDA and ASE set. That set is also written back to storage in its own
        /// modification transaction.
        /// </summary>
        private static void LoadThresholdsFromStorage(Document doc, ref RTH.AnalysisRunInfoLive runJobsInfo)
        {
            RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 1);

            string timeStamp = runJobsInfo.GetAnalysisTimeStamp();
            
            // Update the analysuis job's Threshold information from Revit
            switch (runJobsInfo.AnalysisType)
            {
                case RTH.AnalysisType.IlluminanceDaylightFactor:
                case RTH.AnalysisType.IlluminanceDFFuture:
                case RTH.AnalysisType.IlluminanceStatic:
                case RTH.AnalysisType.IlluminanceIESSky:
                    double minThreshold;
                    double maxThreshold;

                    minThreshold = RTH.LARDataAccess.GetMinThreshold(doc, timeStamp);
                    maxThreshold = RTH.LARDataAccess.GetMaxThreshold(doc, timeStamp);

                    runJobsInfo.MinThreshold = minThreshold;
                    runJobsInfo.MaxThreshold = maxThreshold;

                    break;
                case RTH.AnalysisType.SolarAccess:
                    int solarAccessMinimumNHours;
                    int solarAccessMinimumLux;
                    RTH.LARDataAccess.GetSolarAccessThresholds(doc, out solarAccessMinimumNHours, out solarAccessMinimumLux, timeStamp);
                    runJobsInfo.SolarAccessMinimumNmHours = solarAccessMinimumNHours;
                    runJobsInfo.SolarAccessIllumThreshold = solarAccessMinimumLux;
                    break;
                case RTH.AnalysisType.DirectSunlight:
                case RTH.AnalysisType.DirectIlluminance:
                    int SDAIllumThresh;
                    int SDAPctHrThresh;
                    int SDA2PtThresh;
                    int SDA3PtThresh;
                    int ASEIllumThresh;
                    int ASENumHrThresh;
                    int ASEArPctThresh;
                    RTH.LARDataAccess.GetSDAASEThresholds(doc, out SDAIllumThresh, out SDAPctHrThresh, out SDA2PtThresh, out SDA3PtThresh, out ASEIllumThresh, out ASENumHrThresh, out ASEArPctThresh, timeStamp);

                    // Either marker triggers the upgrade, and the ASE illuminance threshold
                    // becomes 1000 whatever the prompt outcome. The area percentage changes only
                    // through the prompt below; otherwise it keeps the value read from storage.
                    if (ASEArPctThresh == -1 || ASEIllumThresh == 7800) //-1 not previously initialized 7800 previous default value
                    {
                        ASEIllumThresh = 1000; // new default value
                        // The prompt appears only in UI mode and only when the current user
                        // submitted the run; in every other case the new illuminance value is
                        // applied without asking.
                        if (ModelDataUtil.IsUIMode && runJobsInfo.UserIdOnSubmit == LightAnalysis.AnalysisMgr.CurrUserId)
                        {
                            string jobName = String.IsNullOrEmpty(runJobsInfo.UserRunName) ? RTH.AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType] : runJobsInfo.UserRunName;
                            TaskDialog td = new TaskDialog(LightThresholdsResources.Title);
                            td.TitleAutoPrefix = false;
                            td.CommonButtons = TaskDialogCommonButtons.No | TaskDialogCommonButtons.Yes;
                            td.MainInstruction = LightThresholdsResources.AskUpdateAseThresh;
                            td.MainContent = String.Format(LightThresholdsResources.AskUpdateAseThreshMsg, jobName);
                            // Yes stores 20, and any other dialog result stores 10.
                            if (td.Show() == TaskDialogResult.Yes)
                            {
                                ASEArPctThresh = 20; // new default value
                            }
                            else
                            {
                                ASEArPctThresh = 10; // old default value
                            }
                        }
                    }

                    runJobsInfo.SDAIllumThresh = SDAIllumThresh;
                    runJobsInfo.SDAPctHrThresh = SDAPctHrThresh;
                    runJobsInfo.SDA2PtThresh = SDA2PtThresh;
                    runJobsInfo.SDA3PtThresh = SDA3PtThresh;
                    runJobsInfo.ASEIllumThresh = ASEIllumThresh;
                    runJobsInfo.ASENumHrThresh = ASENumHrThresh;
                    runJobsInfo.ASEArPctThresh = ASEArPctThresh;


                    // The write-back runs on every load of a direct-type run, whether or not a
                    // value changed. If the write throws, the modification is aborted and the
                    // record keeps the values set above.
                    Transaction transaction = RTH.ModelUtil.StartModify(doc, "Update Stored Thresholds");
                    try
                    {
                        RTH.LARDataAccess.SetSDAASEThresholds(doc, timeStamp, SDAIllumThresh, SDAPctHrThresh, SDA2PtThresh, SDA3PtThresh, ASEIllumThresh, ASENumHrThresh, ASEArPctThresh);
                        RTH.ModelUtil.EndModify(doc, transaction, false); // end update
                    }
                    catch
                    {
                        RTH.ModelUtil.EndModify(doc, transaction, true); // abort update
                    }
                    break;
                default:
                    break;
            }


        }

        /// <summary>
        /// Copies the stored whole-building summary figures for this run into WholeBuildingResults
        /// under the AnalysisInfo keys for its type. Illuminance runs get below, within and above
        /// percentages for each of the two times and for both together, plus an average lux per
        /// time. Solar access gets passing and at-zero percentages, the direct types get the SDA
        /// and ASE area percentages, and any other type loads nothing.
        /// </summary>
        private static void LoadWholeBuildingResultsFromStorage(Document doc, ref RTH.AnalysisRunInfoLive runJobsInfo)
        {
            RTH.RDALogger.LogMessage(RTH.RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 1);

            // reload results
            
            string timeStamp = runJobsInfo.GetAnalysisTimeStamp();
            switch (runJobsInfo.AnalysisType)
            {
                case RTH.AnalysisType.IlluminanceDaylightFactor:
                case RTH.AnalysisType.IlluminanceDFFuture:
                case RTH.AnalysisType.IlluminanceStatic:
                case RTH.AnalysisType.IlluminanceIESSky:
                    //update illuminance wbrs in runJobsInfo
                    double illumPercentBelowTime1;
                    double illumPercentWithinTime1;
                    double illumPercentAboveTime1;
                    double illumPercentBelowTime2;
                    double illumPercentWithinTime2;
                    double illumPercentAboveTime2;
                    double illumPercentBelowTimes;
                    double illumPercentWithinTimes;
                    double illumPercentAboveTimes;
                    double AILLUM_AvgLux_Time1;
                    double AILLUM_AvgLux_Time2;
                    RTH.LARDataAccess.GetWholeBuildingResultsIlluminance(doc, timeStamp,
                        out illumPercentBelowTime1,
                        out illumPercentWithinTime1,
                        out illumPercentAboveTime1,
                        out illumPercentBelowTime2,
                        out illumPercentWithinTime2,
                        out illumPercentAboveTime2,
                        out illumPercentBelowTimes,
                        out illumPercentWithinTimes,
                        out illumPercentAboveTimes,
                        out AILLUM_AvgLux_Time1,
                        out AILLUM_AvgLux_Time2);
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.IllumPercentBelowTime1] = illumPercentBelowTime1;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.IllumPercentWithinTime1] = illumPercentWithinTime1;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.IllumPercentAboveTime1] = illumPercentAboveTime1;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.IllumPercentBelowTime2] = illumPercentBelowTime2;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.IllumPercentWithinTime2] = illumPercentWithinTime2;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.IllumPercentAboveTime2] = illumPercentAboveTime2;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.IllumPercentBelowTimes] = illumPercentBelowTimes;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.IllumPercentWithinTimes] = illumPercentWithinTimes;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.IllumPercentAboveTimes] = illumPercentAboveTimes;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.IllumAverageTime1] = AILLUM_AvgLux_Time1;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.IllumAverageTime2] = AILLUM_AvgLux_Time2;
                    break;
                case RTH.AnalysisType.SolarAccess:
                    //update solar access wbrs in runJobsInfo
                    double solarAccessPercentPassing;
                    double solarAccessPercentAtZero;
                    RTH.LARDataAccess.GetWholeBuildingResultsSolarAccess(doc, timeStamp, out solarAccessPercentPassing, out solarAccessPercentAtZero);

                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.SolarAccessPercentPassing] = solarAccessPercentPassing;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.SolarAccessPercentAtZero] = solarAccessPercentAtZero;
                    break;
                case RTH.AnalysisType.DirectSunlight:
                case RTH.AnalysisType.DirectIlluminance:
                    //update SDA stats in runJobsInfo
                    double daPercentAreaRoomsSDA2;
                    double daPercentAreaRoomsSDA3;
                    double daPercentAreaRoomsFailingASE;
                    double daPercentBuildingAreaPassingBoth;
                    double daPercentBuildingAreaPassingSDA;
                    double daPercentBuildingAreaFailingASE;
                    double daPercentBldgAreaFailingAsePassingSda;
                    RTH.LARDataAccess.GetWholeBuildingResultsSDA(doc, timeStamp, out daPercentAreaRoomsSDA2, out daPercentAreaRoomsSDA3,
                        out daPercentAreaRoomsFailingASE, out daPercentBuildingAreaPassingBoth, out daPercentBuildingAreaPassingSDA, out daPercentBuildingAreaFailingASE,
                        out daPercentBldgAreaFailingAsePassingSda);
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.DAPercentAreaRoomsSDA2] = daPercentAreaRoomsSDA2;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.DAPercentAreaRoomsSDA3] = daPercentAreaRoomsSDA3;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.DAPercentAreaRoomsFailingASE] = daPercentAreaRoomsFailingASE;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.DAPercentBuildingAreaPassingBoth] = daPercentBuildingAreaPassingBoth;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.DAPercentBuildingAreaPassingSDA] = daPercentBuildingAreaPassingSDA;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.DAPercentBuildingAreaFailingASE] = daPercentBuildingAreaFailingASE;
                    runJobsInfo.WholeBuildingResults[RTH.AnalysisInfo.DAPercentBldgAreaFailingAsePassingSda] = daPercentBldgAreaFailingAsePassingSda;

                    break;
                default:
                    break;
            }
        }
    }
}
