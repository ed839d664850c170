// Working replacement for the vendor's EXR library (EXR.EXRFile): the result of a version-2 (EXR) job,
// read back into planes of float3 channels.
//
// Result-file contract (the rendering-service stand-in, InsightRaaS.RaasJob, writes through EXRFile.Write):
// - EXRFile.Write(path, planes): planes[i] maps a channel name to float[rows, cols, 3]
//   (row k, column p, component c); all channels of a file have the same rows and cols.
// - A version-2 job's FullImageRemoteUrl is the result-info JSON text
//   {"JobId":"<id>","ResultFile":"<full path of the .exr file>"}; EXR.Importer.Import takes that text.
// - Plane i holds "result" = the RGB result of environment i (i from 0); plane 0 also holds
//   "position" = the x, y, z (feet) of each grid point. Illuminance = 0.2126 R + 0.7152 G + 0.0722 B.
// - GetPlaneResolution(i) returns { cols, rows }: [0] is the width (second index of Data), [1] the height
//   (first index of Data), as DaylightingResultsManager reads it.
// - File format: the one SDF files use (SDF.PlaneFileFormat), JSON text
//   {"Planes":[{"<channel>":{"Rows":r,"Cols":c,"Data":"<base64 of r*c*3 float32, little-endian, row-major>"}, ...}, ...]}
using System.Collections.Generic;
using SDF;

namespace EXR
{
    /// <summary>An EXR result: its planes of channels.</summary>
    public class EXRFile
    {
        public EXRFile(PlaneList planes)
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

        /// <summary>Writes planes (channel name -> float[rows, cols, 3]) to an EXR result file.</summary>
        public static void Write(string path, IList<IDictionary<string, float[,,]>> planes)
        {
            PlaneFileFormat.Write(path, planes);
        }
    }

    public static class EXRPlaneData
    {
        /// <summary>Decodes a channel of the file; the result is an SDF.SDFPlaneDataFloat3.</summary>
        public static SDFPlaneData Make(EXRFile file, PlaneChannel channel)
        {
            return SDFPlaneDataFloat3.Decode(channel);
        }
    }
}
