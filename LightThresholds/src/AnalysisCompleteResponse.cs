// The answer of the "analysis complete" credits dialog:
// DisplayAnalysisCompleteMessage returns it and DoJobsComplete charges, frees or keeps the run by it.
namespace LightThresholds
{
    /// <summary>
    /// The members have no explicit values, so they number from zero in the order listed; inserting
    /// a member shifts the numbers of the ones after it.
    /// </summary>
    public enum AnalysisCompleteResponse
    {
        freeAnalsis,
        payForAnalysis,
        unpaidAnalysis,
        declineAnalysis
    }
}
