using System;
using FlaxClient.Utilities;

namespace FlaxClient.Engine.Jobs
{
    /// <summary>
    /// A piece of background work run by <see cref="JobsManager"/>. Jobs of a sequence are chained by
    /// NextJob: a job that fails cancels the rest of its chain, and a cancelled job does nothing when run.
    /// </summary>
    public abstract class Job
    {
        private volatile bool _isCancelled;

        /// <summary>
        /// The job name shown in the status strip.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The next job of the chain (or null).
        /// </summary>
        public Job NextJob;

        /// <summary>
        /// Reports the progress in percent (0-100). Set by <see cref="JobsManager"/> while the job runs.
        /// </summary>
        public Action<float> Progress;

        /// <summary>
        /// Gets a value indicating whether the job has been cancelled.
        /// </summary>
        public bool IsCancelled => _isCancelled;

        protected Job(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Does the job unless it was cancelled. A job that throws fails.
        /// </summary>
        public void Run()
        {
            if (_isCancelled)
                return;
            try
            {
                Do();
            }
            catch (Exception ex)
            {
                Logger.Instance.Write(ex, "Job " + Name + " failed.");
                Fail();
            }
        }

        /// <summary>
        /// Does the work.
        /// </summary>
        protected abstract void Do();

        /// <summary>
        /// Called when the job fails: the rest of the chain is cancelled.
        /// </summary>
        protected virtual void Fail()
        {
            NextJob?.Cancel();
        }

        /// <summary>
        /// Cancels this job and the rest of its chain.
        /// </summary>
        public virtual void Cancel()
        {
            if (_isCancelled)
                return;
            _isCancelled = true;
            NextJob?.Cancel();
        }
    }
}
