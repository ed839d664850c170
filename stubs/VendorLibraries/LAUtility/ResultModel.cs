// Working replacement for the vendor's LAUtility library: the lighting-analysis results model (LAR) and
// run-info model that the add-in fills and that LARResultFileMgr / LARInfoFileMgr write as XML.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace LAUtility
{
    /// <summary>Root of a LAR results file.</summary>
    public class LightingAnalysisResults
    {
        public string CurrentModelName { get; set; }
        public string DocumentGuid { get; set; }
        public List<AnalysisRun> AnalysisRuns { get; set; } = new List<AnalysisRun>();
    }

    /// <summary>Root of a LAR info file: what is needed to fetch a run's results again.</summary>
    public class LightingAnalysisInfo
    {
        public string WeatherStationId { get; set; }
        public string RevitModelName { get; set; }
        public string JsonSubmittal { get; set; }
        public List<FloorJobMap> FloorToJobIdMaps { get; set; } = new List<FloorJobMap>();
    }

    /// <summary>Which rendering job computed a floor.</summary>
    public class FloorJobMap
    {
        public FloorJobMap() { }

        public FloorJobMap(long floorId, string jobId)
        {
            FloorId = floorId;
            JobId = jobId;
        }

        [XmlAttribute] public long FloorId { get; set; }
        [XmlAttribute] public string JobId { get; set; }
    }

    /// <summary>Where the run was analysed.</summary>
    public class RunLocation
    {
        public string PlaceName { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double TimeZone { get; set; }
    }

    /// <summary>One analysis run: its submission, its rendering jobs and its results.</summary>
    public class AnalysisRun
    {
        public AnalysisRun() { }

        /// <summary>A deep copy of other.</summary>
        public AnalysisRun(AnalysisRun other)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AnalysisRun));
            AnalysisRun copy;
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, other);
                using (StringReader reader = new StringReader(writer.ToString()))
                {
                    copy = (AnalysisRun)serializer.Deserialize(reader);
                }
            }
            RevitModelName = copy.RevitModelName;
            WeatherStationId = copy.WeatherStationId;
            LocationInfo = copy.LocationInfo;
            AnalysisType = copy.AnalysisType;
            AnalysisDate = copy.AnalysisDate;
            JsonSubmittal = copy.JsonSubmittal;
            RaasJobInfos = copy.RaasJobInfos;
            AnalysisResults = copy.AnalysisResults;
        }

        public string RevitModelName { get; set; }
        public string WeatherStationId { get; set; }
        public RunLocation LocationInfo { get; set; } = new RunLocation();
        public string AnalysisType { get; set; }
        public string AnalysisDate { get; set; }
        public string JsonSubmittal { get; set; }
        public List<RaasJobInfo> RaasJobInfos { get; set; } = new List<RaasJobInfo>();
        public List<AnalysisResult> AnalysisResults { get; set; } = new List<AnalysisResult>();
    }

    /// <summary>A rendering job of a run: its result path, skies and grids.</summary>
    public class RaasJobInfo
    {
        public string JobId { get; set; }
        public string SdfPath { get; set; }
        public List<RaasEnviroInfo> RaasEnvironments { get; set; } = new List<RaasEnviroInfo>();
        public List<RaasGridInfo> RaasGrids { get; set; } = new List<RaasGridInfo>();
    }

    /// <summary>One sky (hour) of a job.</summary>
    public class RaasEnviroInfo
    {
        [XmlAttribute] public int Year { get; set; }
        [XmlAttribute] public int Month { get; set; }
        [XmlAttribute] public int Day { get; set; }
        [XmlAttribute] public int Hour { get; set; }
        [XmlAttribute] public int Dni { get; set; }
        [XmlAttribute] public int Dhi { get; set; }
    }

    /// <summary>The analysis grids of a job: the floors and the plane height above them.</summary>
    public class RaasGridInfo
    {
        public double AnalysisOffset { get; set; }
        public List<RefObject> RefObjects { get; set; } = new List<RefObject>();
    }

    /// <summary>A model element (floor) the grid lies on, with its surfaces.</summary>
    public class RefObject
    {
        public string ObjectId { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        public string LevelId { get; set; }
        public string LevelName { get; set; }
        public List<RefSurface> RefSurfaces { get; set; } = new List<RefSurface>();
    }

    /// <summary>A surface given by its loops.</summary>
    public class RefSurface
    {
        public RefSurface() { }
        public RefSurface(List<PolyLoop> polyLoops) { PolyLoops = polyLoops; }

        public List<PolyLoop> PolyLoops { get; set; } = new List<PolyLoop>();
    }

    /// <summary>A closed loop of points.</summary>
    public class PolyLoop
    {
        public PolyLoop() { }
        public PolyLoop(List<CartesianPoint> points) { Points = points; }

        public List<CartesianPoint> Points { get; set; } = new List<CartesianPoint>();
    }

    /// <summary>A point (feet).</summary>
    public class CartesianPoint
    {
        public CartesianPoint() { }
        public CartesianPoint(double x, double y, double z) { X = x; Y = y; Z = z; }

        [XmlAttribute] public double X { get; set; }
        [XmlAttribute] public double Y { get; set; }
        [XmlAttribute] public double Z { get; set; }
    }

    /// <summary>The results of a run: its thresholds, and building, level, room and floor results.</summary>
    public class AnalysisResult
    {
        public string ResultType { get; set; }
        public double MinIllumThreshold { get; set; }
        public double MaxIllumThreshold { get; set; }
        public int Percent1ptThreshold { get; set; }
        public int Percent2ptThreshold { get; set; }
        public int Percent3ptThreshold { get; set; }
        public int PercentAseFailThreshold { get; set; }
        public int MinSolarAccessHours { get; set; }
        public int DirectSolarIllumThreshold { get; set; }
        public int SdaIllumThreshold { get; set; }
        public int AseIllumThreshold { get; set; }
        public int SdaHrsThreshold { get; set; }
        public int AseHrsThreshold { get; set; }
        public List<Result> BuildingResults { get; set; } = new List<Result>();
        public List<BuildingLevel> BuildingLevels { get; set; } = new List<BuildingLevel>();
    }

    /// <summary>The results of a level.</summary>
    public class BuildingLevel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public double Elevation { get; set; }
        public List<Result> LevelResults { get; set; } = new List<Result>();
        public List<PointResult> PointResults { get; set; } = new List<PointResult>();
        public List<RoomObject> Rooms { get; set; } = new List<RoomObject>();
        public List<LevelRefObject> LevelRefObjects { get; set; } = new List<LevelRefObject>();
    }

    /// <summary>The results of a room.</summary>
    public class RoomObject
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IncludeInDaylighting { get; set; }
        public bool AutomatedShades { get; set; }
        public double RoomArea { get; set; }
        public List<Result> Results { get; set; } = new List<Result>();
        public List<PointResult> PointResults { get; set; } = new List<PointResult>();
    }

    /// <summary>The results of a floor of a level.</summary>
    public class LevelRefObject
    {
        public string Id { get; set; }
        public List<Result> Results { get; set; } = new List<Result>();
        public List<PointResult> PointResults { get; set; } = new List<PointResult>();
    }

    /// <summary>The values at one grid point.</summary>
    public class PointResult
    {
        public PointResult() { }
        public PointResult(double x, double y, double z) { X = x; Y = y; Z = z; }

        [XmlAttribute] public double X { get; set; }
        [XmlAttribute] public double Y { get; set; }
        [XmlAttribute] public double Z { get; set; }
        public List<Result> Values { get; set; } = new List<Result>();
    }

    /// <summary>A named value.</summary>
    public class Result
    {
        public Result() { }
        public Result(string name, double value) { Name = name; Value = value; }

        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Description { get; set; }
        [XmlAttribute] public string Unit { get; set; }
        [XmlAttribute] public double Value { get; set; }
    }
}
