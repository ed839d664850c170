/*
 * Holds the analysis type and quality that a LightAnalysis run uses; the parameterless constructor
 * defaults to daylighting at medium quality.
 */
using Autodesk.Revit.UI;
using CCManager;
using ThresholdResults;

namespace LightThresholds
{
    public class LightAnalysisSettings
    {
        public LightAnalysisSettings()
        {
            AnalysisType = AnalysisType.Daylighting;
            AnalysisQuality = AnalysisQuality.Medium;
        }


        public LightAnalysisSettings(AnalysisType analysisType, AnalysisQuality analysisQuality)
        {
            AnalysisType = analysisType;
            AnalysisQuality = analysisQuality;
        }



        /// <summary>
        /// The setters are internal, so code outside this assembly sets both values only through a
        /// constructor.
        /// </summary>
        public AnalysisType AnalysisType { get; internal set; }
        public AnalysisQuality AnalysisQuality { get; internal set; }

    }
}
