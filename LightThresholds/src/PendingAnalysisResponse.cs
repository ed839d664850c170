// The answer of the "analysis still running" dialog:
// DisplayAnalysisPendingTaskDialog returns it.
namespace LightThresholds
{
    /// <summary>
    /// Members use default numbering, so waitForAnalysis is 0, cancelAnalysis 1 and quitPlugin 2.
    /// </summary>
    public enum PendingAnalysisResponse
    {
        waitForAnalysis,
        cancelAnalysis,
        quitPlugin
    }
}
