// The add-in's run registry: the analysis runs of each open document,
// keyed by the document's hash code as the callers key them, with the current user, the run whose
// results are in the model, and the per-document check flags.
using System.Collections.Generic;
using System.Linq;
using ThresholdResults;

namespace LightThresholds
{
    /// <summary>
    /// Every map here is keyed by the document's hash code. No member removes a document's key:
    /// RemoveAnalysisRunInfo only takes one run out of that document's list.
    /// </summary>
    public class AnalysisManager
    {
        private readonly Dictionary<int, List<AnalysisRunInfoLive>> runsByDoc = new Dictionary<int, List<AnalysisRunInfoLive>>();
        /// <summary>
        /// Holds an empty string, never null, when no run's results are in the model.
        /// </summary>
        private readonly Dictionary<int, string> runInMemoryByDoc = new Dictionary<int, string>();
        private readonly Dictionary<int, bool> checkCompleteByDoc = new Dictionary<int, bool>();
        private readonly Dictionary<int, bool> initCheckDoneByDoc = new Dictionary<int, bool>();

        /// <summary>
        /// The user id of the cloud login the runs are checked against.
        /// </summary>
        public string CurrUserId { get; set; }

        /// <summary>
        /// Creates a new run for the document and keeps it; null if the document already has a run
        /// with the same time stamp (the time stamp keys the run in the model's storage).
        /// </summary>
        public AnalysisRunInfoLive AddAnalysisRunInfo(string documentGuid, int docHashCode)
        {
            // The new run's time stamp is the run's key in the model's storage. If the document
            // already has a run with the same stamp, the new run is dropped and the caller gets
            // null.
            AnalysisRunInfoLive runInfo = new AnalysisRunInfoLive(documentGuid, docHashCode);
            string timeStamp = runInfo.GetAnalysisTimeStamp();
            // GetRuns creates the document's list on first use, so a refused add still leaves an
            // empty list under the key.
            if (GetRuns(docHashCode).Any(r => r.GetAnalysisTimeStamp() == timeStamp))
            {
                return null;
            }
            GetRuns(docHashCode).Add(runInfo);
            return runInfo;
        }

        /// <summary>
        /// Keeps a run read from the model's storage.
        /// </summary>
        public void AddAnalysisRunInfo(AnalysisRunInfoLive runInfo)
        {
            List<AnalysisRunInfoLive> runs = GetRuns(runInfo.DocHashCode);
            // Contains compares with the run type's Equals, so adding the same run twice keeps it
            // once.
            if (!runs.Contains(runInfo))
            {
                runs.Add(runInfo);
            }
        }

        public void RemoveAnalysisRunInfo(AnalysisRunInfoLive runInfo)
        {
            List<AnalysisRunInfoLive> runs;
            // TryGetValue is used here instead of GetRuns, so removing from a document never seen
            // adds no empty list.
            if (runsByDoc.TryGetValue(runInfo.DocHashCode, out runs))
            {
                runs.Remove(runInfo);
            }
        }

        /// <summary>
        /// All runs of the document, the most recent first.
        /// </summary>
        public List<AnalysisRunInfoLive> GetAllAnalysisRunInfosForDoc(int docHashCode)
        {
            List<AnalysisRunInfoLive> runs;
            if (!runsByDoc.TryGetValue(docHashCode, out runs))
            {
                return new List<AnalysisRunInfoLive>();
            }
            // later additions first among runs started in the same second
            return runs.AsEnumerable().Reverse().OrderByDescending(r => r.AnalysisStartTime).ToList();
        }

        /// <summary>
        /// The runs of the document in the chosen states, the most recent first:
        /// nonOwner - runs marked as another user's;
        /// pending - runs not yet finished: queued, running, or with all jobs done but not yet charged;
        /// canceled - canceled, abandoned or deleted runs;
        /// ready - paid runs whose results can be shown;
        /// failed - runs that failed;
        /// inMemory - the run whose results are in the model.
        /// </summary>
        public List<AnalysisRunInfoLive> GetAnalysisRunInfos(int docHashCode, bool nonOwner = false, bool pending = false, bool canceled = false, bool ready = false, bool failed = false, bool inMemory = false)
        {
            // Read once, so every run in the loop is compared against the same in-memory stamp.
            string runInMemory = GetJobInMemory(docHashCode);
            List<AnalysisRunInfoLive> selected = new List<AnalysisRunInfoLive>();
            foreach (AnalysisRunInfoLive runInfo in GetAllAnalysisRunInfosForDoc(docHashCode))
            {
                RunState state = GetRunState(runInfo.RunStatus);
                // The flags are ORed, so a run that matches several of them is still added only
                // once. With every flag false the result is empty. inMemory matches by time stamp
                // whatever the run's state is.
                if ((nonOwner && state == RunState.NonOwner)
                    || (pending && state == RunState.Pending)
                    || (canceled && state == RunState.Canceled)
                    || (ready && state == RunState.Ready)
                    || (failed && state == RunState.Failed)
                    || (inMemory && runInfo.GetAnalysisTimeStamp() == runInMemory))
                {
                    selected.Add(runInfo);
                }
            }
            return selected;
        }

