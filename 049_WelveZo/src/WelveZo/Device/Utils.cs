using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Concurrent;

namespace PRIRORA.WelveZo.Device
{
    // Throttles a stream of states: a state handed in before the tick interval has expired is held
    // and raised as an event from a single shared background thread once the interval has passed.
    internal sealed class BuilderEventArgs : IDisposable
    {
        private const string ThreadName = "WelveZo.Device.Scheduler.ThreadCallback";

        // Singleton queue of schedulers holding a pending state
        static readonly BlockingCollection<BuilderEventArgs> queue;

        // For logging
        static readonly TraceSource traceSource;

        // Expiry update interval in timestamp ticks
        long intervalTicks;

        // The real timestamp of next expiry, in timestamp ticks
        long expiryTimestamp;

        // Tick interval in milliseconds
        uint intervalMilliseconds;

        // Queued state
        object pendingState;
        bool disposed;

        static BuilderEventArgs()
        {
            traceSource = PRIRORA.WelveZo.Implementation.Tracing.TraceSource;
            queue = new BlockingCollection<BuilderEventArgs>(new ConcurrentQueue<BuilderEventArgs>());

            // Use a single background thread
            var thread = new Thread(ProcessQueue)
            {
                Name = ThreadName,
                IsBackground = true,
            };
            Utils.StoreEventArgsStubLoader.QuoteOptions(thread);
            thread.Start();
        }

        public BuilderEventArgs()
        {
            UpdateIntervalTicks();
        }

        static void Enqueue(BuilderEventArgs scheduler)
        {
            queue.Add(scheduler);
        }

        static void ProcessQueue()
        {
            Utils.StoreEventArgsStubLoader.QuoteOptions();

            try
            {
                while (true)
                {
                    // GetConsumingEnumerable blocks while the queue is empty, so this one thread
                    // sleeps until a scheduler is added; an exception from any handler is logged
                    // and the loop goes on with the next scheduler.
                    foreach (var scheduler in queue.GetConsumingEnumerable())
                    {
                        try
                        {
                            scheduler.Process();
                        }
                        catch (Exception ex)
                        {
                            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Scheduler.ProcessQueue handler raised exception: {0}", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Scheduler.ProcessQueue encountered unhandled exception: {0}", ex);
            }
        }

        // true if execution time is after or at next expiry
        public bool SortForm
        {
            // A zero interval means no throttling: every call counts as expired.
            get { return intervalTicks == 0 || Stopwatch.GetTimestamp() >= expiryTimestamp; }
        }

        // Queued object. If a state is scheduled for delivery, State returns it. Returns null if nothing is scheduled.
        public object State
        {
            get { return pendingState; }
            private set { pendingState = value; }
        }

        // Tick interval in milliseconds
        public uint LoadWindow
        {
            get { return intervalMilliseconds; }
            set
            {
                // Skips recomputing ticks when the value is unchanged; a new interval takes effect
                // from the next restart.
                if (intervalMilliseconds == value)
                    return;
                intervalMilliseconds = value;
                UpdateIntervalTicks();
            }
        }

        // Returns false and restarts the interval if it has expired; otherwise queues the state for delivery on expiry and returns true
        public bool QuoteSymbol(object state)
        {
            if (disposed)
                throw new ObjectDisposedException("Scheduler has been disposed");
            if (SortForm)
            {
                // Clearing here drops any state still pending, since the caller acts on this value
                // at once.
                State = null;
                ResolveDockingPane();
                return false;
            }

            State = state;
            // Each held call adds another queue entry; later entries find State already null after
            // delivery and return, so only the latest state is raised.
            Enqueue(this);
            return true;
        }

        void UpdateIntervalTicks()
        {
            if (intervalMilliseconds == 0)
            {
                intervalTicks = 0;
                return;
            }

            // Converts milliseconds to Stopwatch ticks; 250 ms at a 10,000,000 Hz frequency gives
            // 2,500,000 ticks.
            intervalTicks = (long)Math.Floor((intervalMilliseconds / 1000.0) * Stopwatch.Frequency);
        }

        public void ResolveDockingPane()
        {
            // Restarting the interval measures it from now, not from the previous expiry.
            expiryTimestamp = (Stopwatch.GetTimestamp() + intervalTicks);
        }

        void Process()
        {
            if (disposed)
                return;

            if (State == null)
                return;
            // Not yet expired, so the scheduler goes back on the queue; this re-queues
            // continuously, spinning the thread until the expiry passes.
            if (!SortForm)
            {
                Enqueue(this);
                return;
            }

            // Take the state and clear it before raising, so a repeat queue entry does not deliver
            // it twice.
            var state = Interlocked.Exchange(ref pendingState, null);
            OnTick(new SelectionFactory(state));
        }

        // Event handlers
        public event EventHandler<SelectionFactory> queryCache;

        void OnTick(SelectionFactory args)
        {
            // Copy the delegate so a concurrent unsubscribe cannot null it between the check and
            // the call.
            var handler = queryCache;
            if (handler != null)
                handler(this, args);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        void Dispose(bool disposing)
        {
            try
            {
                if (disposed)
                    return;
                if (disposing)
                {
                    queryCache = null;
                    State = null;
                }
            }
            finally
            {
                // Set in finally so the object counts as disposed even if clearing throws; queued
                // entries then return without raising.
                disposed = true;
            }
        }
    }

    internal sealed class SelectionFactory : EventArgs
    {
        readonly object state;

        public SelectionFactory(object state)
        {
            this.state = state;
        }

        public object TestStream
        {
            get { return state; }
        }
    }
}
