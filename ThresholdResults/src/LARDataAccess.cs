/*
 * Reads and writes analysis-run data kept in Revit extensible storage on the document's
 * ProjectInformation element. One root entity from LARData.GetorCreateSchema holds three things: a
 * document-wide name/value map, a list of per-run sub-entities, and a map of level results keyed
 * by ElementId. Each run is identified by a timestamp string stored in that run's own name/value
 * map. Most timestamp-based getters and setters find their run with GetLARAnalysisInfoEntity, read
 * or upsert string pairs in it, and persist it through SaveAnalysisEntity, which puts the run back
 * into the list and writes the root entity again with SetEntity. Typed values are stored as
 * strings: setters call ToString, and getters parse them back or fall back to fixed defaults when
 * a key is missing. A run must already exist, usually created by SetTimeStamp, before the
 * timestamp-based setters store anything.
 */
using System;
using System.Collections.Generic;
using CCManager;
using InsightRaaS;
namespace ThresholdResults
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.ExtensibleStorage;
    using LAUtility;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// There are no fields, so nothing is cached between calls; methods that need the root entity
    /// read it fresh from the document through GetOrCreateLARDataEntity. Writing through SetEntity
    /// modifies the Revit document, so callers of the write methods need an open transaction.
    /// </summary>
    public class LARDataAccess
    {
        /// <summary>
        /// Returns the root entity attached to ProjectInformation, or a new empty entity of the
        /// same schema when none is attached yet. A new entity lives only in memory until some
        /// caller passes it to SetEntity. Null is returned only when the schema cannot be obtained,
        /// and callers test for null and validity before using the result.
        /// </summary>
        static Entity GetOrCreateLARDataEntity(Document revitDoc)
        {
            Entity larDataEntity = null;

            // Retrieve our schema (it may already exist)
            Schema larDataEntitySchema = LARData.GetorCreateSchema();

            // Without a schema, neither lookup nor creation is possible, so null reports the
            // failure to callers.
            if (larDataEntitySchema == null)
                return null;    // Cannot create schema

            larDataEntity = revitDoc.ProjectInformation.GetEntity(larDataEntitySchema);
            // An entity without a schema is treated the same as no entity, so both cases start a
            // fresh root entity.
            if (larDataEntity == null || larDataEntity.Schema == null)
                larDataEntity = new Entity(LARData.GetorCreateSchema());             // Create our LAR data entity

            return larDataEntity;
        }

        /// <summary>
        /// Upserts one key in the document-wide name/value map of the root entity, not in any run.
        /// The map is read, changed and set back on the entity, and then the root entity is written
        /// to ProjectInformation; without that final SetEntity the change would stay on the
        /// in-memory entity only. Nothing happens when the root entity is unavailable or invalid.
        /// </summary>
        static void SetLARExtStorageValue(Document revitDoc, string fieldName, string fieldValue)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);

            IDictionary<String, String> nameValuePairs = null;
            Entity larDataEntity = GetOrCreateLARDataEntity(revitDoc);
            if (larDataEntity != null && larDataEntity.IsValid())
            {
                // Preserve existing name value pairs, just add the new one to the set
                nameValuePairs = larDataEntity.Get<IDictionary<String, String>>(LARData.DataField);
                // Existing pairs are kept, and an existing key is overwritten, so writing the same
                // name twice leaves only the last value.
                if (nameValuePairs != null)
                {
                    // Check if it already exists
                    if (nameValuePairs.ContainsKey(fieldName))
                        nameValuePairs[fieldName] = fieldValue; // Update
                    else
                        nameValuePairs.Add(fieldName, fieldValue);  // Add
                    larDataEntity.Set(LARData.DataField, nameValuePairs);
                }
                else
                {
                    // No map is stored yet (for example, the first write to a new root entity), so
                    // a map holding only this pair is started.
                    nameValuePairs = new Dictionary<String, String>();
                    nameValuePairs.Add(fieldName, fieldValue);
                    larDataEntity.Set(LARData.DataField, nameValuePairs);
                }
                // Only need to set the entity now
                revitDoc.ProjectInformation.SetEntity(larDataEntity);
            } // End larDataEntity valid
        }

        /// <summary>
        /// Looks up one key in the document-wide map. Returns an empty string when the root entity,
        /// the map or the key is absent, so callers cannot tell a stored empty string from a
        /// missing key.
        /// </summary>
        static string GetLARExtStorageValue(Document revitDoc, string fieldName)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + " for [" + fieldName + "]", 1);

            string value = string.Empty;
            IDictionary<String, String> nameValuePairs = null;
            Entity larDataEntity = GetOrCreateLARDataEntity(revitDoc);
            if (larDataEntity != null && larDataEntity.IsValid())
            {
                nameValuePairs = larDataEntity.Get<IDictionary<String, String>>(LARData.DataField);
                if (nameValuePairs != null)
                {
                    // Check if it exists
                    if (nameValuePairs.ContainsKey(fieldName))
                        value = nameValuePairs[fieldName];
                }


            } // End larDataEntity valid

            return value;
        }

        /// <summary>
        /// Resolves a run without a timestamp. With isPending true it reads the single sub-entity
        /// field AnalysisInfoPending; otherwise it takes element 0 of the run list, which is the
        /// slot SaveNewAnalysisEntity fills. When nothing is found, a fresh unsaved AnalysisInfo
        /// entity is returned instead. Success is therefore true whenever the root entity is valid,
        /// even if no run was ever stored, and readers then simply find no keys.
        /// </summary>
        static bool GetLARAnalysisInfoEntity(Document revitDoc, bool isPending, out Entity larDataEntity, out Entity analysisInfoEntity)
        {
            bool success = false;
            analysisInfoEntity = null;

            larDataEntity = GetOrCreateLARDataEntity(revitDoc);
            if (larDataEntity != null && larDataEntity.IsValid())
            {
                if (isPending)
                {
                    analysisInfoEntity = larDataEntity.Get<Entity>(LARData.AnalysisInfoPending);
                    if (analysisInfoEntity == null ||
                        !analysisInfoEntity.IsValid())
                        analysisInfoEntity = new Entity((AnalysisInfo.GetSchema()));

                }
                else
                {
                    // The empty list assigned here is replaced by the stored list on the next
                    // line. A stored list that is null or empty falls through to a new blank
                    // entity.
                    IList<Entity> analysisInfoArray = new List<Entity>();
                    analysisInfoArray = larDataEntity.Get<IList<Entity>>(LARData.AnalyisInfo);
                    if (analysisInfoArray == null || analysisInfoArray.Count == 0)
                        analysisInfoEntity = new Entity((AnalysisInfo.GetSchema()));
                    else
                        analysisInfoEntity = analysisInfoArray[0];
                }

                // Success only reports that a valid entity was returned, not that it was found in
                // storage.
                if (analysisInfoEntity != null && analysisInfoEntity.IsValid())
                    success = true;

            } // End larDataEntity valid

            return success;
        }

        /// <summary>
        /// Resolves the run whose name/value map holds this exact timestamp. With create true and
        /// no match, a new run carrying only the timestamp is appended and the root entity is
        /// written to the document at once. With create false and no match, analysisInfoEntity
        /// stays null and the result is false, which the setters use to skip saving.
        /// </summary>
        static bool GetLARAnalysisInfoEntity(Document revitDoc, string timestamp, out Entity larDataEntity, out Entity analysisInfoEntity, bool create = false)
        {
            bool success = false;
            analysisInfoEntity = null;

            larDataEntity = GetOrCreateLARDataEntity(revitDoc);
            if (larDataEntity != null && larDataEntity.IsValid())
            {
                IList<Entity> analysisInfoArray = new List<Entity>();
                analysisInfoArray = larDataEntity.Get<IList<Entity>>(LARData.AnalyisInfo);
                // First-run case: with create true, an empty list receives the new run as its only
                // element and is saved straight away.
                if ((analysisInfoArray == null || analysisInfoArray.Count == 0) && create)
                {
                    analysisInfoEntity = new Entity((AnalysisInfo.GetSchema()));
                    IDictionary<String, String> nameValuePairs = new Dictionary<String, String>();
                    nameValuePairs.Add(AnalysisInfo.TimeStamp, timestamp);
                    analysisInfoEntity.Set(AnalysisInfo.DataField, nameValuePairs);
                    analysisInfoArray.Add(analysisInfoEntity);
                    larDataEntity.Set(LARData.AnalyisInfo, analysisInfoArray);
                    revitDoc.ProjectInformation.SetEntity(larDataEntity);
                }
                else
                {
                    // The search is linear and the first entry with an equal timestamp wins, so
                    // duplicate timestamps always resolve to the earliest run in the list.
                    int index = GetAnalysisInfoIndexForTimeStamp(analysisInfoArray, timestamp);
                    if (index >= 0)
                        analysisInfoEntity = analysisInfoArray.ElementAt(index);
                    else if (create)
                    {
                        // Same as the first-run branch, but the new run is appended after the
                        // existing ones, so later runs go to the end of the list.
                        analysisInfoEntity = new Entity((AnalysisInfo.GetSchema()));
                        IDictionary<String, String> nameValuePairs = new Dictionary<String, String>();
                        nameValuePairs.Add(AnalysisInfo.TimeStamp, timestamp);
                        analysisInfoEntity.Set(AnalysisInfo.DataField, nameValuePairs);
                        analysisInfoArray.Add(analysisInfoEntity);
                        larDataEntity.Set(LARData.AnalyisInfo, analysisInfoArray);
                        revitDoc.ProjectInformation.SetEntity(larDataEntity);
                    }
                }

                // The returned entity is an in-memory object; later edits to it reach the document
                // only through SaveAnalysisEntity or another SetEntity call.
                if (analysisInfoEntity != null && analysisInfoEntity.IsValid())
                    success = true;

            } // End larDataEntity valid

            return success;
        }

        /// <summary>
        /// Returns the index of the first run whose timestamp value equals the given one under
        /// string.CompareTo (a current-culture comparison), or -1 if none matches. Runs with no map
        /// or no timestamp key are skipped. Timestamps are compared as text, so two spellings of
        /// the same moment in different formats do not match.
        /// </summary>
        static int GetAnalysisInfoIndexForTimeStamp(IList<Entity> analysisInfoArray, string timestamp)
        {
            int index = -1;
            for (int i = 0; i < analysisInfoArray.Count; i++)
            {
                Entity ai = analysisInfoArray[i];
                IDictionary<string, string> nameValuePairs = ai.Get<IDictionary<string, string>>(AnalysisInfo.DataField);
                if (nameValuePairs != null && nameValuePairs.ContainsKey(AnalysisInfo.TimeStamp) &&
                    timestamp.CompareTo(nameValuePairs[AnalysisInfo.TimeStamp]) == 0)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Returns the stored run list together with the root entity. The out list starts empty and
        /// is replaced by whatever the entity returns. Success is false when the root entity is
        /// unusable, in which case the list stays empty, or when the stored list is null.
        /// </summary>
        static bool GetLARAnalysisInfoEntities(Document revitDoc, out Entity larDataEntity, out IList<Entity> analysisInfoArray)
        {
            bool success = false;
            analysisInfoArray = new List<Entity>();

            larDataEntity = GetOrCreateLARDataEntity(revitDoc);
            if (larDataEntity != null && larDataEntity.IsValid())
            {
                analysisInfoArray = larDataEntity.Get<IList<Entity>>(LARData.AnalyisInfo);
                if (analysisInfoArray != null )
                    success = true;

            } // End larDataEntity valid

            return success;
        }

        /// <summary>
        /// Writes an edited run back: the stored list is searched for the timestamp, that slot is
        /// replaced with analysisInfoEntity, and the list and root entity are written to
        /// ProjectInformation. An empty list or an unknown timestamp writes nothing, so a run that
        /// was never stored cannot be added this way. The search looks at the stored copies, so an
        /// edited run whose timestamp value was changed still lands in its old slot.
        /// </summary>
        static void SaveAnalysisEntity(Document revitDoc, Entity analysisInfoEntity, Entity larDataEntity, string timestamp)
        {
            IList<Entity> analysisInfoArray = new List<Entity>();
            analysisInfoArray = larDataEntity.Get<IList<Entity>>(LARData.AnalyisInfo);
            if (analysisInfoArray != null && analysisInfoArray.Count > 0)
            {
                int index = GetAnalysisInfoIndexForTimeStamp(analysisInfoArray, timestamp);
                if (index >= 0)
                {
                    analysisInfoArray[index] = analysisInfoEntity;
                    larDataEntity.Set(LARData.AnalyisInfo, analysisInfoArray);

                    revitDoc.ProjectInformation.SetEntity(larDataEntity);
                }
            }
        }

        /// <summary>
        /// Places a run at the head of the list, where the timestamp-free lookup reads it. With
        /// replace true, an empty list gets the run appended and a non-empty list has element 0
        /// overwritten; with replace false, the run is inserted at index 0. For example, with [A,B]
        /// and a new run N, replace true gives [N,B] and replace false gives [N,A,B].
        /// </summary>
        static void SaveNewAnalysisEntity(Document revitDoc, Entity analysisInfoEntity, Entity larDataEntity, bool replace = true)
        {
            IList<Entity> analysisInfoArray = new List<Entity>();
            analysisInfoArray = larDataEntity.Get<IList<Entity>>(LARData.AnalyisInfo);
            if (replace)
            {
                if (analysisInfoArray.Count == 0)
                    analysisInfoArray.Add(analysisInfoEntity);
                else
                {
                    analysisInfoArray[0] = analysisInfoEntity;
                }
            }
            else
                analysisInfoArray.Insert(0, analysisInfoEntity);

            larDataEntity.Set(LARData.AnalyisInfo, analysisInfoArray);

            revitDoc.ProjectInformation.SetEntity(larDataEntity);

        }

        /// <summary>
        /// Copies the value for key into value, or leaves value empty when the key is absent. Used
        /// to unpack the partial dictionary returned by GetAnalysisInfoValues.
        /// </summary>
        static void SetStringValueFromDictionaryForKey(Dictionary<string, string> nameValuePairs, string key, out string value)
        {
            value = string.Empty;

            if (nameValuePairs.ContainsKey(key))
                value = nameValuePairs[key];
        }

        /// <summary>
        /// Gives 0.0 when the key is absent. When the key exists but its text does not parse,
        /// double.TryParse also writes 0, so both cases read as zero. Parsing uses the current
        /// culture, as do the double.ToString calls that store these figures.
        /// </summary>
        static void SetDoubleValueFromDictionaryForKey(Dictionary<string, string> nameValuePairs, string key, out double value)
        {
            value = 0.0;

            if (nameValuePairs.ContainsKey(key))
                double.TryParse(nameValuePairs[key], out value);
        }

        /// <summary>
        /// Collects the timestamp of each stored run, in list order. A run whose map lacks a
        /// timestamp is given the current time, the whole run list is written back, and that new
        /// value is listed, so this getter can modify the document. Runs with no map are skipped.
        /// An exception while reading one run is swallowed, so the remaining runs are still listed.
        /// </summary>
        public static List<string> GetListOfStoredAnalysisRunTimeStamps(Document revitDoc)
        {
            List<string> stampList = new List<string>();

            Entity larDataEntity;
            IList<Entity> analysisInfoArray = new List<Entity>();
            // The return value is not needed; a null list from a failed lookup is caught by the
            // null check below.
            GetLARAnalysisInfoEntities(revitDoc, out larDataEntity, out analysisInfoArray);

            if (analysisInfoArray != null)
            {
                foreach (Entity analysisInfoEntity in analysisInfoArray)
                {
                    IDictionary<String, String> nameValuePairs = null;
                    try
                    {
                        nameValuePairs = analysisInfoEntity.Get<IDictionary<String, string>>(AnalysisInfo.DataField);
                        if (nameValuePairs != null)
                        {
                            if (nameValuePairs.ContainsKey(AnalysisInfo.TimeStamp))
                            {
                                stampList.Add(nameValuePairs[AnalysisInfo.TimeStamp]);
                            }
                            else
                            {
                                // The escaped slashes make the separators literal slashes whatever
                                // the current culture's date separator is, giving month/day/year
                                // plus 24-hour time.
                                nameValuePairs.Add(AnalysisInfo.TimeStamp, DateTime.Now.ToString(@"MM\/dd\/yyyy HH:mm:ss"));
                                analysisInfoEntity.Set(AnalysisInfo.DataField, nameValuePairs);

                                // The list holding the edited run is set on the root entity and
                                // written to the document, so the timestamp just assigned is kept
                                // for later calls.
                                larDataEntity.Set(LARData.AnalyisInfo, analysisInfoArray);
                                revitDoc.ProjectInformation.SetEntity(larDataEntity);
                                stampList.Add(nameValuePairs[AnalysisInfo.TimeStamp]);
                            }
                        }
                    }
                    catch { }
                }

            } // end analysisInfoArray != null

            return stampList;
        }

        /// <summary>
        /// Stores one run's floor jobs as sub-entities of the job schema and replaces any job list
        /// the run had. Each input FloorJobInfo also gets its Version set to the version argument,
        /// so the caller's objects change. Returns false when no run has the timestamp, in which
        /// case nothing is saved, or when any step throws.
        /// </summary>
        public static bool SetFloorJobInfo(Document revitDoc, IList<FloorJobInfo> jobsInfo, string timestamp, int version = -1)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 2);
            RDALogger.LogMessage(RDALogger.ProcLog, MethodBase.GetCurrentMethod().Name, 2);

            bool success = true;

            try
            {
                Schema jobSchema = AnalaysisJobInfo.GetJobSchema();
                if (jobSchema != null)
                {
                    IList<Entity> jobArray = new List<Entity>();
                    // Only floor id, job id, path and processed flag are stored. Version is not
                    // stored, and GetFloorJobInfo rebuilds it from the run version it is given.
                    for (int i = 0; i < jobsInfo.Count; i++)
                    {
                        FloorJobInfo jobInfo = jobsInfo[i];
                        jobInfo.Version = version;
                        Entity jobEntity = new Entity(jobSchema);
                        jobEntity.Set(AnalaysisJobInfo.FloorId, jobInfo.FloorId);
                        jobEntity.Set(AnalaysisJobInfo.JobId, jobInfo.JobId);
                        jobEntity.Set(AnalaysisJobInfo.SDFPath, jobInfo.JobPathInfo);
                        jobEntity.Set(AnalaysisJobInfo.PathProcessed, jobInfo.PathProcessed);
                        jobArray.Add(jobEntity);
                    }

                    // Get the analysis info entities
                    Entity larDataEntity;
                    Entity analysisInfoEntity;
                    // create is false, so the run must already exist, for instance through
                    // SetTimeStamp, or the job list is dropped.
                    success = GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity, false);
                    if (success)
                    {
                        analysisInfoEntity.Set(AnalysisInfo.JobInfo, jobArray);
                        SaveAnalysisEntity(revitDoc, analysisInfoEntity, larDataEntity, timestamp);
                    }
                }
            }
            catch (System.Exception e)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 2);
                RDALogger.LogMessage(RDALogger.ProcLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 2);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, e.Message), 2, true);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Finds the run by timestamp and unpacks its jobs. Returns an empty list when the run is
        /// missing, or when reading throws, after logging the exception.
        /// </summary>
        public static IList<FloorJobInfo> GetFloorJobsInfos(Document revitDoc, string timestamp, int runVer)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);
            IList<FloorJobInfo> jobInfoArray = new List<FloorJobInfo>();
            try
            {
                Entity larDataEntity;
                Entity analysisInfoEntity;

                if (GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity, false))
                {
                    jobInfoArray = GetFloorJobInfo(revitDoc, analysisInfoEntity, runVer);
                }
            }
            catch (System.Exception e)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 0);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, e.Message), 0, true);
            }
            return jobInfoArray;
        }

        /// <summary>
        /// Rebuilds FloorJobInfo objects from the job sub-entities of the given run entity, in
        /// stored order. Each job gets runVer as its version. When runVer is above 1, the image
        /// folder is the stored path string; otherwise it is empty. For example, runVer 2 with
        /// stored path p gives imageFolder p and sdfName p, while runVer 1 gives an empty
        /// imageFolder and sdfName p. There is no exception handling here; GetFloorJobsInfos wraps
        /// this call.
        /// </summary>
        public static IList<FloorJobInfo> GetFloorJobInfo(Document revitDoc, Entity analInfoEntity, int runVer)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);
            IList<FloorJobInfo> jobInfoArray = new List<FloorJobInfo>();
            IList<Entity> jobArray = new List<Entity>();
            // Get the Jobs array and retrieve the job info for the given run version
            jobArray = analInfoEntity.Get<IList<Entity>>(AnalysisInfo.JobInfo);

            for (int i = 0; i < jobArray.Count; i++)
            {
                Entity jobEntity = jobArray[i];

                ElementId floorId = jobEntity.Get<ElementId>(AnalaysisJobInfo.FloorId);
                string jobId = jobEntity.Get<string>(AnalaysisJobInfo.JobId);
                string sdfName = jobEntity.Get<string>(AnalaysisJobInfo.SDFPath);
                bool processed = jobEntity.Get<bool>(AnalaysisJobInfo.PathProcessed);

                int version = runVer;
                string imageFolder = runVer > 1 ? sdfName : "";
                FloorJobInfo floorJobInfo = new FloorJobInfo(jobId, floorId, version, imageFolder, sdfName, processed);
                jobInfoArray.Add(floorJobInfo);
            }
            return jobInfoArray;
        }

        /// <summary>
        /// Overwrites the whole level-results map on the root entity and writes it to the document.
        /// Callers pass the complete map, not just the changes.
        /// </summary>
        static void SaveLevelResultsMap(Document revitDoc, IDictionary<ElementId, Entity> levelResults, Entity larDataEntity)
        {
            larDataEntity.Set(LARData.ResultsField, levelResults);

            revitDoc.ProjectInformation.SetEntity(larDataEntity);
        }

        /// <summary>
        /// Upserts one key in the run's name/value map and saves the run through
        /// SaveAnalysisEntity. The lookup uses create false, so when no run has the timestamp
        /// nothing is stored and no error is reported.
        /// </summary>
        static void SetAnalysisInfoValue(Document revitDoc, string fieldName, string fieldValue, string timestamp, bool create = false)
        {
            Entity larDataEntity;
            Entity analysisInfoEntity;

            if (GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity, false))
            {
                IDictionary<String, String> nameValuePairs = null;
                // A run with no map yet goes to the else branch, which starts a map holding only
                // this pair.
                nameValuePairs = analysisInfoEntity.Get<IDictionary<String, String>>(AnalysisInfo.DataField);
                if (nameValuePairs != null)
                {
                    // Check if it already exists
                    if (nameValuePairs.ContainsKey(fieldName))
                        nameValuePairs[fieldName] = fieldValue; // Update
                    else
                        nameValuePairs.Add(fieldName, fieldValue);
                    analysisInfoEntity.Set(AnalysisInfo.DataField, nameValuePairs);
                }
                else
                {
                    nameValuePairs = new Dictionary<String, String>();
                    nameValuePairs.Add(fieldName, fieldValue);
                    analysisInfoEntity.Set(AnalysisInfo.DataField, nameValuePairs);
                }

                SaveAnalysisEntity(revitDoc, analysisInfoEntity, larDataEntity, timestamp);

            } // End analysisInfoEntity valid

            return;
        }

        /// <summary>
        /// Multi-key form of SetAnalysisInfoValue. Each pair is upserted into the run's map, and
        /// the run is then saved once, giving one document write instead of one per key. When no
        /// run has the timestamp, nothing is stored.
        /// </summary>
        static void SetAnalysisInfoValues(Document revitDoc, Dictionary<string, string> nameValuePairs, string timestamp, bool create = false)
        {
            Entity larDataEntity;
            Entity analysisInfoEntity;

            if (GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity, false))
            {
                IDictionary<String, String> nameValuePairsEntity = null;
                nameValuePairsEntity = analysisInfoEntity.Get<IDictionary<String, String>>(AnalysisInfo.DataField);
                if (nameValuePairsEntity != null)
                {
                    foreach (var kvp in nameValuePairs)
                    {
                        // Check if it already exists
                        if (nameValuePairsEntity.ContainsKey(kvp.Key))
                            nameValuePairsEntity[kvp.Key] = kvp.Value; // Update
                        else
                            nameValuePairsEntity.Add(kvp.Key, kvp.Value);
                    }

                    analysisInfoEntity.Set(AnalysisInfo.DataField, nameValuePairsEntity);
                }
                else
                {
                    nameValuePairsEntity = new Dictionary<String, String>();
                    foreach (var kvp in nameValuePairs)
                        nameValuePairsEntity.Add(kvp.Key, kvp.Value);
                    analysisInfoEntity.Set(AnalysisInfo.DataField, nameValuePairsEntity);
                }

                SaveAnalysisEntity(revitDoc, analysisInfoEntity, larDataEntity, timestamp);

            } // End analysisInfoEntity valid

            return;
        }

        /// <summary>
        /// Reads one key from the run chosen by the pending flag. Because that lookup returns a
        /// blank entity when no run exists, a missing run and a missing key both give false with an
        /// empty value. Exceptions while reading are swallowed and also give false.
        /// </summary>
        static bool GetAnalysisInfoValue(Document revitDoc, string fieldName, bool pending, out string value)
        {
            bool success = false;
            value = "";

            Entity larDataEntity;
            Entity analysisInfoEntity;

            if (GetLARAnalysisInfoEntity(revitDoc, pending, out larDataEntity, out analysisInfoEntity))
            {
                IDictionary<String, String> nameValuePairs = null;
                try
                {
                    nameValuePairs = analysisInfoEntity.Get<IDictionary<String, String>>(AnalysisInfo.DataField);
                    if (nameValuePairs != null)
                    {
                        // Check if it exists
                        if (nameValuePairs.ContainsKey(fieldName))
                        {
                            value = nameValuePairs[fieldName];
                            success = true;
                        }

                    }
                }
                catch
                {
                }
            } // End analysisInfoEntity valid

            return success;
        }



        /// <summary>
        /// Reads one key from the run with this timestamp. Returns true whenever the key exists,
        /// even if its value is empty; otherwise value stays empty and callers use their own
        /// defaults.
        /// </summary>
        static bool GetAnalysisInfoValue(Document revitDoc, string fieldName, string timestamp, out string value)
        {
            bool success = false;
            value = "";

            Entity larDataEntity;
            Entity analysisInfoEntity;

            if (GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity, false))
            {
                IDictionary<String, String> nameValuePairs = null;
                try
                {
                    nameValuePairs = analysisInfoEntity.Get<IDictionary<String, String>>(AnalysisInfo.DataField);
                    if (nameValuePairs != null)
                    {
                        // Check if it exists
                        if (nameValuePairs.ContainsKey(fieldName))
                        {
                            value = nameValuePairs[fieldName];
                            success = true;
                        }

                    }
                }
                catch
                {
                }
            } // End analysisInfoEntity valid

            return success;
        }


        /// <summary>
        /// Returns only those fieldNames that exist in the run's map, with their stored strings;
        /// absent names are left out rather than mapped to empty. If a name is listed twice,
        /// Dictionary.Add throws on the second copy, the catch swallows it, and the result keeps
        /// only the pairs added before that point.
        /// </summary>
        static Dictionary<string, string> GetAnalysisInfoValues(Document revitDoc, List<string> fieldNames, string timestamp)
        {
            Dictionary<string, string> nameValuePairsReturn = new Dictionary<string, string>();

            Entity larDataEntity;
            Entity analysisInfoEntity;

            if (GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity, false))
            {
                IDictionary<String, String> nameValuePairs = null;
                try
                {
                    nameValuePairs = analysisInfoEntity.Get<IDictionary<String, String>>(AnalysisInfo.DataField);
                    if (nameValuePairs != null)
                    {
                        foreach (var fieldName in fieldNames)
                        {
                            // Check if it exists
                            if (nameValuePairs.ContainsKey(fieldName))
                            {
                                nameValuePairsReturn.Add(fieldName, nameValuePairs[fieldName]);
                            }
                        }

                    }
                }
                catch
                {
                }
            } // End analysisInfoEntity valid

            return nameValuePairsReturn;
        }

        /// <summary>
        /// Builds an unsaved environment sub-entity whose map holds the date-time text and the
        /// three irradiance values as current-culture strings. A failure while filling the map is
        /// swallowed, and the entity is still returned, without its map.
        /// </summary>
        static Entity CreateEnvironment(string dateAndTime, double dhi, double dni, double ghi)
        {
            Entity environInfo = new Entity(EnvironmentInfo.GetSchema());

            try
            {
                IDictionary<string, string> envMap = new Dictionary<string, string>();
                envMap.Add(EnvironmentInfo.DateAndTime, dateAndTime);
                envMap.Add(EnvironmentInfo.GHI, ghi.ToString());
                envMap.Add(EnvironmentInfo.DHI, dhi.ToString());
                envMap.Add(EnvironmentInfo.DNI, dni.ToString());

                environInfo.Set(EnvironmentInfo.DataField, envMap);
            }
            catch { }

            return environInfo;
        }

        /// <summary>
        /// Same as CreateEnvironment but stores only the date-time key, so GetEnvironments would
        /// leave the sky values at whatever a new SkyModel starts with.
        /// </summary>
        static Entity CreateEnvironmentWithoutSolarValues(string dateAndTime)
        {
            Entity environInfo = new Entity(EnvironmentInfo.GetSchema());

            try
            {
                IDictionary<string, string> envMap = new Dictionary<string, string>();
                envMap.Add(EnvironmentInfo.DateAndTime, dateAndTime);

                environInfo.Set(EnvironmentInfo.DataField, envMap);
            }
            catch { }

            return environInfo;
        }

        static string GetDateAndTimeFromEnvironment(Entity environmentEntity)
        {

            string dateTime = string.Empty;
            return dateTime;
        }

        /// <summary>
        /// Saves the run's phase filter, phase and design option settings under eight keys. Each
        /// SetAnalysisInfoValue call reads the document and, if the run exists, writes it again.
        /// ElementIds are stored as their ToString text, and the primary id and name lists as
        /// comma-joined strings; for example, names A and B become "A,B".
        /// </summary>
        public static void SetSpdViewPhaseDOSettings(Document revitDoc, string timestamp, ElementId spdPhaseFilterId,
            string spdPhaseFilterName, ElementId spdPhaseId, string spdPhaseName,
            ElementId spdDesignOptionActiveId, string spdDesignOptionActiveName,
            List<ElementId> spdDesignOptionPrimaryIds, List<string> spdDesignOptionPrimaryNames)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 2);

            RDALogger.LogMessage(RDALogger.MainLog, "- SpdPhaseFilterId: " + spdPhaseFilterId.ToString(), 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseFilterId, spdPhaseFilterId.ToString(), timestamp);

            RDALogger.LogMessage(RDALogger.MainLog, "- SpdPhaseFilterName: " + spdPhaseFilterName, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseFilterName, spdPhaseFilterName, timestamp);

            RDALogger.LogMessage(RDALogger.MainLog, "- SpdPhaseId: " + spdPhaseId.ToString(), 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseId, spdPhaseId.ToString(), timestamp);

            RDALogger.LogMessage(RDALogger.MainLog, "- SpdPhaseName: " + spdPhaseName, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseName, spdPhaseName, timestamp);


            RDALogger.LogMessage(RDALogger.MainLog, "- spdDesignOptionActiveId: " + spdDesignOptionActiveId.ToString(), 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionActiveId, spdDesignOptionActiveId.ToString(), timestamp);

            RDALogger.LogMessage(RDALogger.MainLog, "- spdDesignOptionActiveName: " + spdDesignOptionActiveName, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionActiveName, spdDesignOptionActiveName, timestamp);

            // string.Join uses each ElementId's ToString. An empty list stores an empty string,
            // which the getter treats as absent.
            var ids = string.Join(",", spdDesignOptionPrimaryIds);
            RDALogger.LogMessage(RDALogger.MainLog, "- SpdPrimaryDesignOptionIds: " + ids, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionPrimaryIds, ids, timestamp);

            var names = string.Join(",", spdDesignOptionPrimaryNames);
            RDALogger.LogMessage(RDALogger.MainLog, "- SpdPrimaryDesignOptionNames: " + names, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionPrimaryNames, names, timestamp);

        }


        /// <summary>
        /// Reverses SetSpdViewPhaseDOSettings, though here the timestamp comes last. Outputs start
        /// at -1, empty strings and empty lists, and a key that is missing or empty keeps those
        /// values. An id that is present but fails long.TryParse becomes 0, because TryParse writes
        /// 0 on failure.
        /// </summary>
        public static void GetSpdViewPhaseDOSettings(Document revitDoc,
            out long spdPhaseFilterId, out string spdPhaseFilterName, out long spdPhaseId, out string spdPhaseName,
            out long spdDesignOptionActiveId, out string spdDesignOptionActiveName,
            out List<long> spdDesignOptionPrimaryIds, out List<string> spdDesignOptionPrimaryNames, string timestamp)
        {
            spdPhaseFilterId = -1;
            spdPhaseFilterName = "";
            spdPhaseId = -1;
            spdPhaseName = "";
            spdDesignOptionActiveId = -1;
            spdDesignOptionActiveName = "";
            spdDesignOptionPrimaryIds = new List<long>();
            spdDesignOptionPrimaryNames = new List<string>();

            string val;
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseFilterId, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    long.TryParse(val, out spdPhaseFilterId);
                }
                catch { }
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseFilterName, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                spdPhaseFilterName = val;
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseId, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    long.TryParse(val, out spdPhaseId);
                }
                catch { }
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdPhaseName, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                spdPhaseName = val;
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionActiveId, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    long.TryParse(val, out spdDesignOptionActiveId);
                }
                catch { }
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionActiveName, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                spdDesignOptionActiveName = val;
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionPrimaryIds, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                // Pieces that do not parse as long are dropped; for example, "12,x,34" yields 12
                // and 34.
                List<string> ids = val.Split(',').ToList();
                long longId = -1;
                foreach (string id in ids)
                {
                    if (long.TryParse(id, out longId))
                    {
                        spdDesignOptionPrimaryIds.Add(longId);
                    }
                }
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SpdDesignOptionPrimaryNames, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                // The split is on commas, so a design option name that contains a comma comes back
                // as two entries.
                spdDesignOptionPrimaryNames = val.Split(',').ToList();
            }

        }

        /// <summary>
        /// Stores seven threshold values as integer strings in the run, using the defaults shown
        /// when an argument is omitted. The aSEArPctThresh argument is stored under the
        /// ASEFailAThresh key.
        /// </summary>
        public static void SetSDAASEThresholds(Document revitDoc, string timestamp, int sDAIllumThresh = 300, int sDAPctHrThresh = 50, int sDA2PntsThresh = 55,
            int sDA3PntsThresh = 75, int aSEIllumThresh = 1000, int aSENumHrThresh = 250, int aSEArPctThresh = 20)
        {
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SDAIllumThresh, sDAIllumThresh.ToString(), timestamp);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SDAPctHrThresh, sDAPctHrThresh.ToString(), timestamp);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SDA2PntsThresh, sDA2PntsThresh.ToString(), timestamp);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SDA3PntsThresh, sDA3PntsThresh.ToString(), timestamp);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.ASEIllumThresh, aSEIllumThresh.ToString(), timestamp);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.ASENumHrThresh, aSENumHrThresh.ToString(), timestamp);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.ASEFailAThresh, aSEArPctThresh.ToString(), timestamp);

        }

        /// <summary>
        /// Outputs start at the same defaults as in SetSDAASEThresholds, except aSEArPctThresh,
        /// which falls back to -1 when its key is missing. An empty stored value keeps the default;
        /// a non-empty value that is not an integer becomes 0, because int.TryParse writes 0 on
        /// failure.
        /// </summary>
        public static void GetSDAASEThresholds(Document revitDoc, out int sDAIllumThresh, out int sDAPctHrThresh, out int sDA2PntsThresh, out int sDA3PntsThresh,
            out int aSEIllumThresh, out int aSENumHrThresh, out int aSEArPctThresh, string timestamp)
        {
            sDAIllumThresh = 300;
            sDAPctHrThresh = 50;
            sDA2PntsThresh = 55;
            sDA3PntsThresh = 75;
            aSEIllumThresh = 1000;
            aSENumHrThresh = 250;
            aSEArPctThresh = -1;

            string val;
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SDAIllumThresh, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    int.TryParse(val, out sDAIllumThresh);
                }
                catch
                {
                }

            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SDAPctHrThresh, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    int.TryParse(val, out sDAPctHrThresh);
                }
                catch
                {
                }

            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SDA2PntsThresh, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    int.TryParse(val, out sDA2PntsThresh);
                }
                catch
                {
                }
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SDA3PntsThresh, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    int.TryParse(val, out sDA3PntsThresh);
                }
                catch
                {
                }
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.ASEIllumThresh, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    int.TryParse(val, out aSEIllumThresh);
                }
                catch
                {
                }
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.ASENumHrThresh, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    int.TryParse(val, out aSENumHrThresh);
                }
                catch
                {
                }
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.ASEFailAThresh, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    int.TryParse(val, out aSEArPctThresh);
                }
                catch
                {
                }
            }

        }


        /// <summary>
        /// Stores the solar access minimum-hours and direct-illuminance thresholds as integer
        /// strings in the run.
        /// </summary>
        public static void SetSolarAccessThresholds(Document revitDoc, int saHoursThresh, int saIllumThresh, string timestamp)
        {
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SAMinHoursThresh, saHoursThresh.ToString(), timestamp);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SADirIllumThresh, saIllumThresh.ToString(), timestamp);

        }

        /// <summary>
        /// Both outputs are 0 when their keys are missing, and also when the stored text is not an
        /// integer.
        /// </summary>
        public static void GetSolarAccessThresholds(Document revitDoc, out int saMinHoursThresh, out int saDirIllumThresh, string timestamp)
        {
            saMinHoursThresh = 0;
            saDirIllumThresh = 0;

            string val;
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SAMinHoursThresh, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    int.TryParse(val, out saMinHoursThresh);
                }
                catch (System.Exception)
                {
                }
            }

            GetAnalysisInfoValue(revitDoc, AnalysisInfo.SADirIllumThresh, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    int.TryParse(val, out saDirIllumThresh);
                }
                catch (System.Exception)
                {
                }
            }

        }


        /// <summary>
        /// Stores eleven illuminance summary figures with one SetAnalysisInfoValues call, so the
        /// run is read and written once. Values are written with double.ToString in the current
        /// culture, and GetWholeBuildingResultsIlluminance parses them back the same way.
        /// </summary>
        public static void SetWholeBuildingResultsIlluminance(Document revitDoc, string timestamp,
            double percentBelowTime1,
            double percentWithinTime1,
            double percentAboveTime1,
            double percentBelowTime2,
            double percentWithinTime2,
            double percentAboveTime2,
            double percentBelowTimes,
            double percentWithinTimes,
            double percentAboveTimes,
            double averageTime1,
            double averageTime2)
        {

            Dictionary<string, string> nameValuePairs = new Dictionary<string, string>();

            nameValuePairs.Add(AnalysisInfo.IllumPercentBelowTime1, percentBelowTime1.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentWithinTime1, percentWithinTime1.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentAboveTime1, percentAboveTime1.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentBelowTime2, percentBelowTime2.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentWithinTime2, percentWithinTime2.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentAboveTime2, percentAboveTime2.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentBelowTimes, percentBelowTimes.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentWithinTimes, percentWithinTimes.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumPercentAboveTimes, percentAboveTimes.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumAverageTime1, averageTime1.ToString());
            nameValuePairs.Add(AnalysisInfo.IllumAverageTime2, averageTime2.ToString());

            SetAnalysisInfoValues(revitDoc, nameValuePairs, timestamp);

        }

        /// <summary>
        /// Fetches all eleven keys in one lookup and then fills each output. Any figure that is not
        /// stored, or does not parse, reads as 0.0.
        /// </summary>
        public static void GetWholeBuildingResultsIlluminance(Document revitDoc, string timestamp,
            out double percentBelowTime1,
            out double percentWithinTime1,
            out double percentAboveTime1,
            out double percentBelowTime2,
            out double percentWithinTime2,
            out double percentAboveTime2,
            out double percentBelowTimes,
            out double percentWithinTimes,
            out double percentAboveTimes,
            out double averageTime1,
            out double averageTime2)
        {
            List<string> fieldNames = new List<string>();
            fieldNames.Add(AnalysisInfo.IllumPercentBelowTime1);
            fieldNames.Add(AnalysisInfo.IllumPercentWithinTime1);
            fieldNames.Add(AnalysisInfo.IllumPercentAboveTime1);
            fieldNames.Add(AnalysisInfo.IllumPercentBelowTime2);
            fieldNames.Add(AnalysisInfo.IllumPercentWithinTime2);
            fieldNames.Add(AnalysisInfo.IllumPercentAboveTime2);
            fieldNames.Add(AnalysisInfo.IllumPercentBelowTimes);
            fieldNames.Add(AnalysisInfo.IllumPercentWithinTimes);
            fieldNames.Add(AnalysisInfo.IllumPercentAboveTimes);
            fieldNames.Add(AnalysisInfo.IllumAverageTime1);
            fieldNames.Add(AnalysisInfo.IllumAverageTime2);

            Dictionary<string, string> nameValuePairs = GetAnalysisInfoValues(revitDoc, fieldNames, timestamp);

            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentBelowTime1, out percentBelowTime1);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentWithinTime1, out percentWithinTime1);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentAboveTime1, out percentAboveTime1);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentBelowTime2, out percentBelowTime2);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentWithinTime2, out percentWithinTime2);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentAboveTime2, out percentAboveTime2);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentBelowTimes, out percentBelowTimes);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentWithinTimes, out percentWithinTimes);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumPercentAboveTimes, out percentAboveTimes);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumAverageTime1, out averageTime1);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.IllumAverageTime2, out averageTime2);
        }

        /// <summary>
        /// Stores the solar access passing and at-zero percentages in the run with a single save.
        /// </summary>
        public static void SetWholeBuildingResultsSolarAccess(Document revitDoc, string timestamp,
            double percentPassing,
            double percentAtZero)

        {
            Dictionary<string, string> nameValuePairs = new Dictionary<string, string>();

            nameValuePairs.Add(AnalysisInfo.SolarAccessPercentPassing, percentPassing.ToString());
            nameValuePairs.Add(AnalysisInfo.SolarAccessPercentAtZero, percentAtZero.ToString());

            SetAnalysisInfoValues(revitDoc, nameValuePairs, timestamp);
        }

        /// <summary>
        /// Missing or unparseable figures come back as 0.0.
        /// </summary>
        public static void GetWholeBuildingResultsSolarAccess(Document revitDoc, string timestamp,
            out double percentPassing,
            out double percentAtZero)
        {
            List<string> fieldNames = new List<string>();
            fieldNames.Add(AnalysisInfo.SolarAccessPercentPassing);
            fieldNames.Add(AnalysisInfo.SolarAccessPercentAtZero);

            Dictionary<string, string> nameValuePairs = GetAnalysisInfoValues(revitDoc, fieldNames, timestamp);

            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.SolarAccessPercentPassing, out percentPassing);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.SolarAccessPercentAtZero, out percentAtZero);
        }

        /// <summary>
        /// Stores seven area percentages in the run with one read-modify-write of the run's map.
        /// </summary>
        public static void SetWholeBuildingResultsSDA(Document revitDoc, string timestamp,
            double percentRoomAreaSDA2,
            double percentRoomAreaSDA3,
            double percentRoomAreaFailingASE,
            double percentBuildingPassingBoth,
            double percentBuildingPassingSDA,
            double percentBuildingFailingASE,
            double percentBldgAreaFailingAsePassingSda)

        {
            Dictionary<string, string> nameValuePairs = new Dictionary<string, string>();

            nameValuePairs.Add(AnalysisInfo.DAPercentAreaRoomsSDA2, percentRoomAreaSDA2.ToString());
            nameValuePairs.Add(AnalysisInfo.DAPercentAreaRoomsSDA3, percentRoomAreaSDA3.ToString());
            nameValuePairs.Add(AnalysisInfo.DAPercentAreaRoomsFailingASE, percentRoomAreaFailingASE.ToString());
            nameValuePairs.Add(AnalysisInfo.DAPercentBuildingAreaPassingBoth, percentBuildingPassingBoth.ToString());
            nameValuePairs.Add(AnalysisInfo.DAPercentBuildingAreaPassingSDA, percentBuildingPassingSDA.ToString());
            nameValuePairs.Add(AnalysisInfo.DAPercentBuildingAreaFailingASE, percentBuildingFailingASE.ToString());
            nameValuePairs.Add(AnalysisInfo.DAPercentBldgAreaFailingAsePassingSda, percentBldgAreaFailingAsePassingSda.ToString());

            SetAnalysisInfoValues(revitDoc, nameValuePairs, timestamp);
        }

        /// <summary>
        /// Reads the seven keys in one lookup; any figure that is absent or unparseable becomes
        /// 0.0.
        /// </summary>
        public static void GetWholeBuildingResultsSDA(Document revitDoc, string timestamp,
            out double percentRoomAreaSDA2,
            out double percentRoomAreaSDA3,
            out double percentRoomAreaFailingASE,
            out double percentBuildingPassingBoth,
            out double percentBuildingPassingSDA,
            out double percentBuildingFailingASE,
            out double percentBldgAreaFailingAsePassingSda)
        {
            List<string> fieldNames = new List<string>();
            fieldNames.Add(AnalysisInfo.DAPercentAreaRoomsSDA2);
            fieldNames.Add(AnalysisInfo.DAPercentAreaRoomsSDA3);
            fieldNames.Add(AnalysisInfo.DAPercentAreaRoomsFailingASE);
            fieldNames.Add(AnalysisInfo.DAPercentBuildingAreaPassingBoth);
            fieldNames.Add(AnalysisInfo.DAPercentBuildingAreaPassingSDA);
            fieldNames.Add(AnalysisInfo.DAPercentBuildingAreaFailingASE);
            fieldNames.Add(AnalysisInfo.DAPercentBldgAreaFailingAsePassingSda);


            Dictionary<string, string> nameValuePairs = GetAnalysisInfoValues(revitDoc, fieldNames, timestamp);

            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DAPercentAreaRoomsSDA2, out percentRoomAreaSDA2);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DAPercentAreaRoomsSDA3, out percentRoomAreaSDA3);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DAPercentAreaRoomsFailingASE, out percentRoomAreaFailingASE);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DAPercentBuildingAreaPassingBoth, out percentBuildingPassingBoth);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DAPercentBuildingAreaPassingSDA, out percentBuildingPassingSDA);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DAPercentBuildingAreaFailingASE, out percentBuildingFailingASE);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DAPercentBldgAreaFailingAsePassingSda, out percentBldgAreaFailingAsePassingSda);
        }



        /// <summary>
        /// Stores the results text in the document-wide map rather than in a run, so it is shared
        /// by all runs and is untouched by RemoveAnalysisRun.
        /// </summary>
        public static void SetRunResultsInMemory(Document revitDoc, string results)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 3);

            SetLARExtStorageValue(revitDoc, LARData.RunResultsInMemory, results);
        }


        /// <summary>
        /// Returns the document-wide results text, or an empty string when none was stored.
        /// </summary>
        public static string GetRunResultsInMemory(Document revitDoc)
        {
            string results = string.Empty;
            results = GetLARExtStorageValue(revitDoc, LARData.RunResultsInMemory);

            return results;
        }


        /// <summary>
        /// The log shows one decimal place, but the stored text is the full ToString value; for
        /// example, 12.345 logs as 12.3 and is stored as 12.345 in a culture that uses a dot.
        /// </summary>
        public static void SetMinThreshold(Document revitDoc, double threshold, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + ": " + threshold.ToString("F1"), 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.MinThreshold, threshold.ToString(), timestamp);
        }


        /// <summary>
        /// Returns 0.0 when the key is missing or empty, or when its text is not a number.
        /// </summary>
        public static double GetMinThreshold(Document revitDoc, string timestamp)
        {
            double retVal = 0.0;

            string val;
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.MinThreshold, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    double.TryParse(val, out retVal);
                }
                catch
                {
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same storage as SetMaxThreshold's counterpart SetMinThreshold, but under the
        /// MaxThreshold key, with full precision stored and one decimal logged.
        /// </summary>
        public static void SetMaxThreshold(Document revitDoc, double threshold, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + ": " + threshold.ToString("F1"), 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.MaxThreshold, threshold.ToString(), timestamp);
        }

        /// <summary>
        /// Returns 0.0 when the key is missing or empty, or when its text is not a number.
        /// </summary>
        public static double GetMaxThreshold(Document revitDoc, string timestamp)
        {
            double retVal = 0.0;

            string val;
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.MaxThreshold, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    double.TryParse(val, out retVal);
                }
                catch (System.Exception)
                {
                }
            }

            return retVal;
        }


        /// <summary>
        /// Stored as bool.ToString text, "True" or "False", which bool.TryParse reads back.
        /// </summary>
        public static void SetResultsInvalid(Document revitDoc, bool invalid, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + ":  " + invalid.ToString(), 1);

            SetAnalysisInfoValue(revitDoc, AnalysisInfo.ResultsInvalid, invalid.ToString(), timestamp);
        }

        /// <summary>
        /// False when the key is missing, empty or unparseable; bool.TryParse ignores case.
        /// </summary>
        public static bool GetResultsInvalid(Document revitDoc, string timestamp)
        {
            bool invalid = false;

            string val;
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.ResultsInvalid, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    bool.TryParse(val, out invalid);
                }
                catch (System.Exception)
                {
                }
            }

            return invalid;
        }


        /// <summary>
        /// Stored as "True" or "False" under ScheduleOutdated for this run.
        /// </summary>
        public static void SetScheduleOutdated(Document revitDoc, bool outdated, string timestamp)
        {

            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + " " + outdated.ToString(), 1);

            SetAnalysisInfoValue(revitDoc, AnalysisInfo.ScheduleOutdated, outdated.ToString(), timestamp);
        }

        /// <summary>
        /// False when the key is missing, empty or unparseable.
        /// </summary>
        public static bool GetScheduleOutdated(Document revitDoc, string timestamp)
        {
            bool outdated = false;

            string val;
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.ScheduleOutdated, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    bool.TryParse(val, out outdated);
                }
                catch (System.Exception)
                {
                }
            }
            return outdated;
        }

        /// <summary>
        /// Stored as "True" or "False" under HideInList for this run.
        /// </summary>
        public static void SetHideInList(Document revitDoc, bool hide, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 3);

            SetAnalysisInfoValue(revitDoc, AnalysisInfo.HideInList, hide.ToString(), timestamp);
        }


        /// <summary>
        /// False when the key is missing, empty or unparseable.
        /// </summary>
        public static bool GetHideInList(Document revitDoc, string timestamp)
        {
            bool hide = false;

            string val;
            GetAnalysisInfoValue(revitDoc, AnalysisInfo.HideInList, timestamp, out val);
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    bool.TryParse(val, out hide);
                }
                catch (System.Exception)
                {
                }
            }
            return hide;
        }



        /// <summary>
        /// Converts each environment into a sub-entity and stores the list on the run, replacing
        /// any earlier list. The count is logged whether or not a run with the timestamp exists, so
        /// a logged count does not prove that the list was saved.
        /// </summary>
        public static void SetEnvironments(Document revitDoc, List<InsightRaaS.Environment> environs, string timestamp)
        {
            IList<Entity> entities = new List<Entity>();
            foreach (InsightRaaS.Environment environ in environs)
            {
                Entity environmentEntity = CreateEnvironment(environ.Time, environ.SkyModel.DHI, environ.SkyModel.DNI, environ.SkyModel.GHI);
                if (environmentEntity != null)
                {
                    entities.Add(environmentEntity);
                }
            }

            Entity larDataEntity;
            Entity analysisInfoEntity;
            if (GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity, false))
            {
                analysisInfoEntity.Set(AnalysisInfo.Environments, entities);
                SaveAnalysisEntity(revitDoc, analysisInfoEntity, larDataEntity, timestamp);
            }

            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + ":  " + entities.Count.ToString() + " environments", 1);
        }

        /// <summary>
        /// Rebuilds environments from the run's sub-entities in stored order. Each irradiance value
        /// is applied only when its key exists and parses; otherwise the value a new SkyModel
        /// starts with is kept. Returns an empty list when no run has the timestamp.
        /// </summary>
        public static List<InsightRaaS.Environment> GetEnvironments(Document revitDoc, string timestamp)
        {
            List<InsightRaaS.Environment> environs = new List<InsightRaaS.Environment>();

            Entity larDataEntity;
            Entity analysisInfoEntity;
            if (GetLARAnalysisInfoEntity(revitDoc, timestamp, out larDataEntity, out analysisInfoEntity, false))
            {
                IList<Entity> entityEnvirons = new List<Entity>();

                entityEnvirons = analysisInfoEntity.Get<IList<Entity>>(AnalysisInfo.Environments);

                foreach (Entity entityEnviron in entityEnvirons)
                {
                    IDictionary<string, string> environ_NVPairs = entityEnviron.Get<IDictionary<string, string>>(EnvironmentInfo.DataField);
                    // The date-time key is required; an entry without it produces no Environment
                    // at all.
                    if (environ_NVPairs.ContainsKey(EnvironmentInfo.DateAndTime))
                    {
                        string dateAndTime = environ_NVPairs[EnvironmentInfo.DateAndTime];

                        InsightRaaS.Environment environ = new InsightRaaS.Environment();
                        environ.Time = dateAndTime;
                        environ.SkyModel = new InsightRaaS.SkyModel();

                        if (environ_NVPairs.ContainsKey(EnvironmentInfo.DHI))
                        {
                            string val = environ_NVPairs[EnvironmentInfo.DHI];
                            double valOut;
                            if (double.TryParse(val, out valOut))
                            {
                                environ.SkyModel.DHI = valOut;
                            }
                        }
                        if (environ_NVPairs.ContainsKey(EnvironmentInfo.DNI))
                        {
                            string val = environ_NVPairs[EnvironmentInfo.DNI];
                            double valOut;
                            if (double.TryParse(val, out valOut))
                            {
                                environ.SkyModel.DNI = valOut;
                            }
                        }
                        if (environ_NVPairs.ContainsKey(EnvironmentInfo.GHI))
                        {
                            string val = environ_NVPairs[EnvironmentInfo.GHI];
                            double valOut;
                            if (double.TryParse(val, out valOut))
                            {
                                environ.SkyModel.GHI = valOut;
                            }
                        }


                        environs.Add(environ);
                    }
                }
            }

            return environs;
        }

        /// <summary>
        /// Stores the analysis id text in the run under AnalysisId.
        /// </summary>
        public static void SetAnalysisId(Document revitDoc, string analysisId, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name, 1);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisId, analysisId.ToString(), timestamp);
        }

        /// <summary>
        /// Stores the submit-time document name, weather station, place name and location figures
        /// with one save. The place name goes under the SubmitLocationName key.
        /// </summary>
        public static void SetRunInfoForInsight(Document revitDoc, string timestamp, string documentNameOnSubmit, string weatherStationOnSubmit,
            string placeNameOnSubmit, double latitudeOnSubmit, double longitudeOnSubmit, double timezoneOnSubmit)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name, 1);

            Dictionary<string, string> nameValuePairs = new Dictionary<string, string>();

            nameValuePairs.Add(AnalysisInfo.DocumentNameOnSubmit, documentNameOnSubmit);
            nameValuePairs.Add(AnalysisInfo.WeatherStationOnSubmit, weatherStationOnSubmit);
            nameValuePairs.Add(AnalysisInfo.SubmitLocationName, placeNameOnSubmit);
            nameValuePairs.Add(AnalysisInfo.LatitudeOnSubmit, latitudeOnSubmit.ToString());
            nameValuePairs.Add(AnalysisInfo.LongitudeOnSubmit, longitudeOnSubmit.ToString());
            nameValuePairs.Add(AnalysisInfo.TimezoneOnSubmit, timezoneOnSubmit.ToString());

            SetAnalysisInfoValues(revitDoc, nameValuePairs, timestamp);


        }

        /// <summary>
        /// String outputs default to empty and numeric outputs to 0.0 when their keys are missing.
        /// </summary>
        public static void GetRunInfoForInsight(Document revitDoc, string timestamp,
            out string documentNameOnSubmit,
            out string weatherStationOnSubmit,
            out string placeNameOnSubmit,
            out double latitudeOnSubmit,
            out double longitudeOnSubmit,
            out double timezoneOnSubmit)
        {
            List<string> fieldNames = new List<string>();

            fieldNames.Add(AnalysisInfo.DocumentNameOnSubmit);
            fieldNames.Add(AnalysisInfo.WeatherStationOnSubmit);
            fieldNames.Add(AnalysisInfo.SubmitLocationName);
            fieldNames.Add(AnalysisInfo.LatitudeOnSubmit);
            fieldNames.Add(AnalysisInfo.LongitudeOnSubmit);
            fieldNames.Add(AnalysisInfo.TimezoneOnSubmit);

            Dictionary<string, string> nameValuePairs = GetAnalysisInfoValues(revitDoc, fieldNames, timestamp);

            SetStringValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.DocumentNameOnSubmit, out documentNameOnSubmit);
            SetStringValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.WeatherStationOnSubmit, out weatherStationOnSubmit);
            SetStringValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.SubmitLocationName, out placeNameOnSubmit);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.LatitudeOnSubmit, out latitudeOnSubmit);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.LongitudeOnSubmit, out longitudeOnSubmit);
            SetDoubleValueFromDictionaryForKey(nameValuePairs, AnalysisInfo.TimezoneOnSubmit, out timezoneOnSubmit);

            return;
        }

        /// <summary>
        /// Stores whatever text is passed. GetLARAnalysisType only recognises text equal to one of
        /// the AnalysisType member names it checks.
        /// </summary>
        public static void SetLARAnalysisType(Document revitDoc, string analysisType, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + ":  " + analysisType, 1);

            SetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisType, analysisType.ToString(), timestamp);
        }


        /// <summary>
        /// Falls back to LEED2009 only when the key is absent. A stored value that matches no known
        /// name maps to None through GetAnalysisTypeFromString.
        /// </summary>
        public static AnalysisType GetLARAnalysisType(Document revitDoc, string timestamp)
        {
            AnalysisType analysisType = AnalysisType.LEED2009;

            string analType;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisType, timestamp, out analType))
            {
                analysisType = GetAnalysisTypeFromString(analType);
            }

            return analysisType;
        }

        /// <summary>
        /// Stores the quality text as given; the reader matches it without regard to case.
        /// </summary>
        public static void SetQualityFlag(Document revitDoc, string quality, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + ":  " + quality, 1);

            SetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisQualityFlag, quality, timestamp);
        }

        /// <summary>
        /// High when the key is absent or the stored text is not recognised. The initial "high" in
        /// qualityVal is always overwritten by the out argument before use.
        /// </summary>
        public static AnalysisQuality GetQualityFlag(Document revitDoc, string timestamp)
        {
            AnalysisQuality quality = AnalysisQuality.High;

            string qualityVal = "high";
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisQualityFlag, timestamp, out qualityVal))
            {
                quality = GetQualityFromString(qualityVal);
            }

            return quality;
        }


        /// <summary>
        /// The log shows two decimals, while the stored text keeps full precision.
        /// </summary>
        public static void SetAnalysisPlaneHeight(Document revitDoc, double height, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + " " + height.ToString("F2"), 1);

            SetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisPlaneHeight, height.ToString(), timestamp);
        }

        /// <summary>
        /// Reads the plane height from the run chosen by the pending flag, defaulting to 32.0.
        /// double.Parse throws on bad text and the catch keeps the default, so here unparseable
        /// text does not turn into 0 as it does in the TryParse-based getters.
        /// </summary>
        public static double GetAnalysisPlaneHeightValue(Document revitDoc, bool pending)
        {
            double height = 32.0;

            string heightVal;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisPlaneHeight, pending, out heightVal))
            {
                try
                {
                    height = double.Parse(heightVal);
                }
                catch
                {
                }
            }

            return height;
        }

        /// <summary>
        /// Timestamp variant, with the same 32.0 default and the same handling of unparseable text.
        /// </summary>
        public static double GetAnalysisPlaneHeightValue(Document revitDoc, string timestamp)
        {
            double height = 32.0;

            string heightVal;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.AnalysisPlaneHeight, timestamp, out heightVal))
            {
                try
                {
                    height = double.Parse(heightVal);
                }
                catch
                {
                }
            }

            return height;
        }



        /// <summary>
        /// Stored as "True" or "False" under UserDefinedTimes.
        /// </summary>
        public static void SetUserDefinedTimes(Document revitDoc, bool userDefined, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + " " + userDefined.ToString(), 1);

            SetAnalysisInfoValue(revitDoc, AnalysisInfo.UserDefinedTimes, userDefined.ToString(), timestamp);
        }


        /// <summary>
        /// bool.Parse accepts True or False in any case; any other text throws, and the catch
        /// leaves the result false.
        /// </summary>
        public static bool GetUserDefinedTimes(Document revitDoc, string timestamp)
        {
            bool userDefined = false;

            string definedVal;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.UserDefinedTimes, timestamp, out definedVal))
            {
                try
                {
                    userDefined = bool.Parse(definedVal);
                }
                catch
                {
                }
            }

            return userDefined;
        }

        /// <summary>
        /// Stores the sky model text as given under the SkyModel key.
        /// </summary>
        public static void SetSkyModel(Document revitDoc, string skyModel, string timestamp)
        {
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.SkyModel, skyModel, timestamp);
        }

        /// <summary>
        /// Returns ResourcesNL.SkyModelDefault unless the run has the key. A stored empty string is
        /// returned as is, because only the key's presence is tested.
        /// </summary>
        public static string GetSkyModel(Document revitDoc, string timestamp)
        {
            string skyModel = ResourcesNL.SkyModelDefault;

            string skyModelVal;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.SkyModel, timestamp, out skyModelVal))
            {
                try
                {
                    skyModel = skyModelVal;
                }
                catch
                {
                }
            }

            return skyModel;
        }

        /// <summary>
        /// Stores the JSON text in the run under JSONString.
        /// </summary>
        public static void SetJsonString(Document revitDoc, string json, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name, 1);

            SetAnalysisInfoValue(revitDoc, AnalysisInfo.JSONString, json, timestamp);
        }

        /// <summary>
        /// JSON text from the run chosen by the pending flag, or an empty string when the key is
        /// absent.
        /// </summary>
        public static string GetJsonString(Document revitDoc, bool pending)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

            string json = string.Empty;

            string jsonVal;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.JSONString, pending, out jsonVal))
            {
                try
                {
                    json = jsonVal;
                }
                catch
                {
                }
            }

            return json;
        }

        /// <summary>
        /// JSON text from the run with this timestamp, or an empty string when the run or the key
        /// is absent.
        /// </summary>
        public static string GetJsonString(Document revitDoc, string timestamp)
        {
            string json = string.Empty;

            string jsonVal;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.JSONString, timestamp, out jsonVal))
            {
                try
                {
                    json = jsonVal;
                }
                catch
                {
                }
            }

            return json;
        }

        /// <summary>
        /// Creates the run for this timestamp if it is missing, which is the step that lets the
        /// later timestamp-based setters store anything. GetLARAnalysisInfoEntity already writes a
        /// newly created run; the SaveAnalysisEntity call after it writes the same run again,
        /// leaving the content as it was.
        /// </summary>
        public static void SetTimeStamp(Document revitDoc, string timeStamp)
        {

            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name, 1);

            // Create the analysis info
            Entity larDataEntity;
            Entity analysisInfoEntity;
            GetLARAnalysisInfoEntity(revitDoc, timeStamp, out larDataEntity, out analysisInfoEntity, true);
            SaveAnalysisEntity(revitDoc, analysisInfoEntity, larDataEntity, timeStamp);
        }

        /// <summary>
        /// Stores the results version text in the run as given.
        /// </summary>
        public static void SetResultVersion(Document revitDoc, string version, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + ": " + version, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.ResultsVersion, version, timestamp);
        }


        /// <summary>
        /// Returns "1" when the run or the key is absent.
        /// </summary>
        public static string GetResultsVersion(Document revitDoc, string timestamp)
        {
            string verStr = "1";

            string ver;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.ResultsVersion, timestamp, out ver))
            {
                try
                {
                    verStr = ver;
                }
                catch
                {
                }
            }

            return verStr;
        }

        /// <summary>
        /// Stores the run name chosen by the user under UserJobName.
        /// </summary>
        public static void SetUserRunName(Document revitDoc, string jobName, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + ": " + jobName, 3);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.UserJobName, jobName, timestamp);
        }


        /// <summary>
        /// Returns an empty string when the run or the key is absent.
        /// </summary>
        public static string GetUserRunName(Document revitDoc, string timestamp)
        {
            string jobName = string.Empty;

            string name;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.UserJobName, timestamp, out name))
            {
                try
                {
                    jobName = name;
                }
                catch
                {
                }
            }

            return jobName;
        }



        /// <summary>
        /// Stored as the enum member name from ToString, which GetRunStatusFromString maps back.
        /// </summary>
        public static void SetRunStatus(Document revitDoc, AnalysisRunStatus status, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- " + MethodBase.GetCurrentMethod().Name + ":  " + status.ToString(), 1);
            SetAnalysisInfoValue(revitDoc, AnalysisInfo.RunStatus, status.ToString(), timestamp);
        }


        /// <summary>
        /// Processing when no status key exists. A stored name that matches none of the listed
        /// members maps to NotStarted.
        /// </summary>
        public static AnalysisRunStatus GetRunStatus(Document revitDoc, string timestamp)
        {
            AnalysisRunStatus status = AnalysisRunStatus.Processing;

            string stat;
            if (GetAnalysisInfoValue(revitDoc, AnalysisInfo.RunStatus, timestamp, out stat))
            {
                status = GetRunStatusFromString(stat);
            }

            return status;
        }

        /// <summary>
        /// Empties the document-wide level-results map and writes it back, but only for
        /// SolarAccess, sDA and sDAinsight; other types return false without touching storage. The
        /// map belongs to the root entity rather than to a run, so this clears level results for
        /// the whole document. Any exception makes the result false.
        /// </summary>
        public static bool ClearAggregateResults(Document revitDoc, AnalysisType analysisType)
        {
            bool success = false;
            if (analysisType == AnalysisType.SolarAccess || analysisType == AnalysisType.sDA || analysisType == AnalysisType.sDAinsight)
            {
                try
                {
                    RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 2);
                    Entity larDataEntity = GetOrCreateLARDataEntity(revitDoc);
                    if (larDataEntity != null && larDataEntity.IsValid())
                    {
                        IDictionary<ElementId, Entity> levelResults = GetLARLevelResultsEntityList(larDataEntity);
                        // GetLARLevelResultsEntityList returns a new map rather than null, so the
                        // map saved below is always an empty one.
                        if (levelResults != null)
                            levelResults.Clear();

                        SaveLevelResultsMap(revitDoc, levelResults, larDataEntity);
                        success = true;
                    }
                }
                catch
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Adds one level's result points to the document-wide level map and saves the map.
        /// Dictionary.Add throws if the level is already present; the catch turns that into false
        /// and nothing is saved, so ClearAggregateResults must run before a level is stored again.
        /// A point that is not the subclass expected for the analysis type makes the cast yield
        /// null and also ends in false.
        /// </summary>
        public static bool SetAggregateLevelResult(Document revitDoc, ElementId resultsLevelId, AnalysisType analysisType, IList<ResultPointBase> resultSet)
        {
            bool success = true;

            try
            {
                RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 2);
                Entity larDataEntity = GetOrCreateLARDataEntity(revitDoc);
                if (larDataEntity != null && larDataEntity.IsValid())
                {
                    IDictionary<ElementId, Entity> levelResults = GetLARLevelResultsEntityList(larDataEntity);
                    if (levelResults == null)
                        levelResults = new Dictionary<ElementId, Entity>();

                    if (levelResults != null)
                    {
                        Entity levelResultsEntity = new Entity(LevelResults.GetSchema());
                        levelResultsEntity.Set(LevelResults.LevelId, resultsLevelId);

                        IList<Entity> jobPointArray = new List<Entity>();
                        for (int i = 0; i < resultSet.Count; i++)
                        {
                            ResultPointBase resultPoint = resultSet[i];
                            if (resultPoint != null)
                            {
                                var resultEntity = new Entity(ResultPoint.GetSchema());
                                // Locations are stored with UnitTypeId.Feet, and
                                // GetAggregateLevelResults reads them with the same unit, so the
                                // coordinates come back in the units they were stored in.
                                resultEntity.Set(ResultPoint.Location, resultPoint.Location, UnitTypeId.Feet);

                                // Analysis types other than SolarAccess, sDA and sDAinsight store
                                // an empty map for each point.
                                IDictionary<string, string> nameValuePairs = new Dictionary<string, string>();
                                if (analysisType == AnalysisType.SolarAccess)
                                {
                                    AggregateResultPoint saResultPoint = resultPoint as AggregateResultPoint;
                                    // Passing hours are stored as a string built from the bit
                                    // array. The reader takes this string's length as the total
                                    // hour count.
                                    nameValuePairs.Add(ResultPoint.DirectSunHours, AggregateResultPoint.GetStringFromBitArray(saResultPoint.PassingHours));
                                }
                                else if (analysisType == AnalysisType.sDA || analysisType == AnalysisType.sDAinsight)
                                {
                                    AggregateSDAResultPoint daResultPoint = resultPoint as AggregateSDAResultPoint;
                                    // Hour counts are stored as integer strings and parsed back
                                    // with int.TryParse.
                                    nameValuePairs.Add(ResultPoint.sDAHours, daResultPoint.HoursAboveSDAThreshold.ToString());
                                    nameValuePairs.Add(ResultPoint.ASEHours, daResultPoint.HoursAboveASEThreshold.ToString());
                                    nameValuePairs.Add(ResultPoint.TotalHours, daResultPoint.HoursSimulated.ToString());
                                }

                                resultEntity.Set(ResultPoint.DataField, nameValuePairs);

                                jobPointArray.Add(resultEntity);
                            }
                        }

                        levelResultsEntity.Set(LevelResults.Results, jobPointArray);

                        levelResults.Add(resultsLevelId, levelResultsEntity);
                    }

                    // Save results
                    SaveLevelResultsMap(revitDoc, levelResults, larDataEntity);
                }
            }
            catch
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Rebuilds the result points for one level from the document-wide map. Returns an empty
        /// list when the level has no entry, when the type is not SolarAccess, sDA or sDAinsight,
        /// or when reading throws, in which case the exception is logged. The point type built
        /// follows analysisType as passed now, so reading with a different type than the one used
        /// when storing finds none of the expected keys.
        /// </summary>
        public static IList<ResultPointBase> GetAggregateLevelResults(Document revitDoc, ElementId resultsLevelId, AnalysisType analysisType)
        {
            IList<ResultPointBase> jobResultSet = new List<ResultPointBase>();

            try
            {
                RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 2);

                Entity larDataEntity = GetOrCreateLARDataEntity(revitDoc);
                if (larDataEntity != null && larDataEntity.IsValid())
                {
                    IDictionary<ElementId, Entity> levelResults = GetLARLevelResultsEntityList(larDataEntity);
                    if (levelResults != null && levelResults.ContainsKey(resultsLevelId))
                    {
                        Entity levelResultsEntity = levelResults[resultsLevelId];
                        IList<Entity> jobPointArray = levelResultsEntity.Get<IList<Entity>>(LevelResults.Results);
                        for (int i = 0; i < jobPointArray.Count; i++)
                        {
                            Entity pointEntity = jobPointArray[i];
                            XYZ pos = pointEntity.Get<XYZ>(ResultPoint.Location, Autodesk.Revit.DB.UnitTypeId.Feet);
                            IDictionary<string, string> nameValuePairs = pointEntity.Get<IDictionary<string, string>>(ResultPoint.DataField);
                            if (analysisType == AnalysisType.SolarAccess)
                            {
                                AggregateResultPoint resultPoint = new AggregateResultPoint(pos);

                                if (nameValuePairs.ContainsKey(ResultPoint.DirectSunHours))
                                {
                                    string hourStr = nameValuePairs[ResultPoint.DirectSunHours];
                                    resultPoint.SetPassingHours(AggregateResultPoint.GetBitArrayFromString(hourStr));
                                    // Total hours come from the string length; for example, a
                                    // 24-character hour string gives 24 total hours.
                                    resultPoint.SetTotalHours(hourStr.Length);
                                }

                                jobResultSet.Add(resultPoint);
                            }
                            else if (analysisType == AnalysisType.sDA || analysisType == AnalysisType.sDAinsight)
                            {
                                // Each count is set only when its key exists and parses; otherwise
                                // the point keeps the value its constructor gave it.
                                AggregateSDAResultPoint resultPoint = new AggregateSDAResultPoint(pos);

                                if (nameValuePairs.ContainsKey(ResultPoint.sDAHours))
                                {
                                    int hours = 0;
                                    string hourStr = nameValuePairs[ResultPoint.sDAHours];
                                    if (int.TryParse(hourStr, out hours))
                                        resultPoint.HoursAboveSDAThreshold = hours;
                                }

                                if (nameValuePairs.ContainsKey(ResultPoint.ASEHours))
                                {
                                    int hours = 0;
                                    string hourStr = nameValuePairs[ResultPoint.ASEHours];
                                    if (int.TryParse(hourStr, out hours))
                                        resultPoint.HoursAboveASEThreshold = hours;
                                }

                                if (nameValuePairs.ContainsKey(ResultPoint.TotalHours))
                                {
                                    int hours = 0;
                                    string hourStr = nameValuePairs[ResultPoint.TotalHours];
                                    if (int.TryParse(hourStr, out hours))
                                        resultPoint.HoursSimulated = hours;
                                }

                                jobResultSet.Add(resultPoint);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 0);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, e.Message), 0, true);
            }

            return jobResultSet;
        }

        /// <summary>
        /// Deletes the first run whose timestamp matches and writes the shortened list; an unknown
        /// timestamp changes nothing. The document-wide map and the level results are left as they
        /// are.
        /// </summary>
        public static void RemoveAnalysisRun(Document revitDoc, string timestamp)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);

            Entity larDataEntity = GetOrCreateLARDataEntity(revitDoc);
            if (larDataEntity != null && larDataEntity.IsValid())
            {
                IList<Entity> analysisInfoArray = new List<Entity>();
                analysisInfoArray = larDataEntity.Get<IList<Entity>>(LARData.AnalyisInfo);
                if (analysisInfoArray != null && analysisInfoArray.Count > 0)
                {
                    int index = GetAnalysisInfoIndexForTimeStamp(analysisInfoArray, timestamp);
                    if (index >= 0)
                    {
                        analysisInfoArray.RemoveAt(index);
                        larDataEntity.Set(LARData.AnalyisInfo, analysisInfoArray);

                        revitDoc.ProjectInformation.SetEntity(larDataEntity);
                    }
                }
            }
        }


        public static void ClearEnvironments()
        {
        }

        #region Data access helper routines

        /// <summary>
        /// Returns the stored level-results map, or a new empty map when none is stored, so callers
        /// can Add or Clear without a null check. A new map is not saved until it is passed to
        /// SaveLevelResultsMap.
        /// </summary>
        static IDictionary<ElementId, Entity> GetLARLevelResultsEntityList(Entity larDataEntity)
        {
            IDictionary<ElementId, Entity> levelResults = null;
            levelResults = larDataEntity.Get<IDictionary<ElementId, Entity>>(LARData.ResultsField);
            if (levelResults == null)
                levelResults = new Dictionary<ElementId, Entity>();

            return levelResults;
        }

        #endregion

        /// <summary>
        /// Maps an enum name back to AnalysisRunStatus by CompareTo against each member's ToString,
        /// so case must match. Text that matches none of the listed members gives NotStarted. A
        /// null argument throws inside the try, and the catch keeps Processing.
        /// </summary>
        public static AnalysisRunStatus GetRunStatusFromString(string status)
        {
            AnalysisRunStatus retStatus = AnalysisRunStatus.Processing;

            try
            {
                if (status.CompareTo(AnalysisRunStatus.Complete.ToString()) == 0)
                    retStatus = AnalysisRunStatus.Complete;
                else if (status.CompareTo(AnalysisRunStatus.CompleteWithErrors.ToString()) == 0)
                    retStatus = AnalysisRunStatus.CompleteWithErrors;
                else if (status.CompareTo(AnalysisRunStatus.CompleteFailed.ToString()) == 0)
                    retStatus = AnalysisRunStatus.CompleteFailed;
                else if (status.CompareTo(AnalysisRunStatus.Processing.ToString()) == 0)
                    retStatus = AnalysisRunStatus.Processing;
                else if (status.CompareTo(AnalysisRunStatus.Paid.ToString()) == 0)
                    retStatus = AnalysisRunStatus.Paid;
                else if (status.CompareTo(AnalysisRunStatus.NonOwner.ToString()) == 0)
                    retStatus = AnalysisRunStatus.NonOwner;
                else
                    retStatus = AnalysisRunStatus.NotStarted;
            }
            catch
            {
            }

            return retStatus;
        }


        /// <summary>
        /// Returns None for text that matches no listed member. CompareTo is case-sensitive, so for
        /// example "leedv40" does not map to LEEDv40.
        /// </summary>
        static AnalysisType GetAnalysisTypeFromString(string analysisTypeString)
        {
            AnalysisType retType = AnalysisType.None;

            if (analysisTypeString.CompareTo(AnalysisType.LEED2009.ToString()) == 0)
                retType = AnalysisType.LEED2009;
            else if (analysisTypeString.CompareTo(AnalysisType.LEEDv40.ToString()) == 0)
                retType = AnalysisType.LEEDv40;
            else if (analysisTypeString.CompareTo(AnalysisType.Custom.ToString()) == 0)
                retType = AnalysisType.Custom;
            else if (analysisTypeString.CompareTo(AnalysisType.DaylightFactor.ToString()) == 0)
                retType = AnalysisType.DaylightFactor;
            else if (analysisTypeString.CompareTo(AnalysisType.SolarAccess.ToString()) == 0)
                retType = AnalysisType.SolarAccess;
            else if (analysisTypeString.CompareTo(AnalysisType.sDAinsight.ToString()) == 0)
                retType = AnalysisType.sDAinsight;
            else if (analysisTypeString.CompareTo(AnalysisType.sDA.ToString()) == 0)
                retType = AnalysisType.sDA;

            return retType;
        }

        /// <summary>
        /// Maps quality text without regard to case; empty or unknown text gives High. The
        /// recognised values include SolarAccess, sDA and sDAinsight besides low and high, so those
        /// names also map to members of AnalysisQuality.
        /// </summary>
        static CCManager.AnalysisQuality GetQualityFromString(string value)
        {
            AnalysisQuality retVal = AnalysisQuality.High;

            if (value.Length > 0)
            {
                if (string.Equals(value, "low", StringComparison.OrdinalIgnoreCase))
                    retVal = AnalysisQuality.Low;

                else if (string.Equals(value, "high", StringComparison.OrdinalIgnoreCase))
                    retVal = AnalysisQuality.High;
                else if (string.Equals(value, "SolarAccess", StringComparison.OrdinalIgnoreCase))
                    retVal = AnalysisQuality.SolarAccess;
                else if (string.Equals(value, "sDA", StringComparison.OrdinalIgnoreCase))
                    retVal = AnalysisQuality.sDA;
                else if (string.Equals(value, "sDAinsight", StringComparison.OrdinalIgnoreCase))
                    retVal = AnalysisQuality.sDAinsight;
            }

            return retVal;
        }
    }
}
