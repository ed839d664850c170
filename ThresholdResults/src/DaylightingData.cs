/*
 * Defines Revit extensible-storage schemas for daylighting analysis data, the string names used
 * for their fields, and a struct holding analysis threshold settings. Each GetSchema-style method
 * looks its schema up by a fixed GUID. It builds the schema only when the session has none, so
 * repeated calls return the same registered schema. The schemas nest. LARData maps element ids to
 * LevelResults entities, and each LevelResults entity holds an array of ResultPoint entities.
 * LARData also keeps one pending AnalysisInfo entity and an array of saved ones, and each
 * AnalysisInfo holds EnvironmentInfo and job sub-schema entities. LevelResults, AnalysisInfo and
 * LARData call their children's GetSchema methods first, so LARData.GetorCreateSchema registers
 * the whole tree, while the GetOld methods only look up and never build.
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
  /// Plain value type that groups one analysis run's type, quality, time stamp and its solar
  /// access, sDA and ASE threshold numbers; copies are independent because it is a struct.
  /// </summary>
  public struct AnalysisSettings
  {
    public string timeStamp;
    public CCManager.AnalysisQuality quality;
    public AnalysisType type;
    public int saIlluminance;
    public int saHours;
    public int sdaIlluminance;
    public int sdaPercentage;
    public int aseIlluminance;
    public int aseNumHours;
    public int asePctArea;
    /// <summary>
    /// Parameters map to fields by position, not by name order. hSA goes to saHours and iSA to
    /// saIlluminance, and both are optional. For example, new AnalysisSettings(t, q, time, 300, 50,
    /// 1000, 250, 10) sets sdaIlluminance 300, sdaPercentage 50, aseIlluminance 1000, aseNumHours
    /// 250, asePctArea 10, saHours 3 and saIlluminance 4000.
    /// </summary>
    public AnalysisSettings(AnalysisType t, 
      CCManager.AnalysisQuality q,
      string time,
      int iSda, 
      int pSda,
      int iAse,
      int nAse,
      int aAse,
      int hSA = 3,
      int iSA = 4000)
    {
      this.type = t;
      this.quality = q;
      this.timeStamp = time;
      // A struct constructor must assign every field, so each of the ten fields is set here even
      // when a default was used.
      this.saHours = hSA;
      this.saIlluminance = iSA;
      this.sdaIlluminance = iSda;
      this.sdaPercentage = pSda;
      this.aseIlluminance = iAse;
      this.asePctArea = aAse;
      this.aseNumHours = nAse;
    }
  }

  public static class DaylightingAnalysisInfo
  {
    /// <summary>
    /// Kept only so GetOldSchema can find data stored under this GUID; nothing here builds a schema
    /// for it.
    /// </summary>
    static readonly Guid oldSchemaGuid = new Guid("8966F285-23AB-4718-A3D3-0F66E63A5A12");

    /// <summary>
    /// Returns null unless a schema with the old GUID is already registered in the session, for
    /// example from a loaded document that stores it.
    /// </summary>
    public static Schema GetOldSchema()
    {
      Schema schema = Schema.Lookup(DaylightingAnalysisInfo.oldSchemaGuid);
      return schema;
    }
    /// <summary>
    /// A schema's field list is fixed once it has been built under a GUID, so changing the fields
    /// below needs a new GUID rather than an edit under this one.
    /// </summary>
    static readonly Guid schemaGuid = new Guid("5D9588EE-E6C7-4C96-87DC-DF2A5FBE6613");

    public static Schema GetSchema()
    {
      Schema schema = Schema.Lookup(DaylightingAnalysisInfo.schemaGuid);

      // Building runs only when Lookup found nothing, so the same GUID is never registered twice
      // in one session.
      if (schema == null)
      {
        SchemaBuilder schemaBuilder = new SchemaBuilder(DaylightingAnalysisInfo.schemaGuid);
        // Any add-in may read entities of this schema, but writing is limited to code whose vendor
        // id matches the one set next.
        schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
        schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
        schemaBuilder.SetVendorId("ADSK");
        schemaBuilder.SetSchemaName("DaylightingAnalysisInfo");

        // The flag is stored as an int rather than a bool; callers decide which values mean
        // invalid.
        schemaBuilder.AddSimpleField("ResultsInvalid", typeof(int));

        schemaBuilder.AddSimpleField("AnalysisId", typeof(string));


        // Finish registers the schema in memory, so later Lookup calls with this GUID return it
        // instead of rebuilding.
        schema = schemaBuilder.Finish();
      }

      return schema;
    }
  }

  public static class RDAExtensibleStorage
  {
    /// <summary>
    /// Identifies the schema that holds the single DataField map; the name strings below are not
    /// fields of this schema.
    /// </summary>
    static readonly Guid schemaGuid = new Guid("8C8C6C72-B67A-453F-B280-90114E56AF0D");

    /// <summary>
    /// GetSchema uses only this name, as the map field; all the other strings in the class are
    /// plain constants for callers.
    /// </summary>
    static public string DataField = "RDAData";
    static public string AnalysisQualityFlag = "qualityflag";
    static public string AnalysisType = "analysisType";
    static public string AM_GHI = "amGHI";
    static public string AM_DNI = "amDNI";
    static public string AM_DHI = "amDHI";
    static public string PM_GHI = "pmGHI";
    static public string PM_DNI = "pmDNI";
    static public string PM_DHI = "pmDHI";
    static public string TIME1 = "time1";
    static public string TIME2 = "time2";
    static public string USER_DEFINED_TIMES = "userDefinedTimes";
    static public string ANALYSIS_PLANE_HEIGHT = "analysisPlaneHeight";
    /// <summary>
    /// Each name ending in _Pending mirrors one of the names above; the min and max threshold
    /// pending names have no unsuffixed partner in this class.
    /// </summary>
    static public string AnalysisQualityFlagPending = "qualityflag_Pending";
    static public string AnalysisTypePending = "analysisType_Pending";
    static public string AM_GHI_Pending = "amGHI_Pending";
    static public string AM_DNI_Pending = "amDNI_Pending";
    static public string AM_DHI_Pending = "amDHI_Pending";
    static public string PM_GHI_Pending = "pmGHI_Pending";
    static public string PM_DNI_Pending = "pmDNI_Pending";
    static public string PM_DHI_Pending = "pmDHI_Pending";
    static public string TIME1_Pending = "time1_Pending";
    static public string TIME2_Pending = "time2_Pending";
    static public string USER_DEFINED_TIMES_Pending = "userDefinedTimes_Pending";
    static public string ANALYSIS_PLANE_HEIGHT_Pending = "analysisPlaneHeight_Pending";
    static public string MIN_THRESHOLD_Pending = "minThreshold_Pending";
    static public string MAX_THRESHOLD_Pending = "maxThreshold_Pending";

    public static Schema GetSchema()
    {
      Schema schema = Schema.Lookup(RDAExtensibleStorage.schemaGuid);

      if (schema == null)
      {
        SchemaBuilder schemaBuilder = new SchemaBuilder(RDAExtensibleStorage.schemaGuid);

        schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
        schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
        schemaBuilder.SetVendorId("ADSK");
        schemaBuilder.SetSchemaName("RDAExtensibleStorage");

        // Both keys and values are strings, so numeric settings kept here must be converted to and
        // from text by their callers.
        FieldBuilder mapBuilder = schemaBuilder.AddMapField(RDAExtensibleStorage.DataField, typeof(string), typeof(string));
        mapBuilder.SetDocumentation("Map to store various fields for RDA.");

        schema = schemaBuilder.Finish();
      }

      return schema;
    }
  }

  public static class AnalaysisJobInfo
  {
    /// <summary>
    /// Only GetOldSchema reads this GUID; no method here builds a schema for it.
    /// </summary>
    static readonly Guid oldSchemaGuid = new Guid("2E692E61-FB46-47A3-8FF2-9607DC704D04");

    public static Schema GetOldSchema()
    {
      Schema schema = Schema.Lookup(AnalaysisJobInfo.oldSchemaGuid);
      return schema;
    }

    /// <summary>
    /// Uses the same GUID that GetJobSchema builds under, so it returns the current job sub-schema
    /// once that exists and null before.
    /// </summary>
    public static Schema GetOldJobSchema()
    {
      Schema schema = Schema.Lookup(AnalaysisJobInfo.subSchemaGuid);
      return schema;
    }

    static readonly Guid subSchemaGuid = new Guid("9542CA9D-4F29-4E30-8020-CA1CA9816CC9");

    static readonly Guid schemaGuid = new Guid("63F6C632-FB28-484C-BB76-B9DE32ED0A29");

    /// <summary>
    /// These four strings are the field names GetJobSchema creates; renaming one changes the fields
    /// built under an unchanged GUID.
    /// </summary>
    public static string FloorId = "FloorId";
    public static string JobId = "JobId";
    public static string SDFPath = "SDFPath";
    public static string PathProcessed = "PathProcessed";
    // new fields
    public static string Version = "Version";
    /// <summary>
    /// Version, SceneJson and FramesJson have no field in the job schema, which holds only the four
    /// names above.
    /// </summary>
    public static string SceneJson = "SceneJson";
    public static string FramesJson = "FramesJson";

    /// <summary>
    /// Builds a schema whose only field is an array of job sub-schema entities under the literal
    /// name FloorResults, which has no constant in this class.
    /// </summary>
    public static Schema GetSchema()
    {
      Schema schema = Schema.Lookup(AnalaysisJobInfo.schemaGuid);

      if (schema == null)
      {
        SchemaBuilder schemaBuilder = new SchemaBuilder(AnalaysisJobInfo.schemaGuid);

        schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
        schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
        schemaBuilder.SetVendorId("ADSK");
        // GetJobSchema gives its schema this same name, so the two are told apart only by GUID.
        schemaBuilder.SetSchemaName("AnalaysisJobInfo");

        FieldBuilder arrayFldBldr = schemaBuilder.AddArrayField("FloorResults", typeof(Entity));
        // The array is tied to the job sub-schema by GUID directly; GetJobSchema is not called
        // here.
        arrayFldBldr.SetSubSchemaGUID(AnalaysisJobInfo.subSchemaGuid);
        arrayFldBldr.SetDocumentation("Set of analysis jobs for a floor.");

        schema = schemaBuilder.Finish();
      }

      return schema;
    }

    /// <summary>
    /// Sub-schema for one floor's job record; AnalysisInfo.GetSchema calls this to obtain the GUID
    /// for its JobInfo array.
    /// </summary>
    public static Schema GetJobSchema()
    {
      Schema schema = Schema.Lookup(AnalaysisJobInfo.subSchemaGuid);

      if (schema == null)
      {
        SchemaBuilder schemaBuilder = new SchemaBuilder(AnalaysisJobInfo.subSchemaGuid);

        schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
        schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
        schemaBuilder.SetVendorId("ADSK");
        schemaBuilder.SetSchemaName("AnalaysisJobInfo");

        // ElementId fields need no spec, unlike the XYZ field in ResultPoint.
        FieldBuilder floorFld = schemaBuilder.AddSimpleField(AnalaysisJobInfo.FloorId, typeof(ElementId));
        floorFld.SetDocumentation("The Id of the Floor for the analysis job.");

        FieldBuilder fldBldr = schemaBuilder.AddSimpleField(AnalaysisJobInfo.JobId, typeof(string));
        fldBldr.SetDocumentation("The Id of the analysis job from RaaS.");

        FieldBuilder fldBldr2 = schemaBuilder.AddSimpleField(AnalaysisJobInfo.SDFPath, typeof(string));
        fldBldr2.SetDocumentation("The path to the sdf file for this floor.");


        // Stored as a bool that pairs with the SDFPath string above.
        FieldBuilder fldBldr3 = schemaBuilder.AddSimpleField(AnalaysisJobInfo.PathProcessed, typeof(bool));
        fldBldr3.SetDocumentation("This value indicates if the sdf file stored has been processed and put into extensible storage");

        schema = schemaBuilder.Finish();
      }

      return schema;
    }
  }
  public static class ResultPoint
  {
    static readonly Guid schemaGuid = new Guid("12D0F00C-CC93-4C10-BF1E-A5FC2FC8FC1F");

    /// <summary>
    /// Only DataField and Location become fields of this schema; the other names have no field
    /// here.
    /// </summary>
    static public string DataField = "PointData";
    static public string Location = "Location";
    static public string DirectSunHours = "DirectSunHours";
    static public string ASEHours = "ASEHours";
    static public string sDAHours = "sDAHours";
    static public string TotalHours = "TotalHours";
    static public string Environ1_Iluuminance = "Environ1_Iluuminance";
    static public string Environ2_Iluuminance = "Environ2_Iluuminance";

    public static Schema GetSchema()
    {
      Schema schema = Schema.Lookup(ResultPoint.schemaGuid);

      if (schema == null)
      {
        // Read and write access and vendor settings come from
        // ExtensibleStorageUtil.CreatePublicSchemaBuilder rather than being set inline as in the
        // classes above.
        SchemaBuilder schemaBuilder = ExtensibleStorageUtil.CreatePublicSchemaBuilder(ResultPoint.schemaGuid, "ResultPoint");

        FieldBuilder pointFldBldr = schemaBuilder.AddSimpleField(ResultPoint.Location, typeof(XYZ));
        // Revit requires XYZ fields to carry a spec; Length makes the point's coordinates stored
        // and read in Revit's internal length units.
        pointFldBldr.SetSpec(SpecTypeId.Length);
        pointFldBldr.SetDocumentation("The location of the result values of a Daylighting analysis.");

        // Holds the per-point values as string pairs, so numbers are kept as text.
        FieldBuilder mapBuilder = schemaBuilder.AddMapField(ResultPoint.DataField, typeof(string), typeof(string));
        mapBuilder.SetDocumentation("Map to store various fields for this result point.");

        schema = schemaBuilder.Finish();
      }

      return schema;
    }
  }

  public static class LevelResults
  {
    static readonly Guid schemaGuid = new Guid("A258481A-5E4B-4BC2-B4D3-0334E0596FD0");

    /// <summary>
    /// DataField, Results and LevelId are the three field names GetSchema creates.
    /// </summary>
    static public string DataField = "LevelData";
    static public string Results = "Results";
    static public string LevelId = "LevelId";

    public static Schema GetSchema()
    {
      Schema schema = Schema.Lookup(LevelResults.schemaGuid);

      if (schema == null)
      {
        SchemaBuilder schemaBuilder = ExtensibleStorageUtil.CreatePublicSchemaBuilder(LevelResults.schemaGuid, "LevelResults");

        FieldBuilder pointFldBldr = schemaBuilder.AddSimpleField(LevelResults.LevelId, typeof(ElementId));
        pointFldBldr.SetDocumentation("The id of the level for these results.");

        // Calling ResultPoint.GetSchema first makes sure the child schema is registered before
        // this array refers to its GUID.
        Guid childSchemaGuid = ResultPoint.GetSchema().GUID;

        // Each element of this array is one ResultPoint entity, so a level's results are as many
        // entries as it has points.
        FieldBuilder schemaMapBuilder = schemaBuilder.AddArrayField(LevelResults.Results,
          typeof(Entity));
        schemaMapBuilder.SetSubSchemaGUID(childSchemaGuid);
        schemaMapBuilder.SetDocumentation("Set of result points for a level.");

        FieldBuilder mapBuilder = schemaBuilder.AddMapField(LevelResults.DataField, typeof(string), typeof(string));
        mapBuilder.SetDocumentation("Map to store various fields for this level.");

        schema = schemaBuilder.Finish();
      }

      return schema;
    }
  }

  public static class EnvironmentInfo
  {
    static readonly Guid schemaGuid = new Guid("609835BA-0E37-4BC9-8C76-9909C9D4CCC4");

    static public string DataField = "EnvironmentData";
    /// <summary>
    /// GHI, DNI, DHI and DateAndTime have no field in this schema; the schema holds only the
    /// DataField map.
    /// </summary>
    static public string GHI = "GHI";
    static public string DNI = "DNI";
    static public string DHI = "DHI";
    static public string DateAndTime = "DateAndTime";

    public static Schema GetSchema()
    {
      Schema schema = Schema.Lookup(EnvironmentInfo.schemaGuid);

      if (schema == null)
      {
        SchemaBuilder schemaBuilder = ExtensibleStorageUtil.CreatePublicSchemaBuilder(EnvironmentInfo.schemaGuid, "EnvironmentInfo");

        FieldBuilder mapBuilder = schemaBuilder.AddMapField(EnvironmentInfo.DataField, typeof(string), typeof(string));
        mapBuilder.SetDocumentation("Map to store various fields for environment.");

        schema = schemaBuilder.Finish();
      }

      return schema;
    }
  }

  public static class AnalysisInfo
  {
    static readonly Guid schemaGuid = new Guid("19B97D17-7FD0-41F1-8D1D-730238CAF4BE");

    /// <summary>
    /// AnalysisType, Environments, DataField and JobInfo are the field names GetSchema creates; the
    /// remaining strings here are not fields of the schema.
    /// </summary>
    static public string AnalysisType = "AnalysisType";
    static public string Environments = "Environments";
    static public string DataField = "AnalysisData";
    static public string JobInfo = "JobInfo";
    // for analsys job info
    static public string AnalysisId = "AnalysisId";
    static public string AnalysisQualityFlag = "QualityFlag";
    static public string UserDefinedTimes = "UserDefinedTimes";
    static public string AnalysisPlaneHeight = "AnalysisPlaneHeight";
    static public string SkyModel = "SkyModel";
    static public string JSONString = "JSONString";
    static public string TimeStamp = "TimeStamp";
    static public string UserJobName = "UserJobName";
    /// <summary>
    /// Unlike the other members, this value is not a name string but the value "1".
    /// </summary>
    static public string ResultsVersion = "1";
    static public string RunStatus = "RunStatus";
    static public string ResultsInvalid = "ResultsInvalid";
    static public string ScheduleOutdated = "ScheduleOutdated";
    static public string HideInList = "HideInList";
    static public string DocumentNameOnSubmit = "DocumentNameOnSubmit";
    static public string WeatherStationOnSubmit = "WeatherStationOnSubmit";
    /// <summary>
    /// The member name differs from the stored string "LocationName", so searches for this entry
    /// must use the string value.
    /// </summary>
    static public string SubmitLocationName = "LocationName";
    static public string LatitudeOnSubmit = "LatitudeOnSubmit";
    static public string LongitudeOnSubmit = "LongitudeOnSubmit";
    static public string TimezoneOnSubmit = "TimezoneOnSubmit";
    // For phase and DO info
    static public string SpdPhaseFilterId = "SpdPhaseFilterId";
    static public string SpdPhaseFilterName = "SpdPhaseFilterName";
    static public string SpdPhaseId = "SpdPhaseId";
    static public string SpdPhaseName = "SpdPhaseName";
    static public string SpdDesignOptionActiveId = "SpdDesignOptionActiveId";
    static public string SpdDesignOptionActiveName = "SpdDesignOptionActiveName";
    /// <summary>
    /// Here and on the next line, the stored strings end in Id and Name, not PrimaryIds and
    /// PrimaryNames, so the member names do not match the values.
    /// </summary>
    static public string SpdDesignOptionPrimaryIds = "SpdDesignOptionId";
    static public string SpdDesignOptionPrimaryNames = "SpdDesignOptionName";
    // These are the values used in the analysis to apply the colors
    static public string MaxThreshold = "MaxThreshold";
    static public string MinThreshold = "MinThreshold";
    /// <summary>
    /// The member name differs from the stored string "DirectSolarIllumThresh"; the string is what
    /// is compared at run time.
    /// </summary>
    static public string SADirIllumThresh = "DirectSolarIllumThresh";
    static public string SAMinHoursThresh = "SAHoursThresh";
    static public string SDAIllumThresh = "SDAIllumThresh";
    static public string SDAPctHrThresh = "SDAPctHrsThresh";
    static public string SDA2PntsThresh = "SDA2PntsThresh";
    static public string SDA3PntsThresh = "SDA3PntsThresh";
    static public string ASEIllumThresh = "ASEIllumThresh";
    static public string ASENumHrThresh = "ASENumHrsThresh";
    static public string ASEFailAThresh = "ASEFailAThresh";
    // these are the values display the UI. Note that if the results are outdated they don' change
    static public string IllumPercentBelowTime1 = "IllumPercentBelowTime1";
    static public string IllumPercentWithinTime1 = "IllumPercentWithinTime1";
    static public string IllumPercentAboveTime1 = "IllumPercentAboveTime1";
    static public string IllumPercentBelowTime2 = "IllumPercentBelowTime2";
    static public string IllumPercentWithinTime2 = "IllumPercentWithinTime2";
    static public string IllumPercentAboveTime2 = "IllumPercentAboveTime2";
    static public string IllumPercentBelowTimes = "IllumPercentBelowTimes";
    static public string IllumPercentWithinTimes = "IllumPercentWithinTimes";
    static public string IllumPercentAboveTimes = "IllumPercentAboveTimes";
    static public string IllumAverageTime1 = "IllumAverageTime1";
    static public string IllumAverageTime2 = "IllumAverageTime2";
    static public string SolarAccessPercentPassing = "SolarAccessPercentPassing";
    static public string SolarAccessPercentAtZero = "SolarAccessPercentAtZero";
    /// <summary>
    /// The member names in this group carry a DA prefix, but these three stored strings do not.
    /// </summary>
    static public string DAPercentAreaRoomsSDA2 = "PercentRoomsSDA2";
    static public string DAPercentAreaRoomsSDA3 = "PercentRoomsSDA3";
    static public string DAPercentAreaRoomsFailingASE = "PercentFailingASE";
    static public string DAPercentBuildingAreaPassingBoth = "DAPercentBuildingAreaPassingBoth";
    static public string DAPercentBuildingAreaPassingSDA = "DAPercentBuildingAreaPassingSDA";
    static public string DAPercentBuildingAreaFailingASE = "DAPercentBuildingAreaFailingASE";
    static public string DAPercentBldgAreaFailingAsePassingSda = "DAPercentBldgAreaFailingAsePassingSda";



    public static Schema GetSchema()
    {
      Schema schema = Schema.Lookup(AnalysisInfo.schemaGuid);

      if (schema == null)
      {
        SchemaBuilder schemaBuilder = ExtensibleStorageUtil.CreatePublicSchemaBuilder(AnalysisInfo.schemaGuid, "AnalysisInfo");

        FieldBuilder typeFldBldr = schemaBuilder.AddSimpleField(AnalysisInfo.AnalysisType, typeof(string));
        typeFldBldr.SetDocumentation("A string representing the analysis type.");

        // EnvironmentInfo.GetSchema is called first so the environment schema exists before its
        // GUID is attached to the array.
        Guid environSchemaGuid = EnvironmentInfo.GetSchema().GUID;

        FieldBuilder envFldBldr = schemaBuilder.AddArrayField(AnalysisInfo.Environments,
            typeof(Entity));
        envFldBldr.SetSubSchemaGUID(environSchemaGuid);
        envFldBldr.SetDocumentation("Set of environments for an analysis.");

        // GetJobSchema builds the job sub-schema if needed, so it is registered before the JobInfo
        // array refers to it.
        Guid jobSchemaGuid = AnalaysisJobInfo.GetJobSchema().GUID;

        FieldBuilder jobInfoBldr = schemaBuilder.AddArrayField(AnalysisInfo.JobInfo,
          typeof(Entity));
        jobInfoBldr.SetSubSchemaGUID(jobSchemaGuid);
        jobInfoBldr.SetDocumentation("Set of job information for each floor in the analysis, including url for result file.");

        FieldBuilder mapBuilder = schemaBuilder.AddMapField(AnalysisInfo.DataField, typeof(string), typeof(string));
        mapBuilder.SetDocumentation("Map to store various fields for the analysis.");

        schema = schemaBuilder.Finish();
      }

      return schema;
    }
  }

  public static class LARData
  {
    static readonly Guid schemaGuid = new Guid("E66BB137-172F-41A5-B680-9AA2DC8BB53F");

    /// <summary>
    /// ResultsField, AnalysisInfoPending, AnalyisInfo and DataField are the four field names of the
    /// schema; ResultsFormat and RunResultsInMemory are not fields.
    /// </summary>
    public static string ResultsField = "LevelResults";
    public static string AnalysisInfoPending = "AnalysisInfoPending";
    /// <summary>
    /// The member name is spelled AnalyisInfo, but its stored value is "AnalysisInfo".
    /// </summary>
    public static string AnalyisInfo = "AnalysisInfo";
    public static string DataField = "LARData";
    public static string ResultsFormat = "EXR";
    public static string RunResultsInMemory = "RunResultsInMemory";

    /// <summary>
    /// The only method here that builds the full schema tree; it calls LevelResults.GetSchema and
    /// AnalysisInfo.GetSchema, which in turn build their own children.
    /// </summary>
    public static Schema GetorCreateSchema()
    {
      Schema schema = Schema.Lookup(LARData.schemaGuid);

      if (schema == null)
      {
        SchemaBuilder schemaBuilder = ExtensibleStorageUtil.CreatePublicSchemaBuilder(LARData.schemaGuid, "LARData");

        Guid levelResultsSchemaGuid = LevelResults.GetSchema().GUID;

        // The map uses element ids as keys and LevelResults entities as values, so each key holds
        // one LevelResults entity.
        FieldBuilder schemaMapBuilder = schemaBuilder.AddMapField(ResultsField, typeof(ElementId),
          typeof(Entity));
        schemaMapBuilder.SetSubSchemaGUID(levelResultsSchemaGuid);
        schemaMapBuilder.SetDocumentation("Set of level results for an analysis.");

        Guid analysisInfoSchemaGuid = AnalysisInfo.GetSchema().GUID;

        // A single entity holds the analysis info for the pending run, while the array below keeps
        // one entry for each saved result set, and both use the AnalysisInfo schema.
        FieldBuilder pendingAnalysisInfoBldr = schemaBuilder.AddSimpleField(AnalysisInfoPending,
         typeof(Entity));
        pendingAnalysisInfoBldr.SetSubSchemaGUID(analysisInfoSchemaGuid);
        pendingAnalysisInfoBldr.SetDocumentation("The analysis info used for the pending analysis run.");

        FieldBuilder analysisInfoBldr = schemaBuilder.AddArrayField(AnalyisInfo,
         typeof(Entity));
        analysisInfoBldr.SetSubSchemaGUID(analysisInfoSchemaGuid);
        analysisInfoBldr.SetDocumentation("List of the analysis info used for the saved analysis results.");

        FieldBuilder mapBuilder = schemaBuilder.AddMapField(DataField, typeof(string), typeof(string));
        mapBuilder.SetDocumentation("Map to store various fields for the analysis.");

        schema = schemaBuilder.Finish();
      }

      return schema;
    }
  }
}
