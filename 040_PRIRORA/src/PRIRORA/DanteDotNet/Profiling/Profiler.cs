using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Profiling
{
    /// <summary>
    /// Times the work its owner runs and the events it raises; anything that takes longer than
    /// the punctuality threshold is kept as tardy work (the latest records, up to a limit).
    /// </summary>
    public sealed class Profiler : IDisposable
    {
        private const int MaxTardyRecords = 100;

        private readonly object owner;
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Queue<TimedWorkRecord> tardyWork = new Queue<TimedWorkRecord>();
        private bool disposed;

        public Profiler(object owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Work that runs for more than this many stopwatch ticks is recorded as tardy.
        /// </summary>
        public long PunctualityThresholdInTicks { get; set; }

        /// <summary>
        /// A copy of the tardy work recorded so far, oldest first.
        /// </summary>
        public TimedWorkRecord[] TardyWork
        {
            get
            {
                lock (tardyWork)
                {
                    return tardyWork.ToArray();
                }
            }
        }

        /// <summary>
        /// Runs the work and records it if it was tardy; an exception from the work still counts
        /// its time and is passed on.
        /// </summary>
        public void Run(Action work, string context)
        {
            long start = clock.ElapsedTicks;
            try
            {
                work();
            }
            finally
            {
                Record(start, context);
            }
        }

        /// <summary>
        /// Raises the event, if it has handlers, as timed work.
        /// </summary>
        public void Raise<TEventArgs>(EventHandler<TEventArgs> handler, TEventArgs args, string context)
        {
            if (handler == null)
            {
                return;
            }

            Run(() => handler(owner, args), context);
        }

        private void Record(long start, string context)
        {
            long duration = clock.ElapsedTicks - start;
            if (disposed || duration <= PunctualityThresholdInTicks)
            {
                return;
            }

            lock (tardyWork)
            {
                tardyWork.Enqueue(new TimedWorkRecord(start, duration, context));
                while (tardyWork.Count > MaxTardyRecords)
                {
                    tardyWork.Dequeue();
                }
            }
        }

        /// <summary>
        /// Stops recording and drops what was recorded.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
            lock (tardyWork)
            {
                tardyWork.Clear();
            }
        }
    }
}
