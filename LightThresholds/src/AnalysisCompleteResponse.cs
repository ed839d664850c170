// The add-in's own answer of the "analysis complete" credits dialog (missing from the source):
// DisplayAnalysisCompleteMessage returns it and DoJobsComplete charges, frees or keeps the run by it.
namespace LightThresholds
{
    public enum AnalysisCompleteResponse
    {
        freeAnalsis,
        payForAnalysis,
        unpaidAnalysis,
        declineAnalysis
    }
}
