/*
 * Takes daylighting and solar analysis job results for a Revit model, turns them into per-level
 * result points, and then stores, summarizes and displays them. DownloadAndStorePointsResults
 * walks the run's floor jobs and hands each job's SDF (version 1) or EXR data to the per-level
 * readers. Those readers add points to the ResultsDataMgr held in the shared _runJobsInfo, and the
 * gathered points are then written to extensible storage in one transaction. UpdateResultData
 * copies per-room, per-floor and per-level numbers from _runJobsInfo onto element parameters, the
 * summary methods refresh schedules and show modal forms, and DisplayResultsAVF paints the points
 * into 3D and prefixed plan views. Static helpers and small file writers mirror run and job data
 * into the model's own folder when local saving is on.
 */
using System;
using Autodesk.Revit.DB;
using AggregationAPI;
using System.IO;
using Autodesk.Revit.UI;
using System.Reflection;
using System.Diagnostics;
using LAUtility;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Architecture;
using System.Text.RegularExpressions;
using CCManager;
using System.Collections;
using Autodesk.Revit.DB.ExtensibleStorage;
using InsightRaaS;
using SDF;

namespace ThresholdResults
{
    /// <summary>
    /// Works on one analysis run of one document. Its instance state is the run info, the fallback
    /// 3D view, the recorded-run list and the two local-save settings captured at download time.
    /// </summary>
    public class DaylightingResultsManager
    {
        /// <summary>
        /// File-name suffixes used both to name copies and to find old ones. Matching uses
        /// EndsWith, so "a.sdf.json" counts as a result info file but not as a result file, "a.sdf"
        /// is only a result file, and any name ending in analysisInfo.json counts as the main info
        /// file.
        /// </summary>
        public const string ANALYSIS_INFO_FILE_NAME = "analysisInfo.json";
        public const string SDF_RESULTS_EXT = ".sdf";
        public const string SDF_RESULTS_INFO_EXT = ".sdf.json";
        public const string EXR_RESULTS_EXT = ".exr";
        public const string EXR_RESULTS_INFO_EXT = ".exr.json";

        #region Local Data Members
        /// <summary>
        /// Its PathName decides where local copies go; when no file exists at that path, the save
        /// helpers write nothing.
        /// </summary>
        private Document _revitDocument;
        /// <summary>
        /// Used for AVF when the active view is not 3D, and as the reference view for the phase
        /// comparison in DisplayResultsAVF.
        /// </summary>
        private View3D _viewSpd;

        /// <summary>
        /// Shared run state: the job list, thresholds, analysis type, per-room, per-floor and
        /// per-level result dictionaries, and the ResultsDataMgr that gathers point results per
        /// level across jobs.
        /// </summary>
        private AnalysisRunInfoLive _runJobsInfo;
        /// <summary>
        /// Gets one JobInfo per job saved locally; entries are only appended here, never removed.
        /// </summary>
        private RecordedAnalysisInfo _recordedAnalysisInfo; //For saving results to users local machine
        /// <summary>
        /// Set by DownloadAndStorePointsResults after the user's answer and passed, together with
        /// the path, to every EXR.Importer.Import call and to the sDA aggregation.
        /// </summary>
        private bool _saveResultsLocal;
        private string _saveResultsLocalPath = string.Empty;
        #endregion

        #region Constructor
        /// <summary>
        /// runInfo and _runJobsInfo are the same object, so a missing ResultsDataMgr is created on
        /// the caller's run info, and every later method uses it without a null check. spdView may
        /// be null; the 3D part of DisplayResultsAVF then runs only when the active view is 3D.
        /// </summary>
        public DaylightingResultsManager(Document document, AnalysisRunInfoLive runInfo, RecordedAnalysisInfo recordedAnalysisInfo, View3D spdView)
        {
            _revitDocument = document;
            _viewSpd = spdView;

            _runJobsInfo = runInfo;
            _recordedAnalysisInfo = recordedAnalysisInfo;

            if (runInfo.ResultsDataMgr == null)
            {
                _runJobsInfo.ResultsDataMgr = new ResultsDataUtil(document);
            }
        }
        #endregion

        #region Results for local file
        public static bool IsMainAnalysisInfoFile( string file )
        {
            // Suffix match with the default comparison, which is case-sensitive, so
            // "analysisInfo.JSON" is not matched.
            return file.EndsWith(ANALYSIS_INFO_FILE_NAME);
        }

        public static bool IsLightingStudyResultFile( string file )
        {
            // True for "job.sdf" or "job.exr" but false for "job.sdf.json", which ends in ".json".
            return file.EndsWith(SDF_RESULTS_EXT) || file.EndsWith(EXR_RESULTS_EXT);
        }

        public static bool IsLightingStudyResultInfoFile( string file )
        {
            return file.EndsWith(SDF_RESULTS_INFO_EXT) || file.EndsWith(EXR_RESULTS_INFO_EXT);
        }

