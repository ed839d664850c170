/*
 * Tracks one daylight analysis run for a document, identified by a GUID and hash code: its
 * JobMonitor of RaasJob objects, its thresholds and view settings, and its result dictionaries.
 * Submission details live in an LAUtility.AnalysisRun, which the *OnSubmit properties read and
 * write directly. That object is also filled with per-job environment and grid data when the run
 * is prepared for XML. During a run, InitAnalysis resets the floor and job lists, and SaveJobId
 * pairs each floor with the job at the same index. SaveRemoteImagePaths then copies finished-job
 * output into those pairs. GetJobStatusAll tallies job states, and ToString uses the tallies to
 * build a padded list label. All instances share one static message callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Autodesk.Revit.DB;
using InsightRaaS;
using JobMonitor;
using System.Globalization;
using System.Windows.Forms;
using System.Reflection;
using System.Linq;
using static JobMonitor.JobBase;
using ThresholdResults;
using LAUtility;

namespace ThresholdResults
{
	public class AnalysisRunInfoLive
	{
		/// <summary>
		/// Starts empty, not null. ToString's quality-suffix check compares against string.Empty,
		/// so setting null through the property would skip the suffix differently than empty does.
		/// </summary>
		private string userRunName = String.Empty;

		private string documentGuid;
		/// <summary>
		/// Together with documentGuid, this ties the run to its document. Only the constructors set
		/// it, so it stays fixed for the object's life.
		/// </summary>
		private int docHashCode; 
		/// <summary>
		/// Created by InitJobMonitor. The copy constructor may instead share another run's monitor,
		/// so job state changes made through one instance are seen by the other.
		/// </summary>
		private JobMonitor.JobMonitor jobMonitor;
		private string userIdOnSubmit;
		private string jsonSubmittal;
		/// <summary>
		/// Font passed to TextRenderer.MeasureText in ToString, so column padding is computed for
		/// the font the list draws with.
		/// </summary>
		private Font listFont;
		/// <summary>
		/// Kept parallel to the monitor's Jobs list: SaveJobId reads entry i of each together. The
		/// two lists must be filled in the same order.
		/// </summary>
		private IList<ElementId> allFloors;
		private bool reconnectedRun;
		/// <summary>
		/// NotStarted makes ToString show "Queued" without looking at job states. Other values
		/// choose which status resource ToString formats.
		/// </summary>
		private AnalysisRunStatus runStatus;
		private List<InsightRaaS.Environment> environments;
		private CCManager.AnalysisQuality jobQuality;
		private bool userDefinedTimes;
		private bool altPointsUse;
		private Dictionary<string, double> wholeBuildingResults;
		/// <summary>
		/// Floor, level and room result maps are keyed by a long id and map a result name to its
		/// value. Both constructors start them empty; the copy constructor does not carry results
		/// over.
		/// </summary>
		private Dictionary<long, Dictionary<string, double>> floorResults;
		private Dictionary<long, Dictionary<string, double>> levelResults;
		private Dictionary<long, Dictionary<string, double>> roomResults;
		private ResultsDataUtil resultsDataUtil;
		private bool allJobsUploaded;
		private bool needSave;
		private bool okToAbandon;
		/// <summary>
		/// When true, ToString prefixes the label with "*". The copy constructor always resets it
		/// to false.
		/// </summary>
		private bool inMemory;
		private IList<FloorJobInfo> floorJobsInfos;
		private AnalysisResultsStatus previousStatus;
		private DateTime analysisStartTime;
		private LAUtility.AnalysisRun analysisRunData;
		/// <summary>
		/// Run results version. It starts at 1 and is replaced by SetResultsVersion from the jobs;
		/// it is not copied by the copy constructor.
		/// </summary>
		private int version = 1;
		private string skyType = "";
		/// <summary>
		/// Stored in inches: AnalysisPlaneHeightInFeet divides by 12, so the default 32.0 becomes
		/// about 2.67 feet in the grid data.
		/// </summary>
		private double analysisPlaneHeight = 32.0;
		private AnalysisType analysisType = AnalysisType.None;
		/// <summary>
		/// Phase and design-option selections start at invalid ids and resource default names. The
		/// copy constructor does not copy them, so a copied run begins with these defaults.
		/// </summary>
		private ElementId spdPhaseFilterId = ElementId.InvalidElementId;
		private string spdPhaseFilterName = ThresholdResultsResources.DefaultPhaseFilterName;
		private ElementId spdPhaseId = ElementId.InvalidElementId;
		private string spdPhaseName = ThresholdResultsResources.DefaultPhaseName;
		private ElementId spdDesignOptionActiveId = ElementId.InvalidElementId;
		private string spdDesignOptionActiveName = ThresholdResultsResources.DefaultDesignOptionName;
		private List<ElementId> spdPrimaryDesignOptionIds = new List<ElementId>();
		private List<string> spdPrimaryDesignOptionNames = new List<string>();
		/// <summary>
		/// Default thresholds for the analysis. The copy constructor carries all of them over. It
		/// does not carry over skyType, altPointsUse or the phase and design-option fields, which
		/// restart at these initializers.
		/// </summary>
		private double minIllThreshold = 300.0;
		private double maxIllThreshold = 3000.0;
		private int solarAccessMinHours = 3;
		private int solarAccessIllThrsh = 4000;
		private int sDAIllumThreshold = 300;
		private int sDAPctHrThreshold = 50;
		private int sDATwoPoints = 55;
		private int sDATrePoints = 75;
		private int aSEIllumThresh = 1000;
		private int aSENumHrThresh = 250;
		private int aSEFailThresh = 20;
		private bool showUploadCompleteMsg = true;

		/// <summary>
		/// Static, so every run's monitor reports to the same callback. InitJobMonitor reads it at
		/// the moment it runs, so assigning MessageTarget later affects only monitors created after
		/// the change.
		/// </summary>
		private static Action<string> messageTarget = new Action<string>(JobsStatusCheck);

		/// <summary>
		/// Builds a fresh run that has not started. The monitor is created first, and the start
		/// time is the moment of construction until SetAnalysisTimeStamp or AnalysisStartTime
		/// replaces it.
		/// </summary>
		public AnalysisRunInfoLive(string guid, int hashCode)
		{
			this.documentGuid = guid;
			this.docHashCode = hashCode;

			//create Job Monitor for this analysis run
			this.InitJobMonitor();
			this.ShowUploadCompleteMsg = true;

			this.analysisStartTime = DateTime.Now;
			this.runStatus = AnalysisRunStatus.NotStarted;
			this.wholeBuildingResults = new Dictionary<string, double>();
			this.floorResults = new Dictionary<long, Dictionary<string, double>>();
			this.levelResults = new Dictionary<long, Dictionary<string, double>>();
			this.roomResults = new Dictionary<long, Dictionary<string, double>>();
			this.analysisRunData = new LAUtility.AnalysisRun();
            this.listFont = SystemFonts.DefaultFont;
        }

        /// <summary>
        /// Copies another run's settings and status but not its results. The floor list, job-info
        /// list and environment list are assigned by reference, so both instances share the same
        /// list objects.
        /// </summary>
        public AnalysisRunInfoLive(AnalysisRunInfoLive runInfo)
        {
            // The source's monitor is reused only if it already holds jobs. A null or empty
            // monitor is replaced by a new one, so the copy is never left without a monitor.
            this.jobMonitor = runInfo.RDAJobMonitor;
            if (this.jobMonitor == null || this.jobMonitor.Jobs.Count == 0)
                this.InitJobMonitor();

            this.documentGuid = runInfo.DocumentGuid;
            this.docHashCode = runInfo.DocHashCode;
			this.userIdOnSubmit = runInfo.UserIdOnSubmit;
			this.userRunName = runInfo.UserRunName;
			this.ShowUploadCompleteMsg = runInfo.ShowUploadCompleteMsg;
			this.analysisStartTime = runInfo.AnalysisStartTime;
			this.runStatus = runInfo.RunStatus;
            this.listFont = runInfo.ListFont;
			this.userDefinedTimes = runInfo.UserDefinedTimes;
			this.minIllThreshold = runInfo.MinThreshold;
			this.maxIllThreshold = runInfo.MaxThreshold;
			this.solarAccessMinHours = runInfo.SolarAccessMinimumNmHours;
			this.solarAccessIllThrsh = runInfo.SolarAccessIllumThreshold;
			this.sDAIllumThreshold = runInfo.SDAIllumThresh;
			this.sDAPctHrThreshold = runInfo.SDAPctHrThresh;
			this.aSEIllumThresh = runInfo.ASEIllumThresh;
			this.aSENumHrThresh = runInfo.ASENumHrThresh;
			this.sDATwoPoints = runInfo.SDA2PtThresh;
			this.sDATrePoints = runInfo.SDA3PtThresh;
			this.aSEFailThresh = runInfo.ASEArPctThresh;
			this.analysisType = runInfo.AnalysisType;
			this.allFloors = runInfo.AllFloors;
			this.floorJobsInfos = runInfo.FloorJobsInfos;
			this.reconnectedRun = runInfo.ReconnectedRun;
			this.analysisPlaneHeight = runInfo.AnalysisPlaneHeight;
			this.environments = runInfo.Environments;
			this.jobQuality = runInfo.JobQuality;
			this.needSave = runInfo.NeedSave;
			this.showUploadCompleteMsg = runInfo.ShowUploadCompleteMsg;
			this.okToAbandon = runInfo.OKToAbandon;
			this.inMemory = false;
			// Built through LAUtility.AnalysisRun's constructor that takes another run, instead of
			// sharing the source's object reference.
			this.analysisRunData = new LAUtility.AnalysisRun(runInfo.AnalysisRunData);
			this.wholeBuildingResults = new Dictionary<string, double>();
			this.floorResults = new Dictionary<long, Dictionary<string, double>>();
			this.levelResults = new Dictionary<long, Dictionary<string, double>>();
			this.roomResults = new Dictionary<long, Dictionary<string, double>>();
		}

		/// <summary>
		/// Backslash-escaped slashes emit a literal '/' instead of the current culture's date
		/// separator. The result is two-digit month and day, a four-digit year and 24-hour time,
		/// the same pattern SetAnalysisTimeStamp parses.
		/// </summary>
		public string GetAnalysisTimeStamp()
		{
			return this.analysisStartTime.ToString("MM\\/dd\\/yyyy HH:mm:ss");
		}

		/// <summary>
		/// Parses with the invariant culture and the exact pattern that GetAnalysisTimeStamp
		/// writes. If parsing fails, the out parameter leaves analysisStartTime at
		/// DateTime.MinValue rather than its previous value.
		/// </summary>
		public void SetAnalysisTimeStamp(string timeStamp)
		{
			DateTime.TryParseExact(timeStamp, "MM\\/dd\\/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out this.analysisStartTime);
		}

		public Font ListFont
        {
            set { listFont = value; }
            get { return listFont; }
        }
		public int Version
		{
			get
			{
				return this.version;
			}
			set
			{
				this.version = value;
			}
		}

		/// <summary>
		/// This and the following *OnSubmit properties keep no field of their own; they read and
		/// write analysisRunData. The location ones go through analysisRunData.LocationInfo, so
		/// that object must exist before use.
		/// </summary>
		public string DocumentNameOnSubmit
		{
			get
			{
				return this.analysisRunData.RevitModelName;
			}
			set
			{
				this.analysisRunData.RevitModelName = value;
			}
		}

		public string PlaceNameOnSubmit
		{
			get
			{
				return this.analysisRunData.LocationInfo.PlaceName;
			}
			set
			{
				this.analysisRunData.LocationInfo.PlaceName = value;
			}
		}

		public string WeatherStationOnSubmit
		{
			get
			{
				return this.analysisRunData.WeatherStationId;
			}
			set
			{
				this.analysisRunData.WeatherStationId = value;
			}
		}

		public double LatitudeOnSubmit
		{
			get
			{
				return this.analysisRunData.LocationInfo.Latitude;
			}
			set
			{
				this.analysisRunData.LocationInfo.Latitude = value;
			}
		}

		public double LongitudeOnSubmit
		{
			get
			{
				return this.analysisRunData.LocationInfo.Longitude;
			}
			set
			{
				this.analysisRunData.LocationInfo.Longitude = value;
			}
		}

		public double TimezoneOnSubmit
		{
			get
			{
				return this.analysisRunData.LocationInfo.TimeZone;
			}
			set
			{
				this.analysisRunData.LocationInfo.TimeZone = value;
			}
		}

		public string UserRunName
		{
			get
			{
				return userRunName;
			}
			set
			{
				userRunName = value;
			}
		}

		/// <summary>
		/// When non-empty, ToString returns this text unchanged and skips all status and padding
		/// work.
		/// </summary>
		public string AnalysisJobInfoStringOverride { get; set; }

		public string JsonSubmittal
		{
			get
			{
				return jsonSubmittal;
			}
			set
			{
				jsonSubmittal = value;
			}
		}

		public bool ShowUploadCompleteMsg
		{
			get
			{
				return this.showUploadCompleteMsg;
			}
			set
			{
				this.showUploadCompleteMsg = value;
			}
		}

		public JobMonitor.JobMonitor RDAJobMonitor
		{
			get
			{
				return this.jobMonitor;
			}
			set
			{
				this.jobMonitor = value;
			}
		}

		public ResultsDataUtil ResultsDataMgr
		{
			get
			{
				return this.resultsDataUtil;
			}
			set
			{
				this.resultsDataUtil = value;
			}
		}

		public bool ReconnectedRun
		{
			get
			{
				return this.reconnectedRun;
			}
			set
			{
				this.reconnectedRun = value;
			}
		}

		public CCManager.AnalysisQuality JobQuality
		{
			get
			{
				return this.jobQuality;
			}
			set
			{
				this.jobQuality = value;
			}
		}

		public AnalysisType AnalysisType
		{
			get
			{
				return this.analysisType;
			}
			set
			{
				this.analysisType = value;
			}
		}

		public AnalysisRunStatus RunStatus
		{
			get
			{
				return this.runStatus;
			}
			set
			{
				this.runStatus = value;
			}
		}

		public bool AllJobsUploaded
		{
			get
			{
				return this.allJobsUploaded;
			}
			set
			{
				this.allJobsUploaded = value;
			}
		}

		public bool NeedSave
		{
			get
			{
				return this.needSave;
			}
			set
			{
				this.needSave = value;
			}
		}

		public bool OKToAbandon
		{
			get
			{
				return this.okToAbandon;
			}
			set
			{
				this.okToAbandon = value;
			}
		}

		public bool InMemory
		{
			get
			{
				return this.inMemory;
			}
			set
			{
				this.inMemory = value;
			}
		}

		public AnalysisResultsStatus PreviousStatus
		{
			get
			{
				return this.previousStatus;
			}
			set
			{
				this.previousStatus = value;
			}
		}

		public DateTime AnalysisStartTime
		{
			get
			{
				return this.analysisStartTime;
			}
			set
			{
				this.analysisStartTime = value;
			}
		}

		public static Action<string> MessageTarget
		{
			get
			{
				return messageTarget;
			}
			set
			{
				messageTarget = value;
			}
		}

		public string DocumentGuid
		{
			get
			{
				return this.documentGuid;
			}
		}

		public int DocHashCode
		{
			get
			{
				return this.docHashCode;
			}
		}

		public string UserIdOnSubmit
		{
			get
			{
				return this.userIdOnSubmit;
			}
			set
			{
				this.userIdOnSubmit = value;
			}
		}

		public LAUtility.AnalysisRun AnalysisRunData
		{
			get
			{
				return this.analysisRunData;
			}
		}

		public IList<ElementId> AllFloors
		{
			get
			{
				return this.allFloors;
			}
			set
			{
				this.allFloors = value;
			}
		}

		public IList<FloorJobInfo> FloorJobsInfos
		{
			get
			{
				return this.floorJobsInfos;
			}
			set
			{
				this.floorJobsInfos = value;
			}
		}

		public List<InsightRaaS.Environment> Environments
		{
			get
			{
				return this.environments;
			}
			set
			{
				this.environments = value;
			}
		}

		public string SkyType
		{
			get
			{
				return this.skyType;
			}
			set
			{
				this.skyType = value;
			}
		}

		public double AnalysisPlaneHeight
		{
			get
			{
				return this.analysisPlaneHeight;
			}
			set
			{
				this.analysisPlaneHeight = value;
			}
		}

		/// <summary>
		/// Converts the inch-based height. For example, 36.0 inches gives 3.0 feet.
		/// SaveRaaSJobsDataForRun writes this value as the grid offset.
		/// </summary>
		public double AnalysisPlaneHeightInFeet
		{
			get
			{
				return this.analysisPlaneHeight / 12.0;
			}
		}

		public bool UserDefinedTimes
		{
			get
			{
				return this.userDefinedTimes;
			}
			set
			{
				this.userDefinedTimes = value;
			}
		}

		public ElementId SpdPhaseFilterId
		{
			get
			{
				return this.spdPhaseFilterId;
			}
			set
			{
				this.spdPhaseFilterId = value;
			}
		}

		public string SpdPhaseFilterName
		{
			get
			{
				return this.spdPhaseFilterName;
			}
			set
			{
				this.spdPhaseFilterName = value;
			}
		}

		public ElementId SpdPhaseId
		{
			get
			{
				return this.spdPhaseId;
			}
			set
			{
				this.spdPhaseId = value;
			}
		}

		public string SpdPhaseName
		{
			get
			{
				return this.spdPhaseName;
			}
			set
			{
				this.spdPhaseName = value;
			}
		}

		public ElementId SpdDesignOptionActiveId
		{
			get
			{
				return this.spdDesignOptionActiveId;
			}
			set
			{
				this.spdDesignOptionActiveId = value;
			}
		}

		public string SpdDesignOptionActiveName
		{
			get
			{
				return this.spdDesignOptionActiveName;
			}
			set
			{
				this.spdDesignOptionActiveName = value;
			}
		}

		public List<ElementId> SpdPrimaryDesignOptionIds
		{
			get
			{
				return this.spdPrimaryDesignOptionIds;
			}
			set
			{
				this.spdPrimaryDesignOptionIds = value;
			}
		}

		public List<string> SpdPrimaryDesignOptionNames
		{
			get
			{
				return this.spdPrimaryDesignOptionNames;
			}
			set
			{
				this.spdPrimaryDesignOptionNames = value;
			}
		}

		public Dictionary<string, double> WholeBuildingResults
		{
			get
			{
				return this.wholeBuildingResults;
			}
			set
			{
				this.wholeBuildingResults = value;
			}
		}

		public Dictionary<long, Dictionary<string, double>> FloorResults
		{
			get
			{
				return this.floorResults;
			}
			set
			{
				this.floorResults = value;
			}
		}

		public Dictionary<long, Dictionary<string, double>> RoomResults
		{
			get
			{
				return this.roomResults;
			}
			set
			{
				this.roomResults = value;
			}
		}

		public Dictionary<long, Dictionary<string, double>> LevelResults
		{
			get
			{
				return this.levelResults;
			}
			set
			{
				this.levelResults = value;
			}
		}

		public double MinThreshold
		{
			get
			{
				return this.minIllThreshold;
			}
			set
			{
				this.minIllThreshold = value;
			}
		}

		public double MaxThreshold
		{
			get
			{
				return this.maxIllThreshold;
			}
			set
			{
				this.maxIllThreshold = value;
			}
		}

		public int SDAIllumThresh
		{
			get
			{
				return this.sDAIllumThreshold;
			}
			set
			{
				this.sDAIllumThreshold = value;
			}
		}

		public int SDAPctHrThresh
		{
			get
			{
				return this.sDAPctHrThreshold;
			}
			set
			{
				this.sDAPctHrThreshold = value;
			}
		}

		public int SDA2PtThresh
		{
			get
			{
				return this.sDATwoPoints;
			}
			set
			{
				this.sDATwoPoints = value;
			}
		}

		public int SDA3PtThresh
		{
			get
			{
				return this.sDATrePoints;
			}
			set
			{
				this.sDATrePoints = value;
			}
		}

		public int ASEIllumThresh
		{
			get
			{
				return this.aSEIllumThresh;
			}
			set
			{
				this.aSEIllumThresh = value;
			}
		}

		public int ASENumHrThresh
		{
			get
			{
				return this.aSENumHrThresh;
			}
			set
			{
				this.aSENumHrThresh = value;
			}
		}

		public int ASEArPctThresh
		{
			get
			{
				return this.aSEFailThresh;
			}
			set
			{
				this.aSEFailThresh = value;
			}
		}

		public bool AltPointsUse
		{
			get
			{
				return this.altPointsUse;
			}
			set
			{
				this.altPointsUse = value;
			}
		}

		public int SolarAccessIllumThreshold
		{
			get
			{
				return this.solarAccessIllThrsh;
			}
			set
			{
				this.solarAccessIllThrsh = value;
			}
		}

		public int SolarAccessMinimumNmHours
		{
			get
			{
				return this.solarAccessMinHours;
			}
			set
			{
				this.solarAccessMinHours = value;
			}
		}

		/// <summary>
		/// Replaces any existing monitor. Jobs held by the old monitor are no longer visible
		/// through RDAJobMonitor after this call.
		/// </summary>
		public void InitJobMonitor()
		{
			this.jobMonitor = new JobMonitor.JobMonitor(messageTarget, 15000.0);
		}

		private static void JobsStatusCheck(string message)
		{
			string str = message;
		}

		/// <summary>
		/// For each monitored job, builds a RaasJobInfo with its id, its remote image URL and one
		/// RaasEnviroInfo per environment across all scenes and renderings. Each entry also gets
		/// one grid covering every floor in allFloors. Each finished RaasJobInfo is appended to
		/// analysisRunData.RaasJobInfos. An exception (an unparsable time, or ResultsDataMgr not
		/// set) stops the loop and returns false. Jobs appended before the failure stay in the
		/// list.
		/// </summary>
		private bool SaveRaaSJobsDataForRun()
		{
			bool success = true;
			try
			{
				foreach (RaasJob job in this.RDAJobMonitor.Jobs)
				{
					RaasJobInfo raasJobInfo = new RaasJobInfo();
					raasJobInfo.JobId = job.Id;
					raasJobInfo.SdfPath = job.FullImageRemoteUrl;
					foreach (Scene scene in job.Header.Scenes)
					{
						foreach (Rendering rendering in scene.Renderings)
						{
							foreach (InsightRaaS.Environment environment in rendering.ImageInfo.Energy.Environments)
							{
								RaasEnviroInfo raasEnviroInfo = new RaasEnviroInfo();
								// Time must match "yyyy-MM-dd H:mm:ss" exactly, with a
								// single-digit hour allowed. Otherwise ParseExact throws and the
								// whole save reports failure.
								DateTime dateTime = DateTime.ParseExact(environment.Time, "yyyy-MM-dd H:mm:ss", CultureInfo.InvariantCulture);
								raasEnviroInfo.Year = dateTime.Year;
								raasEnviroInfo.Month = dateTime.Month;
								raasEnviroInfo.Day = dateTime.Day;
								raasEnviroInfo.Hour = dateTime.Hour;
								raasEnviroInfo.Dni = Convert.ToInt32(environment.SkyModel.DNI);
								raasEnviroInfo.Dhi = Convert.ToInt32(environment.SkyModel.DHI);
								raasJobInfo.RaasEnvironments.Add(raasEnviroInfo);
							}
						}
					}
					RaasGridInfo raasGridInfo = new RaasGridInfo();
					// Every job gets the same floor set, the full allFloors list, not just the
					// floor paired with that job.
					raasGridInfo.RefObjects = this.ResultsDataMgr.GetFloorDataForXML(this.allFloors);
					raasGridInfo.AnalysisOffset = this.AnalysisPlaneHeightInFeet;
					raasJobInfo.RaasGrids.Add(raasGridInfo);
					this.analysisRunData.RaasJobInfos.Add(raasJobInfo);
				}
			}
			catch
			{
				success = false;
			}
			return success;
		}

		/// <summary>
		/// Resets the floor and job-info lists and replaces the monitor. This clears any previous
		/// pairing before SaveJobId starts filling both lists again.
		/// </summary>
		public void InitAnalysis()
		{
			this.allFloors = new List<ElementId>();
			this.floorJobsInfos = new List<FloorJobInfo>();
			this.InitJobMonitor();
		}

		/// <summary>
		/// Fills analysisRunData in order: type name, formatted start time, JSON, per-job data,
		/// then one new empty AnalysisResult. Each call appends job infos and a result again, so
		/// calling it twice duplicates entries.
		/// </summary>
		public void InitResultsForXML()
		{
			this.analysisRunData.AnalysisType = this.analysisType.ToString();
			this.analysisRunData.AnalysisDate = this.GetAnalysisTimeStamp();
			this.analysisRunData.JsonSubmittal = this.jsonSubmittal;
			this.SaveRaaSJobsDataForRun();
			this.analysisRunData.AnalysisResults.Add(new LAUtility.AnalysisResult());
		}

		/// <summary>
		/// Maps each listed quality to its localized display string. Any other value gives an empty
		/// string, which ToString would wrap as " ()".
		/// </summary>
		public string ConvertJobQualityToResourceString(CCManager.AnalysisQuality analysisQuality)
		{
			switch (analysisQuality)
			{
				case CCManager.AnalysisQuality.High:
					return ThresholdResultsResources.AnalysisQualityhigh;
				case CCManager.AnalysisQuality.Low:
					return ThresholdResultsResources.AnalysisQualitylow;
				case CCManager.AnalysisQuality.SDA:
					return ThresholdResultsResources.AnalysisQualitysDA;
				case CCManager.AnalysisQuality.SDA_HighRes:
					return ThresholdResultsResources.AnalysisQualitysDAhighres;
				case CCManager.AnalysisQuality.SDA_Insight:
					return ThresholdResultsResources.AnalysisQualitysDAinsight;
				case CCManager.AnalysisQuality.SDA_Insight_HighRes:
					return ThresholdResultsResources.AnalysisQualitysDAinsighthighres;
				case CCManager.AnalysisQuality.SolarAccess:
					return ThresholdResultsResources.AnalysisQualitySolarAccess;
				case CCManager.AnalysisQuality.FREE:
					return ThresholdResultsResources.AnalysisQualityFREE;
				case CCManager.AnalysisQuality.FULL:
					return ThresholdResultsResources.AnalysisQualityFull;
				case CCManager.AnalysisQuality.HALF:
					return ThresholdResultsResources.AnalysisQualityHalf;
				case CCManager.AnalysisQuality.QUARTER:
					return ThresholdResultsResources.AnalysisQualityQuarter;
				default:
					return "";
			}
		}

		public override string ToString()
		{
			if (!string.IsNullOrEmpty(this.AnalysisJobInfoStringOverride))
				return AnalysisJobInfoStringOverride;

			string displayText = string.Empty;
			// Placeholder runs are recognized by their GUID field holding one of these resource
			// strings. They are shown by that text alone, with no status or padding.
			if (this.documentGuid == ThresholdResultsResources.RunNewAnalysis || this.documentGuid == ThresholdResultsResources.EmptyAnalysis)
			{
				displayText = this.documentGuid;
			}
			else
			{
				string statusText = string.Empty;
                string status; 
				if (this.runStatus == AnalysisRunStatus.NotStarted)
				{
					statusText = "Queued";
				}
				else
				{
					int numJobs;
					int numProcessingJobs;
					int numJobsComplete;
					int numJobsError;
					int numUnknownJobs;
					this.GetJobStatusAll(out numJobs, out numProcessingJobs, out numJobsComplete, out numJobsError, out numUnknownJobs);
					// Every job falls into exactly one of the four counters, so the sum differs
					// from numJobs only when some jobs are Unknown. Either that case or an empty
					// monitor shows the "needs update" text instead of counts.
					bool needsUpdate = numUnknownJobs > 0 || numJobs == 0 || numJobs != numProcessingJobs + numJobsComplete + numJobsError;
					switch (this.runStatus)
					{
						case AnalysisRunStatus.NonOwner:
							status = string.Format(ThresholdResultsResources.StatusCompleteNonUser, analysisStartTime.ToString("MM\\/dd\\/yy HH:mm"));
							break;
						case AnalysisRunStatus.Processing:
							// Reports complete only when nothing is processing and every job has
							// ended. Otherwise it counts finished jobs, including failed ones. For
							// example, 2 complete, 1 failed and 1 rendering out of 4 formats the
							// processing text with 3 and 4.
							status = needsUpdate ? ThresholdResultsResources.StatusJobsNeedsUpdate : numProcessingJobs == 0 && numJobsComplete + numJobsError == numJobs ? string.Format( ThresholdResultsResources.StatusJobsComplete, numJobsComplete, numJobs) : string.Format( ThresholdResultsResources.StatusJobsProcessing, numJobsComplete + numJobsError, numJobs);
							break;
						case AnalysisRunStatus.Complete:
						case AnalysisRunStatus.CompleteWithErrors:
							status = needsUpdate ? ThresholdResultsResources.StatusJobsNeedsUpdate : string.Format(ThresholdResultsResources.StatusJobsComplete, numJobsComplete, numJobs);
							break;
						// A paid run shows the short start time. If any job failed or was
						// canceled, it uses the partial-completion text instead of the full one.
						case AnalysisRunStatus.Paid:
							if (numJobsError > 0)
                            {
								status = string.Format(ThresholdResultsResources.StatusJobsPartialCompleteAndPaid, analysisStartTime.ToString("MM\\/dd\\/yy HH:mm"));
								break;
							}
							status = string.Format(ThresholdResultsResources.StatusJobsCompleteAndPaid, analysisStartTime.ToString("MM\\/dd\\/yy HH:mm"));
							break;
						case AnalysisRunStatus.CompleteFailed:
							status = string.Format(ThresholdResultsResources.StatusJobsFailed, numJobsComplete, numJobs);
							break;
						default:
                            status = "";
							break;
					}
					statusText = status;
				}

				string qualitySuffix = "";
				// The quality suffix is added only for these four types and only when the user
				// gave no run name. A named run shows just its name.
				if (this.analysisType == AnalysisType.LEED2009 || this.analysisType == AnalysisType.None || this.analysisType == AnalysisType.LEEDv40 || this.analysisType == AnalysisType.DaylightFactor)
				{
					if (this.userRunName == string.Empty)
                    {
                        qualitySuffix = " (" + ConvertJobQualityToResourceString(jobQuality) + ")";
                    }
				}
				string inMemoryMark = "";
				string padding = "";

				if (this.inMemory)
				{
					inMemoryMark = "*";
				}

				// Display name for the type comes from AnalysisUtil's map. A non-empty user run
				// name replaces it on the next lines.
				string name = AnalysisUtil.AnalysisTypeDisplayNameMap[this.analysisType];


				if (!string.IsNullOrEmpty(this.userRunName))
					name = this.userRunName;

				TextFormatFlags flags = TextFormatFlags.NoPadding;
				Size proposedSize = new Size(int.MaxValue, int.MaxValue);

				// Hair spaces are thin enough that adding them one at a time can match a pixel
				// width closely.
				char hairSpace = (char) 0x200A;  // hair space used for padding

				// Reference label built from a starred sDAinsight name. Its measured width sets
				// the column where the status text begins, so every label is padded to at least
				// that width.
				string sampleText = "*" + AnalysisUtil.AnalysisTypeDisplayNameMap[AnalysisType.sDAinsight] + hairSpace + "       ";
				string runDescription = inMemoryMark + name + qualitySuffix + hairSpace + "       ";

				// measured with an end mark: Mono's TextRenderer leaves trailing white space (the padding) out
				Size sampleSize = TextRenderer.MeasureText(sampleText + "|", listFont, proposedSize, flags);
				Size descriptionSize = TextRenderer.MeasureText(runDescription + "|", listFont, proposedSize, flags);

				// Starts with a single hair space. If the description is already as wide as the
				// sample, the loop never runs and no further padding is added.
				padding = hairSpace.ToString();
				// Adds one hair space per pass and re-measures until the label reaches the sample
				// width. This lines up the status text in a list drawn with listFont.
				while (descriptionSize.Width < sampleSize.Width)
				{
					padding += hairSpace;
					runDescription = inMemoryMark + name + qualitySuffix + padding + "       ";
					descriptionSize = TextRenderer.MeasureText(runDescription + "|", listFont, proposedSize, flags);
				}

				displayText = runDescription + statusText;

			}



            return displayText;
		}

		/// <summary>
		/// Pairs floor index with job index and records the job id against that floor. It adds an
		/// entry only if no existing FloorJobInfo has the same job id, and returns true only when
		/// it added one. The index must be valid in both allFloors and the monitor's Jobs.
		/// </summary>
		public bool SaveJobId(int index)
		{
			bool jobIdSaved = false;
			ElementId floor = this.allFloors[index];
			RaasJob job = this.RDAJobMonitor.Jobs[index] as RaasJob;
			if (this.floorJobsInfos == null)
				this.floorJobsInfos = new List<FloorJobInfo>();
			if (!this.floorJobsInfos.Where(f => f.JobId == job.Id).Any())
			{
				this.floorJobsInfos.Add(new FloorJobInfo(job.Id, floor));
				jobIdSaved = true;
				RDALogger.LogMessage(RDALogger.ProcLog, "- Saving new JobId", 1, false);
			}
			return jobIdSaved;
		}

		/// <summary>
		/// For each Complete job, finds the first FloorJobInfo with the same job id. It copies the
		/// job's version, remote image URL and scene JSON into that entry and sets PathProcessed to
		/// false. Jobs in other states, or with no matching entry, are left alone. Any exception is
		/// logged and makes the method return false.
		/// </summary>
		public bool SaveRemoteImagePaths()
		{
			RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1, false);
			RDALogger.LogMessage(RDALogger.ProcLog, MethodBase.GetCurrentMethod().Name, 1, false);
			bool success = true;
			try
			{
				foreach (RaasJob job in this.RDAJobMonitor.Jobs)
				{
					if (job.CurrentCompletionState == JobBase.CompletionState.Complete)
					{
						for (int index = 0; index < this.floorJobsInfos.Count; ++index)
						{
							if (this.floorJobsInfos[index].JobId.CompareTo(job.Id) == 0)
							{
								this.floorJobsInfos[index].Version = job.Version;
								this.floorJobsInfos[index].JobPathInfo = job.FullImageRemoteUrl;
								this.floorJobsInfos[index].SceneJson = job.SceneJson;
								this.floorJobsInfos[index].PathProcessed = false;
								RDALogger.LogMessage(RDALogger.ProcLog, string.Format("- Saving job Version v{0}" , job.Version), 1, false);
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 1, false);
				RDALogger.LogMessage(RDALogger.ProcLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 1, false);
				RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.ExceptionLogMessage, ex.Message), 0, true);
				success = false;
			}
			RDALogger.LogMessage(RDALogger.MainLog, "- OK", 1, false);
			RDALogger.LogMessage(RDALogger.ProcLog, "- OK", 1, false);
			return success;
		}

		/// <summary>
		/// Takes the first job's version as the run version. Later jobs with a different version
		/// are only logged and do not change it: with versions 3, 3 and 2, the result is 3 plus one
		/// mismatch log line.
		/// </summary>
		public int SetResultsVersion()
		{
			try
			{
				this.version = (this.RDAJobMonitor.Jobs[0] as RaasJob).Version;
				int count = this.RDAJobMonitor.Jobs.Count;
				for (int index = 0; index < count; ++index)
				{
					RaasJob jobBase = this.RDAJobMonitor.Jobs[index] as RaasJob;
					if (jobBase.Version != this.version)
					{
						RDALogger.LogMessage(RDALogger.MainLog, "Job versions mismatch in " + MethodBase.GetCurrentMethod().Name, 1, false);
						RDALogger.LogMessage(RDALogger.ProcLog, "Job versions mismatch in " + MethodBase.GetCurrentMethod().Name, 1, false);
					}
				}
			}
			catch
			{
				this.version = 2;
			}
			RDALogger.LogMessage(RDALogger.MainLog, "Set runInfo Version to v" + this.version.ToString() + " in " + MethodBase.GetCurrentMethod().Name, 1, false);
			RDALogger.LogMessage(RDALogger.ProcLog, "Set runInfo Version to v" + this.version.ToString() + " in " + MethodBase.GetCurrentMethod().Name, 1, false);
			return this.version;
		}

		/// <summary>
		/// Returns false at the first job for this floor that is not Complete. A floor with no
		/// FloorJobInfo entries returns true. Each entry's job id must exist in the monitor, or
		/// First throws.
		/// </summary>
		public bool DidAllJobsForFloorSucceed(ElementId FloorId)
		{
			bool allSucceeded = true;
			using (IEnumerator<FloorJobInfo> enumerator = this.FloorJobsInfos.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					FloorJobInfo current = enumerator.Current;
					if (current.FloorId == FloorId)
					{
						bool jobComplete = (this.RDAJobMonitor.Jobs.Cast<RaasJob>().Where(j => j.Id == current.JobId).First()).CurrentCompletionState == JobBase.CompletionState.Complete;
						if (!jobComplete)
						{
							allSucceeded = false;
							break;
						}
					}
				}
			}
			RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + ": " + allSucceeded.ToString(),1, false);
			RDALogger.LogMessage(RDALogger.ProcLog, MethodBase.GetCurrentMethod().Name + ": " + allSucceeded.ToString(), 1, false);
			return allSucceeded;
		}

		/// <summary>
		/// Marks every job on the floor that is not Complete as Failed and returns how many were
		/// changed. Complete jobs are never touched, so calling it again counts only jobs that have
		/// since changed state.
		/// </summary>
		public int MarkAllJobsForFloorError(ElementId FloorId)
		{
			RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1, false);
			RDALogger.LogMessage(RDALogger.ProcLog, MethodBase.GetCurrentMethod().Name, 1, false);
			int failedCount = 0;
			int jobCount = this.RDAJobMonitor.Jobs.Count;
			// Enumerated by hand with a finally block that disposes the enumerator, just as a
			// using block would.
			IEnumerator<FloorJobInfo> enumerator = this.FloorJobsInfos.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					FloorJobInfo current = enumerator.Current;
					if (current.FloorId == FloorId)
					{
						RaasJob raasJob = this.RDAJobMonitor.Jobs.Cast<RaasJob>().Where(j => j.Id == current.JobId).First();
						if (raasJob.CurrentCompletionState != JobBase.CompletionState.Complete)
						{
							raasJob.CurrentCompletionState = JobBase.CompletionState.Failed;
							++failedCount;
						}
					}
				}
			}
			finally
			{
				enumerator?.Dispose();
			}
			return failedCount;
		}

		/// <summary>
		/// Every output starts at zero, so a null monitor reports all zeros. Queued, Submitted,
		/// Rendering and any state not listed count as processing. Failed and Canceled both count
		/// as errors. For example, 5 jobs with 2 Complete, 1 Canceled and 2 Rendering give 2
		/// complete, 1 error and 2 processing.
		/// </summary>
		public void GetJobStatusAll(out int numJobs, out int numProcessingJobs, out int numJobsComplete, out int numJobsError, out int numUnknownJobs)
		{
			numJobs = 0;
			numProcessingJobs = 0;
			numJobsComplete = 0;
			numJobsError = 0;
			numUnknownJobs = 0;
			if (this.RDAJobMonitor != null)
			{
				numJobs = this.RDAJobMonitor.Jobs.Count;
				foreach (JobBase job in this.RDAJobMonitor.Jobs)
				{
					switch (job.CurrentCompletionState)
					{
						case JobBase.CompletionState.Queued:
							++numProcessingJobs;
							break;
						case JobBase.CompletionState.Failed:
							++numJobsError;
							break;
						case JobBase.CompletionState.Unknown:
							++numUnknownJobs;
							break;
						case JobBase.CompletionState.Complete:
							++numJobsComplete;
							break;
						case JobBase.CompletionState.Submitted:
							++numProcessingJobs;
							break;
						case JobBase.CompletionState.Rendering:
							++numProcessingJobs;
							break;
						case JobBase.CompletionState.Canceled:
							++numJobsError;
							break;
						default:
							++numProcessingJobs;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Tries to cancel every job not already Complete, Failed or Unknown; a job already
		/// Canceled is tried again. It counts only jobs whose state reads Canceled right after
		/// TryCancel. An exception stops the loop silently, and the count so far is returned.
		/// </summary>
		public int CancelJobs()
		{
			int canceledCount = 0;
			int failedCount = 0;
			try
			{
				if (this.RDAJobMonitor != null)
				{
					foreach (RaasJob job in this.RDAJobMonitor.Jobs)
					{
						if (job.CurrentCompletionState != JobBase.CompletionState.Complete && job.CurrentCompletionState != JobBase.CompletionState.Failed && job.CurrentCompletionState != JobBase.CompletionState.Unknown)
						{
							job.TryCancel();
							if (job.CurrentCompletionState == JobBase.CompletionState.Canceled)
								++canceledCount;
							else if (job.CurrentCompletionState == JobBase.CompletionState.Failed)
								++failedCount;
						}
					}
				}
			}
			catch
			{
			}
			return canceledCount;
		}

		/// <summary>
		/// ResultsDataMgr must be assigned first, since each step calls into it. Each call receives
		/// this whole run, so the results dictionaries and settings should be complete beforehand.
		/// </summary>
		public void SaveResultsToAnalysisRunData()
		{
			// save whole building results setup
			this.resultsDataUtil.SaveResultSettingsForXML(this);
			// save point results
			this.resultsDataUtil.SaveLevelPointResultsForXML(this);
			// save room results
			this.resultsDataUtil.SaveLevelRoomResultsForXML(this);
			// save floor results
			this.resultsDataUtil.SaveLevelFloorResultsForXML(this);
		}
	}
}
