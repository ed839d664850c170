// Working replacement for the vendor's EXR library (EXR.Importer): fetches and reads the result of a
// version-2 job from its result-info JSON (contract: EXR/EXRFile.cs).
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using SDF;

namespace EXR
{
    public static class Importer
    {
        /// <summary>
        /// Reads the result file named by resultInfo ({"JobId":"<id>","ResultFile":"<path>"}).
        /// When the file is gone, &lt;saveLocalPath&gt;/&lt;JobId&gt;.exr is read instead (a recorded study).
        /// </summary>
        /// <param name="timeDownload">Milliseconds taken to fetch the file (and save its local copy).</param>
        /// <param name="timeProcess">Milliseconds taken to decode it.</param>
        /// <param name="verbose">Write the timings to the trace.</param>
        /// <param name="saveLocal">Copy the raw file into saveLocalPath as &lt;JobId&gt;.exr.</param>
        public static EXRFile Import(string resultInfo, out double timeDownload, out double timeProcess, bool verbose, bool saveLocal, string saveLocalPath)
        {
            JObject info = JObject.Parse(resultInfo);
            string jobId = (string)info["JobId"];
            string resultFile = (string)info["ResultFile"];
            string localCopy = string.IsNullOrEmpty(saveLocalPath) ? null : Path.Combine(saveLocalPath, jobId + ".exr");

            Stopwatch sw = Stopwatch.StartNew();
            if (!File.Exists(resultFile) && localCopy != null && File.Exists(localCopy))
                resultFile = localCopy;
            byte[] raw = File.ReadAllBytes(resultFile);
            if (saveLocal && localCopy != null && Path.GetFullPath(localCopy) != Path.GetFullPath(resultFile))
            {
                Directory.CreateDirectory(saveLocalPath);
                File.WriteAllBytes(localCopy, raw);
            }
            sw.Stop();
            timeDownload = sw.Elapsed.TotalMilliseconds;

            sw.Restart();
            EXRFile file;
            using (StreamReader reader = new StreamReader(new MemoryStream(raw)))
            {
                file = new EXRFile(PlaneFileFormat.Read(reader));
            }
            sw.Stop();
            timeProcess = sw.Elapsed.TotalMilliseconds;

            if (verbose)
                Trace.WriteLine("EXR import of job " + jobId + ": fetch " + timeDownload.ToString("F0") + " ms, decode " + timeProcess.ToString("F0") + " ms");
            return file;
        }
    }
}
