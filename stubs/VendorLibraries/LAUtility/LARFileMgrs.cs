// Working replacement for the vendor's LAUtility library: the local Lighting Analysis folder and the
// writers of LAR result files (XML), LAR CSV files, SPD exports, LAR info files (XML), and the local
// copies of SDF result files.
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace LAUtility
{
    /// <summary>The local Lighting Analysis folder and the LAR info files.</summary>
    public static class LARInfoFileMgr
    {
        /// <summary>&lt;LocalApplicationData&gt;/Autodesk/LightingAnalysis, created when missing.</summary>
        public static string GetDefaultLAPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", "LightingAnalysis");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Writes info as XML to &lt;dir&gt;/&lt;prefix&gt;_&lt;timestamp&gt;_LARInfo.xml (dir: userDir, or the default folder when empty); returns the path.</summary>
        public static string SaveLARInfoFile(LightingAnalysisInfo info, string prefix, string timestamp, string userDir)
        {
            string path = Path.Combine(LARFileNames.Folder(userDir), LARFileNames.Clean(prefix + "_" + timestamp + "_LARInfo.xml"));
            LARFileNames.WriteXml(path, info);
            return path;
        }
    }

    /// <summary>Writers of LAR result files and exports.</summary>
    public static class LARResultFileMgr
    {
        /// <summary>Writes results as XML to &lt;dir&gt;/&lt;model&gt;_&lt;prefix&gt;_&lt;timestamp&gt;_LAR.xml; returns the path.</summary>
        public static string SaveLARResultFile(LightingAnalysisResults results, string prefix, string timestamp, string userDir)
        {
            string path = Path.Combine(LARFileNames.Folder(userDir), LARFileNames.Clean(results.CurrentModelName + "_" + prefix + "_" + timestamp + "_LAR.xml"));
            LARFileNames.WriteXml(path, results);
            return path;
        }

        /// <summary>Writes the CSV text to &lt;dir&gt;/&lt;model&gt;_&lt;prefix&gt;_&lt;timestamp&gt;.csv; returns the path.</summary>
        public static string SaveLARCsvFile(LightingAnalysisResults results, string csv, string prefix, string timestamp, string userDir)
        {
            string path = Path.Combine(LARFileNames.Folder(userDir), LARFileNames.Clean(results.CurrentModelName + "_" + prefix + "_" + timestamp + ".csv"));
            File.WriteAllText(path, csv, Encoding.UTF8);
            return path;
        }

        /// <summary>Writes the SPD text to &lt;dir&gt;/&lt;model&gt;.spd; returns the path.</summary>
        public static string SaveRaasSpdToFile(LightingAnalysisResults results, string spd, string userDir)
        {
            string path = Path.Combine(LARFileNames.Folder(userDir), LARFileNames.Clean(results.CurrentModelName + ".spd"));
            File.WriteAllText(path, spd, Encoding.UTF8);
            return path;
        }
    }

    /// <summary>Local copies of the SDF result files of version-1 jobs.</summary>
    public static class SDFFileMgr
    {
        /// <summary>
        /// Copies the job's result file (remotePath: a local path written by the rendering service) to
        /// &lt;default folder&gt;/SdfCache/&lt;jobId&gt;.sdf and returns that path; when the file cannot be had,
        /// returns a text starting with "Error".
        /// </summary>
        public static string GetLocalCopyOfSdfFile(string remotePath, string jobId)
        {
            if (string.IsNullOrEmpty(remotePath) || !File.Exists(remotePath))
                return "Error: no result file for job " + jobId + " at '" + remotePath + "'";
            string dir = Path.Combine(LARInfoFileMgr.GetDefaultLAPath(), "SdfCache");
            Directory.CreateDirectory(dir);
            string local = Path.Combine(dir, LARFileNames.Clean(jobId + ".sdf"));
            if (Path.GetFullPath(local) != Path.GetFullPath(remotePath))
                File.Copy(remotePath, local, true);
            return local;
        }
    }

    internal static class LARFileNames
    {
        public static string Folder(string userDir)
        {
            string dir = string.IsNullOrEmpty(userDir) ? LARInfoFileMgr.GetDefaultLAPath() : userDir;
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>The file name with characters a file name cannot hold replaced by '_'.</summary>
        public static string Clean(string fileName)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                fileName = fileName.Replace(c, '_');
            return fileName;
        }

        public static void WriteXml<T>(string path, T data)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8))
            {
                serializer.Serialize(writer, data);
            }
        }
    }
}
