// Working replacement for the vendor's SDF library (SDF.SDFFile): a result file of version-1 (SDF) jobs,
// read back into planes of float3 channels.
//
// Result-file contract (the rendering-service stand-in, InsightRaaS.RaasJob, writes through SDFFile.Write):
// - SDFFile.Write(path, planes): planes[i] maps a channel name to float[rows, cols, 3]
//   (row k, column p, component c); all channels of a file have the same rows and cols.
// - A version-1 job's FullImageRemoteUrl is the full path of its .sdf file.
// - Plane i holds "FOREGROUND_RGB_F" = the RGB result of environment i (i from 0); plane 0 also holds
//   "POSITION_XYZ_F" = the x, y, z (feet) of each grid point. Illuminance = 0.2126 R + 0.7152 G + 0.0722 B.
// - GetPlaneResolution(i) returns { cols, rows }: [0] is the width (second index of Data), [1] the height
//   (first index of Data), as DaylightingResultsManager reads it.
// - File format (shared with EXR.EXRFile): JSON text
//   {"Planes":[{"<channel>":{"Rows":r,"Cols":c,"Data":"<base64 of r*c*3 float32, little-endian, row-major>"}, ...}, ...]}
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SDF
{
    /// <summary>An SDF result file: its planes of channels.</summary>
    public class SDFFile
    {
        public SDFFile(PlaneList planes)
        {
            Planes = planes;
        }

        /// <summary>The planes, indexed by plane number; each maps a channel name to its data.</summary>
        public PlaneList Planes { get; }

        /// <summary>{ cols, rows } of the plane.</summary>
        public uint[] GetPlaneResolution(uint plane)
        {
            return Planes.GetResolution(plane);
        }

        /// <summary>Writes planes (channel name -> float[rows, cols, 3]) to an SDF file.</summary>
        public static void Write(string path, IList<IDictionary<string, float[,,]>> planes)
        {
            PlaneFileFormat.Write(path, planes);
        }
    }

    /// <summary>One channel of a plane: rows x cols float3 samples, kept encoded until made into plane data.</summary>
    public class PlaneChannel
    {
        public PlaneChannel(string name, int rows, int cols, byte[] data)
        {
            Name = name;
            Rows = rows;
            Cols = cols;
            Data = data;
        }

        public string Name { get; }
        public int Rows { get; }
        public int Cols { get; }

        /// <summary>rows * cols * 3 float32, little-endian, row-major.</summary>
        public byte[] Data { get; }
    }

    /// <summary>The planes of a result file, indexed by plane number.</summary>
    public class PlaneList : IEnumerable<Dictionary<string, PlaneChannel>>
    {
        private readonly List<Dictionary<string, PlaneChannel>> planes;

        public PlaneList(List<Dictionary<string, PlaneChannel>> planes)
        {
            this.planes = planes;
        }

        public int Count => planes.Count;

        public Dictionary<string, PlaneChannel> this[uint index] => planes[(int)index];

        /// <summary>{ cols, rows } of the plane's channels.</summary>
        public uint[] GetResolution(uint index)
        {
            foreach (PlaneChannel channel in planes[(int)index].Values)
            {
                return new uint[] { (uint)channel.Cols, (uint)channel.Rows };
            }
            return new uint[] { 0, 0 };
        }

        public IEnumerator<Dictionary<string, PlaneChannel>> GetEnumerator() => planes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => planes.GetEnumerator();
    }

    /// <summary>Reads and writes the plane file format that SDF and EXR result files share.</summary>
    public static class PlaneFileFormat
    {
        public static void Write(string path, IList<IDictionary<string, float[,,]>> planes)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            using (StreamWriter stream = new StreamWriter(path))
            using (JsonTextWriter writer = new JsonTextWriter(stream))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("Planes");
                writer.WriteStartArray();
                foreach (IDictionary<string, float[,,]> plane in planes)
                {
                    writer.WriteStartObject();
                    foreach (KeyValuePair<string, float[,,]> channel in plane)
                    {
                        float[,,] values = channel.Value;
                        if (values.GetLength(2) != 3)
                            throw new ArgumentException("Channel " + channel.Key + " must be float[rows, cols, 3].");
                        byte[] bytes = new byte[values.Length * sizeof(float)];
                        Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
                        writer.WritePropertyName(channel.Key);
                        writer.WriteStartObject();
                        writer.WritePropertyName("Rows");
                        writer.WriteValue(values.GetLength(0));
                        writer.WritePropertyName("Cols");
                        writer.WriteValue(values.GetLength(1));
                        writer.WritePropertyName("Data");
                        writer.WriteValue(Convert.ToBase64String(bytes));
                        writer.WriteEndObject();
                    }
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
        }

        public static PlaneList Read(TextReader text)
        {
            JObject root;
            using (JsonTextReader reader = new JsonTextReader(text))
            {
                root = JObject.Load(reader);
            }
            List<Dictionary<string, PlaneChannel>> planes = new List<Dictionary<string, PlaneChannel>>();
            foreach (JObject plane in (JArray)root["Planes"])
            {
                Dictionary<string, PlaneChannel> channels = new Dictionary<string, PlaneChannel>();
                foreach (JProperty property in plane.Properties())
                {
                    JObject channel = (JObject)property.Value;
                    int rows = (int)channel["Rows"];
                    int cols = (int)channel["Cols"];
                    byte[] data = Convert.FromBase64String((string)channel["Data"]);
                    if (data.Length != rows * cols * 3 * sizeof(float))
                        throw new InvalidDataException("Channel " + property.Name + " holds " + data.Length + " bytes, not " + rows + " x " + cols + " float3.");
                    channels[property.Name] = new PlaneChannel(property.Name, rows, cols, data);
                }
                planes.Add(channels);
            }
            return new PlaneList(planes);
        }
    }
}
