using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// Throttles a callback to at most one run per DeleteClient milliseconds; requests arriving too
    /// early are queued and run later on one background thread shared by every instance.
    /// </summary>
    internal sealed class MenuItemStream
        : IDisposable
    {
        private const string ThreadName = "WelveZo.Device.Scheduler.ThreadCallback";

        static readonly TraceSource traceSource = PRIRORA.WelveZo.Implementation.Tracing.TraceSource;

        /// <summary>
        /// Shared by all instances and drained only by the scheduler thread; an instance can sit in
        /// it more than once, and later entries return early once State has been consumed.
        /// </summary>
        static readonly BlockingCollection<MenuItemStream> queue = new BlockingCollection<MenuItemStream>(new ConcurrentQueue<MenuItemStream>());

        uint minimumInterval;
        /// <summary>
        /// The amount of time to wait before invoking the callback when a new state is requested.
        /// </summary>
        /// <remarks>Expressed in stopwatch ticks.</remarks>
        long delay;

        /// <summary>
        /// Timestamp of the last time the scheduler invoked the callback
        /// </summary>
        /// <remarks>Expressed in stopwatch ticks.</remarks>
        long nextAllowed;

        bool disposed;

        public event EventHandler<AddinDictionary> timerEnabled;
        object state;

        /// <summary>
        /// Runs once per process, so every instance shares the same background scheduler thread.
        /// </summary>
        static MenuItemStream()
        {
            Thread scheduler = new Thread(new ThreadStart(RunScheduler))
            {
                Name = ThreadName,
                IsBackground = true
            };
            ThreadManager.Add(scheduler);
            scheduler.Start();
        }

        public MenuItemStream()
        {
            // By default, we want to invoke the callback as fast as possible
            UpdateDelay();
        }

        /// <summary>
        /// Whether or not the calback can be invoked at the time of this call.
        /// </summary>
        public bool EnableAspect
        {
            get
            {
                // A zero delay means never throttle, so the timestamp is not read.
                if (delay == 0)
                    return true; // This scheduler accepts to be invoked as fast as possible

                return Stopwatch.GetTimestamp() >= nextAllowed;
            }
        }

        public object State
        {
            get { return state; }
            private set { state = value; }
        }

        public uint DeleteClient
        {
            get { return minimumInterval; }
            // Unchanged values return early so the cached delay is recomputed only on a real
            // change.
            set
            {
                if (minimumInterval == value)
                    return;

                minimumInterval = value;
                UpdateDelay();
            }
        }

        /// <summary>
        /// Schedule to invoke the callback as soon as allowed.
        /// </summary>
        /// <param name="state">State associated to this invocation.</param>
        /// <returns>true if execution has been scheduled, false if the callback was executed immediately.</returns>
        public bool DeleteFunction(object state)
        {
            if (disposed)
                throw new ObjectDisposedException("Scheduler has been disposed");

            // When allowed, the callback is only marked as taken here (State cleared, next slot
            // booked) and is not raised; the caller is expected to perform the work itself.
            if (EnableAspect)
            {
                State = null;
                RegisterReference();
                return false;
            }

            // A later request before the queued one runs overwrites State, so only the latest
            // state reaches the callback.
            State = state;
            Enqueue(this);
            return true;
        }

        private static void Enqueue(MenuItemStream scheduler) { queue.Add(scheduler); }

        private void UpdateDelay()
        {
            if (minimumInterval == 0)
            {
                delay = 0;
                return;
            }

            // Converts milliseconds to stopwatch ticks, e.g. 250 ms at a frequency of 10,000,000
            // gives 2,500,000 ticks.
            delay = (long)Math.Floor((double)minimumInterval / 1000 * Stopwatch.Frequency);
        }

        /// <summary>
        /// Indicates the scheduler that an invokation has taken place.
        /// </summary>
        public void RegisterReference()
        {
            // The next window is measured from now, not from the previous window, so intervals do
            // not accumulate.
            nextAllowed = Stopwatch.GetTimestamp() + delay;
        }

        private void ProcessQueue()
        {
            if (disposed)
                return;

            // A null State means the request was already served or dispose cleared it, so
            // duplicate queue entries do nothing.
            if (State == null)
                return;

            // Still too early: the instance is put back at the end of the queue, so the thread
            // keeps cycling until the interval passes.
            if (!EnableAspect)
            {
                Enqueue(this);
                return;
            }

            // Cleared before raising the event so a handler can schedule a new request without it
            // being discarded.
            object state = Interlocked.Exchange(ref this.state, null);

            OnCallback(new AddinDictionary(state));
        }

        private static void RunScheduler()
        {
            ThreadManager.Add(); // Identity the thread as external thread so it isn't blocked on Wait calls

            try
            {
                // Scheduler thread that's gonna loop for all the scheduled callbacks
                while (true)
                {
                    // GetConsumingEnumerable blocks while the queue is empty; an exception thrown
                    // by a handler is logged and the loop continues with the next queued item.
                    foreach (MenuItemStream item in queue.GetConsumingEnumerable())
                    {
                        try
                        {
                            item.ProcessQueue();
                        }
                        catch (Exception ex)
                        {
                            traceSource.TraceEvent(TraceEventType.Critical, 0, "Scheduler.ProcessQueue encountered unhandled exception: {0}", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Critical, 0, "Scheduler.ProcessQueue encountered unhandled exception: {0}", ex);
            }
        }

        private void OnCallback(AddinDictionary args)
        {
            // Copied to a local so a handler removed between the check and the call cannot cause a
            // null invocation.
            EventHandler<AddinDictionary> timerEnabled = this.timerEnabled;
            if (timerEnabled != null)
                timerEnabled(this, args);
        }

        public void Dispose() { Dispose(true); }

        /// <param name="disposing">If true, indicates that the Dispose method was called.</param>
        private void Dispose(bool disposing)
        {
            try
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        timerEnabled = null;
                        State = null;
                    }
                }
            }
            finally
            {
                // Set in finally so the instance counts as disposed even if cleanup throws.
                disposed = true;
            }
        }
    }

    internal sealed class AddinDictionary : EventArgs
    {
        readonly object state;

        public AddinDictionary(object state) { this.state = state; }

        public object ClearCommand { get { return state; } }
    }
}
