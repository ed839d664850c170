/*
 * Reads, writes and migrates daylighting-analysis state kept in Revit extensible storage, in three
 * places. ProjectInformation holds entities for the thresholds, status code, analysis date and
 * room-schedule flag. Each Level holds a list of per-point results plus a current flag.
 * DataStorage elements hold the floor job list, the analysis id and invalid flag, and a
 * string-to-string settings dictionary in which each setting has a final key and a Pending key.
 * The Convert methods read entities stored under older schema GUIDs, copy their values into the
 * current schemas and delete the old entities. Writers find or create the host element and entity,
 * change it, then call SetEntity; readers fall back to defaults when the schema, element or entity
 * is absent. None of these methods starts a transaction, so any call that changes the document
 * needs one already open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

using CCManager;

namespace ThresholdResults
{
   /// <summary>
   /// A static helper with no instance state; the only shared state is the static schema GUID
   /// fields at the end of the class, three of which can be reassigned through the properties
   /// below.
   /// </summary>
   public class ExtensibleStorageUtil
   {
      /// <summary>
      /// Exposes guidLEEDAnalysisResultsV2, the per-point result schema GUID. Assigning it changes
      /// which schema GetOrCreateLEEDAnalysisResultsSchemaV2 looks up or builds, and so what
      /// SetLevelResults writes and what the V2 level schema nests.
      /// </summary>
      public static Guid GuidLEEDAnalysisResults
      {
         get { return guidLEEDAnalysisResultsV2; }
         set { guidLEEDAnalysisResultsV2 = value; }
      }

      /// <summary>
      /// Despite the name, this reads and writes guidLeedAnalysisResultsLevelV2, the level schema
      /// used by InvalidateResultsAtLevel, ClearLevelResults and SetLevelResults.
      /// guidLeedAnalysisResultsLevel, the one ConvertAnalysisResultsIfNeeded searches for, is not
      /// affected by the setter.
      /// </summary>
      public static Guid GuidLeedAnalysisResultsLevel
      {
         get { return guidLeedAnalysisResultsLevelV2; }
         set { guidLeedAnalysisResultsLevelV2 = value; }
      }

      /// <summary>
      /// Exposes the GUID that GetOrCreateLeedsDAAnalysisResultsLevelSchema passes to
      /// Schema.Lookup; after reassignment that method looks up, or builds, a schema under the new
      /// GUID.
      /// </summary>
      public static Guid GuidLeedsDAAnalysisResultsLevel
      {
         get { return guidLeedsDAAnalysisResultsLevel; }
         set { guidLeedsDAAnalysisResultsLevel = value; }
      }

      /// <summary>
      /// Moves AnalysisId and ResultsInvalid from the old DaylightingAnalysisInfo schema into an
      /// entity of the current schema on the same DataStorage element, for every element carrying
      /// the old one. Returns true when at least one element was converted, and false when the old
      /// schema is not registered or no element had a valid old entity. It has no try/catch, so
      /// failures reach the caller.
      /// </summary>
      public static bool ConvertDaylightingAnalysisInfo(Autodesk.Revit.DB.Document revitDoc)
      {
         bool conversionDone = false;

         // get current schema
         Schema oldSchema = DaylightingAnalysisInfo.GetOldSchema();
         // A null old schema skips the whole conversion and returns false.
         if (oldSchema != null)
         {
            FilteredElementCollector collector = new FilteredElementCollector(revitDoc);
            collector.OfClass(typeof(Autodesk.Revit.DB.ExtensibleStorage.DataStorage));
            // ExtensibleStorageFilter keeps only the DataStorage elements that hold an entity of
            // the old schema GUID.
            ICollection<Element> storage = collector.WherePasses(new ExtensibleStorageFilter(oldSchema.GUID)).ToElements();
            foreach (Element element in storage)
            {
               // The collector is limited to the DataStorage class, so this cast yields a
               // DataStorage for every element it returns.
               DataStorage ds = element as DataStorage;

               Entity entity = ds.GetEntity(oldSchema);
               if (entity != null && entity.IsValid())
               {
                  // Both values are captured before the old entity is deleted so they can be
                  // written into the new one.
                  string analysisId = entity.Get<string>("AnalysisId");
                  int resultsInvalid = entity.Get<int>("ResultsInvalid");

                  ds.DeleteEntity(oldSchema);

                  // get Daylight Info
                  Entity rdaData = ds.GetEntity(DaylightingAnalysisInfo.GetSchema());

                  // The element may already carry a current-schema entity; reusing it keeps any of
                  // its fields that are not written below.
                  if (rdaData == null || !rdaData.IsValid())
                     rdaData = new Entity(DaylightingAnalysisInfo.GetSchema());

                  rdaData.Set<string>("AnalysisId", analysisId);
                  rdaData.Set<int>("ResultsInvalid", resultsInvalid);

                  // Changes to an Entity object reach the document only once SetEntity stores it
                  // on the element.
                  ds.SetEntity(rdaData);
                  conversionDone = true;
               }
            }
         }
         return conversionDone;
      }

      /// <summary>
      /// Runs the floor job migrations in order: the V1 entities first and, only when the V1 schema
      /// is not registered, the V2 DataStorage entities. The jobs gathered by either step are
      /// written with SetFloorJobInfo. The return value reports only the V1 case, while
      /// newConversion reports a V2 conversion. Any exception is replaced by one carrying the
      /// AnalysisFloorConversionFailed resource text.
      /// </summary>
      public static bool ConvertOldFloorJobInfo(Autodesk.Revit.DB.Document revitDoc, out bool newConversion)
      {
         bool foundOldVersion = false;
         newConversion = false;  // This will indicate conversion to DataStorage from project
                                 // parameters, which is necessary for 
                                 // projects created in 2014 and 2016 R1

         try
         {
            // try v1
            IList<FloorJobInfo> jobs = new List<FloorJobInfo>();
            // jobs is shared by both steps: each appends to it and neither clears it.
            foundOldVersion = ConvertOldV1FloorJobInfo(revitDoc, ref jobs);
            // Convert from project parameters to data storage
            // Value of 2 is V1 or V2 schema in project parameters
            if (!foundOldVersion)
            {
               // Skipped when the V1 schema is registered, so in that case any V2 entities are
               // left in place by this call.
               newConversion = ConvertOldV2FloorJobInfo(revitDoc, ref jobs);
            }

            // Any conversions done?
            if (jobs.Count > 0)
            {
               // SetFloorJobInfo replaces the whole stored job list with these jobs. With no jobs
               // gathered, the stored list stays as it was. Its boolean result is not checked
               // here.
               SetFloorJobInfo(revitDoc, jobs);
            }
         }
         catch
         {
            // The original exception details are dropped; callers see only the resource message.
            throw new Exception(ThresholdResultsResources.AnalysisFloorConversionFailed);
         }

         return foundOldVersion;
      }

      // This will convert 2014 to current data storage.
      public static bool ConvertOldV1FloorJobInfo(Autodesk.Revit.DB.Document revitDoc,
                                                       ref IList<FloorJobInfo> jobs)
      {
         // Scans every element, not only DataStorage, for an entity of the V1 floor schema. Each
         // one becomes a FloorJobInfo with an empty job id, analysis id 1 and an empty level id,
         // and the V1 entity is then removed. Returns true whenever the V1 schema is registered,
         // even if no element carried it.
         bool foundOldVersion = false;
         try
         {
            // get current schema
            Schema schema = Schema.Lookup(guidAnalysisFloorSchema);
            // Schema.Lookup returns null when no schema with this GUID is loaded, which is how the
            // absence of V1 data is detected.
            if (schema != null)
            {
               FilteredElementCollector collector = new FilteredElementCollector(revitDoc);
               // With no class filter, any element type carrying the entity is matched.
               collector.WherePasses(new ExtensibleStorageFilter(schema.GUID));
               foreach (Element e in collector.ToElements())
               {
                  Entity entity = e.GetEntity(schema);
                  // Entities that are not valid are skipped and left on their element.
                  if (entity.IsValid())
                  {
                     bool pathProcessed = entity.Get<bool>("PathProcessed");
                     string sdfPath = entity.Get<string>("SDFPath");

                     // Create a list with the data retrieved from the project parameters.
                     // This will be the jobs to go into the data storage.
                     // If this data is never converted, the jobs to come back from a retrieval call will be empty.
                     jobs.Add(new FloorJobInfo("", e.Id, 1, "", sdfPath, pathProcessed));

                     // ToElements has already produced the full list, so deleting entities during
                     // the loop does not disturb the enumeration.
                     e.DeleteEntity(schema);
                  }
               }
               // Set even when no element matched, so ConvertOldFloorJobInfo skips the V2 step
               // whenever the V1 schema is registered.
               foundOldVersion = true;
            }
         }
         catch
         {
            // Any failure, for example an entity lacking the PathProcessed or SDFPath field,
            // surfaces as the generic conversion exception.
            throw new Exception(ThresholdResultsResources.AnalysisFloorConversionFailed);
         }

         return foundOldVersion;
      }

      public static bool ConvertOldV2FloorJobInfo(Autodesk.Revit.DB.Document revitDoc,
                                                       ref IList<FloorJobInfo> jobs)
      {
         // Reads the FloorResults list from each DataStorage carrying the old job schema and
         // appends one FloorJobInfo per entry to jobs, with analysis id 1 and an empty level id.
         // It then deletes the old entity. Returns true only when an old entity was read while
         // AnalaysisJobInfo.GetJobSchema returned a schema.
         bool foundOldVersion = false;
         try
         {
            // Get original schema
            Schema schema = AnalaysisJobInfo.GetOldSchema();
            if (schema != null)
            {
               DataStorage oldDS = null;

               FilteredElementCollector collector = new FilteredElementCollector(revitDoc);
               collector.OfClass(typeof(Autodesk.Revit.DB.ExtensibleStorage.DataStorage));
               ICollection<Element> storage = collector.WherePasses(new ExtensibleStorageFilter(schema.GUID)).
                  ToElements();

               foreach (Element element in storage)
               {
                  // The class filter makes this cast succeed; the null check only guards it.
                  oldDS = element as DataStorage;
                  if (oldDS != null)
                  {
                     // Get original entity
                     Entity entity = oldDS.GetEntity(schema);
                     if (entity != null)
                     {
                        // get current schema
                        Schema newSchema = AnalaysisJobInfo.GetJobSchema();
                        // The current job schema is only tested for null here. The old floor
                        // entries are read with the AnalaysisJobInfo field-name constants.
                        if (newSchema != null)
                        {
                           foundOldVersion = true;

                           // Each list item is a sub-entity holding one floor's id, job id, SDF
                           // path and processed flag.
                           IList<Entity> floorEntities = entity.Get<IList<Entity>>("FloorResults");

                           for (int floorPos = 0; floorPos < floorEntities.Count; ++floorPos)
                           {
                              Entity floorEntity = floorEntities[floorPos];

                              // Get original entry values
                              ElementId floorId = floorEntity.Get<ElementId>(AnalaysisJobInfo.FloorId);
                              string jobId = floorEntity.Get<string>(AnalaysisJobInfo.JobId);
                              string sdfPath = floorEntity.Get<string>(AnalaysisJobInfo.SDFPath);
                              bool pathProcessed = floorEntity.Get<bool>(AnalaysisJobInfo.PathProcessed);


                              // Create a list with the data retrieved from the project parameters.
                              // This will be the jobs to go into the data storage.
                              // If this data is never converted, the jobs to come back from a retrieval call will be empty.
                              FloorJobInfo job = new FloorJobInfo(jobId, floorId, 1, "",
                                                                    sdfPath, pathProcessed);
                              jobs.Add(job);

                           }
                        }
                     }

                     // The old entity is deleted even when the job schema lookup returned null; in
                     // that case no jobs were collected from it.
                     oldDS.DeleteEntity(schema);
                  }
               }
            }
         }
         catch
         {
            throw new Exception(ThresholdResultsResources.AnalysisFloorConversionFailed);
         }

         return foundOldVersion;
      }

      /// <summary>
      /// Migrates the settings entity on ProjectInformation from the original parameter schema to
      /// the V2 one. DaylightStatus, both thresholds (read and written in lux) and AnalysisDate are
      /// copied, the old entity is deleted and the new one is stored. Returns false when the old
      /// schema is not registered, ProjectInformation has no entity for it, or anything throws.
      /// </summary>
      public static bool ConvertLEEDParameterSchema(Autodesk.Revit.DB.Document revitDoc)
      {
         bool convertedParameterSchema = false;
         try
         {
            // get current schema
            Schema currentSchema = Schema.Lookup(guidLEEDAnalysisParams);
            if (currentSchema != null)
            {
               // get current Parameter entity
               Entity oldEntity = revitDoc.ProjectInformation.GetEntity(currentSchema);
               // An entity without a schema means ProjectInformation carries no data under the
               // original schema, so there is nothing to migrate.
               if (oldEntity != null && oldEntity.Schema != null)
               {
                  int daylightStatus = oldEntity.Get<int>("DaylightStatus");

                  Field minThresholdField = null;
                  Field maxThresholdField = null;
                  // Threshold fields are resolved per schema by
                  // DaylightingResultsManager.GetThresholdFields, which is called again for the
                  // new schema before writing.
                  DaylightingResultsManager.GetThresholdFields(currentSchema, out minThresholdField, out maxThresholdField);
                  // Passing UnitTypeId.Lux makes Get convert from internal units to lux, and the
                  // matching Set converts back, so each threshold keeps its physical value across
                  // the two schemas.
                  double minThreshold = oldEntity.Get<double>(minThresholdField, UnitTypeId.Lux);
                  double maxThreshold = oldEntity.Get<double>(maxThresholdField, UnitTypeId.Lux);

                  string analysisDate = string.Empty;
                  IList<Field> fieldList = currentSchema.ListFields();
                  // AnalysisDate is searched for by name rather than read directly, so an old
                  // schema without that field leaves the date empty instead of throwing.
                  foreach (Field field in fieldList)
                  {
                     if (field.FieldName.CompareTo("AnalysisDate") == 0)
                     {
                        analysisDate = oldEntity.Get<string>(field);
                        break;
                     }
                  }

                  // V2
                  revitDoc.ProjectInformation.DeleteEntity(currentSchema);

                  // The old entity is deleted before the V2 schema is fetched; if anything after
                  // this throws, the method returns false with the old entity already removed
                  // within the caller's transaction.
                  Schema newSchema = GetOrCreateLEEDParameterSchema();
                  if (newSchema != null)
                  {
                     Entity newEntity = revitDoc.ProjectInformation.GetEntity(newSchema);
                     if (newEntity == null || newEntity.Schema == null)
                     {
                        newEntity = new Entity(newSchema);
                     }

                     if (newEntity != null)
                     {
                        newEntity.Set<int>("DaylightStatus", daylightStatus);
                        newEntity.Set<string>("AnalysisDate", analysisDate);

                        DaylightingResultsManager.GetThresholdFields(newSchema, out minThresholdField, out maxThresholdField);
                        newEntity.Set<double>(minThresholdField, minThreshold, UnitTypeId.Lux);
                        newEntity.Set<double>(maxThresholdField, maxThreshold, UnitTypeId.Lux);

                        revitDoc.ProjectInformation.SetEntity(newEntity);
                        convertedParameterSchema = true;
                     }
                  }
               }
            }
         }
         catch
         {
            convertedParameterSchema = false;
         }

         return convertedParameterSchema;
      }

      /// <summary>
      /// Upgrades every Level carrying the original level results schema to the V2 level schema
      /// through UpgradeAnalysisResultEntities. Returns true whenever the original level schema is
      /// registered, even if no level carried it. Failures are rethrown with the
      /// ResultsConversionFailed resource text.
      /// </summary>
      public static bool ConvertAnalysisResultsIfNeeded(Autodesk.Revit.DB.Document revitDoc)
      {
         bool resultsConverted = false;
         try
         {
            // get current level results schema
            Schema levelSchema = Schema.Lookup(guidLeedAnalysisResultsLevel);
            if (levelSchema != null)
            {
               // current results are stored at each level - get all levels
               ElementClassFilter levelFilter = new ElementClassFilter(typeof(Level));
               FilteredElementCollector collector = new FilteredElementCollector(revitDoc).WherePasses(levelFilter);
               ICollection<ElementId> levelIdSet = new List<ElementId>();

               //remove levels which don't have the old schema
               foreach (Element element in collector)
               {
                  Entity entity = element.GetEntity(levelSchema);
                  // Levels without this schema yield an entity that is not valid, and they are
                  // left out of the conversion.
                  if (entity.IsValid())
                  {
                     levelIdSet.Add(element.Id);
                  }
               }

               // Create schemas that go onto building elements
               // Convert results from old to new format, but do not delete the older ones
               Schema levelSchemaV2 = GetOrCreateLeedAnalysisResultsLevelSchemaV2();

               // Levels are gathered first and converted afterwards, so no entity changes while
               // the collector is being enumerated.
               UpgradeAnalysisResultEntities(revitDoc, levelIdSet, levelSchema, levelSchemaV2);

               resultsConverted = true;
            }
         }
         catch
         {
            throw new Exception(ThresholdResultsResources.ResultsConversionFailed);
         }

         return resultsConverted;
      }

      /// <summary>
      /// For each level id, reads the LevelResults list of the old level entity and rebuilds each
      /// V1 point (Location, Illuminance) as a V2 point with Illuminance9am set to 0 and
      /// Illuminance3pm set to the old value. It then swaps the old level entity for a V2 one
      /// marked ResultsCurrent true. Example: a V1 point at (10, 4, 3) ft with 250 lux becomes a V2
      /// point at the same spot with 0 lux at 9am and 250 lux at 3pm.
      /// </summary>
      private static void UpgradeAnalysisResultEntities(Autodesk.Revit.DB.Document document,
                                                 ICollection<ElementId> input,
                                                 Autodesk.Revit.DB.ExtensibleStorage.Schema oldLevelSchema,
                                                 Autodesk.Revit.DB.ExtensibleStorage.Schema newLevelSchema)
      {
         // runs inside the caller's transaction (ModelDataUtil.DoModelCheck): a second one cannot be started
         foreach (ElementId elementId in input)
         {
            Element element = document.GetElement(elementId);

            Entity levelEntity = element.GetEntity(oldLevelSchema);
            // The old level schema nests V1 point entities, which is why the V1 point fields below
            // are used to read these items.
            IList<Entity> oldFloorResults = levelEntity.Get<IList<Entity>>("LevelResults");

            IList<Entity> newLevelResults = new List<Entity>();

            // v1 fields
            Schema oldResultSchemaV1 = GetOrCreateLEEDAnalysisResultsSchema();
            Field oldLocationFieldV1 = null;
            Field oldIlluminanceFieldV1 = null;
            // A field left null by these helpers blocks the point copy below.
            DaylightingResultsManager.GetResultPointFields(oldResultSchemaV1, out oldLocationFieldV1, out oldIlluminanceFieldV1);

            // v2 fields
            Schema oldResultSchemaV2 = GetOrCreateLEEDAnalysisResultsSchemaV2();
            Field oldLocationFieldV2 = null;
            Field oldIlluminance9FieldV2 = null;
            Field oldIlluminance3FieldV2 = null;
            ResultsDataUtil.GetResultPointFieldsV2(oldResultSchemaV2, out oldLocationFieldV2, out oldIlluminance9FieldV2, out oldIlluminance3FieldV2);

            // only upgrade if the schema fields are not null
            if (oldLocationFieldV1 != null && oldIlluminanceFieldV1 != null && oldLocationFieldV2 != null && oldIlluminance9FieldV2 != null && oldIlluminance3FieldV2 != null)
               {
               // When any of the five fields was not found, no points are copied, and the level
               // ends up with an empty V2 result list that is still flagged current.
               for (int pos = 0; pos < oldFloorResults.Count; ++pos)
               {
                  Entity oldEntity = oldFloorResults[pos];

                  // Location is read in feet and illuminance in lux, and both are written back in
                  // the same units, so the numbers carry over unchanged.
                  XYZ location = oldEntity.Get<XYZ>(oldLocationFieldV1, UnitTypeId.Feet);
                  double illuminance = oldEntity.Get<double>(oldIlluminanceFieldV1, UnitTypeId.Lux);

                  Entity entity = new Entity(oldResultSchemaV2);

                  entity.Set<XYZ>(oldLocationFieldV2, location, UnitTypeId.Feet);
                  // V1 held a single reading: it goes into the 3pm slot and the 9am slot is
                  // zeroed.
                  entity.Set<double>(oldIlluminance9FieldV2, 0, UnitTypeId.Lux);
                  entity.Set<double>(oldIlluminance3FieldV2, illuminance, UnitTypeId.Lux);
                  newLevelResults.Add(entity);
               }
            }

            // Add new entity, while older one still present, otherwise results are lost
            Entity newEntity = new Entity(newLevelSchema);
            newEntity.Set<IList<Entity>>("LevelResults", newLevelResults);
            newEntity.Set<bool>("ResultsCurrent", true);

            // After this the level no longer matches the old schema filter, so a later run of
            // ConvertAnalysisResultsIfNeeded finds nothing on it to convert.
            element.DeleteEntity(oldLevelSchema);
            element.SetEntity(newEntity);
         }
      }

      /// <summary>
      /// Marks every Level in the document as having out-of-date results by calling
      /// InvalidateResultsAtLevel on each one. Each per-level result is ignored, so this returns
      /// false only when an exception escapes the loop.
      /// </summary>
      public static bool InvalidateResultsAll(Autodesk.Revit.DB.Document revitDoc)
      {
         bool success = true;
         try
         {
            FilteredElementCollector collector = new FilteredElementCollector(revitDoc);
            IList<Element> levels = collector.OfClass(typeof(Level)).ToElements();

            // OfClass(typeof(Level)) guarantees that each element casts to Level in the foreach.
            foreach (Level level in levels)
            {
               InvalidateResultsAtLevel(revitDoc, level);
            }
         }
         catch
         {
            success = false;
         }

         return success;
      }

      /// <summary>
      /// Stores the date string, unparsed, in the AnalysisDate field of the V2 parameter entity on
      /// ProjectInformation, creating the schema and entity if needed. Returns false only when no
      /// entity could be obtained or an exception occurs.
      /// </summary>
      public static bool SetDaylightingAnalysisDate(Autodesk.Revit.DB.Document revitDoc,
                                                    string date)
      {
         bool success = true;

         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                             false);

         try
         {
            Entity entity = GetOrCreateDaylightStatusEntity(revitDoc);
            if (entity != null)
            {
               entity.Set<string>("AnalysisDate", date);
               revitDoc.ProjectInformation.SetEntity(entity);
            }
            else
            {
               success = false;
            }
         }
         catch
         {
            success = false;
         }

         return success;
      }

      /// <summary>
      /// Returns the RoomScheduleCurrent flag from ProjectInformation. It defaults to false when
      /// the room schedule schema is not registered, no entity exists, or reading throws. Unlike
      /// the setter, it never creates the schema.
      /// </summary>
      public static bool IsRoomScheduleStatusCurrent(Autodesk.Revit.DB.Document revitDoc)
      {
         bool value = false;
         try
         {
            Schema roomScheduleStatusSchema = Schema.Lookup(guidRoomScheduleStatus);
            if (roomScheduleStatusSchema != null)
            {
               Entity roomScheduleStatus = revitDoc.ProjectInformation.GetEntity(roomScheduleStatusSchema);
               if (roomScheduleStatus != null && roomScheduleStatus.Schema != null)
               {
                  value = roomScheduleStatus.Get<bool>("RoomScheduleCurrent");
               }
            }
         }
         catch
         {

         }
         return value;
      }

      /// <summary>
      /// Writes RoomScheduleCurrent on ProjectInformation, creating the schema and entity on first
      /// use. Returns true once SetEntity has been called; any exception gives false.
      /// </summary>
      public static bool SetRoomScheduleStatusIsCurrent(Autodesk.Revit.DB.Document revitDoc,
                                                        bool status)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                             false);
         RDALogger.LogMessage(RDALogger.MainLog, "- status: " + status.ToString(), 0,
                           false);

         bool success = false;
         try
         {
            Entity roomScheduleStatus = null;
            Schema currentRoomScheduleStatus = GetOrCreateLEEDRoomScheduleStatus();
            if (currentRoomScheduleStatus != null)
            {
               roomScheduleStatus = revitDoc.ProjectInformation.GetEntity(currentRoomScheduleStatus);
               if (roomScheduleStatus == null || roomScheduleStatus.Schema == null)
               {
                  roomScheduleStatus = new Entity(currentRoomScheduleStatus);
               }
            }

            if (roomScheduleStatus != null)
            {
               roomScheduleStatus.Set<bool>("RoomScheduleCurrent", status);
               revitDoc.ProjectInformation.SetEntity(roomScheduleStatus);
               success = true;
            }
            else
            {
               success = false;
            }
         }
         catch
         {
            success = false;
         }

         return success;
      }

      /// <summary>
      /// Reads AnalysisDate from the V2 parameter entity. Returns an empty string when the schema
      /// is not registered, the entity is absent, or reading throws.
      /// </summary>
      public static string GetDaylightingAnalysisDate(Autodesk.Revit.DB.Document revitDoc)
      {
         string analysisDate = "";
         try
         {
            Schema daylightSchema = Schema.Lookup(guidLEEDAnalysisParamsV2);
            if (daylightSchema != null)
            {
               Entity daylightEntity = revitDoc.ProjectInformation.GetEntity(daylightSchema);
               if (daylightEntity != null && daylightEntity.Schema != null)
               {
                  analysisDate = daylightEntity.Get<string>("AnalysisDate");
               }
            }
         }
         catch
         {

         }

         return analysisDate;
      }

      /// <summary>
      /// Stores the status code in DaylightStatus on the V2 parameter entity. The schema's field
      /// documentation lists 0 unavailable, 1 pending, 2 ready, 3 out of date and 4 current; the
      /// value is not checked against that range.
      /// </summary>
      public static bool SetDaylightingAnalysisStatus(Autodesk.Revit.DB.Document revitDoc, int status)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                             false);
         RDALogger.LogMessage(RDALogger.MainLog, "- status: " + status.ToString(), 0,
                           false);

         bool success = true;

         try
         {
            Entity entity = GetOrCreateDaylightStatusEntity(revitDoc);
            if (entity != null)
            {
               entity.Set<int>("DaylightStatus", status);
               revitDoc.ProjectInformation.SetEntity(entity);
            }
            else
            {
               success = false;
            }
         }
         catch
         {
            success = false;
         }

         return success;
      }

      /// <summary>
      /// Reads DaylightStatus, returning 0 when the schema or entity is absent and -1 when reading
      /// throws, so callers can tell a failed read from a missing entity.
      /// </summary>
      public static int GetDaylightingAnalysisStatus(Autodesk.Revit.DB.Document revitDoc)
      {
         int daylightingAnalysisStatus = 0;

         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                     false);

         try
         {
            Schema daylightSchema = Schema.Lookup(guidLEEDAnalysisParamsV2);
            if (daylightSchema != null)
            {
               Entity daylightEntity = revitDoc.ProjectInformation.GetEntity(daylightSchema);
               if (daylightEntity != null && daylightEntity.Schema != null)
               {
                  daylightingAnalysisStatus = daylightEntity.Get<int>("DaylightStatus");
               }
            }
         }
         catch
         {
            daylightingAnalysisStatus = -1;
         }

         return daylightingAnalysisStatus;
      }

      /// <summary>
      /// Sets ResultsCurrent to false on the level's V2 results entity, creating the entity when
      /// the level has none. An existing LevelResults list is kept; only the flag changes.
      /// </summary>
      public static bool InvalidateResultsAtLevel(Autodesk.Revit.DB.Document revitDoc,
                                                  Level level)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                             false);

         bool success = false;
         try
         {
            Schema levelSchema = GetOrCreateLeedAnalysisResultsLevelSchemaV2();
            if (levelSchema != null)
            {
               Entity entity = level.GetEntity(levelSchema);
               // A freshly created entity gets only the flag; its LevelResults field is not
               // written here.
               if (entity == null || entity.Schema == null)
               {
                  entity = new Entity(levelSchema);
               }
               entity.Set<bool>("ResultsCurrent", false);

               // SetEntity stores this copy, with the updated flag, as the level's V2 entity.
               level.SetEntity(entity);
               success = true;
            }
         }
         catch
         {
            success = false;
         }

         return success;
      }


      /// <summary>
      /// Reads both thresholds in lux from the V2 parameter entity. The out values start at 10 and
      /// 500, each divided by ResultsDataUtil.LuxConversion. Those defaults remain, with a true
      /// result, when the entity is absent, and with a false result when the schema is not
      /// registered.
      /// </summary>
      public static bool GetThresholdValues(Autodesk.Revit.DB.Document revitDoc,
                                            out double minThreshold, out double maxThreshold)
      {
         bool success = true;
         minThreshold = 10.0 / ResultsDataUtil.LuxConversion;
         maxThreshold = 500.0 / ResultsDataUtil.LuxConversion;

         try
         {
            // get last known Daylight Status
            Schema daylightSchema = Schema.Lookup(guidLEEDAnalysisParamsV2);
            if (daylightSchema == null)
            {
               // Thrown only to reach the catch, which turns a missing schema into a false return
               // with the default thresholds.
               throw new Exception("LEEDAnalysisParameters Schema not found");
            }

            // get Daylight status
            Field minThresholdField = null;
            Field maxThresholdField = null;
            DaylightingResultsManager.GetThresholdFields(daylightSchema, out minThresholdField, out maxThresholdField);
            Entity daylightEntity = revitDoc.ProjectInformation.GetEntity(daylightSchema);
            if (daylightEntity != null && daylightEntity.Schema != null)
            {
               minThreshold = daylightEntity.Get<double>(minThresholdField, UnitTypeId.Lux);
               maxThreshold = daylightEntity.Get<double>(maxThresholdField, UnitTypeId.Lux);
            }
         }
         catch
         {
            success = false;
         }

         return success;
      }

      /// <summary>
      /// Writes both thresholds, in lux, to the V2 parameter entity on ProjectInformation, creating
      /// the schema and entity as needed. An existing entity keeps its DaylightStatus and
      /// AnalysisDate, since only the two threshold fields are set.
      /// </summary>
      public static bool SetThresholdValues(Autodesk.Revit.DB.Document revitDoc,
                                            double minThreshold, double maxThreshold)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                             false);
         RDALogger.LogMessage(RDALogger.MainLog, "- minThreshold: " + minThreshold.ToString("F0"), 0,
                           false);

         bool success = true;

         try
         {
            // check parameter-based settings
            Schema daylightSchema = GetOrCreateLEEDParameterSchema();
            if (daylightSchema != null)
            {
               Entity daylightEntity = revitDoc.ProjectInformation.GetEntity(daylightSchema);
               if (daylightEntity == null || daylightEntity.Schema == null)
               {
                  daylightEntity = new Entity(daylightSchema);
               }

               Field minThresholdField = null;
               Field maxThresholdField = null;
               DaylightingResultsManager.GetThresholdFields(daylightSchema, out minThresholdField, out maxThresholdField);
               daylightEntity.Set<double>(minThresholdField, minThreshold, UnitTypeId.Lux);
               daylightEntity.Set<double>(maxThresholdField, maxThreshold, UnitTypeId.Lux);

               revitDoc.ProjectInformation.SetEntity(daylightEntity);
            }
         }
         catch
         {
            success = false;
         }

         return success;
      }

      /// <summary>
      /// Replaces the level's V2 results entity with one holding an empty LevelResults list and
      /// ResultsCurrent false, dropping any stored points. Returns false only on an exception.
      /// </summary>
      public static bool ClearLevelResults(Autodesk.Revit.DB.Document revitDoc, Level level)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                             false);

         bool success = true;

         try
         {
            Schema resultSchema = GetOrCreateLEEDAnalysisResultsSchemaV2();
            if (resultSchema != null)
            {
               IList<Entity> levelResults = new List<Entity>();
               Schema levelSchema = GetOrCreateLeedAnalysisResultsLevelSchemaV2();
               Entity levelEntity = new Entity(levelSchema);
               levelEntity.Set<IList<Entity>>("LevelResults", levelResults);
               levelEntity.Set<bool>("ResultsCurrent", false);

               level.SetEntity(levelEntity);
            }
         }
         catch
         {
            success = false;
         }

         return success;
      }

      /// <summary>
      /// Turns each DaylightingResultPoint in resultSet into a V2 point entity and stores the list
      /// on the level with ResultsCurrent true, replacing the level's previous entity. Location
      /// goes in feet, Illuminance1 into the 9am field and Illuminance2 into the 3pm field. Items
      /// of other ResultPointBase types are skipped. Example: three items, one of another subtype,
      /// give a two-entry LevelResults list.
      /// </summary>
      public static bool SetLevelResults(Autodesk.Revit.DB.Document revitDoc,
                                         Level level,
                                         IList<ResultPointBase> resultSet)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                             false);
         // resultSet must not be null, because Count is read here, outside the try.
         RDALogger.LogMessage(RDALogger.MainLog, "- resultSet count: " + resultSet.Count.ToString(), 0,
                             false);

         bool success = true;

         try
         {
            Schema resultSchema = GetOrCreateLEEDAnalysisResultsSchemaV2();
            if (resultSchema != null)
            {
               IList<Entity> levelResults = new List<Entity>();

               Field locationField = null;
               Field illuminance9Field = null;
               Field illuminance3Field = null;
               ResultsDataUtil.GetResultPointFieldsV2(resultSchema, out locationField, out illuminance9Field, out illuminance3Field);
               // When any field is missing, the level is left unchanged and the method still
               // returns true.
               if (locationField != null && illuminance9Field != null && illuminance3Field != null)
               {
                  for (int pos = 0; pos < resultSet.Count; ++pos)
                  {
                     DaylightingResultPoint resultPoint = resultSet[pos] as DaylightingResultPoint;
                     if (resultPoint != null)
                     {
                        Entity entity = new Entity(resultSchema);
                        entity.Set<XYZ>(locationField, resultPoint.Location, UnitTypeId.Feet);
                        entity.Set<double>(illuminance9Field, resultPoint.Illuminance1, UnitTypeId.Lux);
                        entity.Set<double>(illuminance3Field, resultPoint.Illuminance2, UnitTypeId.Lux);
                        levelResults.Add(entity);
                     }
                  }

                  Schema levelSchema = GetOrCreateLeedAnalysisResultsLevelSchemaV2();
                  Entity levelEntity = new Entity(levelSchema);
                  levelEntity.Set<IList<Entity>>("LevelResults", levelResults);
                  levelEntity.Set<bool>("ResultsCurrent", true);

                  level.SetEntity(levelEntity);
               }
            }
            else
            {
               // A null point schema reaches the catch and yields false.
               throw new Exception("LEEDAnalysisResults Schema Fields not found");
            }
         }
         catch
         {
            success = false;
         }

         return success;
      }

      // Sets DataStorage
      public static bool SetFloorJobInfo(Autodesk.Revit.DB.Document revitDoc,
                                     IList<FloorJobInfo> jobsInfo)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                      false);
         // jobsInfo must not be null, because Count is read before the try.
         RDALogger.LogMessage(RDALogger.MainLog, "- jobsInfo count: " + jobsInfo.Count.ToString(), 0,
                             false);

         // Writes all jobs as sub-entities of one parent entity on the job DataStorage. Each job
         // stores its floor id, job id, JobPathInfo (as SDFPath) and processed flag. Its analysis
         // id and level id are not stored, which is why GetFloorJobInfo returns them as 1 and
         // empty.
         bool success = true;

         try
         {
            // Get Floor related job info
            DataStorage dataStorage = GetFloorJobInfoStorage(revitDoc);
            // GetFloorJobInfoStorage returns null both when no DataStorage matches and when its
            // lookup throws; either way a new DataStorage is created.
            if (dataStorage == null)
            {
               // Create a new light weight element to hold the extensible storage and assign the schema to it.
               dataStorage = DataStorage.Create(revitDoc);
            }

            // Create the entity.
            Schema schema = AnalaysisJobInfo.GetJobSchema();

            // With a null job schema nothing is written, though a DataStorage created above
            // remains and the method still returns true.
            if (schema != null)
            {
               IList<Entity> jobEntities = new List<Entity>();

               for (int jobPos = 0; jobPos < jobsInfo.Count; ++jobPos)
               {
                  FloorJobInfo job = jobsInfo[jobPos];

                  Entity entity = new Entity(schema);
                  entity.Set<ElementId>(AnalaysisJobInfo.FloorId, job.FloorId);
                  entity.Set<string>(AnalaysisJobInfo.JobId, job.JobId);
                  entity.Set<string>(AnalaysisJobInfo.SDFPath, job.JobPathInfo);
                  entity.Set<bool>(AnalaysisJobInfo.PathProcessed, job.PathProcessed);

                  jobEntities.Add(entity);
               }

               // Now set entity for Data Storage - single entity to store all jobs from those floors
               // That were part of an analysis that was performed.

               // Create the parent data
               Schema analysisSchema = AnalaysisJobInfo.GetSchema();
               // The parent entity is built fresh, so SetEntity replaces the previous job list
               // rather than merging with it.
               Entity analysisInfoEntity = new Entity(analysisSchema);
               analysisInfoEntity.Set<IList<Entity>>("FloorResults", jobEntities);

               // Save the entity.
               dataStorage.SetEntity(analysisInfoEntity);
            }
         }
         catch
         {
            success = false;
         }

         return success;
      }

      // Gets DataStorage
      public static IList<FloorJobInfo> GetFloorJobInfo(Autodesk.Revit.DB.Document revitDoc)
      {
         // Reads the job list back from the job DataStorage into FloorJobInfo objects, in stored
         // order. Exceptions are swallowed, so the result holds whatever jobs were added before a
         // failure, possibly none, and is never null.
         IList<FloorJobInfo> jobs = new List<FloorJobInfo>();
         try
         {
            // get current schema
            Schema schema = AnalaysisJobInfo.GetSchema();
            if (schema == null)
            {
               throw new Exception("AnalaysisJobInfo Job Schema not found");
            }

            // Get Floor related job info
            DataStorage ds = GetFloorJobInfoStorage(revitDoc);
            if (ds != null)
            {
               // Get the entity to read it.
               Entity entity = ds.GetEntity(schema);
               if (entity != null)
               {
                  Schema jobSchema = AnalaysisJobInfo.GetJobSchema();
                  if( jobSchema == null )
                  {
                     throw new Exception("AnalaysisJobInfo Schema not found");
                  }
                      
                  IList<Entity> floorEntities = entity.Get<IList<Entity>>("FloorResults");

                  for (int floorPos = 0; floorPos < floorEntities.Count; ++floorPos)
                  {
                     Entity floorEntity = floorEntities[floorPos];

                     ElementId floorId = floorEntity.Get<ElementId>(AnalaysisJobInfo.FloorId);
                     string jobId = floorEntity.Get<string>(AnalaysisJobInfo.JobId);
                     string sdfPath = floorEntity.Get<string>(AnalaysisJobInfo.SDFPath);
                     bool pathProcessed = floorEntity.Get<bool>(AnalaysisJobInfo.PathProcessed);

                     int analysisId = 1;                                   // Default set it to current/most recent analysis
                     string associatedLevelId = "";

                     // No conversion for 2014 has been done or a 2016 R1 project has been opened (where data storage was used)
                     FloorJobInfo job = new FloorJobInfo(jobId, floorId, analysisId,
                                                                 associatedLevelId, sdfPath, pathProcessed);
                     jobs.Add(job);
                  }
               }
            }
         }
         catch
         {
            // Some error occurred retrieving the jobs, just return the no jobs
            ;
         }

         return jobs;
      }

      /// <summary>
      /// Stores resultsId in the AnalysisId field of the DaylightingAnalysisInfo entity, creating a
      /// DataStorage when no element carries that schema. There is no try/catch, so exceptions
      /// reach the caller.
      /// </summary>
      public static void SetAnalysisId(Autodesk.Revit.DB.Document revitDoc, string resultsId)
      {
         // GetRDAInfoStorage returns the first matching DataStorage, so when there are several
         // only that one is updated.
         DataStorage rdaInfo = GetRDAInfoStorage(revitDoc);

         // if no entity yet, just create one
         if (rdaInfo == null)
         {
            rdaInfo = DataStorage.Create(revitDoc);
         }

         // get Daylight Info
         Entity rdaData = rdaInfo.GetEntity(DaylightingAnalysisInfo.GetSchema());

         if (rdaData == null || !rdaData.IsValid())
            rdaData = new Entity(DaylightingAnalysisInfo.GetSchema());

         rdaData.Set<string>("AnalysisId", resultsId);

         rdaInfo.SetEntity(rdaData);
      }

      /// <summary>
      /// Returns the stored AnalysisId, or an empty string when no storage or valid entity exists.
      /// </summary>
      public static string GetAnalysisId(Autodesk.Revit.DB.Document revitDoc)
      {
         string analysisId = string.Empty;

         DataStorage rdaInfo = GetRDAInfoStorage(revitDoc);
         if (rdaInfo != null)
         {
            // get Daylight Info
            Entity rdaData = rdaInfo.GetEntity(DaylightingAnalysisInfo.GetSchema());
            if (rdaData != null && rdaData.IsValid())
               analysisId = rdaData.Get<string>("AnalysisId");
         }

         return analysisId;
      }

      /// <summary>
      /// Stores the ResultsInvalid code on the same DaylightingAnalysisInfo entity as
      /// SetAnalysisId, creating storage and entity as needed; other fields on an existing entity
      /// are kept.
      /// </summary>
      public static void SetResultsInvalid(Autodesk.Revit.DB.Document RevitDoc, int resultsInvalid)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                             false);
         RDALogger.LogMessage(RDALogger.MainLog, "- resultsInvalid: " + resultsInvalid.ToString(), 0,
                             false);

         DataStorage rdaInfo = GetRDAInfoStorage(RevitDoc);

         // if no entity yet, just create one
         if (rdaInfo == null)
         {
            rdaInfo = DataStorage.Create(RevitDoc);
         }

         // get Daylight Info
         Entity rdaData = rdaInfo.GetEntity(DaylightingAnalysisInfo.GetSchema());

         if (rdaData == null || !rdaData.IsValid())
            rdaData = new Entity(DaylightingAnalysisInfo.GetSchema());

         rdaData.Set<int>("ResultsInvalid", resultsInvalid);

         rdaInfo.SetEntity(rdaData);
      }

      /// <summary>
      /// Returns 0 when no storage or valid entity exists, the same value a stored 0 gives.
      /// </summary>
      public static int GetResultsInvalid(Autodesk.Revit.DB.Document revitDoc)
      {
         int resultsInvalid = 0;

         DataStorage rdaInfo = GetRDAInfoStorage(revitDoc);
         if (rdaInfo != null)
         {
            // get Daylight Info
            Entity rdaData = rdaInfo.GetEntity(DaylightingAnalysisInfo.GetSchema());
            if (rdaData != null && rdaData.IsValid())
               resultsInvalid = rdaData.Get<int>("ResultsInvalid");
         }

         return resultsInvalid;
      }

      /// <summary>
      /// Stores the quality text, as given, under the AnalysisQualityFlag key of the settings
      /// dictionary; GetQualityFlag parses it back.
      /// </summary>
      public static void SetQualityFlag(Autodesk.Revit.DB.Document revitDoc, string quality)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);
         RDALogger.LogMessage(RDALogger.MainLog, "- quality: " + quality, 0,
                           false);
         SetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisQualityFlag, quality);
      }

      /// <summary>
      /// Returns LEEDOption1 when the key is absent or its value is empty; otherwise
      /// GetQualityFromString maps the text.
      /// </summary>
      public static AnalysisQuality GetQualityFlag(Autodesk.Revit.DB.Document revitDoc)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);
         AnalysisQuality quality = AnalysisQuality.LEEDOption1;

         string flag = GetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisQualityFlag);
         if (flag.Length > 0)
         {
            quality = GetQualityFromString(flag);
         }

         return quality;
      }

      /// <summary>
      /// Maps text to AnalysisQuality, ignoring case; value must not be null, since Length is read.
      /// Both high and any unrecognised text give LEEDOption1, so the enum name LEEDOption1 also
      /// reads back as LEEDOption1. Example: SDA gives sDA, LOW gives Low, medium gives
      /// LEEDOption1.
      /// </summary>
      public static AnalysisQuality GetQualityFromString(string value)
      {
         AnalysisQuality quality = AnalysisQuality.LEEDOption1;

         if (value.Length > 0)
         {
            if (string.Equals(value, "low", StringComparison.OrdinalIgnoreCase))
            {
               quality = AnalysisQuality.Low;
            }
            else if (string.Equals(value, "high", StringComparison.OrdinalIgnoreCase))
            {
               quality = AnalysisQuality.LEEDOption1;
            }
            else if (string.Equals(value, "SolarAccess", StringComparison.OrdinalIgnoreCase))
            {
               quality = AnalysisQuality.SolarAccess;
            }
            else if (string.Equals(value, "sDA", StringComparison.OrdinalIgnoreCase))
            {
               quality = AnalysisQuality.sDA;
            }
            else if (string.Equals(value, "sDAinsight", StringComparison.OrdinalIgnoreCase))
            {
               quality = AnalysisQuality.sDAinsight;
            }
         }

         return quality;
      }

      /// <summary>
      /// Pending counterpart of SetQualityFlag, writing the AnalysisQualityFlagPending key.
      /// </summary>
      public static void SetPendingQualityFlag(Autodesk.Revit.DB.Document revitDoc,
                                                  string quality)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);
         RDALogger.LogMessage(RDALogger.MainLog, "- quality: " + quality, 0,
                           false);
         SetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisQualityFlagPending, quality);
      }

      /// <summary>
      /// Same parsing as GetQualityFlag, applied to the pending key.
      /// </summary>
      public static AnalysisQuality GetPendingQualityFlag(Autodesk.Revit.DB.Document revitDoc)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);
         AnalysisQuality quality = AnalysisQuality.LEEDOption1;

         string flag = GetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisQualityFlagPending);
         if (flag.Length > 0)
         {
            quality = GetQualityFromString(flag);
         }

         return quality;
      }

      /// <summary>
      /// Stores the analysis type text unparsed; GetAnalysisType returns it as a string.
      /// </summary>
      public static void SetAnalysisType(Autodesk.Revit.DB.Document revitDoc,
                                         string analysisType)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);
         RDALogger.LogMessage(RDALogger.MainLog, "- analysisType: " + analysisType, 0,
                           false);
         SetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisType, analysisType);
      }

      /// <summary>
      /// Returns the stored text, or None when the key is missing or empty.
      /// </summary>
      public static string GetAnalysisType(Autodesk.Revit.DB.Document revitDoc)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);
         string analysis = "None";

         string storedType = GetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisType);
         if (storedType.Length > 0)
         {
            analysis = storedType;
         }

         return analysis;
      }

      public static void SetPendingAnalysisType(Autodesk.Revit.DB.Document revitDoc,
                                                string analysisType)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);
         RDALogger.LogMessage(RDALogger.MainLog, "- analysisType: " + analysisType, 0,
                           false);
         SetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisTypePending, analysisType);
      }

      /// <summary>
      /// Parses the pending type by comparing it with enum names through String.CompareTo, which is
      /// culture-sensitive and case-sensitive. Missing or empty text gives None, and any other
      /// non-empty text not matching the six listed names gives LEED2009. Example: LEEDv40 gives
      /// LEEDv40, while leedv40 gives LEED2009.
      /// </summary>
      public static AnalysisType GetPendingAnalysisType(Autodesk.Revit.DB.Document revitDoc)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);
         AnalysisType analysis = AnalysisType.None;

         string storedType = GetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisTypePending);
         if (storedType.Length > 0)
         {
            if (storedType.CompareTo(AnalysisType.Custom.ToString()) == 0)
            {
               analysis = AnalysisType.Custom;
            }
            else if (storedType.CompareTo(AnalysisType.LEEDv40.ToString()) == 0)
            {
               analysis = AnalysisType.LEEDv40;
            }
            else if (storedType.CompareTo(AnalysisType.DaylightFactor.ToString()) == 0)
            {
               analysis = AnalysisType.DaylightFactor;
            }
            else if (storedType.CompareTo(AnalysisType.sDA.ToString()) == 0)
            {
               analysis = AnalysisType.sDA;
            }
            else if (storedType.CompareTo(AnalysisType.sDAinsight.ToString()) == 0)
            {
               analysis = AnalysisType.sDAinsight;
            }
            else if (storedType.CompareTo(AnalysisType.SolarAccess.ToString()) == 0)
            {
               analysis = AnalysisType.SolarAccess;
            }
            else
            {
               analysis = AnalysisType.LEED2009;
            }
         }

         return analysis;
      }

      /// <summary>
      /// Stores both thresholds as text with double.ToString under the current culture, and
      /// GetPendingThresholdValues parses them under the same culture. The F0 formatting affects
      /// only the log line, not the stored text.
      /// </summary>
      public static void SetPendingThresholdValues(Autodesk.Revit.DB.Document revitDoc,
                                                   double minThreshold, double maxThreshold)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);
         RDALogger.LogMessage(RDALogger.MainLog, "- minThreshold: " + minThreshold.ToString("F0"), 0,
                           false);
         RDALogger.LogMessage(RDALogger.MainLog, "- maxThreshold: " + maxThreshold.ToString("F0"), 0,
                           false);

         SetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.MIN_THRESHOLD_Pending,
                              minThreshold.ToString());
         SetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.MAX_THRESHOLD_Pending,
                               maxThreshold.ToString());
      }

      /// <summary>
      /// Parses each pending threshold on its own. A missing key comes back as an empty string,
      /// which Double.Parse rejects, so that value stays 0 and the result is false. Example: min
      /// stored as 300 and max absent give min 300, max 0 and false.
      /// </summary>
      public static bool GetPendingThresholdValues(Autodesk.Revit.DB.Document revitDoc,
                                                   out double minThreshold, out double maxThreshold)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);

         minThreshold = maxThreshold = 0;
         bool success = true;

         string minThresholdString = GetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.MIN_THRESHOLD_Pending);
         try
         {
            minThreshold = Double.Parse(minThresholdString);
         }
         catch
         {
            success = false;
         }

         string maxThresholdString = GetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.MAX_THRESHOLD_Pending);
         try
         {
            maxThreshold = Double.Parse(maxThresholdString);
         }
         catch
         {
            success = false;
         }

         return success;
      }

      /// <summary>
      /// Reads one key from the string dictionary on the settings DataStorage. Returns an empty
      /// string when the storage, entity, dictionary or key is missing or reading throws, so an
      /// empty stored value looks the same as a missing one.
      /// </summary>
      public static string GetRDAExtStorageValue(Autodesk.Revit.DB.Document revitDoc, string fieldName)
      {
         string value = "";
         DataStorage rdaInfo = GetRDADataStorage(revitDoc);
         if (rdaInfo != null)
         {
            Entity entity = rdaInfo.GetEntity(RDAExtensibleStorage.GetSchema());
            if (entity != null && entity.IsValid())
            {
               try
               {
                  IDictionary<string, string> rdaDataValue = entity.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);

                  if (rdaDataValue.ContainsKey(fieldName))
                  {
                     value = rdaDataValue[fieldName];
                  }
               }
               catch
               {
               }
            }
         }

         return value;
      }

      /// <summary>
      /// Adds or overwrites one key in the settings dictionary and keeps the others, creating the
      /// DataStorage and entity when needed, then stores the entity back. It has no exception
      /// handling.
      /// </summary>
      public static void SetRDAExtStorageValue(Autodesk.Revit.DB.Document revitDoc, string fieldName, string fieldValue)
      {
         DataStorage rdaInfo = GetOrCreateRDADataStorage(revitDoc);

         IDictionary<string, string> rdaDataValue = null;

         Entity entity = rdaInfo.GetEntity(RDAExtensibleStorage.GetSchema());
         if (entity == null || entity.Schema == null)
         {
            entity = new Entity(RDAExtensibleStorage.GetSchema());
         }

         // A newly constructed entity is valid, so this branch runs both when the entity was found
         // and when it was just created.
         if (entity != null && entity.IsValid())
         {
            //Get the attribute as an IDictionary.
            rdaDataValue = entity.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
            if (rdaDataValue != null)
            {
               //If there is an existing value for this key, overwrite it, otherwise add a new entry.
               if (rdaDataValue.ContainsKey(fieldName))
                  rdaDataValue[fieldName] = fieldValue;
               else
                  rdaDataValue.Add(fieldName, fieldValue);

               //Set the dictionary into the entity.
               entity.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValue);
            }
            else
            {
               //If there is no dictionary setup yet, just create one and assign it the new key value pair.
               rdaDataValue = new Dictionary<string, string>();
               rdaDataValue.Add(fieldName, fieldValue);
               entity.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValue);
            }
            //Associate the entity with the Revit DOM element.
            rdaInfo.SetEntity(entity);
         }
      }

      /// <summary>
      /// Writes the final time1, time2 and user-defined flag keys in one read-modify-write of the
      /// settings dictionary. The flag is stored as bool.ToString, that is True or False, and other
      /// keys are kept.
      /// </summary>
      public static void SetAnalysisTimes(Autodesk.Revit.DB.Document revitDoc,
                                          string time1, string time2, bool userDefined)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);
         RDALogger.LogMessage(RDALogger.MainLog, "- time1: " + time1, 0,
                           false);
         RDALogger.LogMessage(RDALogger.MainLog, "- time2: " + time2, 0,
                           false);
         RDALogger.LogMessage(RDALogger.MainLog, "- userDefined: " + userDefined.ToString(), 0,
                           false);

         DataStorage rdaInfo = GetOrCreateRDADataStorage(revitDoc);

         IDictionary<string, string> rdaDataValue = null;

         Entity entity = rdaInfo.GetEntity(RDAExtensibleStorage.GetSchema());
         if (entity == null || entity.Schema == null)
         {
            entity = new Entity(RDAExtensibleStorage.GetSchema());
         }

         if (entity != null && entity.IsValid())
         {
            //Get the attribute as an IDictionary.
            rdaDataValue = entity.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);

            // A new dictionary stands in when the field holds none, so the keys below can always
            // be added.
            if (rdaDataValue == null)
            {
               rdaDataValue = new Dictionary<string, string>();
            }

            if (rdaDataValue != null)
            {
               SetAnalysisTime(ref rdaDataValue, RDAExtensibleStorage.TIME1, time1);
               SetAnalysisTime(ref rdaDataValue, RDAExtensibleStorage.TIME2, time2);
               SetAnalysisTimeUserDefined(ref rdaDataValue, RDAExtensibleStorage.USER_DEFINED_TIMES, userDefined);

               //Set the dictionary into the entity.
               entity.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValue);
            }

            //Associate the entity with the Revit DOM element.
            rdaInfo.SetEntity(entity);
         }
      }

      /// <summary>
      /// Reads the final times and flag, defaulting to empty strings and false. Because the later
      /// reads are or-ed into success, the result is true when at least one of the three keys was
      /// read. It is also true when the storage, entity or dictionary is absent.
      /// </summary>
      public static bool GetAnalysisTimes(Autodesk.Revit.DB.Document revitDoc, out string time1,
                                          out string time2, out bool userDefined)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);

         bool success = true;
         time1 = time2 = "";
         userDefined = false;

         DataStorage rdaInfo = GetRDADataStorage(revitDoc);
         if (rdaInfo != null)
         {
            Entity entity = rdaInfo.GetEntity(RDAExtensibleStorage.GetSchema());
            if (entity != null && entity.IsValid())
            {
               try
               {
                  IDictionary<string, string> rdaDataValue = entity.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
                  if (rdaDataValue != null)
                  {
                     success = GetAnalysisTime(rdaDataValue, RDAExtensibleStorage.TIME1, out time1);
                     success |= GetAnalysisTime(rdaDataValue, RDAExtensibleStorage.TIME2, out time2);
                     success |= GetAnalysisTimeUserDefined(rdaDataValue, RDAExtensibleStorage.USER_DEFINED_TIMES, out userDefined);
                  }
               }
               catch
               {
                  success = false;
               }
            }
         }

         return success;
      }

      /// <summary>
      /// Pending counterpart of SetAnalysisTimes, writing the three _Pending keys in the same
      /// dictionary.
      /// </summary>
      public static void SetPendingAnalysisTimes(Autodesk.Revit.DB.Document revitDoc,
                                                 string time1, string time2, bool userDefined)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);
         RDALogger.LogMessage(RDALogger.MainLog, "- time1: " + time1, 0,
                           false);
         RDALogger.LogMessage(RDALogger.MainLog, "- time2: " + time2, 0,
                           false);
         RDALogger.LogMessage(RDALogger.MainLog, "- userDefined: " + userDefined.ToString(), 0,
                           false);

         DataStorage rdaInfo = GetOrCreateRDADataStorage(revitDoc);

         IDictionary<string, string> rdaDataValue = null;

         Entity entity = rdaInfo.GetEntity(RDAExtensibleStorage.GetSchema());
         if (entity == null || entity.Schema == null)
         {
            entity = new Entity(RDAExtensibleStorage.GetSchema());
         }

         if (entity != null && entity.IsValid())
         {
            //Get the attribute as an IDictionary.
            rdaDataValue = entity.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);

            if (rdaDataValue == null)
            {
               rdaDataValue = new Dictionary<string, string>();
            }

            if (rdaDataValue != null)
            {
               SetAnalysisTime(ref rdaDataValue, RDAExtensibleStorage.TIME1_Pending, time1);
               SetAnalysisTime(ref rdaDataValue, RDAExtensibleStorage.TIME2_Pending, time2);
               SetAnalysisTimeUserDefined(ref rdaDataValue, RDAExtensibleStorage.USER_DEFINED_TIMES_Pending, userDefined);

               //Set the dictionary into the entity.
               entity.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValue);
            }

            //Associate the entity with the Revit DOM element.
            rdaInfo.SetEntity(entity);
         }
      }

      /// <summary>
      /// Pending counterpart of GetAnalysisTimes, with the same defaults and the same any-key-read
      /// rule for the result.
      /// </summary>
      public static bool GetPendingAnalysisTimes(Autodesk.Revit.DB.Document revitDoc, out string time1,
                                                 out string time2, out bool userDefined)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);

         bool success = true;
         time1 = time2 = "";
         userDefined = false;

         DataStorage rdaInfo = GetRDADataStorage(revitDoc);
         if (rdaInfo != null)
         {
            Entity entity = rdaInfo.GetEntity(RDAExtensibleStorage.GetSchema());
            if (entity != null && entity.IsValid())
            {
               try
               {
                  IDictionary<string, string> rdaDataValue = entity.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
                  if (rdaDataValue != null)
                  {
                     success = GetAnalysisTime(rdaDataValue, RDAExtensibleStorage.TIME1_Pending, out time1);
                     success |= GetAnalysisTime(rdaDataValue, RDAExtensibleStorage.TIME2_Pending, out time2);
                     success |= GetAnalysisTimeUserDefined(rdaDataValue, RDAExtensibleStorage.USER_DEFINED_TIMES_Pending, out userDefined);
                  }
               }
               catch
               {
                  success = false;
               }
            }
         }

         return success;
      }

      /// <summary>
      /// Stores the morning and afternoon GHI, DNI and DHI values as text under the final solar
      /// keys in a single SetEntity; the log shows whole numbers only.
      /// </summary>
      public static void SetSolarValues(Autodesk.Revit.DB.Document revitDoc, double amGHI, double amDNI, double amDHI,
                                        double pmGHI, double pmDNI, double pmDHI)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);
         RDALogger.LogMessage(RDALogger.MainLog, "- amGHI: " + amGHI.ToString("F0"), 0,
                           false);
         RDALogger.LogMessage(RDALogger.MainLog, "- amDNI: " + amDNI.ToString("F0"), 0,
                           false);
         RDALogger.LogMessage(RDALogger.MainLog, "- amDHI: " + amDHI.ToString("F0"), 0,
                           false);
         RDALogger.LogMessage(RDALogger.MainLog, "- pmGHI: " + pmGHI.ToString("F0"), 0,
                           false);
         RDALogger.LogMessage(RDALogger.MainLog, "- pmDNI: " + pmDNI.ToString("F0"), 0,
                           false);
         RDALogger.LogMessage(RDALogger.MainLog, "- pmDHI: " + pmDHI.ToString("F0"), 0,
                           false);

         DataStorage rdaInfo = GetOrCreateRDADataStorage(revitDoc);

         IDictionary<string, string> rdaDataValue = null;

         Entity entity = rdaInfo.GetEntity(RDAExtensibleStorage.GetSchema());
         if (entity == null || entity.Schema == null)
         {
            entity = new Entity(RDAExtensibleStorage.GetSchema());
         }

         if (entity != null && entity.IsValid())
         {
            //Get the attribute as an IDictionary.
            rdaDataValue = entity.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);

            if (rdaDataValue == null)
            {
               rdaDataValue = new Dictionary<string, string>();
            }

            if (rdaDataValue != null)
            {
               SetSolarValue(ref rdaDataValue, RDAExtensibleStorage.AM_GHI, amGHI);
               SetSolarValue(ref rdaDataValue, RDAExtensibleStorage.AM_DNI, amDNI);
               SetSolarValue(ref rdaDataValue, RDAExtensibleStorage.AM_DHI, amDHI);
               SetSolarValue(ref rdaDataValue, RDAExtensibleStorage.PM_GHI, pmGHI);
               SetSolarValue(ref rdaDataValue, RDAExtensibleStorage.PM_DNI, pmDNI);
               SetSolarValue(ref rdaDataValue, RDAExtensibleStorage.PM_DHI, pmDHI);

               //Set the dictionary into the entity.
               entity.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValue);
            }

            //Associate the entity with the Revit DOM element.
            rdaInfo.SetEntity(entity);
         }
      }

      /// <summary>
      /// Reads six solar values, each defaulting to 0. success is true if any one parsed, or if no
      /// storage, entity or dictionary exists.
      /// </summary>
      public static bool GetSolarValues(Autodesk.Revit.DB.Document revitDoc, out double amGHI, out double amDNI, out double amDHI,
                                        out double pmGHI, out double pmDNI, out double pmDHI)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);

         bool success = true;
         amGHI = amDNI = amDHI = 0;
         pmGHI = pmDNI = pmDHI = 0;

         DataStorage rdaInfo = GetRDADataStorage(revitDoc);
         if (rdaInfo != null)
         {
            Entity entity = rdaInfo.GetEntity(RDAExtensibleStorage.GetSchema());
            if (entity != null && entity.IsValid())
            {
               try
               {
                  IDictionary<string, string> rdaDataValue = entity.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
                  if (rdaDataValue != null)
                  {
                     success = GetSolarValue(rdaDataValue, RDAExtensibleStorage.AM_GHI, out amGHI);
                     success |= GetSolarValue(rdaDataValue, RDAExtensibleStorage.AM_DNI, out amDNI);
                     success |= GetSolarValue(rdaDataValue, RDAExtensibleStorage.AM_DHI, out amDHI);
                     success |= GetSolarValue(rdaDataValue, RDAExtensibleStorage.PM_GHI, out pmGHI);
                     success |= GetSolarValue(rdaDataValue, RDAExtensibleStorage.PM_DNI, out pmDNI);
                     success |= GetSolarValue(rdaDataValue, RDAExtensibleStorage.PM_DHI, out pmDHI);
                  }
               }
               catch
               {
                  success = false;
               }
            }
         }

         return success;
      }

      /// <summary>
      /// Pending counterpart of SetSolarValues, using the _Pending keys.
      /// </summary>
      public static void SetPendingSolarValues(Autodesk.Revit.DB.Document revitDoc, double amGHI, double amDNI, double amDHI,
                                               double pmGHI, double pmDNI, double pmDHI)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);
         RDALogger.LogMessage(RDALogger.MainLog, "- amGHI: " + amGHI.ToString("F0"), 0,
                           false);
         RDALogger.LogMessage(RDALogger.MainLog, "- amDNI: " + amDNI.ToString("F0"), 0,
                           false);
         RDALogger.LogMessage(RDALogger.MainLog, "- amDHI: " + amDHI.ToString("F0"), 0,
                           false);
         RDALogger.LogMessage(RDALogger.MainLog, "- pmGHI: " + pmGHI.ToString("F0"), 0,
                           false);
         RDALogger.LogMessage(RDALogger.MainLog, "- pmDNI: " + pmDNI.ToString("F0"), 0,
                           false);
         RDALogger.LogMessage(RDALogger.MainLog, "- pmDHI: " + pmDHI.ToString("F0"), 0,
                           false);

         DataStorage rdaInfo = GetOrCreateRDADataStorage(revitDoc);

         IDictionary<string, string> rdaDataValue = null;

         Entity entity = rdaInfo.GetEntity(RDAExtensibleStorage.GetSchema());
         if (entity == null || entity.Schema == null)
         {
            entity = new Entity(RDAExtensibleStorage.GetSchema());
         }

         if (entity != null && entity.IsValid())
         {
            //Get the attribute as an IDictionary.
            rdaDataValue = entity.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);

            if (rdaDataValue == null)
            {
               rdaDataValue = new Dictionary<string, string>();
            }

            if (rdaDataValue != null)
            {
               SetSolarValue(ref rdaDataValue, RDAExtensibleStorage.AM_GHI_Pending, amGHI);
               SetSolarValue(ref rdaDataValue, RDAExtensibleStorage.AM_DNI_Pending, amDNI);
               SetSolarValue(ref rdaDataValue, RDAExtensibleStorage.AM_DHI_Pending, amDHI);
               SetSolarValue(ref rdaDataValue, RDAExtensibleStorage.PM_GHI_Pending, pmGHI);
               SetSolarValue(ref rdaDataValue, RDAExtensibleStorage.PM_DNI_Pending, pmDNI);
               SetSolarValue(ref rdaDataValue, RDAExtensibleStorage.PM_DHI_Pending, pmDHI);

               //Set the dictionary into the entity.
               entity.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValue);
            }

            //Associate the entity with the Revit DOM element.
            rdaInfo.SetEntity(entity);
         }
      }

      /// <summary>
      /// ghi1, dni1 and dhi1 receive the AM pending keys, and ghi2, dni2 and dhi2 the PM ones;
      /// defaults and result follow GetSolarValues.
      /// </summary>
      public static bool GetPendingSolarValues(Autodesk.Revit.DB.Document revitDoc, out double ghi1, out double dni1, out double dhi1,
                                               out double ghi2, out double dni2, out double dhi2)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);

         bool success = true;
         ghi1 = dni1 = dhi1 = 0;
         ghi2 = dni2 = dhi2 = 0;

         DataStorage rdaInfo = GetRDADataStorage(revitDoc);
         if (rdaInfo != null)
         {
            Entity entity = rdaInfo.GetEntity(RDAExtensibleStorage.GetSchema());
            if (entity != null && entity.IsValid())
            {
               try
               {
                  IDictionary<string, string> rdaDataValue = entity.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
                  if (rdaDataValue != null)
                  {
                     success = GetSolarValue(rdaDataValue, RDAExtensibleStorage.AM_GHI_Pending, out ghi1);
                     success |= GetSolarValue(rdaDataValue, RDAExtensibleStorage.AM_DNI_Pending, out dni1);
                     success |= GetSolarValue(rdaDataValue, RDAExtensibleStorage.AM_DHI_Pending, out dhi1);
                     success |= GetSolarValue(rdaDataValue, RDAExtensibleStorage.PM_GHI_Pending, out ghi2);
                     success |= GetSolarValue(rdaDataValue, RDAExtensibleStorage.PM_DNI_Pending, out dni2);
                     success |= GetSolarValue(rdaDataValue, RDAExtensibleStorage.PM_DHI_Pending, out dhi2);
                  }
               }
               catch
               {
                  success = false;
               }
            }
         }

         return success;
      }

      /// <summary>
      /// Stores the plane height as text under the final key, keeping the other dictionary keys.
      /// </summary>
      public static void SetAnalysisPlaneHeight(Autodesk.Revit.DB.Document revitDoc,
                                          double height)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + height.ToString("F2"), 0,
                                 false);

         DataStorage rdaInfo = GetOrCreateRDADataStorage(revitDoc);

         IDictionary<string, string> rdaDataValue = null;

         Entity entity = rdaInfo.GetEntity(RDAExtensibleStorage.GetSchema());
         if (entity == null || entity.Schema == null)
         {
            entity = new Entity(RDAExtensibleStorage.GetSchema());
         }

         if (entity != null && entity.IsValid())
         {
            //Get the attribute as an IDictionary.
            rdaDataValue = entity.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);

            if (rdaDataValue == null)
            {
               rdaDataValue = new Dictionary<string, string>();
            }

            if (rdaDataValue != null)
            {
               SetAnalysisPlaneHeightValue(ref rdaDataValue, RDAExtensibleStorage.ANALYSIS_PLANE_HEIGHT, height);

               //Set the dictionary into the entity.
               entity.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValue);
            }

            //Associate the entity with the Revit DOM element.
            rdaInfo.SetEntity(entity);
         }
      }

      /// <summary>
      /// Returns 32.0 and true when no storage or entity exists. When the dictionary exists but the
      /// key is missing or does not parse, GetAnalysisPlaneHeightValue also yields 32, with false.
      /// </summary>
      public static bool GetAnalysisPlaneHeight(Autodesk.Revit.DB.Document revitDoc, out double height)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);
         bool success = true;
         height = 32.0;

         DataStorage rdaInfo = GetRDADataStorage(revitDoc);
         if (rdaInfo != null)
         {
            Entity entity = rdaInfo.GetEntity(RDAExtensibleStorage.GetSchema());
            if (entity != null && entity.IsValid())
            {
               try
               {
                  IDictionary<string, string> rdaDataValue = entity.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
                  if (rdaDataValue != null)
                  {
                     success = GetAnalysisPlaneHeightValue(rdaDataValue, RDAExtensibleStorage.ANALYSIS_PLANE_HEIGHT, out height);
                  }
               }
               catch
               {
                  success = false;
               }
            }
         }

         return success;
      }

      /// <summary>
      /// Pending counterpart of SetAnalysisPlaneHeight, using the ANALYSIS_PLANE_HEIGHT_Pending
      /// key.
      /// </summary>
      public static void SetPendingAnalysisPlaneHeight(Autodesk.Revit.DB.Document revitDoc,
                                          double height)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + height.ToString("F2"), 0,
                                 false);

         DataStorage rdaInfo = GetOrCreateRDADataStorage(revitDoc);

         IDictionary<string, string> rdaDataValue = null;

         Entity entity = rdaInfo.GetEntity(RDAExtensibleStorage.GetSchema());
         if (entity == null || entity.Schema == null)
         {
            entity = new Entity(RDAExtensibleStorage.GetSchema());
         }

         if (entity != null && entity.IsValid())
         {
            //Get the attribute as an IDictionary.
            rdaDataValue = entity.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);

            if (rdaDataValue == null)
            {
               rdaDataValue = new Dictionary<string, string>();
            }

            if (rdaDataValue != null)
            {
               SetAnalysisPlaneHeightValue(ref rdaDataValue, RDAExtensibleStorage.ANALYSIS_PLANE_HEIGHT_Pending, height);

               //Set the dictionary into the entity.
               entity.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValue);
            }

            //Associate the entity with the Revit DOM element.
            rdaInfo.SetEntity(entity);
         }
      }

      /// <summary>
      /// Starts from 0.0, unlike the final getter. With no storage or entity the result is 0.0 and
      /// true, while a dictionary lacking the key gives 32 and false, because the helper resets the
      /// value.
      /// </summary>
      public static bool GetPendingAnalysisPlaneHeight(Autodesk.Revit.DB.Document revitDoc, out double height)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);
         bool success = true;
         height = 0.0;

         DataStorage rdaInfo = GetRDADataStorage(revitDoc);
         if (rdaInfo != null)
         {
            Entity entity = rdaInfo.GetEntity(RDAExtensibleStorage.GetSchema());
            if (entity != null && entity.IsValid())
            {
               try
               {
                  IDictionary<string, string> rdaDataValue = entity.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
                  if (rdaDataValue != null)
                  {
                     success = GetAnalysisPlaneHeightValue(rdaDataValue, RDAExtensibleStorage.ANALYSIS_PLANE_HEIGHT_Pending, out height);
                  }
               }
               catch
               {
                  success = false;
               }
            }
         }

         return success;
      }

      /// <summary>
      /// Copies each pending setting group to its final location: quality and type always, and the
      /// solar values, times, plane height and thresholds only when their pending read succeeds. A
      /// failed group leaves its final values unchanged and makes the result false, but the later
      /// groups still run. Thresholds go to the parameter entity on ProjectInformation rather than
      /// into the settings dictionary.
      /// </summary>
      public static bool StorePendingAnalysisSettingsInFinal(Autodesk.Revit.DB.Document revitDoc)
      {
         RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 0,
                                 false);

         bool success = true;

         try
         {
            AnalysisQuality quality = GetPendingQualityFlag(revitDoc);
            // quality.ToString writes the enum name, which GetQualityFromString maps back ignoring
            // case; LEEDOption1 has no explicit match and comes back through the default.
            SetQualityFlag(revitDoc, quality.ToString());

            AnalysisType type = GetPendingAnalysisType(revitDoc);
            // With no pending type, None is written, and GetAnalysisType then returns None as
            // text.
            SetAnalysisType(revitDoc, type.ToString());

            double amGHI, amDNI, amDHI, pmGHI, pmDNI, pmDHI;
            // A pending read succeeds when any one value was present, or when no storage exists,
            // so missing values are copied as 0.
            if (GetPendingSolarValues(revitDoc, out amGHI, out amDNI, out amDHI, out pmGHI, out pmDNI, out pmDHI))
            {
               SetSolarValues(revitDoc, amGHI, amDNI, amDHI, pmGHI, pmDNI, pmDHI);
            }
            else
            {
               success = false;
            }

            string time1, time2;
            bool userDefinedTimes;
            if (GetPendingAnalysisTimes(revitDoc, out time1, out time2, out userDefinedTimes))
            {
               SetAnalysisTimes(revitDoc, time1, time2, userDefinedTimes);
            }
            else
            {
               success = false;
            }

            double planeHeight;
            // A pending height missing from an existing dictionary reads as 32 with false, so
            // nothing is copied; with no storage at all, 0.0 is copied.
            if (GetPendingAnalysisPlaneHeight(revitDoc, out planeHeight))
            {
               SetAnalysisPlaneHeight(revitDoc, planeHeight);
            }
            else
            {
               success = false;
            }

            double minThreshold, maxThreshold;
            // Both thresholds must parse for either to be copied.
            bool thresholdsSet = GetPendingThresholdValues(revitDoc, out minThreshold, out maxThreshold);
            if (thresholdsSet)
            {
               SetThresholdValues(revitDoc, minThreshold, maxThreshold);
            }
            else
            {
               success = false;
            }
         }
         catch
         {
            success = false;
         }

         return success;
      }

      /// <summary>
      /// Creates a builder for the given GUID with public read access and application-level write
      /// access, and sets its name; callers add fields and call Finish.
      /// </summary>
      public static SchemaBuilder CreatePublicSchemaBuilder(System.Guid guid, string schemaName)
      {
         SchemaBuilder schemaBuilder = new SchemaBuilder(guid);

         schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
         schemaBuilder.SetWriteAccessLevel(AccessLevel.Application);

         // required because doing an update in the API context.
         schemaBuilder.SetVendorId("ADSK");

         schemaBuilder.SetSchemaName(schemaName);

         return schemaBuilder;
      }

      // schema get or create methods
      private static Schema GetOrCreateLEEDParameterSchema()
      {
         // Get schema
         Schema schema = Schema.Lookup(guidLEEDAnalysisParamsV2);
         // Builds the V2 parameter schema only when Lookup finds none; once Finish registers it,
         // later calls return that same schema. Other methods address these fields by name, so
         // renaming one would make those reads and writes throw.
         if (schema == null)
         {
            SchemaBuilder schemaBuilder = CreatePublicSchemaBuilder(guidLEEDAnalysisParamsV2, "LEEDAnalysisParameters");
            FieldBuilder minThresholdBuilder = schemaBuilder.AddSimpleField("MinThreshold", typeof(Double));
            // Giving the field the Illuminance spec is what lets Get and Set take UnitTypeId.Lux
            // for the threshold values.
            minThresholdBuilder.SetSpec(SpecTypeId.Illuminance);
            minThresholdBuilder.SetDocumentation("The minimum threshold value for daylighting analysis.");
            
            FieldBuilder maxThresholdBuilder = schemaBuilder.AddSimpleField("MaxThreshold", typeof(Double));
            maxThresholdBuilder.SetSpec(SpecTypeId.Illuminance);
            maxThresholdBuilder.SetDocumentation("The maximum threshold value for daylighting analysis.");
            
            FieldBuilder daylightStatusBuilder = schemaBuilder.AddSimpleField("DaylightStatus", typeof(int));
            daylightStatusBuilder.SetDocumentation("This value indicates if the daylighting analysis results are unavailable (0), pending (1), ready (2) out of date (3) or current (4)");
            
            FieldBuilder analysisDateBuilder = schemaBuilder.AddSimpleField("AnalysisDate", typeof(string));
            analysisDateBuilder.SetDocumentation("This value is a string representation of the date/time at which the analysis was actually run.");

            schema = schemaBuilder.Finish();
         }

         return schema;
      }

      private static Schema GetOrCreateLeedAnalysisResultsLevelSchema()
      {
         // get or create schema for results
         Schema schema = Schema.Lookup(guidLeedAnalysisResultsLevel);
         if (schema == null)
         {
            SchemaBuilder schemaBuilder = CreatePublicSchemaBuilder(guidLeedAnalysisResultsLevel, "LEEDAnalysisResultsLevel");
            FieldBuilder tableBuilder = schemaBuilder.AddArrayField("LevelResults", typeof(Entity));
            tableBuilder.SetSubSchemaGUID(guidLEEDAnalysisResults);
            tableBuilder.SetDocumentation("Set of illuminance values/locations for a level");

            FieldBuilder currentFlagBuilder = schemaBuilder.AddSimpleField("ResultsCurrent", typeof(bool));
            currentFlagBuilder.SetDocumentation("This value will be true if the daylighting analysis results are current for this level.");

            schema = schemaBuilder.Finish();
         }

         return schema;
      }

      private static Schema GetOrCreateLeedAnalysisResultsLevelSchemaV2()
      {
         // get or create schema for results
         Schema schema = Schema.Lookup(guidLeedAnalysisResultsLevelV2);
         // V2 level schema: LevelResults nests V2 point entities through
         // guidLEEDAnalysisResultsV2, and ResultsCurrent is the flag set by
         // InvalidateResultsAtLevel, ClearLevelResults and SetLevelResults.
         if (schema == null)
         {
            // The level schema generations share this name and are told apart only by GUID.
            SchemaBuilder schemaBuilder = CreatePublicSchemaBuilder(guidLeedAnalysisResultsLevelV2, "LEEDAnalysisResultsLevel");
            FieldBuilder tableBuilder = schemaBuilder.AddArrayField("LevelResults", typeof(Entity));
            tableBuilder.SetSubSchemaGUID(guidLEEDAnalysisResultsV2);
            tableBuilder.SetDocumentation("Set of illuminance values/locations for a level");

            FieldBuilder currentFlagBuilder = schemaBuilder.AddSimpleField("ResultsCurrent", typeof(bool));
            currentFlagBuilder.SetDocumentation("This value will be true if the daylighting analysis results are current for this level.");

            schema = schemaBuilder.Finish();
         }

         return schema;
      }

      private static Schema GetOrCreateLeedAnalysisResultsLevelSchemaV3()
      {
         // get or create schema for results
         Schema schema = Schema.Lookup(guidLeedAnalysisResultsLevelV3);
         if (schema == null)
         {
            SchemaBuilder schemaBuilder = CreatePublicSchemaBuilder(guidLeedAnalysisResultsLevelV3, "LEEDAnalysisResultsLevel");
            FieldBuilder tableBuilder = schemaBuilder.AddArrayField("LevelResults", typeof(Entity));
            tableBuilder.SetSubSchemaGUID(guidLEEDAnalysisResultsV3);
            tableBuilder.SetDocumentation("Set of results points for a level");

            FieldBuilder currentFlagBuilder = schemaBuilder.AddSimpleField("ResultsCurrent", typeof(bool));
            currentFlagBuilder.SetDocumentation("This value will be true if the daylighting analysis results are current for this level.");

            schema = schemaBuilder.Finish();
         }

         return schema;
      }

      private static Schema GetOrCreateLeedsDAAnalysisResultsLevelSchema()
      {
         // get or create schema for results
         Schema schema = Schema.Lookup(guidLeedsDAAnalysisResultsLevel);
         if (schema == null)
         {
            SchemaBuilder schemaBuilder = CreatePublicSchemaBuilder(guidLeedsDAAnalysisResultsLevel, "LEEDOption1AnalysisResultsLevel");
            FieldBuilder tableBuilder = schemaBuilder.AddArrayField("LevelResults", typeof(Entity));
            tableBuilder.SetSubSchemaGUID(guidLEEDsDAAnalysisResults);
            tableBuilder.SetDocumentation("Set of cumulative values/locations for a level");

            FieldBuilder currentFlagBuilder = schemaBuilder.AddSimpleField("ResultsCurrent", typeof(bool));
            currentFlagBuilder.SetDocumentation("This value will be true if the daylighting analysis results are current for this level.");

            schema = schemaBuilder.Finish();
         }

         return schema;
      }

      private static Schema GetOrCreateLEEDAnalysisResultsSchema()
      {
         // get or create schema for results
         Schema schema = Schema.Lookup(guidLEEDAnalysisResults);
         // V1 point schema with a single Illuminance value. It is still built when missing because
         // UpgradeAnalysisResultEntities needs its fields to read old points.
         if (schema == null)
         {
            SchemaBuilder schemaBuilder = CreatePublicSchemaBuilder(guidLEEDAnalysisResults, "LEEDAnalysisResults");
            FieldBuilder locationBuilder = schemaBuilder.AddSimpleField("Location", typeof(XYZ));
            locationBuilder.SetSpec(SpecTypeId.Length);
            locationBuilder.SetDocumentation("The location of the illuminance value of a Daylighting analysis.");

            FieldBuilder illuminanceBuilder = schemaBuilder.AddSimpleField("Illuminance", typeof(double));
            illuminanceBuilder.SetSpec(SpecTypeId.Illuminance);
            illuminanceBuilder.SetDocumentation("The illuminance value at a location.");

            schema = schemaBuilder.Finish();
         }

         return schema;
      }

      private static Schema GetOrCreateLEEDAnalysisResultsSchemaV2()
      {
         // get or create schema for results
         Schema schema = Schema.Lookup(guidLEEDAnalysisResultsV2);
         // V2 point schema with 9am and 3pm illuminance; Location has the Length spec so it can be
         // read and written in feet.
         if (schema == null)
         {
            SchemaBuilder schemaBuilder = CreatePublicSchemaBuilder(guidLEEDAnalysisResultsV2, "LEEDAnalysisResults");
            FieldBuilder locationBuilder = schemaBuilder.AddSimpleField("Location", typeof(XYZ));
            locationBuilder.SetSpec(SpecTypeId.Length);
            locationBuilder.SetDocumentation("The location of the illuminance value of a Daylighting analysis.");

            FieldBuilder illuminance9Builder = schemaBuilder.AddSimpleField("Illuminance9am", typeof(double));
            illuminance9Builder.SetSpec(SpecTypeId.Illuminance);
            illuminance9Builder.SetDocumentation("The illuminance value at a location at 9am.");

            FieldBuilder illuminance3Builder = schemaBuilder.AddSimpleField("Illuminance3pm", typeof(double));
            illuminance3Builder.SetSpec(SpecTypeId.Illuminance);
            illuminance3Builder.SetDocumentation("The illuminance value at a location at 3pm.");

            schema = schemaBuilder.Finish();
         }

         return schema;
      }

      private static Schema GetOrCreateLEEDRoomScheduleStatus()
      {
         // implicitly creates schema
         Schema schema = Schema.Lookup(guidRoomScheduleStatus);
         if (schema == null)
         {
            SchemaBuilder schemaBuilder = CreatePublicSchemaBuilder(guidRoomScheduleStatus, "LEEDRoomScheduleStatus");
            FieldBuilder raFlagBuilder = schemaBuilder.AddSimpleField("RoomScheduleCurrent", typeof(bool));
            raFlagBuilder.SetDocumentation("If false, need to regenerate RoomSchedule. Only applies if daylighting analysis status is already current.");
            schema = schemaBuilder.Finish();
         }
         return schema;
      }

      /// <summary>
      /// Returns the V2 parameter entity stored on ProjectInformation, or a new, unsaved entity
      /// when none exists, so callers must call SetEntity after changing it. Returns null only when
      /// the schema cannot be obtained.
      /// </summary>
      private static Entity GetOrCreateDaylightStatusEntity(Autodesk.Revit.DB.Document revitDoc)
      {
         Entity entity = null;
         Schema schema = GetOrCreateLEEDParameterSchema();
         if (schema != null)
         {
            entity = revitDoc.ProjectInformation.GetEntity(schema);
            if (entity == null || entity.Schema == null)
            {
               entity = new Entity(schema);
            }
         }

         return entity;
      }

      // ResultsInvalid (Integer) Included in "RDAData" extensible storage
      // Values 0 to 4 that designate results status (not available, updating etc.)
      private static DataStorage GetRDAInfoStorage(Document revitDoc)
      {
         DataStorage rdaInfo = null;

         try
         {
            FilteredElementCollector collector = new FilteredElementCollector(revitDoc);
            collector.OfClass(typeof(Autodesk.Revit.DB.ExtensibleStorage.DataStorage));
            // Only the first matching DataStorage is returned; any exception, including one from a
            // null schema, gives null.
            collector.WherePasses(new ExtensibleStorageFilter(DaylightingAnalysisInfo.GetSchema().GUID));
            rdaInfo = collector.FirstElement() as DataStorage;
         }
         catch
         {
         }

         return rdaInfo;
      }

      // Basic DataStorage Retrieval
      private static DataStorage GetRDADataStorage(Document revitDoc)
      {
         DataStorage rdaInfo = null;

         try
         {
            FilteredElementCollector collector = new FilteredElementCollector(revitDoc);
            collector.OfClass(typeof(Autodesk.Revit.DB.ExtensibleStorage.DataStorage));
            collector.WherePasses(new ExtensibleStorageFilter(RDAExtensibleStorage.GetSchema().GUID));
            // Every match is visited and the last one is kept, so with several settings
            // DataStorage elements the last one enumerated is used.
            foreach (Element element in collector)
            {
               Entity entity = element.GetEntity(RDAExtensibleStorage.GetSchema());
               if (entity.SchemaGUID == RDAExtensibleStorage.GetSchema().GUID)
               {
                  rdaInfo = element as DataStorage;
               }
            }
         }
         catch
         {
         }

         return rdaInfo;
      }

      // Basic DataStorage Retrieval
      private static DataStorage GetFloorJobInfoStorage(Document revitDoc)
      {
         DataStorage floorResults = null;

         try
         {
            FilteredElementCollector collector = new FilteredElementCollector(revitDoc);
            collector.OfClass(typeof(Autodesk.Revit.DB.ExtensibleStorage.DataStorage));
            collector.WherePasses(new ExtensibleStorageFilter(AnalaysisJobInfo.GetSchema().GUID));
            // The first DataStorage carrying the job parent schema is returned, or null when none
            // does or the lookup throws.
            floorResults = collector.FirstElement() as DataStorage;
         }
         catch
         {
         }

         return floorResults;
      }

      // Basic DataStorage Retrieval
      private static DataStorage GetOrCreateRDADataStorage(Document revitDoc)
      {
         // A newly created DataStorage has no entity; the calling setter attaches the settings
         // entity itself.
         DataStorage rdaInfo = GetRDADataStorage(revitDoc);
         if (rdaInfo == null)
         {
            rdaInfo = DataStorage.Create(revitDoc);
         }

         return rdaInfo;
      }

      /// <summary>
      /// Overwrites or adds the key, so repeated saves never throw on a duplicate key.
      /// </summary>
      private static void SetAnalysisTime(ref IDictionary<string, string> rdaDataValue, string key, string value)
      {
         //If there is an existing value for this key, overwrite it, otherwise add a new entry.
         if (rdaDataValue.ContainsKey(key))
            rdaDataValue[key] = value;
         else
            rdaDataValue.Add(key, value);
      }

      /// <summary>
      /// Stores the flag as bool.ToString, which bool.Parse in GetAnalysisTimeUserDefined reads
      /// back.
      /// </summary>
      private static void SetAnalysisTimeUserDefined(ref IDictionary<string, string> rdaDataValue, string key, bool value)
      {
         //If there is an existing value for this key, overwrite it, otherwise add a new entry.
         if (rdaDataValue.ContainsKey(key))
            rdaDataValue[key] = value.ToString();
         else
            rdaDataValue.Add(key, value.ToString());
      }

      /// <summary>
      /// Stores double.ToString under the current culture, matching the Double.Parse call in
      /// GetSolarValue.
      /// </summary>
      private static void SetSolarValue(ref IDictionary<string, string> rdaDataValue, string key, double value)
      {
         //If there is an existing value for this key, overwrite it, otherwise add a new entry.
         if (rdaDataValue.ContainsKey(key))
            rdaDataValue[key] = value.ToString();
         else
            rdaDataValue.Add(key, value.ToString());
      }

      /// <summary>
      /// Returns false with 0 when the key is missing or its text does not parse.
      /// </summary>
      private static bool GetSolarValue(IDictionary<string, string> rdaDataValue, string key, out double solarVal)
      {
         bool success = false;
         solarVal = 0;
         if (rdaDataValue.ContainsKey(key))
         {
            string solar = rdaDataValue[key];
            try
            {
               solarVal = Double.Parse(solar);
               success = true;
            }
            catch
            {
            }
         }
         return success;
      }

      /// <summary>
      /// Same add-or-overwrite rule as SetSolarValue, for the plane height.
      /// </summary>
      private static void SetAnalysisPlaneHeightValue(ref IDictionary<string, string> rdaDataValue, string key, double value)
      {
         //If there is an existing value for this key, overwrite it, otherwise add a new entry.
         if (rdaDataValue.ContainsKey(key))
            rdaDataValue[key] = value.ToString();
         else
            rdaDataValue.Add(key, value.ToString());
      }

      /// <summary>
      /// Returns false when the key is missing or does not parse, with the out value left at 32, so
      /// callers get that default whatever their own starting value.
      /// </summary>
      private static bool GetAnalysisPlaneHeightValue(IDictionary<string, string> rdaDataValue, string key, out double planeHeightVal)
      {
         bool success = false;
         planeHeightVal = 32;
         // i.e. 32 inches between work plane and plan height
         if (rdaDataValue.ContainsKey(key))
         {
            string storedHeight = rdaDataValue[key];
            try
            {
               planeHeightVal = Double.Parse(storedHeight);
               success = true;
            }
            catch
            {
            }
         }
         return success;
      }

      /// <summary>
      /// Copies the stored string as is without checking any time format, so only a missing key
      /// gives false.
      /// </summary>
      private static bool GetAnalysisTime(IDictionary<string, string> rdaDataValue, string key, out string time)
      {
         bool success = false;
         time = "";
         if (rdaDataValue.ContainsKey(key))
         {
            string storedTime = rdaDataValue[key];
            try
            {
               time = storedTime;
               success = true;
            }
            catch
            {
            }
         }
         return success;
      }

      /// <summary>
      /// Parses with bool.Parse, which accepts True or False in any case; other text gives false,
      /// with userDefined left false.
      /// </summary>
      private static bool GetAnalysisTimeUserDefined(IDictionary<string, string> rdaDataValue, string key, out bool userDefined)
      {
         bool success = false;
         userDefined = false;
         if (rdaDataValue.ContainsKey(key))
         {
            string storedUserDefined = rdaDataValue[key];
            try
            {
               userDefined = bool.Parse(storedUserDefined);
               success = true;
            }
            catch
            {
            }
         }
         return success;
      }

      /// <summary>
      /// Schema GUIDs are saved in documents, so changing any of these leaves entities already
      /// stored under the old GUID out of reach of these methods.
      /// </summary>
      private static Guid guidLEEDAnalysisResults = new Guid("B0608221-C3D5-4D49-9704-A2B56365396B");
      private static Guid guidLEEDAnalysisResultsV2 = new Guid("CF9E3FB6-E767-44C6-BD1F-9D1FC3960ED7");
      private static Guid guidLEEDAnalysisResultsV3 = new Guid("1506ECCE-F79D-4845-A97C-4598A95B3355");
      private static Guid guidLEEDsDAAnalysisResults = new Guid("0EF78AF6-4FC6-4D1E-B28D-3E56A166AE8F");
      /// <summary>
      /// Original parameter schema, looked up only by ConvertLEEDParameterSchema.
      /// </summary>
      private static Guid guidLEEDAnalysisParams = new Guid("14491FC1-6D67-4403-A2DF-EE6AC4D53BF8");
      private static Guid guidLEEDAnalysisParamsV2 = new Guid("34B71737-B20E-4543-9B10-FC76B4E76E60");
      /// <summary>
      /// V1 floor schema, looked up only by ConvertOldV1FloorJobInfo.
      /// </summary>
      private static Guid guidAnalysisFloorSchema = new Guid("F90C206D-6AC2-43D7-BE07-37BC3FE33D58");
      private static Guid guidAnalysisFloorSchemaV2 = new Guid("63F6C632-FB28-484C-BB76-B9DE32ED0A29");
      /// <summary>
      /// Original level schema that ConvertAnalysisResultsIfNeeded searches the levels for.
      /// </summary>
      private static Guid guidLeedAnalysisResultsLevel = new Guid("387322BC-5685-4369-8C9D-C00E553E53F5");
      private static Guid guidLeedAnalysisResultsLevelV2 = new Guid("485B3E7B-826D-4FAF-BB13-765D5D747AEB");
      private static Guid guidLeedAnalysisResultsLevelV3 = new Guid("2137B259-E8D5-442D-AA12-93135B17E4CE");
      private static Guid guidLeedsDAAnalysisResultsLevel = new Guid("975CE5D8-DA06-4038-AFFC-490E335ED98A");
      /// <summary>
      /// Room schedule status schema, read by IsRoomScheduleStatusCurrent and built on demand by
      /// the setter.
      /// </summary>
      private static Guid guidRoomScheduleStatus = new Guid("FE0D717B-F9E2-493F-A123-1EC7A6AC2FF6");

      private static System.Guid guidRDAData = new System.Guid("ABD2C63C-038E-407A-901B-1FEE55B6B48F");

      private static System.Guid guidHourResults = new System.Guid("90DE685E-ED34-4EA8-8F45-7EBB937FE8D7");
   }
}
