// Working replacement for the vendor's AggregationAPI library: turns the hourly result planes of a job
// into per-point hour counts (hours at or above an illuminance threshold), for sDA and ASE.
using System.Collections.Generic;
using SDF;

namespace AggregationAPI
{
    /// <summary>How hours are counted.</summary>
    public enum AggregationType
    {
        /// <summary>Hours whose illuminance is at or above the required illuminance (the threshold).</summary>
        Lreq
    }

    /// <summary>A point position (feet).</summary>
    public struct PtLocation
    {
        public float X;
        public float Y;
        public float Z;
    }

    /// <summary>The aggregate of one grid point.</summary>
    public class PtResult
    {
        public PtLocation loc;

        /// <summary>Number of hours counted at the point.</summary>
        public int Val;
    }

    public static class DaylightingResults
    {
        /// <summary>
        /// For every grid point of the job (row by row, in the order of the position plane), the number of
        /// hours (result planes) whose illuminance 0.2126 R + 0.7152 G + 0.0722 B is at or above threshold
        /// (and, when upperThreshold >= 0, at or below upperThreshold).
        /// </summary>
        /// <param name="jobPathInfo">Read when exr is null: the .sdf path (version 1) or the result-info JSON (version 2).</param>
        /// <param name="annualHoursSimulated">Number of hours simulated (result planes).</param>
        /// <param name="daylightHoursSimulated">Number of those hours with light at any point.</param>
        /// <param name="saveLocal">When the result is read here (version 2), keep its raw file in the local Lighting Analysis folder.</param>
        public static List<PtResult> AggregateEnvironments(string jobPathInfo, EXR.EXRFile exr, int version, out uint annualHoursSimulated, out uint daylightHoursSimulated, AggregationType type, int threshold, int upperThreshold, bool saveLocal)
        {
            PlaneList planes;
            string positionKey, resultKey;
            if (exr == null && version == 1)
            {
                planes = Importer.Import(jobPathInfo).Planes;
                positionKey = "POSITION_XYZ_F";
                resultKey = "FOREGROUND_RGB_F";
            }
            else
            {
                if (exr == null)
                {
                    double timeDownload, timeProcess;
                    exr = EXR.Importer.Import(jobPathInfo, out timeDownload, out timeProcess, false, saveLocal, LAUtility.LARInfoFileMgr.GetDefaultLAPath());
                }
                planes = exr.Planes;
                positionKey = "position";
                resultKey = "result";
            }

            float[,,] positions = SDFPlaneDataFloat3.Decode(planes[0][positionKey]).Data;
            int rows = positions.GetLength(0);
            int cols = positions.GetLength(1);
            int[,] hours = new int[rows, cols];
            uint daylightHours = 0;

            for (uint i = 0; i < planes.Count; i++)
            {
                float[,,] rgb = SDFPlaneDataFloat3.Decode(planes[i][resultKey]).Data;
                bool anyLight = false;
                for (int k = 0; k < rows; k++)
                {
                    for (int p = 0; p < cols; p++)
                    {
                        double illuminance = 0.2126 * rgb[k, p, 0] + 0.7152 * rgb[k, p, 1] + 0.0722 * rgb[k, p, 2];
                        if (illuminance > 0)
                            anyLight = true;
                        if (illuminance >= threshold && (upperThreshold < 0 || illuminance <= upperThreshold))
                            hours[k, p]++;
                    }
                }
                if (anyLight)
                    daylightHours++;
            }

            List<PtResult> results = new List<PtResult>(rows * cols);
            for (int k = 0; k < rows; k++)
            {
                for (int p = 0; p < cols; p++)
                {
                    results.Add(new PtResult
                    {
                        loc = new PtLocation { X = positions[k, p, 0], Y = positions[k, p, 1], Z = positions[k, p, 2] },
                        Val = hours[k, p]
                    });
                }
            }

            annualHoursSimulated = (uint)planes.Count;
            daylightHoursSimulated = daylightHours;
            return results;
        }
    }
}
