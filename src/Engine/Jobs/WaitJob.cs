using System.Diagnostics;
using System.Threading;

namespace FlaxClient.Engine.Jobs
{
    /// <summary>
    /// Waits the given time, reporting the progress over it.
    /// </summary>
    internal class WaitJob : Job
    {
        public int Milliseconds;

        public WaitJob(string name, int milliseconds)
            : base(name)
        {
            Milliseconds = milliseconds;
        }

        /// <inheritdoc />
        protected override void Do()
        {
            var time = Stopwatch.StartNew();
            // A zero or negative time skips the loop and reports 100 at once; the 50 ms sleep
            // bounds how late a cancel is seen.
            while (!IsCancelled && time.ElapsedMilliseconds < Milliseconds)
            {
                Progress?.Invoke(time.ElapsedMilliseconds * 100.0f / Milliseconds);
                Thread.Sleep(50);
            }
            Progress?.Invoke(100.0f);
        }
    }
}
