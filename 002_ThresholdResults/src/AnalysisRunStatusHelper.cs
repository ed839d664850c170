using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ThresholdResults;

public enum MainProcessType {
    Default = 0,
    ViewList = 1,
    Exception = 2,
    InitializeModel = 3,
    IdleProcesses = 4,
    RunNewAnalysis = 5,
    GenerateResults = 6,
    GenerateResultsCloud = 7,
    GenerateResultsStored = 8,
    ExportResultsCloud = 9,
    ExportResultsStored = 10,
}

/// <summary>
/// Encapsulates the current stage of the analysis pipeline for the internal job.
/// </summary>
/// <remarks>
/// This status supersedes the job process step as it provides deeper granularity into the status of an analysis run,
///  showing progress updates as well as analyzing the outcome of those updates. In addition, any errors that occur
///  at any stage along the analysis pipeline will be encapsulated within this status, and will provide hints
///  on how to resolve the issue.
/// </remarks>
public enum AnalysisRunStatus {
    NotStarted,
    Processing,
    Complete,
    CompleteWithErrors,
    CompleteFailed,
    Paid,
    NonOwner,
}

public enum JobStatus {
    Unknown,
    Queued,
    InProgress,
    Complete,
    Canceled,
    Error,
}

/// <summary>
/// Analysis Results can be available and of different states, where results can be pending from a previous
/// run still, or outdated, that analysis did not run successfully.
/// </summary>
public enum AnalysisResultsStatus {
    unavailable, /* no results available, nothing generated */

    pending, /* job is still running, results are unavailable */
    ready, /* job completed and results are available */
    outdated, /* job was canceled, should not be displayed. Display previous results. */
    current, /* results display up to date information */
    unpaid

}
