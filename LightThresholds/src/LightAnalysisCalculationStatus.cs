// The add-in's result code of an analysis: what
// LightAnalysis.RunAnalysis, WaitForAndProcessAutomatedStudyResults and
// LightAnalysisCommand.AnalyzeLighting return to their caller.
namespace LightThresholds
{
    public enum LightAnalysisCalculationStatus
    {
        /// <summary>
        /// DoExecute maps only Success to Result.Succeeded; every other value becomes
        /// Result.Failed.
        /// </summary>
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
