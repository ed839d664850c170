// The add-in's own result code of an analysis (missing from the source): what
// LightAnalysis.RunAnalysis, WaitForAndProcessAutomatedStudyResults and
// LightAnalysisCommand.AnalyzeLighting return to their caller.
namespace LightThresholds
{
    public enum LightAnalysisCalculationStatus
    {
        Success,
        Failed,
        NoFloorsDefined,
        InvalidModel,
        RaaSConnectionFailed,
        CloudLoginFailed,
        FailedToInitializeSettingsDialog,
        FailedToStartJobCreationTransaction,
        FailedToCreateAnalysisJob,
        UnexpectedErrorWhileCreatingAnalysisJob,
        RenderInCloudFailed,
        FailedToGenerateResults,
        JobFailedToStart,
        InvalidAnalysisJob,
        AnalysisJobFailed
    }
}
