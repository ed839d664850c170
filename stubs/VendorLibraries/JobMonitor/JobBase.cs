// Working replacement for the vendor's JobMonitor library (JobMonitor.JobBase): the generic part of a job
// that is watched until it finishes. The rendering-service job (InsightRaaS.RaasJob) derives from it.
using System;

namespace JobMonitor
{
    /// <summary>
    /// Base of a monitored job: its id, its completion state and the message of its last failure.
    /// A derived job polls its service in <see cref="UpdateStatus"/>.
    /// </summary>
    public abstract class JobBase
    {
        /// <summary>
        /// Where a job stands. Unknown (the default) means its state could not be learnt. A job still queued
        /// is NotStarted, one running is Pending; callers of several generations read these as Queued or
        /// Abandon, and Active or Undetermined.
        /// </summary>
        public enum CompletionState
        {
            Unknown,
            NotStarted,
            Pending,
            Submitted,
            Rendering,
            Complete,
            Downloaded,
            Reconnected,
            Canceled,
            Error,
            Failed = Error,
            Queued = NotStarted,
            Active = Pending,
            Abandon = NotStarted,
            Undetermined = Pending
        }

        /// <param name="id">The job's id; empty until the service has given one.</param>
        /// <param name="monitor">The monitor that watches the job (may be null); its MessageTarget is the default receiver of status messages.</param>
        protected JobBase(string id, JobMonitor monitor)
        {
            Id = id ?? string.Empty;
            Monitor = monitor;
            CurrentCompletionState = CompletionState.NotStarted;
        }

        /// <summary>The job's id (empty until the service has given one).</summary>
        public string Id { get; set; }

        /// <summary>The job's state as last learnt (or as set by the caller).</summary>
        public CompletionState CurrentCompletionState { get; set; }

        /// <summary>The error of the last poll; null or empty when the last poll went well.
        /// Callers mark a job with a message as failed, so set it only on errors.</summary>
        public string Message { get; set; }

        /// <summary>The monitor the job was made for (may be null).</summary>
        public JobMonitor Monitor { get; }

        /// <summary>True when the job can move no further: Complete, Downloaded, Canceled, Error or Failed.</summary>
        public bool IsFinished
        {
            get
            {
                switch (CurrentCompletionState)
                {
                    case CompletionState.Complete:
                    case CompletionState.Downloaded:
                    case CompletionState.Canceled:
                    case CompletionState.Error:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Polls the job's service once and moves CurrentCompletionState on (set Message on an error).
        /// Overrides keep these parameter names and defaults (callers use both positional and named arguments).
        /// </summary>
        /// <param name="forceUpdate">Poll even when the job is already finished (used when reconnecting).</param>
        /// <param name="monitor">The monitor whose MessageTarget receives status messages; null: the job's own Monitor.</param>
        /// <param name="messageTarget">Receives status messages; null: the monitor's MessageTarget.</param>
        public abstract void UpdateStatus(bool forceUpdate = false, JobMonitor monitor = null, Action<string> messageTarget = null);

        /// <summary>
        /// Sets CurrentCompletionState and, when it changed, sends "Job id: Old -> New" to messageTarget
        /// (or, when that is null, to the MessageTarget of monitor, then of the job's own Monitor).
        /// </summary>
        protected void SetCompletionState(CompletionState state, JobMonitor monitor = null, Action<string> messageTarget = null)
        {
            CompletionState old = CurrentCompletionState;
            CurrentCompletionState = state;
            if (old != state)
            {
                Action<string> target = messageTarget ?? (monitor ?? Monitor)?.MessageTarget;
                target?.Invoke("Job " + Id + ": " + old + " -> " + state);
            }
        }
    }
}
