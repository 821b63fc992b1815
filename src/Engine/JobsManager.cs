using System;
using System.Collections.Generic;
using System.Threading;
using FlaxClient.Engine.Jobs;
using FlaxClient.Utilities;

namespace FlaxClient.Engine
{
    /// <summary>
    /// The manager for background jobs that can be executed with a worker thread.
    /// </summary>
    public sealed class JobsManager : FlaxModule
    {
        private static readonly JobsManager _instance = new JobsManager();

        /// <summary>
        /// Gets the jobs manager instance.
        /// </summary>
        public static JobsManager Instance => _instance;

        private readonly object _locker = new object();
        private readonly Queue<Job> _jobs = new Queue<Job>();
        private Job _activeJob;
        private Thread _workerThread;
        private bool _cancelFlag;

        /// <summary>
        /// Called when jobs processing starts.
        /// </summary>
        public event Action<Job> JobStart;

        /// <summary>
        /// Called when job makes progress.
        /// </summary>
        public event Action<Job, float> JobProgress;

        /// <summary>
        /// Called when job processing ends.
        /// </summary>
        public event Action<Job> JobEnd;

        /// <summary>
        /// Gets a value indicating whether this instance is running any job.
        /// </summary>
        public bool IsRunning => _activeJob != null || _jobs.Count > 0;

        /// <summary>
        /// Runs one job at a time in queue order until the queue is empty or _cancelFlag is set.
        /// JobStart, JobProgress and JobEnd are raised on this worker thread, so UI handlers must
        /// marshal themselves.
        /// </summary>
        private void Work()
        {
            while (!_cancelFlag)
            {
                Job job;
                lock (_locker)
                {
                    // An empty queue ends the thread. _workerThread is cleared under the same lock
                    // that Run and RunSequence enqueue with, so a job queued after this check starts
                    // a new worker.
                    if (_jobs.Count == 0)
                    {
                        Logger.Instance.Write("No more jobs. Stopping worker thread.");
                        _workerThread = null;
                        break;
                    }
                    _activeJob = job = _jobs.Dequeue();
                }

                JobStart?.Invoke(job);
                // The progress callback is attached only while the job runs and is detached before
                // JobEnd.
                job.Progress = OnJobProgress;
                job.Run();
                lock (_locker)
                {
                    _activeJob = null;
                }
                job.Progress = null;
                JobEnd?.Invoke(job);

                Thread.Sleep(10);
            }
        }

        private void OnJobProgress(float progress)
        {
            // Read once into a local so the value checked is the one passed to JobProgress.
            var activeJob = _activeJob;
            if (activeJob != null)
            {
                JobProgress?.Invoke(activeJob, progress);
            }
        }

        /// <summary>
        /// Runs the specified job in the background.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void Run(Job job)
        {
            if(job == null)
                throw new ArgumentNullException();

            // Ensure it's not job sequence
            job.NextJob = null;

            lock (_locker)
            {
                _jobs.Enqueue(job);
            }
            StartWorker();
        }

        /// <summary>
        /// Runs the specified job collection (chain) in the background.
        /// </summary>
        /// <param name="jobs">The job collection.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void RunSequence(List<Job> jobs)
        {
            // An empty list throws ArgumentNullException as well.
            if (jobs == null || jobs.Count == 0)
                throw new ArgumentNullException();

            lock (_locker)
            {
                for (int i = 0; i < jobs.Count; i++)
                {
                    var job = jobs[i];
                    if (job == null)
                        throw new ArgumentNullException();
                    // Every job except the last gets its successor as NextJob, and all are
                    // enqueued in list order. A null entry throws after the earlier entries are
                    // already enqueued.
                    if (i + 1 < jobs.Count)
                    {
                        job.NextJob = jobs[i + 1];
                    }
                    
                    _jobs.Enqueue(job);
                }
            }
            StartWorker();
        }

        private void StartWorker()
        {
            // Does nothing while a worker exists, because the running loop picks up new jobs.
            if (_workerThread != null)
                return;

            Logger.Instance.Write("Starting worker thread");
            _cancelFlag = false;
            _workerThread = new Thread(Work)
            {
                Name = "Worker"
            };
            _workerThread.Start();
        }

        private void StopWorker()
        {
            if (_workerThread == null)
                return;

            Logger.Instance.Write("Stopping worker thread");
            // The flag stops the loop after the current job. The active job is asked to cancel
            // early, and a failure there is only logged.
            _cancelFlag = true;
            var activeJob = _activeJob;
            try
            {
                if (activeJob != null)
                {
                    activeJob.Cancel();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Write(ex, "Failed to cancel the active job.");
            }
            // Waits at most one second; the reference is cleared even if the thread is still
            // running.
            _workerThread.Join(1000);
            _workerThread = null;
            _activeJob = null; // In case the job ignored cancel and stopped on its own
        }

        /// <summary>
        /// Cancels all jobs.
        /// </summary>
        public void Cancel()
        {
            // Queued jobs are cancelled and removed before the worker stops, so the loop finds
            // nothing left to dequeue.
            lock (_locker)
            {
                while (_jobs.Count > 0)
                {
                    var job = _jobs.Dequeue();
                    job.Cancel();
                }
            }
            StopWorker();
        }

        /// <inheritdoc />
        public override void OnExit()
        {
            Cancel();
        }
    }
}
