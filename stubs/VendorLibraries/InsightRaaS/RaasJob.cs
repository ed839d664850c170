// Stand-in for the rendering service's client library (InsightRaaS.RaasJob): a render job watched by a
// JobMonitor. Each UpdateStatus is one status request to the service (RenderService), which moves the job
// on one step: queued -> running -> complete. The states as the add-in reads them: queued is NotStarted,
// running is Pending (both "in progress" for OnIdleCheckForResults), then Complete, Canceled, or Error with
// Message set.
using System;
using JobMonitor;

namespace InsightRaaS
{
    public class RaasJob : JobBase
    {
        public enum JobType
        {
            PhotonMap,
            Energy,
            Illuminance
        }

        /// <summary>
        /// A job's state as the service reports it on reconnecting; the order is that of the add-in's
        /// ThresholdResults.JobStatus, which callers cast it to.
        /// </summary>
        public enum RemoteStatus
        {
            Unknown,
            Queued,
            InProgress,
            Complete,
            Canceled,
            Error
        }

        /// <param name="fullImageRemoteUrl">Where the job's result is, when known.</param>
        /// <param name="id">The job id the service gave.</param>
        /// <param name="type">What the job renders.</param>
        /// <param name="header">The request the job belongs to (null when reconnecting: read from the service).</param>
        /// <param name="monitor">The monitor that watches the job.</param>
        /// <param name="sceneJson">The job's scene as JSON, when known.</param>
        public RaasJob(string fullImageRemoteUrl, string id, JobType type, RenderHeader header, JobMonitor.JobMonitor monitor, string sceneJson)
            : base(id, monitor)
        {
            FullImageRemoteUrl = fullImageRemoteUrl;
            Type = type;
            Header = header;
            SceneJson = sceneJson;
        }

        public JobType Type { get; private set; }

        /// <summary>The request the job belongs to.</summary>
        public RenderHeader Header { get; private set; }

        /// <summary>The job's scene (its scene info and rendering) as JSON.</summary>
        public string SceneJson { get; private set; }

        /// <summary>
        /// Where the complete job's result is: version 1, the full path of its .sdf file; version 2, the
        /// result-info JSON text {"JobId":"..","ResultFile":"<full path of the .exr file>"}.
        /// </summary>
        public string FullImageRemoteUrl { get; set; }

        /// <summary>Result format of the complete job: 1 (SDF) or 2 (EXR).</summary>
        public int Version { get; set; }

        /// <summary>Asks the service for the job's status, which moves the job on one step.</summary>
        public override void UpdateStatus(bool forceUpdate = false, JobMonitor.JobMonitor monitor = null, Action<string> messageTarget = null)
        {
            if ((IsFinished && !forceUpdate) || string.IsNullOrEmpty(Id))
            {
                return;
            }
            Apply(RenderService.Poll(Id), monitor, messageTarget);
        }

        /// <summary>Cancels the job if the service has not finished it; true when cancelled.</summary>
        public bool TryCancel()
        {
            if (string.IsNullOrEmpty(Id))
            {
                return false;
            }
            Apply(RenderService.Cancel(Id), null, null);
            return CurrentCompletionState == CompletionState.Canceled;
        }

        /// <summary>Takes the state (and, when complete, the result) the service reports.</summary>
        internal void Apply(RenderService.ServiceJob job, JobMonitor.JobMonitor monitor, Action<string> messageTarget)
        {
            if (job == null)
            {
                Message = "The rendering service has no job " + Id + ".";
                SetCompletionState(CompletionState.Error, monitor, messageTarget);
                return;
            }
            Type = job.Type;
            if (Header == null)
            {
                Header = RenderService.LoadHeader(job.UploadId);
            }
            if (string.IsNullOrEmpty(SceneJson))
            {
                SceneJson = job.SceneJson;
            }
            Message = job.State == RenderService.State.Failed ? job.Error : null;
            if (job.State == RenderService.State.Complete)
            {
                FullImageRemoteUrl = job.FullImageRemoteUrl;
                Version = job.Version;
            }
            SetCompletionState(ToCompletionState(job.State), monitor, messageTarget);
        }

        internal static RemoteStatus ToRemoteStatus(RenderService.ServiceJob job)
        {
            if (job == null)
            {
                return RemoteStatus.Error;
            }
            switch (job.State)
            {
                case RenderService.State.Queued:
                    return RemoteStatus.Queued;
                case RenderService.State.Running:
                    return RemoteStatus.InProgress;
                case RenderService.State.Complete:
                    return RemoteStatus.Complete;
                case RenderService.State.Canceled:
                    return RemoteStatus.Canceled;
                default:
                    return RemoteStatus.Error;
            }
        }

        private static CompletionState ToCompletionState(RenderService.State state)
        {
            switch (state)
            {
                case RenderService.State.Queued:
                    return CompletionState.NotStarted;
                case RenderService.State.Running:
                    return CompletionState.Pending;
                case RenderService.State.Complete:
                    return CompletionState.Complete;
                case RenderService.State.Canceled:
                    return CompletionState.Canceled;
                default:
                    return CompletionState.Error;
            }
        }
    }
}
