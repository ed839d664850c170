// Working replacement for the vendor's SDF library (SDF.Importer): reads an SDF result file
// (format and contract: SDF/SDFFile.cs).
using System.IO;

namespace SDF
{
    public static class Importer
    {
        /// <summary>Reads the SDF file at path.</summary>
        public static SDFFile Import(string path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                return new SDFFile(PlaneFileFormat.Read(reader));
            }
        }
    }
}
