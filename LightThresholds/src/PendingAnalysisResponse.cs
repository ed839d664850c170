// The add-in's own answer of the "analysis still running" dialog (missing from the source):
// DisplayAnalysisPendingTaskDialog returns it.
namespace LightThresholds
{
    public enum PendingAnalysisResponse
    {
        waitForAnalysis,
        cancelAnalysis,
        quitPlugin
    }
}
