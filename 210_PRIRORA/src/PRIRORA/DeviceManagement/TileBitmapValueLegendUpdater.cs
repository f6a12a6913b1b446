/*
 * Collects prepare and value updates for displays from any thread and applies them on one
 * background thread, so callers never wait on display output. A display sits in the queue at most
 * once. A later update for a display that is already waiting replaces its pending data instead of
 * adding an entry, so each dispatch carries only the newest data. On each signal the worker drains
 * the queue: it takes each display's data under the lock and calls the display outside it.
 */
namespace PRIRORA.DeviceManagement
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;

    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// Singleton class that is responsible for updating displays whose enqueued signals it receives.
    /// </summary>
    public class TileBitmapValueLegendUpdater : Singleton<TileBitmapValueLegendUpdater>
    {
        /// <summary>
        /// The worker runs at this priority while idle and is raised to Normal only while it calls
        /// into a display.
        /// </summary>
        private const ThreadPriority DisplayUpdateThreadPriority = ThreadPriority.BelowNormal;


        public TileBitmapValueLegendUpdater()
        {
            var updateThread = new Thread(ProcessAndDispatchCommandQueue)
            {
                Priority = DisplayUpdateThreadPriority,
                IsBackground = true,
                Name = "Tile Bitmap Value and Legend Display Update Thread"
            };
            ThreadManager.Add(updateThread);
            updateThread.Start();
        }

        #region Private fields

        private static readonly ThrottledSeverityTraceSource traceSource =
            new ThrottledSeverityTraceSource("TileBitmapValueLegendUpdater",
                SourceLevels.Information,
                new MaxCountThrottler(10));

        /// <summary>
        /// Auto-reset: several Set calls made before the worker waits collapse into one wake-up,
        /// which is why the worker drains the whole queue on each wake-up rather than taking one
        /// item.
        /// </summary>
        private readonly AutoResetEvent queueFilledEvent = new AutoResetEvent(false);
        /// <summary>
        /// Holds each display that has pending data exactly once, in first-queued order. A display
        /// is here exactly when it is a key in at least one of the two dictionaries below.
        /// </summary>
        private readonly Queue<IDisplaysLegendOrValue> pendingDisplayUpdates = new Queue<IDisplaysLegendOrValue>();
        /// <summary>
        /// Newest pending prepare data per display, removed when the worker dequeues that display.
        /// </summary>
        private readonly Dictionary<IDisplaysLegendOrValue, PrepareTransactionData> pendingPrepareTransactions = new Dictionary<IDisplaysLegendOrValue, PrepareTransactionData>();
        /// <summary>
        /// Newest pending value per display; a later prepare request for the same display deletes
        /// it.
        /// </summary>
        private readonly Dictionary<IDisplaysLegendOrValue, ValueTransactionData> pendingValueTransactions = new Dictionary<IDisplaysLegendOrValue, ValueTransactionData>();
        /// <summary>
        /// Guards the queue and both dictionaries together, so queue entries and dictionary keys
        /// always change as one step.
        /// </summary>
        private readonly object commonDataLock = new object();

        #endregion

        #region Public methods

        /// <summary>
        /// Enqueues a display update
        /// </summary>
        /// <param name="display"></param>
        /// <param name="prepareData"></param>
        public void QueueDisplayPrepareData(IDisplaysLegendOrValue display, PrepareEventArgs prepareData)
        {
            // Pending prepare data supersedes a pending value for the same display. The value is
            // dropped, and only the prepare is applied unless a new value arrives before dispatch.
            // A null display makes the dictionary lookup throw.
            lock (commonDataLock)
            {
                var replacingExistingValue = false;
                if (pendingValueTransactions.ContainsKey(display))
                {
                    pendingValueTransactions.Remove(display);
                    replacingExistingValue = true;
                }

                // If no value was pending, the display already has its queue entry only when a
                // prepare is pending.
                if (!replacingExistingValue)
                {
                    replacingExistingValue = pendingPrepareTransactions.ContainsKey(display);
                }
                pendingPrepareTransactions[display] = new PrepareTransactionData { PrepareData = prepareData };

                // Enqueue only a display that had nothing pending, keeping one queue entry per
                // display.
                if (!replacingExistingValue)
                {
                    pendingDisplayUpdates.Enqueue(display);
                }
            }
            // Set happens outside the lock; a Set whose data the worker has already taken only
            // causes one empty pass through the drain loop.
            queueFilledEvent.Set();
        }

        /// <summary>
        /// Enqueues a display value string and matching optional prepare data
        /// </summary>
        public void QueueDisplayValue(IDisplaysLegendOrValue display, 
            ValueDisplayStringGenerator valueDisplayStringGenerator, 
            ValueEventArgs valueArgs, 
            PrepareEventArgs lastPrepareArgs,
            bool recentlyMoved)

        {
            // A new value leaves any pending prepare in place, so both are dispatched together.
            // Example: value v1, then prepare p1 (which drops v1), then value v2 leaves one queue
            // entry, and the worker calls DisplayPrepareData(p1) and then DisplayValue(v2).
            lock (commonDataLock)
            {
                // Either kind of pending data means the display already has its single queue
                // entry.
                var replacingExistingValue = pendingValueTransactions.ContainsKey(display) ||
                                             pendingPrepareTransactions.ContainsKey(display);
                pendingValueTransactions[display] = new ValueTransactionData
                {
                    ValueDisplayStringGenerator = valueDisplayStringGenerator,
                    ValueArgs = valueArgs,
                    LastPrepareArgs = lastPrepareArgs,
                    RecentlyMoved = recentlyMoved
                };
                if (!replacingExistingValue)
                {
                    pendingDisplayUpdates.Enqueue(display);
                }
            }
            queueFilledEvent.Set();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Processes each display update transaction, dispatching to the display outside any lock
        /// </summary>
        private void ProcessAndDispatchCommandQueue()
        {
            ThreadManager.Add();
            // The shutdown flag is read only after a wake-up, so an idle worker stays blocked in
            // WaitOne until another Set arrives or the process exits. IsBackground keeps the
            // thread from holding the process open.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                // An exception from one wake-up's work is logged and the loop goes back to
                // waiting. If ProcessUtil.UnhandledExceptionsTerminateProcess is true, the
                // exception is rethrown instead and ends the thread.
                try
                {
                    queueFilledEvent.WaitOne();

                    bool nothingToDo;
                    // Each pass handles one display and the loop stops once the queue is seen
                    // empty, so updates queued during dispatch are picked up in the same wake-up.
                    do
                    {
                        IDisplaysLegendOrValue displayToUpdate = null;
                        PrepareTransactionData nextPrepareTransaction = null;
                        ValueTransactionData nextValueTransaction = null;

                        lock (commonDataLock)
                        {
                            nothingToDo = pendingDisplayUpdates.Count <= 0;

                            if (!nothingToDo)
                            {
                                // Take the next pending display from the queue
                                displayToUpdate = pendingDisplayUpdates.Dequeue();

                                // Remove the next prepare and value transactions associated with that display
                                // from the pending dictionaries, if they exist there
                                if(pendingPrepareTransactions.ContainsKey(displayToUpdate))
                                {
                                    // Removing the display from both dictionaries as it is
                                    // dequeued keeps the rule that a queued display has pending
                                    // data; a later update then enqueues it afresh.
                                    nextPrepareTransaction = pendingPrepareTransactions[displayToUpdate];
                                    pendingPrepareTransactions.Remove(displayToUpdate);
                                }
                                if(pendingValueTransactions.ContainsKey(displayToUpdate))
                                {
                                    // Keep the next value around!
                                    nextValueTransaction = pendingValueTransactions[displayToUpdate]; 
                                    pendingValueTransactions.Remove(displayToUpdate);
                                }
                            }
                        }

                        // Dispatch runs outside the lock, so producers can keep queuing while the
                        // display is updated, including new data for this same display.
                        if (displayToUpdate != null)
                        {
                            // A failure to change priority is logged and ignored unless the
                            // process is set to terminate on unhandled exceptions.
                            try
                            {
                                // Bump up the priority of this thread while sending the display commands.
                                Thread.CurrentThread.Priority = ThreadPriority.Normal;
                            }
                            catch (Exception e)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0,
                                    $"UpdateDisplaysThread: Failed to set thread priority to Normal: {e.Message}");
                                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                                {
                                    throw;
                                }
                            }

                            // Dispatch the display commands:
                            if (nextPrepareTransaction != null)
                            {
                                // Prepare data is always dispatched before a value taken in the
                                // same pass.
                                displayToUpdate.DisplayPrepareData(nextPrepareTransaction.PrepareData);
                            }
                            if (nextValueTransaction != null)
                            {
                                displayToUpdate.DisplayValue(nextValueTransaction.ValueDisplayStringGenerator,
                                    nextValueTransaction.ValueArgs, nextValueTransaction.LastPrepareArgs,
                                    nextValueTransaction.RecentlyMoved);
                            }
                            
                            // Drop back to the idle priority before checking the queue again.
                            try
                            {
                                // Knock the thread priority back down again.
                                Thread.CurrentThread.Priority = DisplayUpdateThreadPriority;
                            }
                            catch (Exception e)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0,
                                    $"UpdateDisplaysThread: Failed to reinstate thread priority: {e.Message}");
                                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                                {
                                    throw;
                                }
                            }
                        }
                    }
                    while (!nothingToDo);
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        $"UpdateDisplaysThread: Got exception: {ex}");
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }

        #endregion

        #region Private classes

        /// <summary>
        /// Class to hold the data relating to a one-time change of display content
        /// </summary>
        private class PrepareTransactionData
        {
            /// <summary>
            /// Only the newest prepare data per display is kept; a new request replaces this object
            /// rather than merging into it.
            /// </summary>
            public PrepareEventArgs PrepareData { get; set; }
        }

        /// <summary>
        /// Class to hold the data relating to a send of display value content
        /// </summary>
        private class ValueTransactionData
        {
            /// <summary>
            /// These four values are the arguments given to QueueDisplayValue, passed unchanged to
            /// DisplayValue.
            /// </summary>
            public ValueDisplayStringGenerator ValueDisplayStringGenerator { get; set; }
            public ValueEventArgs ValueArgs { get; set; }
            public PrepareEventArgs LastPrepareArgs { get; set; }
            public bool RecentlyMoved { get; set; }
        }

        #endregion
    }

}
