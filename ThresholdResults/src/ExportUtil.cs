using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using InsightRaaS;
using LAUtility;
using Autodesk.Revit.UI;
using Result = InsightRaaS.Result;


namespace ThresholdResults
{
    /// <summary>
    /// Utility functions
    /// </summary>
    public class ExportUtil
    {

        /// <summary>
        /// Export results to LAR XML (LARResult) files. Used for sDA(NA) exports.
        /// </summary>   
        public static void SaveLARResultToXML(Document doc, AnalysisRunInfoLive runJobsInfo, String userDir = "")
        {
            //write analyses to file
            LightingAnalysisResults results = new LightingAnalysisResults();

            //From insight analysis.
            results.AnalysisRuns.Add(runJobsInfo.AnalysisRunData);
            // The model name is the document's file name without folder or extension, so two
            // models with the same file name in different folders get the same value.
            results.CurrentModelName = System.IO.Path.GetFileNameWithoutExtension(doc.PathName);
            results.DocumentGuid = ExportUtils.GetGBXMLDocumentId(doc).ToString();

            // Get a local copy of all the SDF files 
            foreach (FloorJobInfo jobInfo in runJobsInfo.FloorJobsInfos)
            {
                // Each job is fetched in its own try. A failed copy is logged and skipped, and the
                // remaining floors are still fetched and the XML is still written.
                try
                {
                    SDFFileMgr.GetLocalCopyOfSdfFile(jobInfo.JobPathInfo, jobInfo.JobId);
                }
                catch (System.Exception ex)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "**Exception in GetLocalCopyOfSdfFile() in ExportSdf() for jobId [" + jobInfo.JobId.ToString() + "]", 2, false); // don't log to the GUI
                    RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message), 2, true); // log to progress dialog only
                }
            }

            // Get the file name for the results
            string prefix = AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType];
            // When the user's run name is set, it replaces the analysis type's display name as the
            // file prefix. An empty or null run name keeps the display name.
            if (!String.IsNullOrEmpty(runJobsInfo.UserRunName))
            {
                prefix = runJobsInfo.UserRunName;
            }

            // The start time becomes a two-digit-year stamp down to the minute, so a run started
            // at 14:05 gets a stamp ending in "_1405". Two runs started in the same minute with
            // the same prefix therefore get the same stamp.
            LARResultFileMgr.SaveLARResultFile(results, prefix, String.Format("{0:yyMMdd_HHmm}", runJobsInfo.AnalysisStartTime), userDir);
        }

        /// <summary>
        /// Exports the given 3D view to SPD text through the RaaS client and hands that text to
        /// LARResultFileMgr; here "results" carries only the model name. On failure nothing is
        /// saved, and the user sees a dialog with the client's message.
        /// </summary>
        public static void SaveRaasSpdFile(Document doc, Autodesk.Revit.DB.View3D exportView, RaaSClient raas, string appVer, String userDir = "")
        {
            //write analyses to file
            LightingAnalysisResults results = new LightingAnalysisResults();

            // Get the file name for the results
            results.CurrentModelName = System.IO.Path.GetFileNameWithoutExtension(doc.PathName);
            RenderSetting renderSettings = new RenderSetting();
            // ExportCurrentDocumentToSpd fills this through the ref argument. The render settings
            // are passed the same way and start from their defaults.
            string tmpOut = "";
            RDALogger.LogMessage(RDALogger.MainLog, "ExportCurrentDocumentToSpd(view = " + exportView.Name + ")", 1, false);
            // Only this one view's name is passed, so the export covers that view alone.
            Result result = raas.ExportCurrentDocumentToSpd(ref tmpOut, ref renderSettings, new List<string>(new string[] { exportView.Name }), appVer);
            if (!result.Error)
            {
                LARResultFileMgr.SaveRaasSpdToFile(results, tmpOut, userDir);
            }
            else
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**SPD export failed.", 0, true);
                TaskDialog td = new TaskDialog(ThresholdResultsResources.Title);
                // Keeps the dialog title exactly as the resource string, instead of letting Revit
                // prefix it with the add-in name.
                td.TitleAutoPrefix = false;
                td.MainInstruction = ThresholdResultsResources.WarnFailedSPD + " " + result.Message;
                td.Show();
            }
        }

        /// <summary>
        /// Export results to Compacted CSV format.
        /// Used for LEED exports by Sustainability Analysis dialog.
        /// </summary>
        public static void SaveLARResultToCSV(Document doc, AnalysisRunInfoLive runJobsInfo, String userDir = "")
        {
            //write analyses to file
            LightingAnalysisResults results = new LightingAnalysisResults();

            //From insight analysis.
            results.CurrentModelName = System.IO.Path.GetFileNameWithoutExtension(doc.PathName);
            // Unlike the XML and long-CSV exports, no analysis run is added to "results" here. The
            // point data reaches the file only through the CSV string.
            results.DocumentGuid = ExportUtils.GetGBXMLDocumentId(doc).ToString();


            string csvResultsString = "";
            List<String> timesList = new List<String>();
            // Time headers are gathered only for these four types, and only when the run has
            // exactly two environments. Any other count, and every other type, leaves the list
            // empty, so the header carries no time columns.
            switch (runJobsInfo.AnalysisType)
            {
                case AnalysisType.Custom:
                case AnalysisType.DaylightFactor:
                case AnalysisType.LEED2009:
                case AnalysisType.LEEDv40:
                    if (runJobsInfo.Environments.Count == 2)
                    {
                        timesList.Add(runJobsInfo.Environments[0].Time);
                        timesList.Add(runJobsInfo.Environments[1].Time);
                    }
                    break;
                case AnalysisType.SolarAccess:
                case AnalysisType.sDA:
                case AnalysisType.sDAinsight:
                default:
                    break;
            }
            csvResultsString = FormatResultsForCsv(doc, timesList, runJobsInfo); // for LEED we only compare 2 columns at most

            string prefix = AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType];
            if (!String.IsNullOrEmpty(runJobsInfo.UserRunName))
            {
                prefix = runJobsInfo.UserRunName;
            }

            LARResultFileMgr.SaveLARCsvFile(results, csvResultsString, prefix, String.Format("{0:yyMMdd_HHmm}", runJobsInfo.AnalysisStartTime), userDir);
        }

        /// <summary>
        /// Export results to 'Long' CSV format.
        /// Used for exports of single analysis run results from the Manage Results dialog.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="runJobsInfo"></param>
        /// <param name="userDir"></param>
        public static void SaveLARResultAllToCSV(Document doc, AnalysisRunInfoLive runJobsInfo, String userDir = "")
        {
            //write analyses to file
            LightingAnalysisResults results = new LightingAnalysisResults();

            //From insight analysis.
            results.AnalysisRuns.Add(runJobsInfo.AnalysisRunData);
            results.CurrentModelName = System.IO.Path.GetFileNameWithoutExtension(doc.PathName);
            results.DocumentGuid = ExportUtils.GetGBXMLDocumentId(doc).ToString();


            string csvResultsString = "";
            // This overload builds one header column per environment, so the long format is not
            // limited to two times.
            csvResultsString = FormatResultsForCsv(doc, runJobsInfo);

            string prefix = AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType];
            if (!String.IsNullOrEmpty(runJobsInfo.UserRunName))
            {
                prefix = runJobsInfo.UserRunName;
            }

            LARResultFileMgr.SaveLARCsvFile(results, csvResultsString, prefix, String.Format("{0:yyMMdd_HHmm}", runJobsInfo.AnalysisStartTime), userDir);
        }

        /// <summary>
        /// Exports date/time, floorId and jobId Mapping to a LAR Info xml file
        /// that is used to recall results from the server at a later time 
        /// </summary>
        public static void SaveLARInfoToXML(Document doc, AnalysisRunInfoLive runJobsInfo, String userDir = "")
        {
            //write analysis info to file
            LightingAnalysisInfo results = new LightingAnalysisInfo();

            //store analysis weatherstation
            results.WeatherStationId = runJobsInfo.WeatherStationOnSubmit;

            // save the revit doc name with results
            results.RevitModelName = runJobsInfo.DocumentNameOnSubmit;

            // save the Insight API submittal to verify weatherfile contains lat/long/elevation post download (metadata)
            results.JsonSubmittal = runJobsInfo.JsonSubmittal;

            // Cleared first so the saved maps describe only the jobs of this run.
            results.FloorToJobIdMaps.Clear(); 

            // Get a local copy of all the SDF files 
            foreach (FloorJobInfo jobInfo in runJobsInfo.FloorJobsInfos)
            {
                // add mapping
                FloorJobMap floorJobMap = new FloorJobMap(jobInfo.FloorId.Value, jobInfo.JobId);
                // The mapping is added before the SDF copy is tried. A floor whose download fails
                // is therefore still listed, and its results can still be recalled from the server
                // later.
                results.FloorToJobIdMaps.Add(floorJobMap);

                try
                {
                    SDFFileMgr.GetLocalCopyOfSdfFile(jobInfo.JobPathInfo, jobInfo.JobId);
                }
                catch (System.Exception ex)
                {
                    // Unlike the XML export, this failure line is also shown in the progress
                    // dialog.
                    RDALogger.LogMessage(RDALogger.MainLog, "**Exception in GetLocalCopyOfSdfFile() in ExportSdf() for jobId [" + jobInfo.JobId.ToString() + "]", 2, true); // log to progress dialog and main log file
                    RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message), 2, true); // log to progress dialog
                }

            }

            string prefix = AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType];
            if (!String.IsNullOrEmpty(runJobsInfo.UserRunName))
            {
                prefix = runJobsInfo.UserRunName;
            }

            LARInfoFileMgr.SaveLARInfoFile(results, prefix, String.Format("{0:yyMMdd_HHmm}", runJobsInfo.AnalysisStartTime), userDir);
        }

        // Support function - accepts a single level, its floor(s), and two pre-created/defined Maps.
        // 
        // Returns mutated state of Maps. Also returns refs to string Lists in the proper dimensions for later append 
        // to file.
        public static void AddResultsToLists(
            Level level,
            IList<Floor> floorsAtLevel,
            IEnumerable<Element> daylightingRooms,
            Dictionary<ElementId, IList<ResultPointBase>> roomResultsMap,
            Dictionary<ElementId, IList<ResultPointBase>> floorResultsMap,
            bool doAvg,
            ref List<List<string>> flrws,
            ref List<List<string>> rmrws,
            ref List<List<string>> rmavgrws)
        {
            // Grab floor points and format for CSV:
            try
            {
                // Rows are appended to the caller's lists, so calling this once per level gathers
                // all levels into one set of lists.
                if (floorResultsMap.Count > 0)
                {
                    foreach (var floorId in floorResultsMap.Keys)
                    {
                        // Result entries for floors on other levels are skipped. The floor lookup
                        // runs once for the test and again to fetch the floor.
                        if (floorsAtLevel.Where(i => i.Id == floorId).Any())
                        {
                            Floor floor = floorsAtLevel.Where(i => i.Id == floorId).First();
                            // The foreach casts each point to DaylightingResultPoint. Any other
                            // point type throws and lands in the catch below, which ends the floor
                            // pass for this level.
                            foreach (DaylightingResultPoint curPt in floorResultsMap[floorId])
                            {
                                // The fourth cell is left blank so floor rows line up with room
                                // rows, whose fourth cell is the room name. "F2" gives two
                                // decimals in the current culture, e.g. 12.3456 becomes "12.35".
                                List<string> currow = new List<string> { level.Id.ToString(), level.Name, floor.Id.ToString(), "", curPt.Location.X.ToString("F2"), curPt.Location.Y.ToString("F2"), curPt.Location.Z.ToString("F2"), curPt.Illuminance1.ToString("F2"), curPt.Illuminance2.ToString("F2") };
                                flrws.Add(currow);
                            }
                        }
                    }
                }
            }
            catch
            {
                // Rows already added are kept. The marker row is appended only when at least one
                // row exists, so a failure before any row is built leaves no trace in the file.
                if (flrws.Any())
                {
                    flrws.Add(new List<string> { "INCOMPLETE" }); // can fail if one of the analyses did not complete / returned null (cancel)
                }
            }

            // Grab Room points; establish avg dictionary keys
            try
            {
                if (roomResultsMap.Count > 0)
                {
                    foreach (var roomId in roomResultsMap.Keys)
                    {
                        // First throws when the room id is not among daylightingRooms. The as-cast
                        // yields null for a non-Room element, which then throws on LevelId. Both
                        // cases end the room pass in the catch below.
                        Room room = daylightingRooms.Where(i => i.Id == roomId).First() as Room;
                        if (level.Id == room.LevelId)
                        {
                            // The sums are reset for each room. With doAvg they become averages,
                            // e.g. points of 100, 200 and 300 give 200.00.
                            var average1 = 0D;
                            var average2 = 0D;
                            foreach (DaylightingResultPoint curPt in roomResultsMap[roomId])
                            {
                                List<string> currow = new List<string> { level.Id.ToString(), level.Name, room.Id.ToString(), room.Name, curPt.Location.X.ToString("F2"), curPt.Location.Y.ToString("F2"), curPt.Location.Z.ToString("F2"), curPt.Illuminance1.ToString("F2"), curPt.Illuminance2.ToString("F2") };
                                rmrws.Add(currow);
                                average1 += curPt.Illuminance1;
                                average2 += curPt.Illuminance2;
                            }
                            if (doAvg)
                            {
                                var denom = roomResultsMap[room.Id].Count;
                                // A room with no points keeps both sums at zero and is written as
                                // 0.00, rather than dividing by zero.
                                if (denom > 0)
                                {
                                    average1 /= roomResultsMap[room.Id].Count;
                                    average2 /= roomResultsMap[room.Id].Count;
                                }

                                rmavgrws.Add(new List<string> { level.Id.ToString(), level.Name, room.Id.ToString(), room.Name, average1.ToString("F2"), average2.ToString("F2") });
                            }
                        }
                    }
                }
            }
            catch
            {
                // The same marker rule applies to both room lists: a list that is still empty gets
                // no marker.
                if (rmrws.Any())
                {
                    rmrws.Add(new List<string> { "INCOMPLETE" });
                }
                if (rmavgrws.Any())
                {
                    rmavgrws.Add(new List<string> { "INCOMPLETE" });
                }
            }
        }

        // Support function - accepts lists of results by level and header columns, suffix (US, IS, etc.) and other
        // explicit parameters (name)
        //
        // writes to CSV via CSVExportUtil.CsvFileWriter
        public static void WriteListsToCsv(
            string runName,
            string suffix,
            bool doAvg,
            List<List<string>> flrws,
            List<List<string>> rmrws,
            List<List<string>> rmavgrws)
        {
            // Column order must match the rows built in AddResultsToLists. Illum0 and Illum1 hold
            // Illuminance1 and Illuminance2.
            var flrhdr = new List<string> { "LevelId", "LevelName", "FloorId", "", "X", "Y", "Z", "Illum0", "Illum1" };
            var rmhdr = new List<string> { "LevelId", "LevelName", "RoomId", "RoomName", "X", "Y", "Z", "Illum0", "Illum1" };
            var avghdr = new List<string> { "LevelId", "LevelName", "RoomId", "RoomName", "Average0", "Average1" };

            // Write floor points CSV
            // If an analysis does not produce valid captures (returns Null), the WriteRow method will throw an exception.
            try
            {
                // Each file is written only when its list has rows and CSVExportUtil.SetFileName
                // accepts the name. GetFilePath is read right after SetFileName for each file, so
                // the two calls stay paired.
                if (flrws.Any())
                {
                    if (CSVExportUtil.SetFileName((runName + "__FloorPoints"), suffix))
                    {
                        var fpath = CSVExportUtil.GetFilePath();

                        using (CSVExportUtil.CsvFileWriter writer = new CSVExportUtil.CsvFileWriter(fpath))
                        {
                            writer.WriteRow(flrhdr);
                            foreach (var curarr in flrws)
                            {
                                writer.WriteRow(curarr);
                            }
                        }
                    }
                }
                if (rmrws.Any())
                {
                    if (CSVExportUtil.SetFileName((runName + "__RoomPoints"), suffix))
                    {
                        var rpath = CSVExportUtil.GetFilePath();
                        using (CSVExportUtil.CsvFileWriter writer = new CSVExportUtil.CsvFileWriter(rpath))
                        {
                            writer.WriteRow(rmhdr);
                            foreach (var curarr in rmrws)
                            {
                                writer.WriteRow(curarr);
                            }
                        }
                    }
                }

                // The averages file depends on doAvg as well as on having rows.
                if (doAvg)
                {
                    if (rmavgrws.Any())
                    {
                        if (CSVExportUtil.SetFileName((runName + "__RoomAvg"), suffix))
                        {
                            var apath = CSVExportUtil.GetFilePath();
                            using (CSVExportUtil.CsvFileWriter writer = new CSVExportUtil.CsvFileWriter(apath))
                            {
                                writer.WriteRow(avghdr);
                                foreach (var curarr in rmavgrws)
                                {
                                    writer.WriteRow(curarr);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any failure ends the export silently. Files already closed stay on disk, and the
                // remaining ones are not written.
                return;
            }
        }

        /// <summary>
        /// Format Results for LEED in standard CSV format (LEED only supports up to 2 times/columns comparisons)
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static String FormatResultsForCsv(Document doc, String time1, String time2, AnalysisRunInfoLive runJobsInfo, bool userDefinedTimes)
        {
            // Returns an empty string on any failure. Rows are joined only at the end, so partial
            // output is never returned.
            String csv = "";
            try
            {
                // Time headers are preprocessed only when the times are not user-defined, and
                // always with the "Perez" sky type.
                var resultsrow = new List<string>();

                // Create header
                resultsrow.Add(String.Format("{0},{1},{2},{3},{4},{5}", ThresholdResultsResources.Level, ThresholdResultsResources.X, ThresholdResultsResources.Y, ThresholdResultsResources.Z, ResultsDataUtil.GetDateTimeStringFormatted(time1, !userDefinedTimes, "Perez", true), ResultsDataUtil.GetDateTimeStringFormatted(time2, !userDefinedTimes, "Perez", true)));

                // Levels come in collector order. A level with no entry in LevelResultsMap adds no
                // rows.
                Autodesk.Revit.DB.FilteredElementCollector levs = new Autodesk.Revit.DB.FilteredElementCollector(doc);
                IList<Element> allLevels = levs.OfClass(typeof(Level)).ToElements();
                foreach (Level lev in allLevels)
                {

                    // find the results of this level
                    IList<ResultPointBase> result = null;
                    runJobsInfo.ResultsDataMgr.LevelResultsMap.TryGetValue(lev.Id, out result);

                    // Sorted at this point
                    if (result != null)
                    {
                        foreach (DaylightingResultPoint csvPt in result)
                        {
                            // The invariant culture keeps the decimal point a '.', so number
                            // formatting never adds extra commas to the comma-separated rows.
                            resultsrow.Add(String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}", lev.Name, csvPt.Location.X, csvPt.Location.Y, csvPt.Location.Z, csvPt.Illuminance1, csvPt.Illuminance2));
                        }
                    }
                }

                csv = String.Join(System.Environment.NewLine, resultsrow);
            }
            catch
            {
                // do nothing 
            }

            return csv;
        }

        /// <summary>
        /// Function to format the csv-exported results with header data
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="headerList"></param>
        /// <param name="runJobsInfo"></param>
        /// <returns></returns>
        public static String FormatResultsForCsv(Document doc, List<String> headerList, AnalysisRunInfoLive runJobsInfo)
        {
            String csv = "";

            try
            {
                var resultsrow = new List<String>();

                // The given strings are used unchanged as header cells, joined with commas.
                var headerCols = String.Join(",", headerList);

                // Create header 
                resultsrow.Add(String.Format("{0},{1},{2},{3},{4}", ThresholdResultsResources.Level, ThresholdResultsResources.X, ThresholdResultsResources.Y, ThresholdResultsResources.Z, headerCols));


                Autodesk.Revit.DB.FilteredElementCollector levs = new Autodesk.Revit.DB.FilteredElementCollector(doc);
                IList<Element> allLevels = levs.OfClass(typeof(Level)).ToElements();
                foreach (Level lev in allLevels)
                {

                    // find the results of this level
                    IList<ResultPointBase> result = null;
                    runJobsInfo.ResultsDataMgr.LevelResultsMap.TryGetValue(lev.Id, out result);

                    // Sorted at this point
                    if (result != null)
                    {
                        // A point that is not a DaylightingResultPoint throws, and the catch then
                        // returns an empty string for the whole export.
                        foreach (DaylightingResultPoint csvPt in result)
                        {
                            resultsrow.Add(String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}", lev.Name, csvPt.Location.X, csvPt.Location.Y, csvPt.Location.Z, csvPt.Illuminance1, csvPt.Illuminance2));
                        }
                    }
                }

                csv = String.Join(System.Environment.NewLine, resultsrow);
            }
            catch
            {
                // do nothing
            }
            return csv;
        }

        /// <summary>
        /// Function to format the csv-exported results (many format variations)
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="runJobsInfo"></param>
        /// <returns></returns>
        public static String FormatResultsForCsv(Document doc, AnalysisRunInfoLive runJobsInfo)
        {
            String csv = "";

            try
            {
                // Generate header list for each time successively.

                var resultsrow = new List<String>();
                var headerList = new List<String>();
                var envs = runJobsInfo.Environments;
                bool isRestTime = (!runJobsInfo.UserDefinedTimes && (runJobsInfo.AnalysisType == AnalysisType.LEED2009 || runJobsInfo.AnalysisType == AnalysisType.LEEDv40)); // don't preprocess time string unless it is a REST call (i.e. LEED report)

                foreach (InsightRaaS.Environment env in envs)
                {
                    // Each environment's own sky model type is passed, so the header columns
                    // follow the environment order one to one.
                    string type = env.SkyModel.Type;
                    headerList.Add(ResultsDataUtil.GetDateTimeStringFormatted(env.Time, isRestTime, type, true));
                }

                String headerCols = String.Join(",", headerList);
                resultsrow.Add(String.Format("{0},{1},{2},{3},{4}", ThresholdResultsResources.Level, ThresholdResultsResources.X, ThresholdResultsResources.Y, ThresholdResultsResources.Z, headerCols));

                Autodesk.Revit.DB.FilteredElementCollector levs = new Autodesk.Revit.DB.FilteredElementCollector(doc);
                IList<Element> allLevels = levs.OfClass(typeof(Level)).ToElements();
                foreach (var lev in allLevels)
                {

                    // find the results of this level
                    IList<ResultPointBase> result = null;
                    runJobsInfo.ResultsDataMgr.LevelResultsMap.TryGetValue(lev.Id, out result);

                    // Sorted they are at this point
                    if (result != null)
                    {
                        foreach (DaylightingResultPoint csvPt in result)
                        {
                            resultsrow.Add(String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}", lev.Name, csvPt.Location.X, csvPt.Location.Y, csvPt.Location.Z, csvPt.Illuminance1, csvPt.Illuminance2));
                        }
                    }
                }

                csv = String.Join(System.Environment.NewLine, resultsrow);
            }
            catch
            {
                // do nothing
            }
            return csv;
        }
    }
}