        /// <summary>
        /// Records the time stamp of the run whose results are in the model and marks that run.
        /// </summary>
        public void SetRunInMemory(int docHashCode, string timeStamp)
        {
            // A null stamp is stored as empty, so GetJobInMemory never returns null.
            runInMemoryByDoc[docHashCode] = timeStamp ?? string.Empty;
            foreach (AnalysisRunInfoLive runInfo in GetRuns(docHashCode))
            {
                // Every run of the document is rewritten, so the flag is cleared on runs with
                // another stamp. A null or empty stamp clears it on all of them.
                runInfo.InMemory = !string.IsNullOrEmpty(timeStamp) && runInfo.GetAnalysisTimeStamp() == timeStamp;
            }
        }

        /// <summary>
        /// The time stamp of the run whose results are in the model, or an empty string.
        /// </summary>
        public string GetJobInMemory(int docHashCode)
        {
            string timeStamp;
            return runInMemoryByDoc.TryGetValue(docHashCode, out timeStamp) ? timeStamp : string.Empty;
        }

        public bool GetCheckComplete(int docHashCode)
        {
            bool value;
            // A document with no entry reads as false.
            return checkCompleteByDoc.TryGetValue(docHashCode, out value) && value;
        }

        public void SetCheckComplete(int docHashCode, bool complete = true)
        {
            checkCompleteByDoc[docHashCode] = complete;
        }

        public bool GetInitCheckDone(int docHashCode)
        {
            bool value;
            // A document with no entry reads as false, the same as GetCheckComplete.
            return initCheckDoneByDoc.TryGetValue(docHashCode, out value) && value;
        }

        public void SetInitCheckDone(int docHashCode, bool done)
        {
            initCheckDoneByDoc[docHashCode] = done;
        }

        /// <summary>
        /// Adds an empty list for an unseen document. Code paths that only read use TryGetValue
        /// instead, so a lookup alone adds no key.
        /// </summary>
        private List<AnalysisRunInfoLive> GetRuns(int docHashCode)
        {
            List<AnalysisRunInfoLive> runs;
            if (!runsByDoc.TryGetValue(docHashCode, out runs))
            {
                runs = new List<AnalysisRunInfoLive>();
                runsByDoc[docHashCode] = runs;
            }
            return runs;
        }

        private enum RunState
        {
            Pending,
            Ready,
            Failed,
            Canceled,
            NonOwner
        }

        /// <summary>
        /// The state of a run status. Several status names may share a value, so the states are
        /// tested in order: ready, then the names of unfinished runs, then failed and canceled.
        /// </summary>
        private static RunState GetRunState(AnalysisRunStatus status)
        {
            // Paid runs count as ready, together with the two ready-for-display names.
            if (status == AnalysisRunStatus.READY_TO_PRESENT
                || status == AnalysisRunStatus.ReadyForDisplayResults
                || status == AnalysisRunStatus.Paid)
            {
                return RunState.Ready;
            }
            // Completed names count as pending because the run's jobs may be done while the run is
            // not yet charged. This matches the "pending" flag of GetAnalysisRunInfos.
            if (status == AnalysisRunStatus.NotStarted
                || status == AnalysisRunStatus.Processing
                || status == AnalysisRunStatus.JobPending
                || status == AnalysisRunStatus.InProgress
                || status == AnalysisRunStatus.Pending
                || status == AnalysisRunStatus.RenderingSubmitted
                || status == AnalysisRunStatus.RenderingStarted
                || status == AnalysisRunStatus.CompleteReconnectedSuccessful
                || status == AnalysisRunStatus.Complete
                || status == AnalysisRunStatus.Completed
                || status == AnalysisRunStatus.CompleteWithErrors
                || status == AnalysisRunStatus.CompletedWithWarnings
                || status == AnalysisRunStatus.CompletedWithErrors
                || status == AnalysisRunStatus.AnalysisComplete
                || status == AnalysisRunStatus.UpdatingData
                || status == AnalysisRunStatus.UNFINISHED
                || status == AnalysisRunStatus.MissingResult)
            {
                return RunState.Pending;
            }
            if (status == AnalysisRunStatus.CompleteFailed
                || status == AnalysisRunStatus.FAILED
                || status == AnalysisRunStatus.Error
                || status == AnalysisRunStatus.AnalysisRequestFailure
                || status == AnalysisRunStatus.Undetermined)
            {
                return RunState.Failed;
            }
            if (status == AnalysisRunStatus.Canceled
                || status == AnalysisRunStatus.Abandoned
                || status == AnalysisRunStatus.Deleted)
            {
                return RunState.Canceled;
            }
            // NonOwner is tested last, so it wins only if NonOwner shares no value with any status
            // listed above.
            if (status == AnalysisRunStatus.NonOwner)
            {
                return RunState.NonOwner;
            }
            // Any status not listed falls to pending, so a new status shows among unfinished runs
            // until it is mapped.
            return RunState.Pending;
        }
    }
}
