// Stand-in for the cloud-credit meter's library (CCManager): the grid densities of each analysis quality,
// used to lay out sensor grids, to count the points that are charged and to sample results.
using System.Collections.Generic;

namespace CCManager
{
    public static class AnalysisGridUtility
    {
        /// <summary>
        /// Distance between two sensor points, in inches (the add-in lays out 12 / value points per foot,
        /// LightAnalysis.Setup.cs and LightAnalysis.SensorGrids.cs, and divides by 12 for feet, DaylightingResultsManager.cs).
        /// </summary>
        public static Dictionary<AnalysisQuality, double> AnalysisGridDensityMap { get; } = new Dictionary<AnalysisQuality, double>
        {
            { AnalysisQuality.Low, 24.0 },
            { AnalysisQuality.High, 12.0 },
            { AnalysisQuality.Medium, 18.0 },
            { AnalysisQuality.SolarAccess, 24.0 },
            { AnalysisQuality.SDA, 24.0 },
            { AnalysisQuality.SDA_Insight, 24.0 },
            { AnalysisQuality.SDA_HighRes, 12.0 },
            { AnalysisQuality.SDA_Insight_HighRes, 12.0 },
            { AnalysisQuality.FREE, 48.0 },
            { AnalysisQuality.FULL, 12.0 },
            { AnalysisQuality.HALF, 24.0 },
            { AnalysisQuality.QUARTER, 48.0 },
        };

        /// <summary>
        /// Side of the square, in feet, that counts as one charged point: a floor of area A (sq ft) is
        /// charged A / side² points (LightAnalysis.Environments.cs GetChargePointsForFloor). Equal to the grid spacing.
        /// </summary>
        public static Dictionary<AnalysisQuality, double> AnalysisChargeGridDensityMap { get; } = MakeFeetMap(1.0);

        /// <summary>
        /// Largest distance, in feet, between the result points that are kept when results are read
        /// (DaylightingResultsManager skips points of a finer grid): the grid spacing, at least 2 ft.
        /// </summary>
        public static Dictionary<AnalysisQuality, double> SampledGridDensityMap { get; } = MakeFeetMap(2.0);

        private static Dictionary<AnalysisQuality, double> MakeFeetMap(double minimumFeet)
        {
            Dictionary<AnalysisQuality, double> map = new Dictionary<AnalysisQuality, double>();
            foreach (KeyValuePair<AnalysisQuality, double> pair in AnalysisGridDensityMap)
            {
                map.Add(pair.Key, System.Math.Max(minimumFeet, pair.Value / 12.0));
            }
            return map;
        }
    }
}