        /// <summary>
        /// Finds SDF and EXR result files, their JSON info files and the main info file in the
        /// model's folder, not in subfolders. It deletes them only when the user answers Yes. When
        /// nothing matches, no dialog is shown.
        /// </summary>
        public void ClearPreviousAnalysisResults()
        {
            var dir = Path.GetDirectoryName(_revitDocument.PathName);
            if ( Directory.Exists(dir) )
            {
                // The query is deferred: Count() runs it once and the foreach runs it again, so
                // the files deleted are the matching files present after the user answers.
                var prevResultFiles =
                    from s in Directory.EnumerateFiles(dir, "*.*", SearchOption.TopDirectoryOnly)
                    where IsLightingStudyResultFile(s) || IsLightingStudyResultInfoFile(s) || IsMainAnalysisInfoFile(s)
                    select s;
                if ( prevResultFiles.Count() > 0 )
                {
                    TaskDialog td = new TaskDialog(ThresholdResultsResources.Title);
                    td.TitleAutoPrefix = false;
                    td.MainInstruction = ThresholdResultsResources.WarnTitleErasePreviousResultFiles;
                    td.MainContent = ThresholdResultsResources.WarnErasePreviousResultFiles;
                    td.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                    td.DefaultButton = TaskDialogResult.No;

                    // Pressing Enter picks No, the default; any answer other than Yes keeps the
                    // files.
                    TaskDialogResult tdRes = td.Show();
                    if ( tdRes == TaskDialogResult.Yes )
                    {
                        foreach ( var file in prevResultFiles )
                        {
                            // A failed delete, such as a file in use, throws out of this method;
                            // files already deleted stay deleted.
                            File.Delete(file);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Writes the run description as analysisInfo.json beside the model, serialized with the
		/// EXR JSON helper. Nothing is written for a model with no file on disk, and an existing
		/// file is never overwritten, so the first saved description stays until
		/// ClearPreviousAnalysisResults removes it.
		/// </summary>
		public void SaveAnalysisInfo( RecordedAnalysisInfo analysisInfo )
		{
			string revitModelPath = _revitDocument.PathName;
			if ( File.Exists(revitModelPath) )
			{
				string analysisInfoFile = Path.Combine(Path.GetDirectoryName(revitModelPath), ANALYSIS_INFO_FILE_NAME);
				if ( !File.Exists(analysisInfoFile) )
				{
					File.WriteAllText( analysisInfoFile, EXR.JSONHelper.ToJson(analysisInfo) );
				}
			}
		}

		/// <summary>
		/// Appends the job's id and version to the recorded run. There is no duplicate check, so
		/// saving the same job twice adds two entries.
		/// </summary>
		private void AddJobInfoToRecordedAnalysisInfo( FloorJobInfo jobInfo)
		{
			var recordedAnalysisJobInfo = new RecordedAnalysisInfo.JobInfo();

			recordedAnalysisJobInfo.Id = jobInfo.JobId;
			recordedAnalysisJobInfo.Version = jobInfo.Version;

			_recordedAnalysisInfo.JobInfos.Add(recordedAnalysisJobInfo);
		}

		/// <summary>
		/// Copies the downloaded SDF file into the model's folder under a name ending in .sdf.json:
		/// "job7.sdf" is copied as "job7.sdf.json". Skipped when the source or the model file is
		/// missing, or when the copy already exists.
		/// </summary>
		private void SaveSDFJobResults(string jobResultsPath)
        {
			string revitModelPath = _revitDocument.PathName;

			if ( File.Exists(jobResultsPath) && File.Exists(revitModelPath) )
			{
				string savedJobResultsPath = Path.Combine(Path.GetDirectoryName(revitModelPath), Path.GetFileNameWithoutExtension(jobResultsPath) + SDF_RESULTS_INFO_EXT);
				if ( !File.Exists(savedJobResultsPath) )
				{
					File.Copy(jobResultsPath, savedJobResultsPath);
				}
			}
		}

		/// <summary>
		/// Empties three kinds of JSON string values before the text is written to disk. Each
		/// pattern captures the opening and closing quote as $1 and $2 and puts only them back, so
		/// the JSON stays well formed. The first pattern empties any quoted string containing
		/// AWSAccessKeyId anywhere. The second empties any quoted string starting with htp or http,
		/// so https values too. The third empties only the value of an AccessKey key written with
		/// no spaces around the colon. All matching ignores case.
		/// </summary>
		public static string CleanEXRResultsInfo(string text)
		{
			//Remove access key
			text = Regex.Replace(text, @"(\"")[^\""]*(?:AWSAccessKeyId)[^\""]*(\"")", @"$1$2", RegexOptions.IgnoreCase);

			//Remove sceneJSONURL
			text = Regex.Replace(text, @"(\"")(?:htp|http)[^\""]*(\"")", @"$1$2", RegexOptions.IgnoreCase);

			//Remove login password key
			text = Regex.Replace(text, @"(\""AccessKey\"":\"")(?:[^\""]*)(\"")", @"$1$2", RegexOptions.IgnoreCase);

			return text;
		}

		/// <summary>
		/// Writes the given text beside the model as &lt;jobId&gt;.exr.json after passing it
		/// through CleanEXRResultsInfo. The rules match the SDF copy: no model file or an existing
		/// target means nothing is written.
		/// </summary>
		private void SaveEXRJobResults( string jobId, string exrResults )
		{
			string revitModelPath = _revitDocument.PathName;
			if ( File.Exists(revitModelPath) )
			{
				string savedJobResultsPath = Path.Combine(Path.GetDirectoryName(revitModelPath), jobId + EXR_RESULTS_INFO_EXT);
				if ( !File.Exists(savedJobResultsPath) )
				{
					string cleanedExrResults = CleanEXRResultsInfo(exrResults);
					File.WriteAllText(savedJobResultsPath, cleanedExrResults);
				}
			}
		}

		#endregion

		#region Results for Extensible Storage
		/// <summary>
		/// Reads every floor job of the run into ResultsDataMgr and, when store is true, writes the
		/// gathered points to extensible storage. Returns true only when storing ran and the data
		/// manager reported success. Returns false when store is false, when no job could be read,
		/// or when the user declines to go on after a partial read. Any exception is logged, an
		/// open storage transaction is rolled back, and a new Exception carrying only the original
		/// message is thrown.
		/// </summary>
		public bool DownloadAndStorePointsResults(bool store = true, bool saveLocal = false, string saveLocalPath = "", bool isReplayingRecordedAnalysis = false)
        {
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);
            
			Stopwatch sw = new Stopwatch();
			Stopwatch swTotal = new Stopwatch();

			// Only version 2 runs ask the user. Answering No turns local saving off for the local
			// JSON files and for the EXR importer alike. Replaying only causes the question to be
			// asked; it does not turn saving on. The check uses the run version as it was on
			// entry, before the first job's version replaces it below.
			if ( (isReplayingRecordedAnalysis || saveLocal) && _runJobsInfo.Version == 2 )
            {
				TaskDialog td = new TaskDialog(ThresholdResultsResources.Title);
				td.TitleAutoPrefix = false;
				td.MainInstruction = ThresholdResultsResources.WarnTitleDownloadRaw;
				td.MainContent = ThresholdResultsResources.WarnDownloadRaw;
				td.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
				td.DefaultButton = TaskDialogResult.No;

				TaskDialogResult tdRes = td.Show();
				if ( tdRes == TaskDialogResult.No )
				{
					saveLocal = false;
				}
            }
			// Kept in fields because the per-level readers pass them on without receiving them as
			// parameters.
			_saveResultsLocal = saveLocal;
			_saveResultsLocalPath = saveLocalPath;

			bool bSaveSuccessful = false;

			int pathsProcessed = 0;
			// Created here but started only in the store block, so the catch checks HasStarted
			// before rolling back.
			Transaction doSaveRuleGradResults = new Transaction(_revitDocument, ThresholdResultsResources.ProcessResults);
			try
			{
				IList<FloorJobInfo> listJobInfo = _runJobsInfo.FloorJobsInfos;
				bool isUserNamed = !string.IsNullOrEmpty(_runJobsInfo.UserRunName);
				// A user-given run name takes precedence; otherwise the analysis type's display
				// name is used. The name is only logged here.
				string resultName = (isUserNamed) ? _runJobsInfo.UserRunName : AnalysisUtil.AnalysisTypeDisplayNameMap[_runJobsInfo.AnalysisType];

				RDALogger.LogMessage(RDALogger.MainLog, "DownloadAnStorePointsResults for " + listJobInfo.Count.ToString() + " run Jobs");
				RDALogger.LogMessage(RDALogger.MainLog, "- Run name is " + resultName);
				RDALogger.LogMessage(RDALogger.MainLog, "- Timestamp is " + _runJobsInfo.GetAnalysisTimeStamp());
				RDALogger.LogMessage(RDALogger.MainLog, "- AnalysisType is " + _runJobsInfo.AnalysisType);
				// The first job's version becomes the run version. An empty job list makes the [0]
				// access throw, which ends in the catch below.
				if ( _runJobsInfo.Version != listJobInfo[0].Version )
					{ RDALogger.LogMessage(RDALogger.MainLog, "- *Updating Run Version from first job Version to v" + _runJobsInfo.Version); _runJobsInfo.Version = listJobInfo[0].Version; }
				else
					RDALogger.LogMessage(RDALogger.MainLog, "- Run Version matches first job Version v" + _runJobsInfo.Version);

				RDALogger.LogMessage(RDALogger.MainLog, "- SaveResultsLocal is " + saveLocal.ToString());

				sw.Reset();
				sw.Start();
				// Jobs run in list order. Each adds points to the level of its floor, so several
				// floors on one level build up one shared point list.
				foreach ( FloorJobInfo jobInfo in listJobInfo )
				{
					RDALogger.LogMessage(RDALogger.MainLog, "Working on jobId " + jobInfo.JobId, 2);
					swTotal.Reset();
					swTotal.Start();

                    // Versions other than 1 and 2 are only logged. Such a job matches neither
                    // branch below, is not counted, and so leads to the partial-result dialog.
                    if (jobInfo.Version != 1 && jobInfo.Version != 2)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "* jobInfo Version is not 1 or 2", 2);
                    }
					if ( jobInfo.Version == 1 )
					{
						string sdfOutputPath = "";
						try
						{
							// Gets a local SDF file for the job. The returned string may carry
							// error text instead of a usable path; this is checked below.
							sdfOutputPath = LAUtility.SDFFileMgr.GetLocalCopyOfSdfFile(jobInfo.JobPathInfo, jobInfo.JobId);

							// Journal playback never writes local files, even when saveLocal is
							// set.
							if ( saveLocal && !BrowserUtility.IsJournalReplaying() )
							{
								SaveSDFJobResults(sdfOutputPath);
								AddJobInfoToRecordedAnalysisInfo(jobInfo);
							}

						}
						catch ( Exception e )
						{
							RDALogger.LogMessage(RDALogger.MainLog, "**Exception in GetLocalCopyOfSdfFile()", 2);
							RDALogger.LogMessage(RDALogger.MainLog, String.Format(ThresholdResultsResources.ExceptionLogMessage, e.Message), 2, true);
							// throw; keeps the original exception, and the outer catch then logs
							// it and wraps it again.
							throw;
						}

						// A missing local file leaves PathProcessed false and the job uncounted.
						if (File.Exists(sdfOutputPath))
						{
							Floor floor = _revitDocument.GetElement(jobInfo.FloorId) as Floor;
							// If the id no longer resolves to a Floor, the job still counts as
							// processed but adds no points.
							if (floor != null)
							{
								GetDaylightingResultsForLevel(sdfOutputPath, floor, jobInfo.Version);
							}
							jobInfo.PathProcessed = true;
							pathsProcessed++;
						}
						else
						{
							RDALogger.LogMessage(RDALogger.MainLog, "**joburl local SDF file doesn't exist", 2, true);
							// The returned string doubles as an error message; it is logged only
							// when it contains "Error".
							if (sdfOutputPath.Contains("Error"))
							{
								RDALogger.LogMessage(RDALogger.MainLog, "** " + sdfOutputPath, 2, true);
							}
						}
					}
					else if ( jobInfo.Version == 2 )
					{
						//Save version 2 raw results (if they are not local EXRs)
						if ( !string.IsNullOrEmpty(jobInfo.JobPathInfo) )
						{
                            // Only logged: a path inside the default local folder is still handed
                            // to the version 2 readers below.
                            if (jobInfo.JobPathInfo.Contains(LAUtility.LARInfoFileMgr.GetDefaultLAPath()))
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "**Version 2 JobPathInfo contains local SDFPath and not SceneJSON", 2, true);
                            }

							if ( saveLocal && !BrowserUtility.IsJournalReplaying() )
							{
								// Writes JobPathInfo itself, passed through CleanEXRResultsInfo,
								// as <jobId>.exr.json.
								SaveEXRJobResults( jobInfo.JobId, jobInfo.JobPathInfo );
								AddJobInfoToRecordedAnalysisInfo(jobInfo);
							}

							Floor floor = _revitDocument.GetElement(jobInfo.FloorId) as Floor;
							if ( floor != null )
							{
								GetDaylightingResultsForLevel(jobInfo.JobPathInfo, floor, jobInfo.Version);
							}
							else
							{
								RDALogger.LogMessage(RDALogger.MainLog, "* Floor ID [" + jobInfo.FloorId + "] does not exist in doc", 2);
							}
							// Counted even when the floor is missing, as in the version 1 branch.
							jobInfo.PathProcessed = true;
							pathsProcessed++;
						}
						else
						{
							RDALogger.LogMessage(RDALogger.MainLog, "**JobPathInfo for EXRs is empty", 2, true);
						}
					}
					swTotal.Stop();
					// Milliseconds become seconds printed with two decimals: 1234 ms is logged as
					// 1.23s.
					var seconds = swTotal.ElapsedMilliseconds / 1000.0;
					string strSeconds = seconds.ToString("F2");
					RDALogger.LogMessage(RDALogger.MainLog, "- " + strSeconds + "s for job for GetDaylightingResultsForLevel()", 2);
					swTotal.Reset();
				}
				sw.Stop();
				var secondsTotal = sw.ElapsedMilliseconds / 1000.0;
				string strSecondsTotal = secondsTotal.ToString("F2");
				RDALogger.LogMessage(RDALogger.MainLog, "- " + strSecondsTotal + "s for all jobs for GetDaylightingResultsForLevel()");
				sw.Reset();

				// Example: with 5 jobs and 3 read, the dialog reports 2 of 5 missing and lets the
				// user go on with the 3. With 0 read, the user only gets an OK dialog and nothing
				// is stored.
				if(pathsProcessed < listJobInfo.Count())
				{
					if ( pathsProcessed == 0 )
					{
						RDALogger.LogMessage(RDALogger.MainLog, "**No Jobs transferred from Render Service", 1, true);
						TaskDialog dialog = new TaskDialog(ThresholdResultsResources.Title);
						dialog.TitleAutoPrefix = false;
						dialog.MainInstruction = String.Format(ThresholdResultsResources.UnableToReachRenderServiceForAny, listJobInfo.Count());
						dialog.CommonButtons = TaskDialogCommonButtons.Ok;
						TaskDialogResult tdRes = dialog.Show();
						// Returns before the store block, so extensible storage keeps whatever it
						// held before.
						return false;
					}
					else
					{
						RDALogger.LogMessage(RDALogger.MainLog, "**Some Jobs (" + pathsProcessed + " of " + listJobInfo.Count() + ") not transferred from Render Service", 1, true);
						TaskDialog dialog = new TaskDialog(ThresholdResultsResources.Title);
						dialog.TitleAutoPrefix = false;
						dialog.MainInstruction = String.Format(ThresholdResultsResources.UnableToReachRenderServiceForAll, listJobInfo.Count() - pathsProcessed, listJobInfo.Count());
						dialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
						TaskDialogResult tdRes = dialog.Show();
						if ( tdRes == TaskDialogResult.No )
						{
							return false;
						}
					}
				}

				if ( store ) // In case we don't want to store the results (UI mode)
				{
					RDALogger.LogMessage(RDALogger.MainLog, "Saving results to Extensible Storage");
					doSaveRuleGradResults.Start();
					// sDA, sDA insight and Solar Access results are built from aggregate points,
					// so they use the clear-and-save pair keyed by analysis type. The other types
					// clear and save plain point results. Because clearing happens inside the same
					// transaction, a failure rolls back to the earlier stored results.
					if ( _runJobsInfo.AnalysisType == AnalysisType.sDA || _runJobsInfo.AnalysisType == AnalysisType.SolarAccess || _runJobsInfo.AnalysisType == AnalysisType.sDAinsight )
					{
						_runJobsInfo.ResultsDataMgr.ClearAggregateResults(_runJobsInfo.AnalysisType);
						bSaveSuccessful = _runJobsInfo.ResultsDataMgr.SaveAggregateResultsToStorage(_runJobsInfo.AnalysisType);
					}
					else
					{
						_runJobsInfo.ResultsDataMgr.ClearResultsFromStorage();
						bSaveSuccessful = _runJobsInfo.ResultsDataMgr.SaveResultsToStorage();
					}
                    // Sets the document's daylighting analysis status to 4 inside the same
                    // transaction, so it is committed only together with the results.
                    ExtensibleStorageUtil.SetDaylightingAnalysisStatus(_revitDocument, 4);
					doSaveRuleGradResults.Commit();
				}
			}
			catch ( Exception e )
			{
				RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);
				RDALogger.LogMessage(RDALogger.MainLog, String.Format(ThresholdResultsResources.ExceptionLogMessage, e.Message), 0, true);
				if ( doSaveRuleGradResults.HasStarted() )
				{
					doSaveRuleGradResults.RollBack();
				}
				// Callers get a plain Exception with the message only; the original exception type
				// and stack trace are not passed on.
				throw new Exception( e.Message );
			}

			return bSaveSuccessful;
		}

		#endregion

		#region get Results fields for Extensible Storage
		// Get location and illuminance fields from point result record
		public static void GetResultPointFields( Schema schema, out Field location, out Field illuminance )
		{
			// Scans every field of the schema and compares names with CompareTo, which is
			// case-sensitive. A field that is not found leaves its out value null, which callers
			// must check.
			IList<Field> schemaFields = schema.ListFields();

			location = null;
			illuminance = null;
			foreach ( Field schemaField in schemaFields )
			{
				if ( schemaField.FieldName.CompareTo("Location") == 0 )
				{
					location = schemaField;
				}
				else if ( schemaField.FieldName.CompareTo("Illuminance") == 0 )
				{
					illuminance = schemaField;
				}
			}
		}

		// Get min and max threshold fields from point result record
		public static void GetThresholdFields( Schema schema, out Field minThreshold, out Field maxThreshold )
		{
			// Same lookup as GetResultPointFields, for the MinThreshold and MaxThreshold fields;
			// either may come back null.
			IList<Field> schemaFields = schema.ListFields();

			minThreshold = null;
			maxThreshold = null;
			foreach ( Field schemaField in schemaFields )
			{
				if ( schemaField.FieldName.CompareTo("MinThreshold") == 0 )
				{
					minThreshold = schemaField;
				}
				else if ( schemaField.FieldName.CompareTo("MaxThreshold") == 0 )
				{
					maxThreshold = schemaField;
				}
			}
		}

		#endregion

		#region UI Results Dialog

