using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ThresholdResults;

/// <summary>
/// Aliases share the numeric value of their target, so turning a stored number back into a name
/// gives the first-declared name. PostAnalysis (11) is the only value with no counterpart above.
/// </summary>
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

    // Names used by LightThresholds: aliases, and the flush of the logs after an analysis.
    BASEVALUE = Default,
    NONE = Default,
    kNone = Default,
    STARTUP = ViewList,
    ERROR = Exception,
    InitOnDocOpened = InitializeModel,
    kLBSim = IdleProcesses,
    Analysis = IdleProcesses,
    PROC_NEW_ANALYSIS = RunNewAnalysis,
    PROC_SELECT_ANALYSIS = GenerateResults,
    VIEW_RESULTS_FROM_CLOUD = GenerateResultsCloud,
    VIEW_RESULTS_IN_FROM_ACTIVE_MODEL = GenerateResultsStored,
    PROC_RESULTS_FROM_CLOUD = ExportResultsCloud,
    PROC_RESULTS_IN_FROM_ACTIVE_MODEL = ExportResultsStored,
    PostAnalysis = 11,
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
    /// <summary>
    /// NotStarted is 0, so a default or zeroed AnalysisRunStatus reads as NotStarted.
    /// </summary>
    NotStarted,
    Processing,
    Complete,
    CompleteWithErrors,
    CompleteFailed,
    Paid,
    NonOwner,

    // Names used by LightThresholds. What is stored is parsed back by LARDataAccess.GetRunStatusFromString,
    // which knows only the values above, so every stored state is an alias of one of them.
    Undetermined = NotStarted,
    JobPending = Processing,
    InProgress = Processing,
    Pending = Processing,
    Canceled = Complete,        // tested only to keep a paid run's status when its jobs are reconnected
    READY_TO_PRESENT = Complete,
    ReadyForDisplayResults = Complete,
    Completed = UpdatingData,   // all jobs reconnected complete: the run is still to be charged
    /// <summary>
    /// This resolves through AnalysisComplete to CompleteWithErrors (3).
    /// </summary>
    MissingResult = AnalysisComplete,
    CompletedWithWarnings = CompleteWithErrors,
    CompletedWithErrors = CompleteWithErrors,
    AnalysisComplete = CompleteWithErrors,
    AnalysisRequestFailure = CompleteFailed,
    Abandoned = CompleteFailed,
    Deleted = CompleteFailed,
    FAILED = CompleteFailed,
    Error = CompleteFailed,

    // States of the current session only (never set, or not stored).
    UpdatingData = 7,
    UNFINISHED = 8,
    RenderingSubmitted = 9,
    RenderingStarted = 10,
    CompleteReconnectedSuccessful = 11,
}

/// <summary>
/// Cancelled is the same value as Canceled, so either spelling parses to it.
/// </summary>
public enum JobStatus {
    Unknown,
    Queued,
    InProgress,
    Complete,
    Canceled,
    Error,

    Cancelled = Canceled,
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
    unpaid,

    // Values of the older DaylightStatus, read when older models are converted.
    InValid = unavailable,
    PendingRevitRun = pending,
    Complete = ready,
    IncompleteResults = outdated,
    PendingCCReview = unpaid,

}
