using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.GpiIO
{
    /// <summary>
    /// The Class reads the pulseQueue and raises the events
    /// on the gpi queue when its time.
    /// </summary>
    public sealed class ActivityInvoker : Singleton<ActivityInvoker>
    {
        #region Constants

        /// <summary>
        /// Length of GPIO pulse
        /// </summary>
        private const int dataLength = 500;

        #endregion Constants

        #region Constructors


        /// <summary>
        /// Constructor
        /// </summary>
        public ActivityInvoker()
        {
            // The queue is filled by callers and emptied only by the worker thread, with
            // windowDisposed guarding it.
            this.colorHeader = new Queue<MemoryOptions>();
            this.windowDisposed = new object();
        }

        #endregion Constructors

        #region Private Members

        /// <summary>
        /// Exceptions in the worker loop are traced here instead of ending the thread.
        /// </summary>
        private static readonly SeverityTraceSource FirstName = new SeverityTraceSource("GpiIO.ActivityInvoker", true);

        /// <summary>
        /// The signal to wake the thread up
        /// </summary>
        private readonly AutoResetEvent childPropStore = new AutoResetEvent(false);

        /// <summary>
        /// The queue to hold the pulses
        /// </summary>
        private readonly Queue<MemoryOptions> colorHeader;

        /// <summary>
        /// The synchobject
        /// </summary>
        private readonly object windowDisposed;


        /// <summary>
        /// Indicates if the thread should run
        /// </summary>
        private bool RunThread
        {
            get { return reasonSet; }
            set { reasonSet = value; }
        }

        /// <summary>
        /// Indicates if the event loop should be active
        /// </summary>
        private bool reasonSet;

        #endregion Private Members

        #region Public Methods

        /// <summary>
        /// Start the GPI Service
        /// </summary>
        public void GenerateView()
        {
            // The flag is set before the thread starts, so the loop does not exit at once.
            RunThread = true;

            // As a background thread it does not keep the process alive, and its low priority
            // keeps timing work behind normal work.
            var thread = new Thread(CheckServer)
            {
                Name = "GPI Signal Pulse",
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal
            };

            thread.Start();

            Utils.ToolbarEventArgsServerLayout.UncheckMethod(thread);
        }

        /// <summary>
        /// Stop the GPI Service
        /// </summary>
        public void AttachPath()
        {
            // This field is not volatile or locked, so the thread sees the change after the Set
            // wakes it.
            RunThread = false;

            // Wake up the thread
            childPropStore.Set();
        }

        /// <summary>
        /// Called to queue the pulse
        /// </summary>
        /// <param name="nextPropStore">The GPIO number</param>
        /// <param name="syncObjectCache">The new state of the GPI</param>
        /// <param name="activeManager">The callback to the service</param>
        public void FreePage(int nextPropStore, bool syncObjectCache, Action<EditorResolver> activeManager)
        {
            // The due time is fixed when the pulse is queued, not when the worker runs it.
            var oldMem = new MemoryOptions
                                  {
                                      Index = nextPropStore,
                                      Callback = activeManager,
                                  };

            // Memorize the current time.
            oldMem.DisconnectAspect(syncObjectCache);

            // Setting the signal inside the lock keeps it from being lost between the worker
            // copying the queue and resetting the signal.
            lock (windowDisposed)
            {
                colorHeader.Enqueue(oldMem);
                // Wake up the thread
                childPropStore.Set();
            }
        }

        #endregion Public Methods

        #region Private Method

        /// <summary>
        /// The pulse generator thread
        /// </summary>
        private void CheckServer()
        {
            Utils.ToolbarEventArgsServerLayout.UncheckMethod();

            while (RunThread)
            {
                try
                {
                    // Wait for signal
                    childPropStore.WaitOne();

                    // Was the thread just requested to shutdown
                    if (!RunThread) continue;

                    // Lock the queue
                    Queue<MemoryOptions> queue;
                    // Items are taken in a batch so callers can keep queuing while callbacks run
                    // outside the lock.
                    lock (windowDisposed)
                    {
                        // Copy the current queued items
                        queue = new Queue<MemoryOptions>(colorHeader);

                        // Clear the queue for the next wait cycle
                        colorHeader.Clear();

                        // Reset the signal
                        childPropStore.Reset();
                    }

                    // Peek runs without a count check; a wake with nothing queued throws, the
                    // catch traces it, and the loop goes on.
                    do
                    {
                        // Has the timeout been reached
                        if (queue.Peek().PrintStub)
                        {
                            // A callback that throws is traced and the rest of this batch still runs.
                            var memory = queue.Dequeue();
                            // Execute the callback
                            try
                            {
                                memory.Callback(new EditorResolver(memory.Index, memory.State));
                            }
                            catch (Exception ex)
                            {
                                FirstName.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "PRIRORA.GpiIO.PulseGenerator.ThreadCallback exception {0}", ex);
                            }
                        }
                        else
                        {
                            // Wait until next pulse is done
                            Thread.Sleep(100);
                        }

                    } while (queue.Count > 0);

                }
                catch (Exception ex)
                {
                    FirstName.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "PRIRORA.GpiIO.PulseGenerator.ThreadCallback exception {0}", ex);
                }
            }
        }

        #endregion Private Method

        #region MemoryOptions Struct

        /// <summary>
        /// Memory structure to hold time stamp, callback and parameters
        /// </summary>
        private struct MemoryOptions
        {
            /// <summary>
            /// The index of the GPI
            /// </summary>
            private int nextPropStore;

            public int Index
            {
                get { return nextPropStore; }
                set { nextPropStore = value; }
            }

            /// <summary>
            /// The Callback of the NetworkIO service Instance
            /// </summary>
            private Action<EditorResolver> syncObjectCache;

            public System.Action<EditorResolver> Callback
            {
                get { return syncObjectCache; }
                set { syncObjectCache = value; }
            }

            /// <summary>
            /// The state of the GPI
            /// </summary>
            private bool activeManager;

            public bool State
            {
                get { return activeManager; }
                private set { activeManager = value; }
            }

            /// <summary>
            /// Time when the GPI needs to be reseted
            /// </summary>
            private int wrapperDisposed;

            private int Time
            {
                get { return wrapperDisposed; }
                set { wrapperDisposed = value; }
            }

            /// <summary>
            /// Indicates if the execution timer has reached zero
            /// </summary>
            public bool PrintStub
            {
                // TickCount wraps after about 24.9 days, so the difference is compared to stay
                // correct across the wrap.
                get { return unchecked(Environment.TickCount - Time) >= 0; }
            }

            /// <summary>
            /// Updates the pulse info
            /// </summary>
            /// <param name="nextPropStore">The state of the GPIO</param>
            public void DisconnectAspect(bool nextPropStore)
            {
                // For example, a TickCount of 1000 gives a due time of 1500.
                Time = unchecked(Environment.TickCount + dataLength);
                State = nextPropStore;
            }

        }

        #endregion MemoryOptions Struct
    } // ActivityInvoker definition
} // Namespace GpiIO
