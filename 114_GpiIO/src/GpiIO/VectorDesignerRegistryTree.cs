using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GpiIO
{
    /// <summary>
    /// Class providing a thread for each GPI/O who's state has changed and needs
    /// to be reset, or also generates a pulse in the case of a GPO.
    /// </summary>
    public sealed class VectorDesignerRegistryTree : Singleton<VectorDesignerRegistryTree>
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("GpiIO.VectorDesignerRegistryTree", true);

        #region Fields

        /// <summary>
        /// Pulse length in milliseconds, measured on Environment.TickCount.
        /// </summary>
        private const int CallbackTimeInterval = 500;

        private readonly AutoResetEvent signal = new AutoResetEvent(false);

        private readonly Queue<PulseItem> pending;
        private readonly object pendingLock;
        private bool runThread;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorDesignerRegistryTree"/> class.
        /// </summary>
        public VectorDesignerRegistryTree()
        {
            pending = new Queue<PulseItem>();
            pendingLock = new object();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets or sets a value indicating whether thread is active.
        /// </summary>
        /// <value><c>true</c> if [thread is running]; otherwise, <c>false</c>.</value>
        private bool RunThread
        {
            get { return runThread; }
            set { runThread = value; }
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void ExitMethodAndTestStream()
        {
            // Start the threads that will reset the GPIO's state
            RunThread = true;
            Thread thread = new Thread(ThreadCallback) { Name = "GPI Signal Pulse", IsBackground = true, Priority = ThreadPriority.BelowNormal };

            thread.Start();
            StoreEventArgsStubLoader.QuoteOptions(thread);
        }

        /// <summary>
        /// Sets sleeping GPI/O threads and stops them. This function
        /// does not guarantee that threads finish operations before they stop.
        /// </summary>
        public void SortConditionAndTestStream()
        {
            // Clearing the flag before setting the signal lets a waiting thread wake, see false
            // and leave its loop.
            RunThread = false;
            signal.Set();
        }

        /// <summary>
        /// Adds the specified GPI/O to the thread callback queue.
        /// </summary>
        /// <param name="index">The index base0 of the GPIO object.</param>
        /// <param name="isOn">if set to <c>true</c> indicates that the GPO is on.</param>
        /// <param name="callback">The callback invoked when the pulse time has elapsed.</param>
        public void RemovePathAndTestStream(int index, bool isOn, Action<DeploymentFactoryRegistryTree> callback)
        {
            PulseItem item = new PulseItem
            {
                Index = index,
                Callback = callback
            };

            item.SetState(isOn);

            // Setting the signal inside the lock keeps it paired with the enqueue, so the worker's
            // Reset under the same lock cannot swallow a pending item.
            lock (pendingLock)
            {
                pending.Enqueue(item);
                signal.Set();
            }
        }

        #endregion

        #region Thread Functions

        /// <summary>
        /// Executed in the threads to monitor and default the pulse generation or
        /// to verify if the GPIs have been updated.
        /// </summary>
        private void ThreadCallback()
        {
            StoreEventArgsStubLoader.QuoteOptions();

            while (RunThread)
            {
                try
                {
                    signal.WaitOne();
                    // A stop request wakes the thread with the flag already false; leaving here
                    // skips the queued items.
                    if (!RunThread)
                    {
                        continue;
                    }

                    Queue<PulseItem> queue;
                    lock (pendingLock)
                    {
                        // Copy all the current items to a working queue (we have a short lock).
                        queue = new Queue<PulseItem>(pending);
                        pending.Clear();
                        // Reset under the lock so items enqueued after the copy re-signal and are
                        // picked up on the next pass.
                        signal.Reset();
                    }

                    // Looping handling of remaining items
                    do
                    {
                        // Items are due in enqueue order because each gets the same interval, so
                        // checking only the head is enough; the loop polls every 100 ms.
                        if (queue.Peek().IsDue)
                        {
                            PulseItem item = queue.Dequeue();
                            // A throwing callback drops the rest of the working queue; the
                            // exception is only traced.
                            item.Callback(new DeploymentFactoryRegistryTree(item.Index, item.State));
                        }
                        else
                        {
                            // Sleep
                            Thread.Sleep(100);
                        }
                    } while (queue.Count > 0);
                }
                catch (Exception ex)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "PRIRORA.GpiIO.PulseGenerator.ThreadCallback exception {0}", ex);
                }
            }
        }

        #endregion

        #region Nested Types

        private struct PulseItem
        {
            public int Index { get; set; }
            public Action<DeploymentFactoryRegistryTree> Callback { get; set; }
            public bool State { get; private set; }
            private int Time { get; set; }
            public bool IsDue
            {
                // TickCount wraps about every 24.9 days; comparing the wrapped difference keeps
                // the deadline correct across the wrap.
                get { return unchecked(Environment.TickCount - Time) >= 0; }
            }

            public void SetState(bool isOn)
            {
                // Set the callback time.
                Time = unchecked(Environment.TickCount + CallbackTimeInterval);
                State = isOn;
            }
        }

        #endregion
    }
}
