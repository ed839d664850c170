// Working replacement for the vendor's LAUtility library (CSVExportUtil): CSV point exports written to
// <LocalApplicationData>/Autodesk/LightingAnalysis/Exports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LAUtility
{
    public static class CSVExportUtil
    {
        private static string fileName;

        /// <summary>The folder the exports go to (created when missing).</summary>
        private static string GetExportFolder()
        {
            string dir = Path.Combine(LARInfoFileMgr.GetDefaultLAPath(), "Exports");
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Sets the next export's file name to &lt;name&gt;_&lt;suffix&gt;.csv; false when name is empty.</summary>
        public static bool SetFileName(string name, string suffix)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            fileName = LARFileNames.Clean(string.IsNullOrEmpty(suffix) ? name + ".csv" : name + "_" + suffix + ".csv");
            return true;
        }

        /// <summary>Full path of the file named by the last SetFileName.</summary>
        public static string GetFilePath()
        {
            return Path.Combine(GetExportFolder(), fileName);
        }

        /// <summary>Writes rows to a CSV file (RFC 4180 quoting), replacing the file.</summary>
        public class CsvFileWriter : IDisposable
        {
            private readonly StreamWriter writer;

            public CsvFileWriter(string path)
            {
                writer = new StreamWriter(path, false, Encoding.UTF8);
            }

            public void WriteRow(IEnumerable<string> row)
            {
                writer.WriteLine(string.Join(",", row.Select(Quote)));
            }

            private static string Quote(string field)
            {
                if (field == null)
                    return "";
                if (field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                    return field;
                return "\"" + field.Replace("\"", "\"\"") + "\"";
            }

            public void Dispose()
            {
                writer.Dispose();
            }
        }
    }
}
