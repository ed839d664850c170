// Stand-in for the cloud rendering service (RaaS) behind InsightRaaS.RaaSClient: the remote side, kept in a
// local folder (environment variable LIGHTING_RAAS_RESULTS, default <temp>/LightingRaaS) so that jobs
// survive the session that submitted them:
//   uploads/<uploadId>.spd, uploads/<uploadId>.header.json   what was uploaded and submitted
//   jobs/<jobId>.json                                          a job: its rendering, state and result
//   results/<jobId>.sdf | results/<jobId>.exr                  a job's result file (SDF/EXR writers)
// A job moves on one step each time it is polled: Queued -> Running -> Complete; it can be cancelled while
// queued or running. It answers one request on its jobs at a time (the job monitor's timer and the add-in
// both poll). On completing, it computes its result:
// - version 2 (EXR) when the header's ProductVersion major number is 4 or more, else 1 (SDF);
// - the points of the rendering's sensor grid (one point at the centre of each of its cells);
// - for each environment, in order, one plane: daylight enters from the facade, the edge of the floor slab
//   under the point (floors of the uploaded SPD at that elevation taken together; the grid's own edge when
//   no floor is under the point), and falls off with the distance d (feet) from it:
//     lux = 110 lm/W × GHI × 0.1 × exp(-d / 10 ft)   (0.1: what the facade lets in; 10 ft: depth)
//     and for "DaylightFactor" skies the daylight factor in percent, 100 × 0.1 × exp(-d / 10 ft);
//   stored as R = G = B = value, so 0.2126 R + 0.7152 G + 0.0722 B = value;
// - planes as the SDF/EXR contract says: plane i holds environment i ("FOREGROUND_RGB_F" / "result"),
//   plane 0 also the positions ("POSITION_XYZ_F" / "position").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace InsightRaaS
{
    internal static class RenderService
    {
        internal const string ResultsFolderVariable = "LIGHTING_RAAS_RESULTS";

        private const double DaylightEfficacy = 110.0;
        private const double FacadeTransmittance = 0.1;
        private const double DaylightDepthFeet = 10.0;

        internal enum State
        {
            Queued,
            Running,
            Complete,
            Canceled,
            Failed
        }

        /// <summary>A job as the service keeps it.</summary>
        internal class ServiceJob
        {
            public string JobId { get; set; }
            public string UploadId { get; set; }
            public int SceneIndex { get; set; }
            public int RenderingIndex { get; set; }
            public RaasJob.JobType Type { get; set; }
            public string SceneJson { get; set; }
            public State State { get; set; }
            public int Version { get; set; }
            public string ResultFile { get; set; }
            /// <summary>Where the result is: the .sdf path (v1), or {"JobId","ResultFile"} text (v2).</summary>
            public string FullImageRemoteUrl { get; set; }
            public string Error { get; set; }
        }

        /// <summary>The service's folder.</summary>
        internal static string Root
        {
            get
            {
                string root = System.Environment.GetEnvironmentVariable(ResultsFolderVariable);
                return string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "LightingRaaS") : root;
            }
        }

        /// <summary>Stores the uploaded SPD and the submitted header; returns the upload id.</summary>
        internal static string Upload(string spd, RenderHeader header)
        {
            string uploadId = Guid.NewGuid().ToString();
            string folder = Folder("uploads");
            File.WriteAllText(Path.Combine(folder, uploadId + ".spd"), spd ?? string.Empty);
            File.WriteAllText(Path.Combine(folder, uploadId + ".header.json"), JSONHelper.ToJson(header));
            return uploadId;
        }

        /// <summary>Queues a job for one rendering of the uploaded header.</summary>
        internal static ServiceJob Submit(string uploadId, RenderHeader header, int sceneIndex, int renderingIndex)
        {
            Scene scene = header.Scenes[sceneIndex];
            Rendering rendering = scene.Renderings[renderingIndex];
            ServiceJob job = new ServiceJob
            {
                JobId = Guid.NewGuid().ToString(),
                UploadId = uploadId,
                SceneIndex = sceneIndex,
                RenderingIndex = renderingIndex,
                Type = rendering.ImageInfo.Energy != null ? RaasJob.JobType.Energy : RaasJob.JobType.Illuminance,
                SceneJson = JSONHelper.ToJson(new Scene { SceneInfo = scene.SceneInfo, Renderings = new List<Rendering> { rendering } }),
                State = State.Queued
            };
            Save(job);
            return job;
        }

        /// <summary>The job, or null when the service has no job of that id.</summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static ServiceJob Find(string jobId)
        {
            if (string.IsNullOrEmpty(jobId) || jobId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return null;
            }
            string path = JobPath(jobId);
            return File.Exists(path) ? JsonConvert.DeserializeObject<ServiceJob>(File.ReadAllText(path)) : null;
        }

        /// <summary>Answers a status request: moves the job on one step; null for an unknown job.</summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static ServiceJob Poll(string jobId)
        {
            ServiceJob job = Find(jobId);
            if (job == null)
            {
                return null;
            }
            if (job.State == State.Queued)
            {
                job.State = State.Running;
                Save(job);
            }
            else if (job.State == State.Running)
            {
                try
                {
                    ComputeResult(job);
                    job.State = State.Complete;
                }
                catch (Exception e)
                {
                    job.State = State.Failed;
                    job.Error = "Rendering failed: " + e.Message;
                }
                Save(job);
            }
            return job;
        }

        /// <summary>Cancels a queued or running job; null for an unknown job.</summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static ServiceJob Cancel(string jobId)
        {
            ServiceJob job = Find(jobId);
            if (job != null && (job.State == State.Queued || job.State == State.Running))
            {
                job.State = State.Canceled;
                Save(job);
            }
            return job;
        }

        /// <summary>The header submitted with the upload.</summary>
        internal static RenderHeader LoadHeader(string uploadId)
        {
            return JSONHelper.FromJson(new RenderHeader(), File.ReadAllText(Path.Combine(Folder("uploads"), uploadId + ".header.json")));
        }

        private static void ComputeResult(ServiceJob job)
        {
            RenderHeader header = LoadHeader(job.UploadId);
            Rendering rendering = header.Scenes[job.SceneIndex].Renderings[job.RenderingIndex];
            Energy energy = rendering.ImageInfo.Energy;
            if (energy == null || energy.Sensors == null || energy.Sensors.Count == 0)
            {
                throw new InvalidOperationException("the rendering has no sensor grid");
            }
            if (energy.Environments == null || energy.Environments.Count == 0)
            {
                throw new InvalidOperationException("the rendering has no environments");
            }
            SpdModel spd = JsonConvert.DeserializeObject<SpdModel>(File.ReadAllText(Path.Combine(Folder("uploads"), job.UploadId + ".spd")));
            List<SpdElement> floors = spd?.Floors ?? new List<SpdElement>();

            // A rendering carries one sensor grid (LightAnalysis.Setup.cs MakeRenderingFromBoundingBox).
            Sensor sensor = energy.Sensors[0];
            double[] bottomLeft = ParsePoint(sensor.BottomLeft);
            double[] bottomRight = ParsePoint(sensor.BottomRight);
            double[] topLeft = ParsePoint(sensor.TopLeft);
            int rows = Math.Max(0, sensor.GridHeight);
            int cols = Math.Max(0, sensor.GridWidth);
            double width = Distance(bottomLeft, bottomRight);
            double height = Distance(bottomLeft, topLeft);

            float[,,] positions = new float[rows, cols, 3];
            double[,] falloff = new double[rows, cols];
            for (int k = 0; k < rows; k++)
            {
                double v = (k + 0.5) / rows;
                for (int p = 0; p < cols; p++)
                {
                    double u = (p + 0.5) / cols;
                    double[] point = new double[3];
                    for (int c = 0; c < 3; c++)
                    {
                        point[c] = bottomLeft[c] + u * (bottomRight[c] - bottomLeft[c]) + v * (topLeft[c] - bottomLeft[c]);
                        positions[k, p, c] = (float)point[c];
                    }
                    double gridEdge = Math.Min(Math.Min(u * width, (1 - u) * width), Math.Min(v * height, (1 - v) * height));
                    falloff[k, p] = Math.Exp(-FacadeDistance(floors, point, gridEdge) / DaylightDepthFeet);
                }
            }

            job.Version = ResultVersion(header.ProductVersion);
            string positionKey = job.Version == 1 ? "POSITION_XYZ_F" : "position";
            string resultKey = job.Version == 1 ? "FOREGROUND_RGB_F" : "result";
            List<IDictionary<string, float[,,]>> planes = new List<IDictionary<string, float[,,]>>();
            for (int i = 0; i < energy.Environments.Count; i++)
            {
                SkyModel sky = energy.Environments[i].SkyModel;
                bool daylightFactor = string.Equals(sky?.Type, "DaylightFactor", StringComparison.OrdinalIgnoreCase);
                double atFacade = daylightFactor ? 100.0 * FacadeTransmittance : DaylightEfficacy * (sky?.GHI ?? 0.0) * FacadeTransmittance;
                float[,,] values = new float[rows, cols, 3];
                for (int k = 0; k < rows; k++)
                {
                    for (int p = 0; p < cols; p++)
                    {
                        float value = (float)(atFacade * falloff[k, p]);
                        values[k, p, 0] = value;
                        values[k, p, 1] = value;
                        values[k, p, 2] = value;
                    }
                }
                Dictionary<string, float[,,]> plane = new Dictionary<string, float[,,]> { { resultKey, values } };
                if (i == 0)
                {
                    plane.Add(positionKey, positions);
                }
                planes.Add(plane);
            }

            string resultFile = Path.Combine(Folder("results"), job.JobId + (job.Version == 1 ? ".sdf" : ".exr"));
            if (job.Version == 1)
            {
                SDF.SDFFile.Write(resultFile, planes);
                job.FullImageRemoteUrl = resultFile;
            }
            else
            {
                EXR.EXRFile.Write(resultFile, planes);
                job.FullImageRemoteUrl = new JObject { { "JobId", job.JobId }, { "ResultFile", resultFile } }.ToString(Formatting.None);
            }
            job.ResultFile = resultFile;
        }

        /// <summary>2 (EXR) when the product's major version is 4 or more, 1 (SDF) below; 2 when it has none.</summary>
        private static int ResultVersion(string productVersion)
        {
            double major;
            if (productVersion != null && double.TryParse(productVersion.Split('.')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out major))
            {
                return major >= 4 ? 2 : 1;
            }
            return 2;
        }

        /// <summary>
        /// Distance in feet from the point to the facade: to the edge of the floors at the elevation of the
        /// highest floor under the point, walking across floors that adjoin. gridEdge when no floor is under it.
        /// </summary>
        private static double FacadeDistance(List<SpdElement> floors, double[] point, double gridEdge)
        {
            double x = point[0], y = point[1];
            SpdElement under = floors
                .Where(f => f.Min[0] <= x && x <= f.Max[0] && f.Min[1] <= y && y <= f.Max[1] && f.Max[2] <= point[2] + 1e-6)
                .OrderByDescending(f => f.Max[2])
                .FirstOrDefault();
            if (under == null)
            {
                return gridEdge;
            }
            List<SpdElement> level = floors.Where(f => Math.Abs(f.Max[2] - under.Max[2]) < 0.5).ToList();
            double plusX = Walk(level, under, 0, +1, y) - x;
            double minusX = x - Walk(level, under, 0, -1, y);
            double plusY = Walk(level, under, 1, +1, x) - y;
            double minusY = y - Walk(level, under, 1, -1, x);
            return Math.Max(0.0, Math.Min(Math.Min(plusX, minusX), Math.Min(plusY, minusY)));
        }

        /// <summary>The coordinate (axis 0: x, 1: y) where walking from the floor in the direction leaves the floors.</summary>
        private static double Walk(List<SpdElement> level, SpdElement start, int axis, int direction, double across)
        {
            int other = 1 - axis;
            double edge = direction > 0 ? start.Max[axis] : start.Min[axis];
            for (int guard = 0; guard < level.Count; guard++)
            {
                double beyond = edge + direction * 1e-3;
                SpdElement next = level.FirstOrDefault(f => f.Min[axis] <= beyond && beyond <= f.Max[axis]
                    && f.Min[other] <= across && across <= f.Max[other]);
                if (next == null)
                {
                    break;
                }
                edge = direction > 0 ? next.Max[axis] : next.Min[axis];
            }
            return edge;
        }

        private static double[] ParsePoint(string text)
        {
            string[] parts = (text ?? string.Empty).Split(' ');
            double[] point = new double[3];
            for (int c = 0; c < 3 && c < parts.Length; c++)
            {
                double.TryParse(parts[c], NumberStyles.Float, CultureInfo.InvariantCulture, out point[c]);
            }
            return point;
        }

        private static double Distance(double[] a, double[] b)
        {
            return Math.Sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]) + (a[2] - b[2]) * (a[2] - b[2]));
        }

        private static void Save(ServiceJob job)
        {
            File.WriteAllText(JobPath(job.JobId), JsonConvert.SerializeObject(job, Formatting.Indented));
        }

        private static string JobPath(string jobId)
        {
            return Path.Combine(Folder("jobs"), jobId + ".json");
        }

        private static string Folder(string name)
        {
            string folder = Path.Combine(Root, name);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
