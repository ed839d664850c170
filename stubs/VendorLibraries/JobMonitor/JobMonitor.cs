// Working replacement for the vendor's JobMonitor library (JobMonitor.JobMonitor): the list of jobs of
// one analysis run, with the receiver of their status messages. The monitor polls its unfinished jobs
// (JobBase.UpdateStatus) every interval; callers may also poll a job themselves.
using System;
using System.Collections.Generic;
using System.Threading;

namespace JobMonitor
{
    /// <summary>Watches the jobs of one analysis run.</summary>
    public class JobMonitor
    {
        /// <param name="messageTarget">Receives the jobs' status messages (may be null).</param>
        /// <param name="interval">Polling interval in milliseconds.</param>
        public JobMonitor(Action<string> messageTarget, double interval)
        {
            MessageTarget = messageTarget;
            Interval = interval;
            timer = new Timer(_ => Poll(), null, (long)interval, (long)interval);
        }

        private readonly Timer timer;

        private void Poll()
        {
            foreach (JobBase job in Jobs.ToArray())
            {
                if (!job.IsFinished && !string.IsNullOrEmpty(job.Id))
                {
                    try { job.UpdateStatus(); }
                    catch (Exception e) { job.Message = e.Message; }
                }
            }
        }

        /// <summary>The monitored jobs, in the order they were added.</summary>
        public List<JobBase> Jobs { get; } = new List<JobBase>();

        /// <summary>Receives the jobs' status messages (may be null).</summary>
        public Action<string> MessageTarget { get; }

        /// <summary>Polling interval in milliseconds the monitor was made with.</summary>
        public double Interval { get; }
    }
}