		/// <summary>
		/// Display dialog form with leed pass fail information
		/// </summary>
		public bool DisplaySummary(bool warnNoRooms, bool isUIMode)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);
			
			// Schedules are refreshed whether or not the UI is shown; only the dialog depends on
			// isUIMode. Any exception from either step is swallowed and reported as false.
			bool bRet = true;
			try
			{
				double percentBelow1;
				double percentWithin1;
				double percentAbove1;

				double percentBelow2;
				double percentWithin2;
				double percentAbove2;

				double percentBelows;
				double percentWithins;
				double percentAboves;

				double average1;
				double average2;

				// TryGetValue always sets its out value, so a result missing from
				// WholeBuildingResults reads as 0 rather than failing.
				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentBelowTime1, out percentBelow1);
				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentWithinTime1, out percentWithin1);
				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentAboveTime1, out percentAbove1);

				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentBelowTime2, out percentBelow2);
				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentWithinTime2, out percentWithin2);
				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentAboveTime2, out percentAbove2);

				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentBelowTimes, out percentBelows);
				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentWithinTimes, out percentWithins);
				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentAboveTimes, out percentAboves);

				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumAverageTime1, out average1);
				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumAverageTime2, out average2);

				// Because bRet starts true, this is simply the result of the schedule update.
				bRet = bRet && UpdateDaylightingSchedules(percentWithin1, percentWithin2, percentWithins, average1, average2);
				if ( isUIMode )
				{
					// Daylight Factor runs get the form that also fills the DF fields; every other
					// type gets the plain pass/fail form.
					if ( _runJobsInfo.AnalysisType == AnalysisType.DaylightFactor )
					{
						DisplayPassFailResultsDF(percentBelow1, percentWithin1, percentAbove1, percentBelow2, percentWithin2, percentAbove2, percentBelows, percentWithins, percentAboves, average1, average2, warnNoRooms);
					}
					else
					{
						DisplayPassFailResults(percentBelow1, percentWithin1, percentAbove1, percentBelow2, percentWithin2, percentAbove2, percentBelows, percentWithins, percentAboves, average1, average2, warnNoRooms);
					}
				}
			}
			catch
			{
				bRet = false;
			}
			return bRet;
		}

		/// <summary>
		/// Display dialog form with leed pass fail information
		/// </summary>
		public bool DisplaySdaAseSummary(bool warnNoRooms, bool isUIMode)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);

			
			// Unlike DisplaySummary, the schedule is updated after the dialog, because the
			// alternate-points choice made in the form changes the building value written to it.
			bool bRet = true;
			try
			{
				double percentAreaRoomsSdaTwo;
				double percentAreaRoomsSdaThree;
				double percentAreaRoomsFailingAse;
				double percentBldgAreaPassingBoth;
				double percentBldgAreaPassingSda;
				double percentBldgAreaFailingAse = 100;
				double percentBldgAreaFailingAsePassingSda;
				percentBldgAreaPassingSda = 0;

				// Missing keys read as 0 here as well.
				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.DAPercentAreaRoomsSDA2, out percentAreaRoomsSdaTwo);
				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.DAPercentAreaRoomsSDA3, out percentAreaRoomsSdaThree);
				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.DAPercentAreaRoomsFailingASE, out percentAreaRoomsFailingAse);

				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.DAPercentBuildingAreaPassingBoth, out percentBldgAreaPassingBoth);
				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.DAPercentBuildingAreaPassingSDA, out percentBldgAreaPassingSda);
				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.DAPercentBuildingAreaFailingASE, out percentBldgAreaFailingAse);
				
				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.DAPercentBldgAreaFailingAsePassingSda, out percentBldgAreaFailingAsePassingSda);

				bool altPointsUse = false;
                if (isUIMode)
                {
                    // Convert.ToInt32 rounds to the nearest integer, with halves going to even:
                    // 45.5 becomes 46 and 44.5 becomes 44.
                    DisplaySdaAseSummaryResults(Convert.ToInt32(percentAreaRoomsSdaTwo), Convert.ToInt32(percentAreaRoomsSdaThree),
                        Convert.ToInt32(percentBldgAreaFailingAse), Convert.ToInt32(percentBldgAreaPassingBoth),
                        Convert.ToInt32(percentAreaRoomsFailingAse), Convert.ToInt32(percentBldgAreaPassingSda), Convert.ToInt32(percentBldgAreaFailingAsePassingSda), warnNoRooms, out altPointsUse);
                }
                // Outside UI mode altPointsUse stays false, so the flag stored on the run is
                // reset.
                _runJobsInfo.AltPointsUse = altPointsUse;
				//update for sda_ase "building percent pass" use rules
				percentBldgAreaPassingBoth = (altPointsUse && percentBldgAreaFailingAse <= _runJobsInfo.ASEArPctThresh) ? percentBldgAreaPassingSda : percentBldgAreaPassingBoth;

                // With alternate points chosen and the failing-ASE area at or under the ASE area
                // threshold, the value passed on is the sDA-passing area instead of the area
                // passing both. For 60 passing sDA, 45 passing both, 8 failing ASE and a threshold
                // of 10, the schedule gets 60; with 12 failing ASE it gets 45.
                UpdateSdaAseSchedules(percentBldgAreaPassingBoth);
			}
			catch
			{
				bRet = false;
			}
			return bRet;
		}

		/// <summary>
		/// Display dialog form with Solar Access pass fail information
		/// </summary>
		public bool DisplaySolarAccessSummary(bool warnNoRooms, bool isUIMode)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);

			// Here the schedule is written before the dialog, so nothing chosen in the dialog
			// affects it.
			bool result = true;
			try
			{
				double percentPassing;
				double percentAtZero;

				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.SolarAccessPercentPassing, out percentPassing);
				_runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.SolarAccessPercentAtZero, out percentAtZero);

				UpdateSolarAccessSchedules(percentPassing);

                if (isUIMode)
                {
                    DisplaySolarAccessSummaryResults(percentPassing, percentAtZero, warnNoRooms);
                }
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Shows the sDA/ASE summary form modally, filled from the run's seven threshold settings
		/// and the given whole-number percentages. The user's alternate-points choice is returned
		/// through altPointsUse.
		/// </summary>
		public void DisplaySdaAseSummaryResults(int percentAreaRoomsSdaTwo, int percentAreaRoomsSdaThree, int percentBldgAreaFailingAse, int percentBldgAreaPassingBoth, int percentRoomAreasFailingASE, int percentBldgAreaPassingSda, int percentBldgAreaFailingAsePassingSda, bool warnNoRooms, out bool altPointsUse)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);
			
            int sda2PtThresh = _runJobsInfo.SDA2PtThresh;
			int sda3PtThresh = _runJobsInfo.SDA3PtThresh;
			int aseArPctThresh = _runJobsInfo.ASEArPctThresh;
			int sdaIllumThresh = _runJobsInfo.SDAIllumThresh;
			int sdaPctHrThresh = _runJobsInfo.SDAPctHrThresh;
			int aseIllumThresh = _runJobsInfo.ASEIllumThresh;
			int aseNumHrThresh = _runJobsInfo.ASENumHrThresh;

			altPointsUse = false;
			SummaryFormSDA summaryForm = new SummaryFormSDA(sda2PtThresh, sda3PtThresh, aseArPctThresh, sdaIllumThresh, sdaPctHrThresh, aseIllumThresh, aseNumHrThresh);

			List<InsightRaaS.Environment> environments = _runJobsInfo.Environments;
			
			// The first argument is the building area passing both sDA and ASE; the other two are
			// fixed at false and 0.
			summaryForm.SetSDAPointValue( percentBldgAreaPassingBoth, false, 0);
            summaryForm.SetSummaryLabels(percentBldgAreaPassingBoth, percentAreaRoomsSdaTwo, percentAreaRoomsSdaThree, percentBldgAreaFailingAse, percentRoomAreasFailingASE, percentBldgAreaPassingSda, percentBldgAreaFailingAsePassingSda);
			summaryForm.SetFormTitle( _runJobsInfo );
			summaryForm.SetFormVisibility(warnNoRooms);

			Process proc = Process.GetCurrentProcess();
			IntPtr mainHWND = proc.MainWindowHandle;

			//Show this summary Form as modal over Revit - if these steps are skipped, then revit gets put in front of spdResults form
			summaryForm.ShowDialog(new JtWindowHandle(mainHWND));
			// Read only after ShowDialog returns, so it reflects the user's final choice in the
			// form.
			altPointsUse = summaryForm.altPointsUse;
		}

		public void DisplaySolarAccessSummaryResults(double percentPassing, double percentAtZero, bool warnNoRooms)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);
			
			SummaryFormSingleList summaryForm = new SummaryFormSingleList();
			summaryForm.SetPercents(percentPassing, percentAtZero);
			summaryForm.SetThreshold(_runJobsInfo.SolarAccessMinimumNmHours);

			List<InsightRaaS.Environment> environments = _runJobsInfo.Environments;
			// The date range runs from the first to the last environment and is set only when
			// there are at least two.
			if(environments.Count >= 2)
			{
				InsightRaaS.Environment envbegin = environments[0];
				InsightRaaS.Environment envend = environments[environments.Count - 1];
				summaryForm.SetDateAndTimeRange(envbegin.Time, envend.Time, warnNoRooms);
			}
			Process proc = Process.GetCurrentProcess();
			IntPtr mainHWND = proc.MainWindowHandle;

			summaryForm.SetFormVisibility(warnNoRooms);
			//Show this summary Form as modal over Revit - if these steps are skipped, then revit gets put in front of spdResults form
			summaryForm.ShowDialog(new JtWindowHandle(mainHWND));
		}

		public void DisplayPassFailResults(double percentBelow1, double percentWithin1, double percentAbove1, double percentBelow2, double percentWithin2, double percentAbove2, double percentBelows, double percentWithins, double percentAboves, double average1, double average2, bool warnNoRooms)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);
			
			SummaryForm summaryForm = new SummaryForm();
			
			string timeBegin = String.Empty;
			string timeEnd = String.Empty;
			double GHIbegin = 0;
			double DNIbegin = 0;
			double DHIbegin = 0;
			double GHIend = 0;
			double DNIend = 0;
			double DHIend = 0;

            summaryForm.SetAnalysisType(_runJobsInfo);

			// Begin is the first environment and end is the second. With fewer than two
			// environments, the times stay empty and all six sky values stay 0.
			const int indBegin = 0;
			const int indEnd = 1;
			List<InsightRaaS.Environment> environments = _runJobsInfo.Environments;
			if(environments.Count >= 2)
			{
				InsightRaaS.Environment envbegin = environments[indBegin];
				timeBegin = envbegin.Time;
				GHIbegin = envbegin.SkyModel.GHI;
				DNIbegin = envbegin.SkyModel.DNI;
				DHIbegin = envbegin.SkyModel.DHI;
				
				InsightRaaS.Environment envend = environments[indEnd];
				timeEnd = envend.Time;
				GHIend = envend.SkyModel.GHI;
				DNIend = envend.SkyModel.DNI;
				DHIend = envend.SkyModel.DHI;
			}
			summaryForm.SetAnalysisTimes(timeBegin, timeEnd);
			summaryForm.SetResults(percentBelow1, percentWithin1, percentAbove1, percentBelow2, percentWithin2, percentAbove2, percentBelows, percentWithins, percentAboves, _runJobsInfo.UserDefinedTimes);
			summaryForm.SetSolarValues(GHIbegin, DNIbegin, DHIbegin, GHIend, DNIend, DHIend);
			
			Process proc = Process.GetCurrentProcess();
			IntPtr mainHWND = proc.MainWindowHandle;

			summaryForm.SetRoomNote(warnNoRooms);
			//Show this summary Form as modal over Revit - if these steps are skipped, then revit gets put in front of thresholdresults form
			summaryForm.ShowDialog(new JtWindowHandle(mainHWND));
		}
		
		public void DisplayPassFailResultsDF(double percentBelow1, double percentWithin1, double percentAbove1, double percentBelow2, double percentWithin2, double percentAbove2, double percentBelows, double percentWithins, double percentAboves, double average1, double average2, bool warnNoRooms)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);
			
			SummaryForm summaryForm = new SummaryForm();
			
			string timeBegin = String.Empty;
			string timeEnd = String.Empty;
			double GHIbegin = 0;
			double DNIbegin = 0;
			double DHIbegin = 0;
			double GHIend = 0;
			double DNIend = 0;
			double DHIend = 0;

            summaryForm.SetAnalysisType(_runJobsInfo);

			const int indBegin = 0;
			const int indEnd = 1;
			List<InsightRaaS.Environment> environments = _runJobsInfo.Environments;
			if(environments.Count >= 2)
			{
				InsightRaaS.Environment envbegin = environments[indBegin];
				timeBegin = envbegin.Time;
				GHIbegin = envbegin.SkyModel.GHI;
				DNIbegin = envbegin.SkyModel.DNI;
				DHIbegin = envbegin.SkyModel.DHI;
				
				InsightRaaS.Environment envend = environments[indEnd];
				timeEnd = envend.Time;
				GHIend = envend.SkyModel.GHI;
				DNIend = envend.SkyModel.DNI;
				DHIend = envend.SkyModel.DHI;
			}
			summaryForm.SetAnalysisTimes(timeBegin, timeEnd);
			summaryForm.SetResults(percentBelow1, percentWithin1, percentAbove1, percentBelow2, percentWithin2, percentAbove2, percentBelows, percentWithins, percentAboves, _runJobsInfo.UserDefinedTimes);
			summaryForm.SetSolarValues(GHIbegin, DNIbegin, DHIbegin, GHIend, DNIend, DHIend);
			string summaryTimeNote = ThresholdResultsResources.SDFSummaryTime;
			// Adds the DF fields using only the first time's three percentages and average, with a
			// fixed note taken from resources.
			summaryForm.SetDFValues(summaryTimeNote, percentBelow1, percentWithin1, percentAbove1, average1);
			
			Process proc = Process.GetCurrentProcess();
			IntPtr mainHWND = proc.MainWindowHandle;

			summaryForm.SetRoomNote(warnNoRooms);
			//Show this summary Form as modal over Revit - if these steps are skipped, then revit gets put in front of spdResults form
			summaryForm.ShowDialog(new JtWindowHandle(mainHWND));
		}
	
		#endregion

		#region DAYLIGHTING Utilities
		/// <summary>
		/// Update Daylighting Schedules from Analysis Result DataGrids
		/// </summary>
		private bool UpdateDaylightingSchedules(double percentWithin1, double percentWithin2, double percentWithins, double average1, double average2)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);
			
			// The generator gets the run's min and max thresholds and the shared data manager
			// before either schedule is built.
			DaylightingScheduleUtil dlScheduleGen = new DaylightingScheduleUtil(_revitDocument);
			dlScheduleGen.MinThreshold = _runJobsInfo.MinThreshold;
			dlScheduleGen.MaxThreshold = _runJobsInfo.MaxThreshold;
			dlScheduleGen.DataUtil = _runJobsInfo.ResultsDataMgr;

			// The && chain short-circuits: if the room schedule update returns false, the level
			// schedule is not updated and false is returned.
			bool bRet = true;
			//Create Daylighting Schedule for Rooms
			bRet = bRet && dlScheduleGen.UpdateDaylightingRoomSchedule(_runJobsInfo, percentWithin1, percentWithin2, percentWithins, average1, average2);
			//Create Daylighting Schedule for Floors
			bRet = bRet && dlScheduleGen.UpdateDaylightingLevelSchedule(_runJobsInfo, percentWithin1, percentWithin2, percentWithins, average1, average2);

			return bRet;
		}

		/// <summary>
		/// Update Sda/Ase Schedules from Analysis Result DataGrids
		/// </summary>
		private void UpdateSdaAseSchedules(double percentPassing)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);
			
            // The room schedule comes from the sDA/ASE utility, while the level schedule is still
            // rebuilt by the daylighting utility with all five daylighting values set to 0. Both
            // results are ignored, so this method cannot report failure.
            SdaAseScheduleUtil sdaAseScheduleUtil = new SdaAseScheduleUtil(_revitDocument, _runJobsInfo);
			DaylightingScheduleUtil dlScheduleGen = new DaylightingScheduleUtil(_revitDocument);
			
            sdaAseScheduleUtil.DataUtil = _runJobsInfo.ResultsDataMgr;
			sdaAseScheduleUtil.UpdateSdaAseRoomSchedule(_runJobsInfo, percentPassing);
			dlScheduleGen.UpdateDaylightingLevelSchedule(_runJobsInfo, 0, 0, 0, 0, 0);
		}

		/// <summary>
		/// Update Solar Access Schedules from Analysis Result DataGrids
		/// </summary>
		private void UpdateSolarAccessSchedules(double percentPassing)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);
			
			// Same pattern as UpdateSdaAseSchedules, with the room schedule built against the
			// run's minimum number of hours.
			SolarAccessScheduleUtil solAccScheduleUtil = new SolarAccessScheduleUtil(_revitDocument, _runJobsInfo.SolarAccessMinimumNmHours);
			DaylightingScheduleUtil dlScheduleGen = new DaylightingScheduleUtil(_revitDocument);

			solAccScheduleUtil.DataUtil = _runJobsInfo.ResultsDataMgr;
			solAccScheduleUtil.UpdateSolarAccessRoomSchedule(_runJobsInfo, percentPassing);
			dlScheduleGen.UpdateDaylightingLevelSchedule(_runJobsInfo, 0, 0, 0, 0, 0);
		}
		#endregion

		#region UPDATE Element Data
		/// <summary>
		/// * Update Room and Floor DataGrids
		/// * Update Shared Parameters per Room for AnalysisInfo Level Results
		/// * Update Shared Parameters per AnalysisInfo Floor Results
		/// </summary>
		public bool UpdateResultData(bool updateDataForSchedules)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);

			Stopwatch sw = new Stopwatch();
			sw.Reset();
			sw.Start();
			// Returns true when updateDataForSchedules is false, since nothing is attempted.
			bool result = true;
			try
			{
				if(updateDataForSchedules)
				{
					result = UpdateDaylightingRoomData();
					AnalysisType type = _runJobsInfo.AnalysisType;
					// Only these four types get floor and level parameters written; sDA, sDA
					// insight and Solar Access update rooms only.
					if(type == AnalysisType.Custom
						|| type == AnalysisType.LEED2009
						|| type == AnalysisType.LEEDv40
						|| type == AnalysisType.DaylightFactor)
					{
						// The call comes before && result, so floor and level data are still
						// written after a failed room update. result ends true only if every step
						// run succeeded.
						result = UpdateDaylightingFloorData() && result;
						result = UpdateDaylightingLevelData() && result;
					}
				}
			}
			catch
			{
				result = false;
			}
			sw.Stop();
			string strSeconds = (sw.ElapsedMilliseconds / 1000.0).ToString("F2");
			RDALogger.LogMessage(RDALogger.MainLog, "- " + strSeconds + "s for UpdateDaylighting Room, Floor, Level Data()");
			
            sw.Reset();

			return result;
		}

		private bool UpdateDaylightingRoomData()
		{
			// An analysis type outside the switch leaves false, which UpdateResultData reports as
			// failure.
			bool bRet = false;
			switch ( _runJobsInfo.AnalysisType )
			{
				case AnalysisType.Custom:
				case AnalysisType.DaylightFactor:
				case AnalysisType.LEED2009:
				case AnalysisType.LEEDv40:
					bRet = UpdateLeedRoomData();
					break;
				case AnalysisType.SolarAccess:
					bRet = UpdateSolarAccessRoomData();
					break;
				case AnalysisType.sDA:
                case AnalysisType.sDAinsight:
					bRet = UpdateSDARoomData();
					break;
			}
			return bRet;
		}

		private bool UpdateLeedRoomData()
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);
			
			// All room parameters change in one transaction, so any exception also rolls back the
			// clearing and rooms keep their earlier values.
			bool bRet = true;
			Transaction doWork = new Transaction(_revitDocument);
			try
			{
				doWork.Start(ThresholdResultsResources.UpdateThresholdResults);

				ICollection<Element> roomElements = ResultsDataUtil.GetPlacedRooms(_revitDocument);
				// Clears the parameters of every placed room first. Rooms with no result, rooms
				// not included and rooms on a level without results therefore end up cleared
				// rather than keeping older values.
				SharedParamUtil.ClearLeedRoomResults(roomElements);

				ICollection<ElementId> levels = _runJobsInfo.ResultsDataMgr.GetLevelIdsWithResults(false);
				foreach ( ElementId levelId in levels )
				{
					ICollection<ElementId> placedRooms = _runJobsInfo.ResultsDataMgr.GetPlacedRoomIdsAtLevel(levelId);
					foreach ( ElementId roomId in placedRooms )
					{
						Room room = _revitDocument.GetElement(roomId) as Room;
						if ( room != null && SharedParamUtil.IsRoomIncludedInDaylighting(room) )
						{
							Dictionary<string, double> roomResult = null;
							// Room results are keyed by the element id's numeric value; a room
							// with no entry stays cleared.
							_runJobsInfo.RoomResults.TryGetValue(room.Id.Value, out roomResult);
							double value = 0.0;
							if ( roomResult != null && roomResult.Count > 0 )
							{
								// A key missing from a room's dictionary writes -1: a dictionary
								// without PMAverage sets that parameter to -1.
								value = roomResult.TryGetValue("AMPercentWithin", out value) ? value : -1;
								SharedParamUtil.SetPercentAndAreaValuesRoom(room, ResourcesNL.AMPercentWithin, ResourcesNL.AMAreaWithin, value);
								value = roomResult.TryGetValue("AMPercentBelow", out value) ? value : -1;
								SharedParamUtil.SetPercentAndAreaValuesRoom(room, ResourcesNL.AMPercentBelow, ResourcesNL.AMAreaBelow, value);
								value = roomResult.TryGetValue("AMPercentAbove", out value) ? value : -1;
								SharedParamUtil.SetPercentAndAreaValuesRoom(room, ResourcesNL.AMPercentAbove, ResourcesNL.AMAreaAbove, value);
								value = roomResult.TryGetValue("PMPercentWithin", out value) ? value : -1;
								SharedParamUtil.SetPercentAndAreaValuesRoom(room, ResourcesNL.PMPercentWithin, ResourcesNL.PMAreaWithin, value);
								value = roomResult.TryGetValue("PMPercentBelow", out value) ? value : -1;
								SharedParamUtil.SetPercentAndAreaValuesRoom(room, ResourcesNL.PMPercentBelow, ResourcesNL.PMAreaBelow, value);
								value = roomResult.TryGetValue("PMPercentAbove", out value) ? value : -1;
								SharedParamUtil.SetPercentAndAreaValuesRoom(room, ResourcesNL.PMPercentAbove, ResourcesNL.PMAreaAbove, value);
								value = roomResult.TryGetValue("BothPercentWithin", out value) ? value : -1;
								SharedParamUtil.SetPercentAndAreaValuesRoom(room, ResourcesNL.BothPercentWithin, ResourcesNL.BothAreaWithin, value);
								value = roomResult.TryGetValue("EitherPercentBelow", out value) ? value : -1;
								SharedParamUtil.SetPercentAndAreaValuesRoom(room, ResourcesNL.EitherPercentBelow, ResourcesNL.EitherAreaBelow, value);
								value = roomResult.TryGetValue("EitherPercentAbove", out value) ? value : -1;
								SharedParamUtil.SetPercentAndAreaValuesRoom(room, ResourcesNL.EitherPercentAbove, ResourcesNL.EitherAreaAbove, value);
								value = roomResult.TryGetValue("AMAverage", out value) ? value : -1;
								SharedParamUtil.SetValueRoom(room, ResourcesNL.AMAverage, value);
								value = roomResult.TryGetValue("PMAverage", out value) ? value : -1;
								SharedParamUtil.SetValueRoom(room, ResourcesNL.PMAverage, value);
							}
						}
					}
				}
				doWork.Commit();
			}
			catch
			{
				bRet = false;
				doWork.RollBack();
			}
			return bRet;
		}

		private bool UpdateSDARoomData()
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);
			
			bool bRet = true;
			Transaction doWork = new Transaction(_revitDocument);
			try
			{
				doWork.Start(ThresholdResultsResources.UpdateThresholdResults);

				ICollection<Element> roomElements = ResultsDataUtil.GetPlacedRooms(_revitDocument);
				SharedParamUtil.ClearSDARoomResults(roomElements);

				ICollection<ElementId> levels = _runJobsInfo.ResultsDataMgr.GetLevelIdsWithResults(false);
				foreach ( ElementId levelId in levels )
				{
					ICollection<ElementId> placedRooms = _runJobsInfo.ResultsDataMgr.GetPlacedRoomIdsAtLevel(levelId);
					foreach ( ElementId roomId in placedRooms )
					{
						Room room = _revitDocument.GetElement(roomId) as Room;
						if ( room != null && SharedParamUtil.IsRoomIncludedInDaylighting(room) )
						{
							Dictionary<string, double> roomResult = null;
							_runJobsInfo.RoomResults.TryGetValue(room.Id.Value, out roomResult);
							if ( roomResult != null && roomResult.Count > 0 )
							{
								int passpctval = -1;
								int failpctval = -1;
								int bothpctval = -1;
								double value = 0.0;
								// Missing keys give 0 here, not -1, because TryGetValue writes 0
								// into value. The -1 starting values are always replaced.
								roomResult.TryGetValue("RoomPercentValSDAPass", out value);
								passpctval = Convert.ToInt32(value);
								roomResult.TryGetValue("RoomPercentValASEFail", out value);
								failpctval = Convert.ToInt32(value);
								roomResult.TryGetValue("RoomPercentValBothPass", out value);
								bothpctval = Convert.ToInt32(value);
                                // The percentages are rounded to whole numbers before storing,
                                // halves to even: 72.5 becomes 72 and 73.5 becomes 74.
                                SharedParamUtil.SetSDARoomResults(room, passpctval, failpctval, bothpctval, _runJobsInfo.SDA2PtThresh, _runJobsInfo.SDA3PtThresh, _runJobsInfo.ASEArPctThresh);
							}
						}
					}
				}
				doWork.Commit();
			}
			catch
			{
				bRet = false;
				doWork.RollBack();
			}
			return bRet;
		}

		private bool UpdateSolarAccessRoomData()
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);
			
			bool bRet = true;
			Transaction doWork = new Transaction(_revitDocument);
			try
			{
				doWork.Start(ThresholdResultsResources.UpdateThresholdResults);

				ICollection<Element> roomElements = ResultsDataUtil.GetPlacedRooms(_revitDocument);
				SharedParamUtil.ClearSolarAccessRoomResults(roomElements);

				ICollection<ElementId> levels = _runJobsInfo.ResultsDataMgr.GetLevelIdsWithResults(false);
				foreach ( ElementId levelId in levels )
				{
					ICollection<ElementId> placedRooms = _runJobsInfo.ResultsDataMgr.GetPlacedRoomIdsAtLevel(levelId);
					foreach ( ElementId roomId in placedRooms )
					{
						Room room = _revitDocument.GetElement(roomId) as Room;
						if ( room != null && SharedParamUtil.IsRoomIncludedInDaylighting(room) )
						{
							Dictionary<string, double> roomResult = null;
							_runJobsInfo.RoomResults.TryGetValue(room.Id.Value, out roomResult);
							if ( roomResult != null && roomResult.Count > 0 )
							{
								int numHoursPassed = -1;
								double value = 0.0;
								roomResult.TryGetValue("RoomHoursValAboveSolarAccess", out value);
								numHoursPassed = Convert.ToInt32(value);
								SharedParamUtil.SetSolarAccessRoomResults(room, numHoursPassed);
								// A room passes when its passing hours reach the minimum. With a
								// minimum of 2, rooms at 2 or 3 hours pass and a room at 1 fails.
								// A missing key gives 0 hours.
								SharedParamUtil.SetRoomPassed(room, (numHoursPassed >= _runJobsInfo.SolarAccessMinimumNmHours));
							}
						}
					}
				}
				doWork.Commit();
			}
			catch
			{
				bRet = false;
				doWork.RollBack();
			}
			return bRet;
		}

		private bool UpdateDaylightingFloorData()
		{
            // Walks every Floor element in the document, not only analysed floors. Nothing is
            // cleared first, so floors without an entry in FloorResults keep their current values.
            bool bRet = false;
            Transaction doWork = new Transaction(_revitDocument);
            try
            {
                doWork.Start(ThresholdResultsResources.UpdateThresholdResults);

                // Get list of all floors
                FilteredElementCollector collector = new FilteredElementCollector(_revitDocument);
                IList<Element> floors = collector.OfClass(typeof(Floor)).ToElements();
                foreach (Floor floor in floors)
                {
                    Dictionary<string, double> floorResult = null;
                    _runJobsInfo.FloorResults.TryGetValue(floor.Id.Value, out floorResult);
                    double value = 0.0;
                    if (floorResult != null && floorResult.Count > 0)
                    {
                        value = floorResult.TryGetValue("AMPercentWithin", out value) ? value : -1;
                        SharedParamUtil.SetPercentAndAreaValuesFloor(floor, ResourcesNL.AMPercentWithin, ResourcesNL.AMAreaWithin, value);
                        value = floorResult.TryGetValue("AMPercentBelow", out value) ? value : -1;
                        SharedParamUtil.SetPercentAndAreaValuesFloor(floor, ResourcesNL.AMPercentBelow, ResourcesNL.AMAreaBelow, value);
                        value = floorResult.TryGetValue("AMPercentAbove", out value) ? value : -1;
                        SharedParamUtil.SetPercentAndAreaValuesFloor(floor, ResourcesNL.AMPercentAbove, ResourcesNL.AMAreaAbove, value);
                        value = floorResult.TryGetValue("PMPercentWithin", out value) ? value : -1;
                        SharedParamUtil.SetPercentAndAreaValuesFloor(floor, ResourcesNL.PMPercentWithin, ResourcesNL.PMAreaWithin, value);
                        value = floorResult.TryGetValue("PMPercentBelow", out value) ? value : -1;
                        SharedParamUtil.SetPercentAndAreaValuesFloor(floor, ResourcesNL.PMPercentBelow, ResourcesNL.PMAreaBelow, value);
                        value = floorResult.TryGetValue("PMPercentAbove", out value) ? value : -1;
                        SharedParamUtil.SetPercentAndAreaValuesFloor(floor, ResourcesNL.PMPercentAbove, ResourcesNL.PMAreaAbove, value);
                        value = floorResult.TryGetValue("BothPercentWithin", out value) ? value : -1;
                        SharedParamUtil.SetPercentAndAreaValuesFloor(floor, ResourcesNL.BothPercentWithin, ResourcesNL.BothAreaWithin, value);
                        value = floorResult.TryGetValue("EitherPercentBelow", out value) ? value : -1;
                        SharedParamUtil.SetPercentAndAreaValuesFloor(floor, ResourcesNL.EitherPercentBelow, ResourcesNL.EitherAreaBelow, value);
                        value = floorResult.TryGetValue("EitherPercentAbove", out value) ? value : -1;
                        SharedParamUtil.SetPercentAndAreaValuesFloor(floor, ResourcesNL.EitherPercentAbove, ResourcesNL.EitherAreaAbove, value);
                        value = floorResult.TryGetValue("AMAverage", out value) ? value : -1;
                        SharedParamUtil.SetValueFloor(floor, ResourcesNL.AMAverage, value);
                        value = floorResult.TryGetValue("PMAverage", out value) ? value : -1;
                        SharedParamUtil.SetValueFloor(floor, ResourcesNL.PMAverage, value);
                    }
                }
                doWork.Commit();
                // Set only after Commit, so any exception leaves false.
                bRet = true;
            }
            catch
            {
                doWork.RollBack();
            }
            return bRet;
		}
		// Update Schedule Per Level Results
		public bool UpdateDaylightingLevelData()
		{
			bool bRet = false;
			Transaction doWork = new Transaction(_revitDocument);
			// Start is called before the try, so a failure to start goes to the caller instead of
			// returning false.
			doWork.Start(ThresholdResultsResources.UpdateFloorResults);
			try
			{
				// Get list of all levels
				FilteredElementCollector collector = new FilteredElementCollector(_revitDocument);
				IList<Element> levels = collector.OfClass(typeof(Level)).ToElements();
				foreach ( Level level in levels )
				{
					Dictionary<string, double> levelResult = null;
					_runJobsInfo.LevelResults.TryGetValue(level.Id.Value, out levelResult);
					if ( levelResult != null && levelResult.Count > 0 )
					{
						// Unlike TryGetValue, the indexer throws when FloorAreaIncluded is
						// missing; that rolls back every level's changes and returns false.
						double totalFloorArea = levelResult["FloorAreaIncluded"];
						SharedParamUtil.SetParameter(level, ResourcesNL.FloorAreaIncluded, totalFloorArea);
						double value = 0.0;
						value = levelResult.TryGetValue("AMPercentWithin", out value) ? value : -1;
						// Each percentage is stored together with the level's included floor area.
						SharedParamUtil.SetPercentAndAreaValuesLevel(level, totalFloorArea, ResourcesNL.AMPercentWithin, ResourcesNL.AMAreaWithin, value);
						value = levelResult.TryGetValue("AMPercentBelow", out value) ? value : -1;
						SharedParamUtil.SetPercentAndAreaValuesLevel(level, totalFloorArea, ResourcesNL.AMPercentBelow, ResourcesNL.AMAreaBelow, value);
						value = levelResult.TryGetValue("AMPercentAbove", out value) ? value : -1;
						SharedParamUtil.SetPercentAndAreaValuesLevel(level, totalFloorArea, ResourcesNL.AMPercentAbove, ResourcesNL.AMAreaAbove, value);
						value = levelResult.TryGetValue("PMPercentWithin", out value) ? value : -1;
						SharedParamUtil.SetPercentAndAreaValuesLevel(level, totalFloorArea, ResourcesNL.PMPercentWithin, ResourcesNL.PMAreaWithin, value);
						value = levelResult.TryGetValue("PMPercentBelow", out value) ? value : -1;
						SharedParamUtil.SetPercentAndAreaValuesLevel(level, totalFloorArea, ResourcesNL.PMPercentBelow, ResourcesNL.PMAreaBelow, value);
						value = levelResult.TryGetValue("PMPercentAbove", out value) ? value : -1;
						SharedParamUtil.SetPercentAndAreaValuesLevel(level, totalFloorArea, ResourcesNL.PMPercentAbove, ResourcesNL.PMAreaAbove, value);
						value = levelResult.TryGetValue("BothPercentWithin", out value) ? value : -1;
						SharedParamUtil.SetPercentAndAreaValuesLevel(level, totalFloorArea, ResourcesNL.BothPercentWithin, ResourcesNL.BothAreaWithin, value);
						value = levelResult.TryGetValue("EitherPercentBelow", out value) ? value : -1;
						SharedParamUtil.SetPercentAndAreaValuesLevel(level, totalFloorArea, ResourcesNL.EitherPercentBelow, ResourcesNL.EitherAreaBelow, value);
						value = levelResult.TryGetValue("EitherPercentAbove", out value) ? value : -1;
						SharedParamUtil.SetPercentAndAreaValuesLevel(level, totalFloorArea, ResourcesNL.EitherPercentAbove, ResourcesNL.EitherAreaAbove, value);
						value = levelResult.TryGetValue("AMAverage", out value) ? value : -1;
						SharedParamUtil.SetValueLevel(level, ResourcesNL.AMAverage, value);
						value = levelResult.TryGetValue("PMAverage", out value) ? value : -1;
						SharedParamUtil.SetValueLevel(level, ResourcesNL.PMAverage, value);
						// A missing FloorAreaTotal writes 0, unlike the -1 used for the values
						// above.
						levelResult.TryGetValue("FloorAreaTotal", out value);
						SharedParamUtil.SetParameter(level, ResourcesNL.FloorAreaTotal, value);
					}
				}
				doWork.Commit();
				bRet = true;
			}
			catch
			{
				doWork.RollBack();
			}
			return bRet;
		}

		#endregion

		#region AVF Display
		/// <summary>
		/// Display analysis visualization results
		/// </summary>
		public void DisplayResultsAVF(bool synch3dViews = true)
		{
			RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);

			Stopwatch sw = new Stopwatch();
			sw.Reset();
			sw.Start();

			//Make sure that the analysis display styles are in the model first.
			AVFUtil.CreateAnalysisDisplayStyles(_revitDocument);

			// Collected once, before the reset, so every 3D view in the document is checked.
			FilteredElementCollector collector = new FilteredElementCollector(_revitDocument);
			IList<Element> views3d = collector.OfClass(typeof(View3D)).ToElements();

			#region Reset 3d Views
			// With synch3dViews false, earlier AVF data on other 3D views is left in place.
			if(synch3dViews)
			{
				// Clear all display settings, so other Synced 3d views are in a known state
				// If we don't clear ALL views at once - then any synced SPD 3d view will not be sync'ed 
				foreach ( View3D view3d in views3d )
				{
					// Only views that already show results, plus the active view, are cleared.
					if(AVFUtil.AreResultsInView(view3d) || view3d.Id == _revitDocument.ActiveView.Id)
					{
						AVFUtil.ClearAVFForView(view3d, false);
					}
				}
			}
			#endregion
				
			// Legend offset per unit of view scale: at scale 100 the legend moves 100/12, about
			// 8.33 ft, toward smaller X and Y from the corner point.
			double legendShift = 1.0 / 12.0;// in ft.

				#region 3D Display (if there are no rooms, then we need to show points in 3d)
			View3D spdView = null;
            // The active view is used when it is 3D; otherwise the stored view is used, and if
            // that is null the whole 3D part is skipped.
            if (_revitDocument.ActiveView.ViewType == Autodesk.Revit.DB.ViewType.ThreeD)
                spdView = _revitDocument.ActiveView as View3D;
            else
                spdView = _viewSpd;
            if (spdView != null) // Create Visibility/Graphic Override and AVF for visible 3d View in Revit associated with this SPD file
            {
                if (ViewUtil.IsPhaseSame(spdView, _viewSpd))
                {
                    ViewUtil.IsPhaseFilterSettingSame(spdView, _viewSpd);
                }

                FilteredElementCollector levelCollect = new FilteredElementCollector(_revitDocument);
                IList<Element> levels = levelCollect.OfClass(typeof(Level)).ToElements();

                // Starts at extreme values so that the first level with points sets the corner:
                // the largest X and Y and the smallest Z over all drawn levels.
                XYZ legendPt = new XYZ(int.MinValue, int.MinValue, int.MaxValue);
                bool foundAVFFor3d = false;
                // If the view cannot be prepared, no levels are drawn in it and only a log line
                // records the failure.
                if(AVFUtil.InitAVFDisplayForView(_revitDocument, spdView, _runJobsInfo.AnalysisType))
                {
                    foreach (Level level in levels)
                    {
                        switch (_runJobsInfo.AnalysisType)
                        {
                            case AnalysisType.Custom:
                            case AnalysisType.LEED2009:
                            case AnalysisType.LEEDv40:
                            case AnalysisType.DaylightFactor:
                            case AnalysisType.sDA:
                            case AnalysisType.sDAinsight:
                                // foundAVFFor3d stays true once any level draws. Solar Access
                                // levels go through the plan routine even in this 3D view.
                                foundAVFFor3d = DisplayAVFLevelFor3d(level, spdView, ref legendPt) ? true : foundAVFFor3d;
                                break;
                            case AnalysisType.SolarAccess:
                                foundAVFFor3d = DisplayAVFLevelForPlan(level, spdView, ref legendPt) ? true : foundAVFFor3d;
                                break;
                        }
                    }
                    // Legend placement and style updates happen only when at least one level
                    // produced points.
                    if (foundAVFFor3d)
                    {
                        // The 3D legend uses the active view's scale; plan legends below use each
                        // plan view's own scale.
                        int scale = AVFUtil.GetActiveViewScale(_revitDocument);
                        AVFUtil.SetLegendPosition(_revitDocument, spdView, _runJobsInfo, legendPt.X - (legendShift * scale), legendPt.Y - (legendShift * scale), legendPt.Z);
                        // sDA types get styles updated with the sDA hour-percent and ASE hour
                        // thresholds; any other type resets them, so thresholds from an earlier
                        // sDA display do not carry over.
                        if (_runJobsInfo.AnalysisType == AnalysisType.sDA || _runJobsInfo.AnalysisType == AnalysisType.sDAinsight)
                        {
                            //update with sda/ase threshold values here, but make sure that the new AVF Display Styles are in the model first
                            AVFUtil.UpdateSDAASEStyles(_revitDocument, _runJobsInfo.SDAPctHrThresh, _runJobsInfo.ASENumHrThresh);
                        }
                        else
                        {
                            AVFUtil.ResetSDAASEStyles(_revitDocument);
                        }
                    }
                }
                else
                    RDALogger.LogMessage(RDALogger.MainLog, "**Failed to process view: " + spdView.Name, 0, true);
            }
            #endregion

            #region Plan View Display
            FilteredElementCollector viewPlanCollect = new FilteredElementCollector(_revitDocument);
			// OfClass narrows the collector itself, so the Where below sees only ViewPlan elements
			// and the Cast cannot fail.
			viewPlanCollect.OfClass(typeof(ViewPlan)).ToElements();

			string planPrefix = ThresholdResultsResources.ViewNamePrefix;
			// Only plan views whose names start with the resource prefix are drawn.
			IEnumerable<Element> elemPlanRange = viewPlanCollect.Where(element => element.Name.StartsWith(planPrefix));
			List<ViewPlan> listViewPlans = elemPlanRange.Cast<ViewPlan>().ToList();

			bool foundAVFForPlan = false;
			foreach ( ViewPlan view in listViewPlans )
			{
				// Reset for each view, so each plan view gets its own legend corner.
				XYZ legendPt = new XYZ(int.MinValue, int.MinValue, int.MaxValue);
				
                Level viewLevel = view.GenLevel;
				if ( AVFUtil.InitAVFDisplayForView(_revitDocument, view, _runJobsInfo.AnalysisType) )
				{
					// Plan views always use the plan routine, whatever the analysis type.
					foundAVFForPlan = DisplayAVFLevelForPlan(viewLevel, view, ref legendPt);
					if ( foundAVFForPlan )
					{
						int scale = AVFUtil.GetViewScale(_revitDocument, view);
						AVFUtil.SetLegendPosition( _revitDocument, view, _runJobsInfo, legendPt.X - (legendShift * scale), legendPt.Y - (legendShift * scale), legendPt.Z );
					}
					else
                    {
                        // A view that now has no points but still has a spatial field manager is
                        // cleared, so old results do not stay visible.
                        SpatialFieldManager sfm = SpatialFieldManager.GetSpatialFieldManager(view);
                        if (sfm != null)
                        {
                            AVFUtil.ClearAVFForView(view, true);
                        }
                    }
				}
				else
					RDALogger.LogMessage(RDALogger.MainLog, "**Failed to process view: " + view.Name, 0, true);
			}
			#endregion

			Transaction tx = new Transaction(_revitDocument);
			tx.Start("Complete AVF Display");
			tx.Commit();
			sw.Stop();
            string strSeconds = (sw.ElapsedMilliseconds / 1000.0).ToString("F2");
            RDALogger.LogMessage(RDALogger.MainLog, "- " + strSeconds + "s for DisplayAVFLevelFor 3d and Plan()");
            sw.Reset();
		}

		/// <summary>
		/// Returns false and leaves legendPt unchanged when the level has no points for the view.
		/// Otherwise it draws them and merges the corner: for an incoming (5,7,3) and points whose
		/// largest X is 10, largest Y is 4 and smallest Z is 0, legendPt becomes (10,7,0).
		/// </summary>
		private bool DisplayAVFLevelFor3d(Level level, View view, ref XYZ legendPt)
		{
            double xMax = int.MinValue;
            double yMax = int.MinValue;
            double zMin = int.MaxValue;
            bool bRet = false;
            IList<ResultPointBase> points = _runJobsInfo.ResultsDataMgr.GetLevelFloorsResultPoints(level.Id, view);
            if (points != null && points.Count > 0)
            {
                RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name + " for Level [" + level.Name + "]");
                bRet = true;
                AVFUtil.DisplayAVFLevelByFloor(_revitDocument, view, level, _runJobsInfo, points);
                xMax = points.Select(p => p.Location.X).Max() > legendPt.X ? points.Select(p => p.Location.X).Max() : legendPt.X;
                yMax = points.Select(p => p.Location.Y).Max() > legendPt.Y ? points.Select(p => p.Location.Y).Max() : legendPt.Y;
                zMin = points.Select(p => p.Location.Z).Min() < legendPt.Z ? points.Select(p => p.Location.Z).Min() : legendPt.Z;

                legendPt = new XYZ(xMax, yMax, zMin);
            }
            return bRet;
		}

		/// <summary>
		/// When the data manager has any placed valid rooms, points are drawn per room and legend
		/// handling goes to AVFUtil.DisplayAVFLevelByRoom through the ref point. Without rooms, the
		/// level's floor points are drawn and legendPt is replaced, not merged, by this level's
		/// largest X, largest Y and smallest Z.
		/// </summary>
		private bool DisplayAVFLevelForPlan(Level level, View view, ref XYZ legendPt)
		{
			bool bRet = false;
			ElementId phaseId = ViewUtil.GetPhaseIdForView( view );
			if(_runJobsInfo.ResultsDataMgr.PlacedValidRooms.Any())
			{
				RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name + " for Level [" + level.Name + "]");
				bRet = AVFUtil.DisplayAVFLevelByRoom(_revitDocument, view, level, _runJobsInfo, ref legendPt);
			}
			else
			{
				IList<ResultPointBase> points = _runJobsInfo.ResultsDataMgr.GetLevelFloorsResultPoints(level.Id, view);
				if ( points != null && points.Count > 0 )
				{
					RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name + " for Level [" + level.Name + "]");
				    bRet = true;
					AVFUtil.DisplayAVFLevelByFloor(_revitDocument, view, level, _runJobsInfo, points);
					legendPt = new XYZ(points.Select(p => p.Location.X).Max(), points.Select(p => p.Location.Y).Max(), points.Select(p => p.Location.Z).Min());
				}
			}
			return bRet;
		}
		#endregion

		#region AVF IIDF
		private bool GetDaylightingResultsForLevel(string jobpathinfo, Floor floor, int version)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 2);

			// Returns true whenever it returns at all; failures throw. Types outside the switch
			// read nothing, and the caller still counts the job as processed.
			bool bRet = true;
			try
			{
				switch ( _runJobsInfo.AnalysisType )
				{
					case AnalysisType.Custom:
					case AnalysisType.DaylightFactor:
					case AnalysisType.LEED2009:
					case AnalysisType.LEEDv40:
						GetDaylightingResultsAMPMForLevel(jobpathinfo, floor, version);
						break;
					case AnalysisType.SolarAccess:
						GetAggregateSolarAccessResultsForLevel(jobpathinfo, floor, version);
						break;
					case AnalysisType.sDA:
                    case AnalysisType.sDAinsight:
						GetAggregateResultsForLevel(jobpathinfo, floor, version);
						break;
				}
			}
			catch ( Exception e )
			{
				bRet = false;
				RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, 0, false);
				RDALogger.LogMessage(RDALogger.MainLog, String.Format(ThresholdResultsResources.ExceptionLogMessage, e.Message), 0, true);
				throw new Exception( e.Message );
			}
			return bRet;
		}

		/// <summary>
		/// Builds two illuminance values per point, one from each of the first two planes, for the
		/// level of the given floor. Version 1 reads an SDF file by path. Every other version is
		/// read as EXR through EXR.Importer, which also reports download and processing times.
		/// </summary>
		private void GetDaylightingResultsAMPMForLevel(string jobpathinfo, Floor floor, int ver)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 3);

			double timeDownload = 0;
			double timeProcess = 0;
			int numPlanes = -1;

            if (ver != 1 && ver != 2)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "* jobInfo Version is not 1 or 2", 3);
            }

			SDF.SDFPlaneDataFloat3 sdfPosition;
			SDF.SDFPlaneDataFloat3 sdfFG1;
			SDF.SDFPlaneDataFloat3 sdfFG2;
			List<SDF.SDFPlaneDataFloat3> planeDataList;
			uint[] numPointsPerAxis = new uint[2];
			
			if(ver == 1)
			{
				RDALogger.LogMessage(RDALogger.MainLog, "- Importing V1 results from Cloud",3);

				SDF.SDFFile sdfFile = SDF.Importer.Import(jobpathinfo);
				numPlanes = sdfFile.Planes.Count;

				RDALogger.LogMessage(RDALogger.MainLog, "- " + numPlanes.ToString() +  " planes in SDF file", 4);

				uint numPosition = 0;
				uint numAM = 1;
				// Plane 0 supplies both the positions and the first result set; plane 1 supplies
				// the second result set at the same grid cells.
				sdfPosition = (SDF.SDFPlaneDataFloat3)SDFPlaneData.Make(sdfFile, sdfFile.Planes[numPosition]["POSITION_XYZ_F"]);
				sdfFG1 = (SDF.SDFPlaneDataFloat3)SDFPlaneData.Make(sdfFile, sdfFile.Planes[numPosition]["FOREGROUND_RGB_F"]);
				sdfFG2 = (SDF.SDFPlaneDataFloat3)SDFPlaneData.Make(sdfFile, sdfFile.Planes[numAM]["FOREGROUND_RGB_F"]);
				planeDataList = new List<SDF.SDFPlaneDataFloat3>() { sdfFG1, sdfFG2 }; //zero index position, and then AM data, iPM data, in next AVs
				numPointsPerAxis = sdfFile.GetPlaneResolution(numPosition);
			}
			else 
			{
				RDALogger.LogMessage(RDALogger.MainLog, "- Importing V2 results from Cloud",3);

				EXR.EXRFile exrr = null;
				try
				{
					// The last two arguments pass on the local-save settings captured in
					// DownloadAndStorePointsResults.
					exrr = EXR.Importer.Import(jobpathinfo, out timeDownload, out timeProcess, false, _saveResultsLocal, _saveResultsLocalPath);
				}
				catch ( Exception e )
				{
					RDALogger.LogMessage(RDALogger.MainLog, "**Exception in EXR Import: " + e.Message, 3);
					RDALogger.LogMessage(RDALogger.MainLog, "* " + e.Message,3, true);
					// Only the first 100 characters of the job path are logged.
					string truncatedJobPathInfo = jobpathinfo.Length > 100 ? jobpathinfo.Substring(0, 100) : jobpathinfo;
					RDALogger.LogMessage(RDALogger.MainLog, "* jobpathinfo is\n "+truncatedJobPathInfo, 3, false);
					throw new Exception( e.Message );
				}

				RDALogger.LogMessage(RDALogger.MainLog, "- Download EXR duration: " + (timeDownload / 1000.0).ToString("F2") + "s", 3);
				RDALogger.LogMessage(RDALogger.MainLog, "-  Process EXR duration: " + (timeProcess / 1000.0).ToString("F2") + "s", 3);

				numPlanes = exrr.Planes.Count;
				RDALogger.LogMessage(RDALogger.MainLog, "- " + numPlanes.ToString() +  " planes in EXR data", 4);

				uint numPosition = 0;
				uint numAM = 1;
				sdfPosition = ( SDF.SDFPlaneDataFloat3 )EXR.EXRPlaneData.Make( exrr, exrr.Planes[numPosition]["position"] );
				sdfFG1 = ( SDF.SDFPlaneDataFloat3 )EXR.EXRPlaneData.Make( exrr, exrr.Planes[numPosition]["result"] );
				sdfFG2 = ( SDF.SDFPlaneDataFloat3 )EXR.EXRPlaneData.Make( exrr, exrr.Planes[numAM]["result"] );
				planeDataList = new List<SDF.SDFPlaneDataFloat3>() { sdfFG1, sdfFG2 }; //zero index position, and then AM data, iPM data, in next AVs
				numPointsPerAxis = exrr.GetPlaneResolution(numPosition);
			}

			RDALogger.LogMessage(RDALogger.MainLog, "- Import successful", 3);

			IList<ResultPointBase> pointResultList = null;
			ElementId level = _runJobsInfo.ResultsDataMgr.GetFloorLevel(floor); //get level associated with the floor
			// Points from earlier floors on the same level are kept and extended; a level seen for
			// the first time starts with an empty list.
			if ( !_runJobsInfo.ResultsDataMgr.LevelResultsMap.TryGetValue(level, out pointResultList) )
			{
				pointResultList = new List<ResultPointBase>(); //New List
			}

			// Measured on the first row of the position data; this value drives the thinning
			// below.
			double pointSpacing = GetPointSpacing(sdfPosition); //dist between two pts in a area
			int skipPointsRowIt = 1; //dont skip rows or cols
			int skipPointsStartRow = 0; 
			uint generatedPosMapWidth = numPointsPerAxis[0];
			uint generatedPosMapHeight = numPointsPerAxis[1];

			// The spacing for the run's job quality in SampledGridDensityMap is compared with the
			// data's own spacing.
			double maxPointSpacing = CCManager.AnalysisGridUtility.SampledGridDensityMap[_runJobsInfo.JobQuality];

			Stopwatch sw = new Stopwatch();
			sw.Reset();
			sw.Start();
			// When the data is denser than that spacing, only every n-th row and column is kept,
			// starting half a step in. A ratio of 3.0 gives a step of 3 and a start of 1, so for a
			// width of 8, p takes 1 and 4 and the loop stops before 7. Math.Round rounds halves to
			// even, so a ratio of 2.5 gives a step of 2.
			if ( maxPointSpacing > pointSpacing ) //if maximum spacing is greater than local point spacing, we need to skip some points
			{
				skipPointsRowIt = (int)Math.Round(maxPointSpacing / pointSpacing); //number of lines to skip
				skipPointsStartRow = skipPointsRowIt / 2; //favor centered pts in positionmap
			}
			
            // Rows are the first array index and are bounded by resolution[1]; columns are the
            // second index and are bounded by resolution[0].
            for ( int k = skipPointsStartRow; k < generatedPosMapHeight - 1; k += skipPointsRowIt ) //for all the rows (long axis)
			{
				for ( int p = skipPointsStartRow; p < generatedPosMapWidth - 1; p += skipPointsRowIt ) //for all the cols (short axis): skip for sampled grid
				{
					// Each position cell holds x, y and z in its three channels.
					XYZ pt = new XYZ(sdfPosition.Data[k, p, 0], sdfPosition.Data[k, p, 1], sdfPosition.Data[k, p, 2]);
                    // femto is sending back scene geometry, which must be filtered
                    if ( _runJobsInfo.ResultsDataMgr.IsPointInFloorBounds( pt, floor, false ) )
                    {
                        double resultILLFg1 = GetIlluminanceValue(planeDataList[0], k, p);
                        double resultILLFg2 = GetIlluminanceValue(planeDataList[1], k, p);

                        DaylightingResultPoint drp = new DaylightingResultPoint(pt, resultILLFg1, resultILLFg2);
                        // IndexOf relies on DaylightingResultPoint's equality. A match is removed,
                        // so this job's point replaces it instead of appearing twice.
                        int index = pointResultList.IndexOf(drp);
                        if (index >= 0)
                        {
                            pointResultList.RemoveAt(index);
                        }
                        pointResultList.Add(drp);
                    }
				}
			}
            sw.Stop();
            double timeProcess2 = sw.ElapsedMilliseconds;
            RDALogger.LogMessage(RDALogger.MainLog, "-  Process Pts duration: " + (timeProcess2 / 1000.0).ToString("F2") + "s", 3);
            sw.Reset();

            // Stores the level's list, now including this floor's points, back in the data
            // manager.
            _runJobsInfo.ResultsDataMgr.SetLevelResults(pointResultList, level);//Save points on a per level basis
		}

		//SDA & ASE
		private void GetAggregateResultsForLevel(string jobpathinfo, Floor floor, int ver)
		{
            // Reads a job's annual results and adds, for each point, the hours above the sDA
            // threshold, the hours above the ASE threshold, and the hours simulated. Only version
            // 2 is imported here. For other versions exrr stays null, the timing logs show 0.00s,
            // and the path and version go straight to AggregateEnvironments.
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 3);

			double timeDownload = 0;
			double timeProcess = 0;

			// Each point gets settings built from the run's sDA hour-percent threshold and the ASE
			// hour and area thresholds.
			SDAResultSettings sdaResultSettings = new SDAResultSettings(_runJobsInfo.SDAPctHrThresh, _runJobsInfo.ASENumHrThresh, _runJobsInfo.ASEArPctThresh);
			uint annualHoursSimulated;
			uint daylightHoursSimulated;

			EXR.EXRFile exrr = null;
			if(ver == 2)
			{
				RDALogger.LogMessage(RDALogger.MainLog, "- Importing V2 results from Cloud",3);
				
				try
				{
					exrr = EXR.Importer.Import(jobpathinfo, out timeDownload, out timeProcess, false, _saveResultsLocal, _saveResultsLocalPath);
				}
				catch ( Exception e )
				{
					RDALogger.LogMessage(RDALogger.MainLog, "**Exception in EXR Import: " + e.Message, 3);
					RDALogger.LogMessage(RDALogger.MainLog, "* " + e.Message,3,true);
					string truncatedJobPathInfo = jobpathinfo.Length > 100 ? jobpathinfo.Substring(0, 100) : jobpathinfo;
					RDALogger.LogMessage(RDALogger.MainLog, "* jobpathinfo is\n "+truncatedJobPathInfo, 3, false);
					throw new Exception( e.Message );
				}
			}

			RDALogger.LogMessage(RDALogger.MainLog, "- Download EXR duration: " + (timeDownload / 1000.0).ToString("F2") + "s", 3);
			RDALogger.LogMessage(RDALogger.MainLog, "-  Process EXR duration: " + (timeProcess / 1000.0).ToString("F2") + "s", 3);

			Stopwatch sw = new Stopwatch();
			sw.Reset();
			sw.Start();
			// Both calls aggregate the same data with different illuminance thresholds; the second
			// call overwrites the out hour counts.
			List<PtResult> resultsSDA = DaylightingResults.AggregateEnvironments(jobpathinfo, exrr, ver, out annualHoursSimulated, out daylightHoursSimulated, AggregationType.Lreq, this._runJobsInfo.SDAIllumThresh, -1, _saveResultsLocal);
			List<PtResult> resultsASE = DaylightingResults.AggregateEnvironments(jobpathinfo, exrr, ver, out annualHoursSimulated, out daylightHoursSimulated, AggregationType.Lreq, (int)(this._runJobsInfo.ASEIllumThresh * ResultCalcs.aSEIllThreshFactor), -1, _saveResultsLocal);
            //^ multipling by conversion faction to from scene units to LUX for users

			RDALogger.LogMessage(RDALogger.MainLog, "- Importing and Aggregation successful", 3);
			
			RDALogger.LogMessage(RDALogger.MainLog, "- " + resultsSDA.Count.ToString() +  " points in sDA data", 4);
			RDALogger.LogMessage(RDALogger.MainLog, "- " + resultsASE.Count.ToString() +  " points in ASE data", 4);

			IList<ResultPointBase> pointResultList = null;
			ElementId level = _runJobsInfo.ResultsDataMgr.GetFloorLevel(floor); //get level associated with the floor
			if ( !_runJobsInfo.ResultsDataMgr.LevelResultsMap.TryGetValue(level, out pointResultList) )
			{
				pointResultList = new List<ResultPointBase>(); //New List
			}

			// resultsASE is read at the same index as resultsSDA, so both aggregations must return
			// the same points in the same order.
			for(int i = 0; i < resultsSDA.Count; i++)
			{
				XYZ loc = new XYZ( resultsSDA[i].loc.X, resultsSDA[i].loc.Y, resultsSDA[i].loc.Z);
				if ( _runJobsInfo.ResultsDataMgr.IsPointInFloorBounds( loc, floor, false ) )
				{
					AggregateSDAResultPoint drp = new AggregateSDAResultPoint(loc);
					int index = pointResultList.IndexOf(drp);
					if ( index >= 0 )
					{
						// An existing point is reused so that hours add up across jobs. A point at
						// 120 sDA hours that gets 80 more from this job ends at 200, and
						// HoursSimulated grows by this job's annual hours.
						drp = pointResultList[index] as AggregateSDAResultPoint;
					}
					// Settings are applied again on every job, so the ones passed in this call
					// replace any set before.
					drp.InitSettings(sdaResultSettings);
					// Convert.ToInt32 rounds the aggregated value to the nearest whole hour, with
					// halves going to even.
					drp.HoursAboveSDAThreshold += Convert.ToInt32(resultsSDA[i].Val); //hours above threshold for sda
					drp.HoursAboveASEThreshold += Convert.ToInt32(resultsASE[i].Val); //hours above threshold for ase
					drp.HoursSimulated += (int)annualHoursSimulated; //number of hours this point was simulated for
					if ( index >= 0 )
					{
						pointResultList.RemoveAt(index);
					}
					pointResultList.Add(drp);
				}
			}
			sw.Stop();
			double timeProcess2 = sw.ElapsedMilliseconds;
			RDALogger.LogMessage(RDALogger.MainLog, "-  Process Pts duration: " + (timeProcess2 / 1000.0).ToString("F2") + "s", 3);
			sw.Reset();
			_runJobsInfo.ResultsDataMgr.SetLevelResults(pointResultList, level); //Save points on a per level basis
		}
		/// <summary>
		/// Marks, for each point of the floor, which result planes exceed the run's solar access
		/// illuminance threshold, using the plane index as the hour index. Version 1 reads
		/// FOREGROUND_RGB_F from every SDF plane; any other version reads result from every EXR
		/// plane, plane 0 included.
		/// </summary>
		private void GetAggregateSolarAccessResultsForLevel(string jobpathinfo, Floor floor, int ver)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 3);

			double timeDownload = 0;
			double timeProcess = 0;
			int numAVs;

			if (ver != 1 && ver != 2)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "* jobInfo Version is not 1 or 2", 2);
            }

			SDFPlaneDataFloat3 sdfPosition;
			IList<SDFPlaneDataFloat3> planeDataList;
			uint xResolution, zResolution;
			uint[] numPointsPerAxis;
			if(ver == 1)
			{
				RDALogger.LogMessage(RDALogger.MainLog, "- Importing V1 results from Cloud",3);

				SDFFile sdfFile = SDF.Importer.Import(jobpathinfo);
                sdfPosition = (SDF.SDFPlaneDataFloat3)SDFPlaneData.Make(sdfFile, sdfFile.Planes[(uint)(0)]["POSITION_XYZ_F"]);
                numPointsPerAxis = sdfFile.GetPlaneResolution(0u);
				xResolution = numPointsPerAxis[0];
				zResolution = numPointsPerAxis[1];
				numAVs = sdfFile.Planes.Count;

				RDALogger.LogMessage(RDALogger.MainLog, "- " + numAVs.ToString() +  " planes in SDF file", 4);

				planeDataList = new List<SDFPlaneDataFloat3>();
                for (uint i = 0; i < numAVs; ++i)
                    planeDataList.Add((SDF.SDFPlaneDataFloat3)SDFPlaneData.Make(sdfFile, sdfFile.Planes[i]["FOREGROUND_RGB_F"]));
			}
			else 
			{
				EXR.EXRFile exrFile = null;
				RDALogger.LogMessage(RDALogger.MainLog, "- Importing V2 results from Cloud",3);
				
				try
				{
					exrFile = EXR.Importer.Import(jobpathinfo, out timeDownload, out timeProcess, false, _saveResultsLocal, _saveResultsLocalPath);
				}
				catch ( Exception e )
				{
					RDALogger.LogMessage(RDALogger.MainLog, "**Exception in EXR Import: " + e.Message, 3);
					RDALogger.LogMessage(RDALogger.MainLog, "* " + e.Message,3,true);
					string truncatedJobPathInfo = jobpathinfo.Length > 100 ? jobpathinfo.Substring(0, 100) : jobpathinfo;
					RDALogger.LogMessage(RDALogger.MainLog, "* jobpathinfo is\n "+truncatedJobPathInfo, 3, false);
					throw new Exception( e.Message );
				}

				RDALogger.LogMessage(RDALogger.MainLog, "- Download EXR duration: " + (timeDownload / 1000.0).ToString("F2") + "s", 3);
				RDALogger.LogMessage(RDALogger.MainLog, "-  Process EXR duration: " + (timeProcess / 1000.0).ToString("F2") + "s", 3);

				sdfPosition = (SDF.SDFPlaneDataFloat3)EXR.EXRPlaneData.Make( exrFile, exrFile.Planes[(uint)(0)]["position"] );
				numPointsPerAxis = exrFile.GetPlaneResolution(0u);
				xResolution = numPointsPerAxis[0];
				zResolution = numPointsPerAxis[1];
				numAVs = exrFile.Planes.Count;

				RDALogger.LogMessage(RDALogger.MainLog, "- " + numAVs.ToString() +  " planes in EXR data", 4);

				planeDataList = new List<SDFPlaneDataFloat3>();
				for ( uint i = 0; i < numAVs; ++i )
					planeDataList.Add( (SDF.SDFPlaneDataFloat3)EXR.EXRPlaneData.Make( exrFile, exrFile.Planes[i]["result"] ) );
			}

			RDALogger.LogMessage(RDALogger.MainLog, "- Import successful", 3);

			IList<ResultPointBase> pointResultList = null;
			ElementId level = _runJobsInfo.ResultsDataMgr.GetFloorLevel(floor);
			if ( !_runJobsInfo.ResultsDataMgr.LevelResultsMap.TryGetValue(level, out pointResultList) )
			{
				pointResultList = new List<ResultPointBase>(); //New List
			}

			double pointSpacing = GetPointSpacing(sdfPosition);
			int skipPointsRowIt = 1;
			int skipPointsStartRow = 0;
			// Thinning here always uses the Medium quality spacing, whatever quality the run used.
			AnalysisQuality jobQuality = AnalysisQuality.Medium;
			double maxPointSpacing = CCManager.AnalysisGridUtility.SampledGridDensityMap[jobQuality];
			// Same row and column thinning as the daylighting reader, with the same worked
			// numbers.
			if ( maxPointSpacing > pointSpacing )
			{
				skipPointsRowIt = (int)Math.Round(maxPointSpacing / pointSpacing);
				skipPointsStartRow = skipPointsRowIt / 2;
			}

			Stopwatch sw = new Stopwatch();
			sw.Reset();
			sw.Start();
			for ( int k = skipPointsStartRow; k < zResolution - 1; k += skipPointsRowIt ) //for all the rows (long axis)
			{
				for ( int p = skipPointsStartRow; p < xResolution - 1; p += skipPointsRowIt ) //for all the cols (short axis): skip for sampled grid
				{
					XYZ pt = new XYZ(sdfPosition.Data[k, p, 0], sdfPosition.Data[k, p, 1], sdfPosition.Data[k, p, 2]);
                    // femto is sending back scene geometry, which must be filtered
                    if ( _runJobsInfo.ResultsDataMgr.IsPointInFloorBounds( pt, floor, false ) )
                    {
                        AggregateResultPoint drp = new AggregateResultPoint(pt);
                        int index = pointResultList.IndexOf(drp);
                        if (index >= 0)
                        {
                            // SetHour is called on the existing point, so a later job sets that
                            // point's hours again by plane index.
                            drp = pointResultList[index] as AggregateResultPoint;
                        }
                        for (int av = 0; av < numAVs; ++av)
                        {
                            double value = GetIlluminanceValue(planeDataList[av], k, p);
                            // The comparison is strict: a value equal to the threshold is not a
                            // passing hour.
                            drp.SetHour(av, value > _runJobsInfo.SolarAccessIllumThreshold);
                        }
                        if (index >= 0)
                        {
                            pointResultList.RemoveAt(index);
                        }
                        pointResultList.Add(drp);
                    }
				}
			}
			sw.Stop();
			var timeProcess2 = sw.ElapsedMilliseconds;
			RDALogger.LogMessage(RDALogger.MainLog, "-  Process Pts duration: " + (timeProcess2 / 1000.0).ToString("F2") + "s", 3);
			sw.Reset();

			_runJobsInfo.ResultsDataMgr.SetLevelResults(pointResultList, level); //Save points on a per level basis
		}

		/// <summary>
		/// Counts the hours in which at least one point of a room passes, by ORing each point's
		/// PassingHours bits into one array. For one point passing hours 0 and 2 and another
		/// passing hours 2 and 3, the merged array has bits 0, 2 and 3 set. The array size comes
		/// from the first point, and BitArray.Or throws if any other array differs in length. An
		/// empty list gives 0.
		/// </summary>
		private void GetSolarAccessPointResults(IList<ResultPointBase> roomPoints, out int numHoursPassed)
		{
			numHoursPassed = 0;
			if(roomPoints.Count > 0)
			{
				int numPoints = roomPoints.Count;
				AggregateResultPoint point = roomPoints[0] as AggregateResultPoint;
				int size = point.GetTotalHours(); //tot number of hrs in one av
				System.Collections.BitArray ptMerged = new BitArray(size, false);

				foreach(AggregateResultPoint p in roomPoints)
				{
					ptMerged = ptMerged.Or(p.PassingHours);
				}
				numHoursPassed = AggregateResultPoint.GetNumberOfPassingHours(ptMerged);
			}
		}

		/// <summary>
		/// Returns, for every in-bounds cell of plane 0 and with no thinning, its coordinates as
		/// "x,y,z" text formatted with the current culture, in row-major order.
		/// </summary>
		private List<string> GetDaylightingPositionListForLevel(string jobpathinfo, int ver, Floor floor, AnalysisQuality jobQuality)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 3);

			double timeDownload = 0;
			double timeProcess = 0;
			int numPlanes = -1;
			List<string> ptsInBounds = new List<string>();
			if (ver != 1 && ver != 2)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "* jobInfo Version is not 1 or 2", 2);
            }

			string position;
			uint[] numPointsPerAxis;
			SDF.SDFPlaneDataFloat3 sdfPosition;
			if(ver == 1)
			{
				RDALogger.LogMessage(RDALogger.MainLog, "- Importing V1 results from Cloud",3);

				SDF.SDFFile sdfFile = SDF.Importer.Import(jobpathinfo);
				numPlanes = sdfFile.Planes.Count;

				RDALogger.LogMessage(RDALogger.MainLog, "- " + numPlanes.ToString() +  " planes in SDF file", 4);

				uint numPosition = 0;
				sdfPosition = (SDF.SDFPlaneDataFloat3)SDFPlaneData.Make(sdfFile, sdfFile.Planes[numPosition]["POSITION_XYZ_F"]);
				numPointsPerAxis = sdfFile.GetPlaneResolution(numPosition);
			}
			else 
			{
				RDALogger.LogMessage(RDALogger.MainLog, "- Importing V2 results from Cloud",3);

				EXR.EXRFile exrr = null;
				try
				{
					exrr = EXR.Importer.Import(jobpathinfo, out timeDownload, out timeProcess, false, _saveResultsLocal, _saveResultsLocalPath);
					numPlanes = exrr.Planes.Count;
					RDALogger.LogMessage(RDALogger.MainLog, "- " + numPlanes.ToString() +  " planes in EXR data", 4);
				}
				catch ( Exception e )
				{
					RDALogger.LogMessage(RDALogger.MainLog, "**Exception in EXR Import: " + e.Message, 3, true);
					RDALogger.LogMessage(RDALogger.MainLog, "* " + e.Message,3,false);
					string truncatedJobPathInfo = jobpathinfo.Length > 100 ? jobpathinfo.Substring(0, 100) : jobpathinfo;
					RDALogger.LogMessage(RDALogger.MainLog, "* jobpathinfo is\n "+truncatedJobPathInfo, 3, false);
					throw new Exception( e.Message );
				}

				RDALogger.LogMessage(RDALogger.MainLog, "- Download EXR duration: " + (timeDownload / 1000.0).ToString("F2") + "s", 3);
				RDALogger.LogMessage(RDALogger.MainLog, "-  Process EXR duration: " + (timeProcess / 1000.0).ToString("F2") + "s", 3);

				uint numPosition = 0;
				sdfPosition = (SDF.SDFPlaneDataFloat3)EXR.EXRPlaneData.Make( exrr, exrr.Planes[numPosition]["position"] );
				numPointsPerAxis = exrr.GetPlaneResolution(numPosition);
			}
			RDALogger.LogMessage(RDALogger.MainLog, "- Import successful", 3);

			uint generatedPosMapWidth = numPointsPerAxis[0];
			uint generatedPosMapHeight = numPointsPerAxis[1];

			ElementId level = _runJobsInfo.ResultsDataMgr.GetFloorLevel(floor);
			double pointSpacing = GetPointSpacing(sdfPosition); //dist between two pts in a area

			Stopwatch sw = new Stopwatch();
			sw.Reset();
			sw.Start();
			for ( int k = 0; k < generatedPosMapHeight - 1; k++ ) //for all the rows (long axis)
			{
				for ( int p = 0; p < generatedPosMapWidth - 1; p++ ) //for all the cols (short axis): skip for sampled grid
				{
					XYZ pt = new XYZ(sdfPosition.Data[k, p, 0], sdfPosition.Data[k, p, 1], sdfPosition.Data[k, p, 2]);
					if ( _runJobsInfo.ResultsDataMgr.IsPointInFloorBounds( pt, floor, false ) )
					{
						position = (sdfPosition.Data[k, p, 0]).ToString() + "," + (sdfPosition.Data[k, p, 1]).ToString() + "," + (sdfPosition.Data[k, p, 2]).ToString();
						ptsInBounds.Add(position);
					}
				}
			}
			sw.Stop();
			var timeProcess2 = sw.ElapsedMilliseconds;
			RDALogger.LogMessage(RDALogger.MainLog, "-  Process Pts duration: " + (timeProcess2 / 1000.0).ToString("F2") + "s", 3);
			sw.Reset();
			return ptsInBounds;
		}

		/// <summary>
		/// Returns one illuminance per in-bounds cell of the chosen plane, read from the channel
		/// named by planeIndex, and tests bounds against that plane's own positions. Cells are
		/// visited in the same row-major order as GetDaylightingPositionListForLevel, so for plane
		/// index 0 the two lists pair up item by item.
		/// </summary>
		private List<double> GetDaylightingResultBySDFIndexForLevel(uint index, string jobpathinfo, int ver, string planeIndex, Floor floor, AnalysisQuality jobQuality)
		{
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 3);

			double timeDownload = 0;
			double timeProcess = 0;
			int numPlanes = -1;
			List<double> allIllStandard = new List<double>();
			if (ver != 1 && ver != 2)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "* jobInfo Version is not 1 or 2", 2);
            }

			uint[] numPointsPerAxis;
			SDF.SDFPlaneDataFloat3 sdfPosition;
			SDF.SDFPlaneDataFloat3 sdfPosDataCurrent;
			if(ver == 1)
			{
				RDALogger.LogMessage(RDALogger.MainLog, "- Importing V1 results from Cloud",3);

				SDF.SDFFile sdfFile = SDF.Importer.Import(jobpathinfo);
				numPlanes = sdfFile.Planes.Count;
				RDALogger.LogMessage(RDALogger.MainLog, "- " + numPlanes.ToString() +  " planes in SDF file", 4);
				sdfPosition = (SDF.SDFPlaneDataFloat3)SDFPlaneData.Make(sdfFile, sdfFile.Planes[index]["POSITION_XYZ_F"]);
				sdfPosDataCurrent = (SDF.SDFPlaneDataFloat3)SDFPlaneData.Make(sdfFile, sdfFile.Planes[index][planeIndex]);
				numPointsPerAxis = sdfFile.GetPlaneResolution(index);
			}
			else 
			{
				RDALogger.LogMessage(RDALogger.MainLog, "- Importing V2 results from Cloud",3);

				EXR.EXRFile exrr = null;
				try
				{
					exrr = EXR.Importer.Import(jobpathinfo, out timeDownload, out timeProcess, false, _saveResultsLocal, _saveResultsLocalPath);
					numPlanes = exrr.Planes.Count;
					RDALogger.LogMessage(RDALogger.MainLog, "- " + numPlanes.ToString() +  " planes in EXR data", 4);
				}
				catch ( Exception e )
				{
					RDALogger.LogMessage(RDALogger.MainLog, "**Exception in EXR Import: " + e.Message, 3);
					RDALogger.LogMessage(RDALogger.MainLog, "* " + e.Message,3,true);
					string truncatedJobPathInfo = jobpathinfo.Length > 100 ? jobpathinfo.Substring(0, 100) : jobpathinfo;
					RDALogger.LogMessage(RDALogger.MainLog, "* jobpathinfo is\n "+truncatedJobPathInfo, 3, false);
					throw new Exception( e.Message );
				}

				RDALogger.LogMessage(RDALogger.MainLog, "- Download EXR duration: " + (timeDownload / 1000.0).ToString("F2") + "s", 3);
				RDALogger.LogMessage(RDALogger.MainLog, "-  Process EXR duration: " + (timeProcess / 1000.0).ToString("F2") + "s", 3);

				sdfPosition = (SDF.SDFPlaneDataFloat3)EXR.EXRPlaneData.Make( exrr, exrr.Planes[index]["position"] );
				sdfPosDataCurrent = (SDF.SDFPlaneDataFloat3)EXR.EXRPlaneData.Make( exrr, exrr.Planes[index][planeIndex] );
				numPointsPerAxis = exrr.GetPlaneResolution(index);
			}
			RDALogger.LogMessage(RDALogger.MainLog, "- Import successful", 3);

			uint generatedPosMapWidth = numPointsPerAxis[0];
			uint generatedPosMapHeight = numPointsPerAxis[1];

			ElementId level = _runJobsInfo.ResultsDataMgr.GetFloorLevel(floor);

			double pointSpacing = GetPointSpacing(sdfPosition); //dist between two pts in a area

			Stopwatch sw = new Stopwatch();
			sw.Reset();
			sw.Start();
			for ( int k = 0; k < generatedPosMapHeight - 1; k++ ) //for all the rows (long axis)
			{
				for ( int p = 0; p < generatedPosMapWidth - 1; p++ ) //for all the cols (short axis): skip for sampled grid
				{
					XYZ pt = new XYZ(sdfPosition.Data[k, p, 0], sdfPosition.Data[k, p, 1], sdfPosition.Data[k, p, 2]);
					if ( _runJobsInfo.ResultsDataMgr.IsPointInFloorBounds( pt, floor, false ) )
					{
						double resultILL = GetIlluminanceValue( sdfPosDataCurrent, k, p );
						allIllStandard.Add(resultILL);
					}
				}
			}
			sw.Stop();
			var timeProcess2 = sw.ElapsedMilliseconds;
			RDALogger.LogMessage(RDALogger.MainLog, "-  Process Pts duration: " + (timeProcess2 / 1000.0).ToString("F2") + "s", 3);
			sw.Reset();
			return allIllStandard;
		}
		#endregion

		#region Store Points

		// Get illuminance
		private double GetIlluminanceValue(SDF.SDFPlaneDataFloat3 dataPlane, int i, int j)
		{
			// Weights red, green and blue by the Rec. 709 luminance weights, which sum to 1: a
			// cell of (100, 100, 100) gives 100 and (100, 0, 0) gives 21.26. Any exception, such
			// as an index outside the array, yields 0.
			double illuminance = 0.0;
			try
			{
				illuminance = 0.2126 * dataPlane.Data[i, j, 0] + 0.7152 * dataPlane.Data[i, j, 1] + 0.0722 * dataPlane.Data[i, j, 2];
			}
			catch {}
			return illuminance;
		}

        //Finds spacing between cells in a planedata. Assumes square cells
		private double GetPointSpacing(List<AggregationAPI.PtResult> results)
		{
			// Distance between the first two results. With fewer than two results, or none, the
			// access throws and the fallback is returned: the Low-quality grid density divided by
			// 12.
			double spacing = CCManager.AnalysisGridUtility.AnalysisGridDensityMap[AnalysisQuality.Low] / 12.0;
			try
			{
                XYZ pt1 = new XYZ(results[0].loc.X, results[0].loc.Y, results[0].loc.Z);
                XYZ pt2 = new XYZ(results[1].loc.X, results[1].loc.Y, results[1].loc.Z);
				spacing = pt1.DistanceTo(pt2); //dist between two pts in a area
			}
			catch {}
			return spacing;
		}

		//for SDF
		private double GetPointSpacing(SDF.SDFPlaneDataFloat3 positionData)
		{
			// Distance between cells (0,0) and (0,1) of the position plane, that is one step along
			// the second index of the first row. It falls back like the list version when there
			// are fewer than two columns or the data cannot be read.
			double spacing = CCManager.AnalysisGridUtility.AnalysisGridDensityMap[AnalysisQuality.Low] / 12.0;
			try
			{
				XYZ pt1 = new XYZ(positionData.Data[0, 0, 0], positionData.Data[0, 0, 1], positionData.Data[0, 0, 2]);
				XYZ pt2 = new XYZ(positionData.Data[0, 1, 0], positionData.Data[0, 1, 1], positionData.Data[0, 1, 2]);
				spacing = pt1.DistanceTo(pt2); //dist between two pts in a area
			}
			catch {}
			return spacing;
		}

		#endregion
	}
}
