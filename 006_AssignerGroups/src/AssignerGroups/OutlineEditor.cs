using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace PRIRORA.AssignerGroups
{
    internal class OutlineEditor : AssignerControl
    {
        bool? ledState;
        private readonly FunctionGroupSwapper functionGroupSwapper;
        private readonly LedDrivenGroupSwapper ledDrivenGroupSwapper;

        PrepareEventArgs prepareArgs;

        public OutlineEditor(
            string outlineId,
            AssignerRegularity priority,
            int switchId,
            int threadPriority,
            LedDrivenGroupSwapper parentSwapper)
            : base(outlineId, priority, switchId, threadPriority)
        {
            functionGroupSwapper = new FunctionGroupSwapper();
            ledDrivenGroupSwapper = parentSwapper;
        }

        /// <summary>
        /// The state of the LED for this user, as determined the last time
        /// the LED state changed.
        /// </summary>
        public bool ClearActivity { get { return ledState.GetValueOrDefault(); } }

        /// <summary>
        /// The group swapper associated with this particular outline editor.
        /// </summary>
        public FunctionGroupSwapper FunctionGroupSwapper { get { return functionGroupSwapper; } }

        /// <summary>
        /// Tracks LED value changes while output is being processed.
        /// </summary>
        public override void Display(ValueEventArgs e)
        {
            // Check LED only if in the Processing state.
            var eventArgs = this.prepareArgs;
            // The prepare arguments are read into a local once, so the null check and the state
            // check act on the same object.
            if (eventArgs != null && eventArgs.OutputValid == OutputValidity.Processing)
            {
                // Led value event args?
                var ledEventArgs = e as LedValueEventArgs;
                if (ledEventArgs != null)
                {
                    // Check the LED state.
                    ChangeLedState(ledEventArgs.LedStatus == LedStatus.On);
                }
            }
        }

        /// <summary>
        /// Stores the prepare arguments and treats the LED as off outside the Processing state.
        /// </summary>
        public override void Prepare(PrepareEventArgs e)
        {
            prepareArgs = e;
            // Outside Processing the LED is forced off, so leaving that state fires the switch-off
            // forward once if the LED was on or has not yet been seen.
            if (prepareArgs.OutputValid != OutputValidity.Processing)
            {
                // In any other state, treat the LED as off.
                ChangeLedState(false);
            }
        }

        // Changes the LED state and forwards the change to the swappers.
        private void ChangeLedState(bool ledOn)
        {
            // A null state means no change has been seen yet, so the first call always forwards,
            // even when the LED is off. Repeated calls with the same value do nothing, so each
            // swap or switch-off fires once per transition.
            if (ledState == null || ledState.Value != ledOn)
            {
                ledState = ledOn;
                if (ledOn)
                {
                    FunctionGroupSwapper.Swap();
                }
                else
                {
                    ForwardLedSwitchOff();
                }
            }
        }

        // Forwards the LED state change the GroupSwapper.
        private void ForwardLedSwitchOff()
        {
            ledDrivenGroupSwapper.HandleLedSwitchOff();
        }
    }

    /// <summary>
    /// A "dumb" class used to store two objects together.
    /// </summary>
    /// <typeparam name="T0">The first element</typeparam>
    /// <typeparam name="T1">The second element</typeparam>
    internal sealed class StoreList<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 first;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 second;

        [DebuggerHidden]
        public StoreList(T0 queryHeader, T1 currentKeywords)
        {
            first = queryHeader;
            second = currentKeywords;
        }

        public T0 containedControlGroup
        {
            get { return first; }
        }

        public T1 containedFunctionGroup
        {
            get { return second; }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Equal if value is a StoreList<T0, T1> whose two elements equal those of this instance.
            var other = value as StoreList<T0, T1>;
            // Elements are compared through the default comparers, so null elements compare equal
            // to null and value types are not boxed.
            return other != null && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Combine and return the two field values hash codes.
            return (unchecked(-784656359 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Returns the string representation of the StoreList<T0, T1> instance.
            return string.Format(null, "{{ containedControlGroup = {0}, containedFunctionGroup = {1} }}", new object[]
            {
                first?.ToString(),
                second?.ToString()
            });
        }
    }

    /// <summary>
    /// Performs queued assignments on a background thread.
    /// </summary>
    internal sealed class GroupSerializer : IDisposable
    {
        private readonly AutoResetEvent assignmentsPending = new AutoResetEvent(false);

        private readonly object syncRoot = new object();

        private volatile bool disposed;

        private Dictionary<ControlId, ReferenceFactory> pendingAssignments;

        public GroupSerializer()
        {
            // As a background thread it does not keep the process alive at exit.
            var thread = new Thread(ProcessAssignments)
            {
                IsBackground = true,
                Name = "Grouping Make Assignment",
                Priority = ThreadPriority.Normal
            };
            PRIRORA.UtilsLib.ThreadManager.Add(thread);

            thread.Start();
        }

        private static readonly SeverityTraceSource severityTraceSource = new SeverityTraceSource("GroupContentAssigner");

        /// <summary>
        /// Queues an assignment of the given function to the given control,
        /// replacing any assignment still pending for that control.
        /// </summary>
        public void ConnectEmulator(ControlId queryHeader, FunctionId currentKeywords)
        {
            var val = new ReferenceFactory(queryHeader, currentKeywords);
            lock (syncRoot)
            {
                // Keeping one entry per control means only the latest function requested for a
                // control is applied; earlier pending ones are dropped, not run in order.
                if (pendingAssignments == null || !pendingAssignments.ContainsKey(queryHeader))
                {
                    if (pendingAssignments == null)
                    {
                        pendingAssignments = new Dictionary<ControlId, ReferenceFactory>();
                    }
                    pendingAssignments.Add(queryHeader, val);
                }
                else
                {
                    pendingAssignments[queryHeader] = val;
                }
                if (!disposed)
                {
                    assignmentsPending.Set();
                }
            }
        }


        private void ProcessAssignments()
        {
            // Registers the worker from inside its own thread; the constructor has already added
            // it by its Thread object.
            PRIRORA.UtilsLib.ThreadManager.Add((string)null);
            // The shutdown flag is read only after a wake-up, so a thread waiting with nothing
            // queued stays blocked until the next Set.
            while (!disposed && !PRIRORA.UtilsLib.LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                // The event auto-resets, so several Set calls before this wait wake the thread
                // only once; that is enough because the swap below takes every pending entry
                // together.
                assignmentsPending.WaitOne();
                Dictionary<ControlId, ReferenceFactory> dictionary;
                lock (syncRoot)
                {
                    // Taking the whole dictionary and leaving null lets callers start a fresh
                    // batch while this one is applied outside the lock, so a slow assignment never
                    // blocks ConnectEmulator.
                    dictionary = pendingAssignments;
                    pendingAssignments = null;
                }
                if (dictionary != null)
                {
                    foreach (var current in dictionary)
                    {
                        try
                        {
                            var controlId = current.Value.ControlId;
                            var functionId = current.Value.FunctionId;
                            PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(controlId, functionId);
                        }
                        catch (Exception ex)
                        {
                            severityTraceSource.TraceEvent(TraceEventType.Error, 0, "Assignment failed with {0}", ex);
                            // When unhandled exceptions end the process, the error is rethrown
                            // after logging and stops this thread; otherwise the failing entry is
                            // skipped and the rest of the batch still runs.
                            if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                            {
                                throw;
                            }
                        }
                    }
                }
            }
            lock (syncRoot)
            {
                disposed = true;
                assignmentsPending.Dispose();
            }
        }

        public void Dispose()
        {
            // Wakes the worker so it leaves its loop; the worker releases the event itself on exit.
            lock (syncRoot)
            {
                if (!disposed)
                {
                    disposed = true;
                    assignmentsPending.Set();
                }
            }
        }

        /// <summary>
        /// A helper class used to store a control id and a function id.
        /// </summary>
        private class ReferenceFactory
        {
            private readonly ControlId controlId;
            private readonly FunctionId functionId;

            /// <summary>
            /// Instantiate a new instance of ReferenceFactory with the given control and
            /// function ids.
            /// </summary>
            public ReferenceFactory(ControlId queryHeader, FunctionId currentKeywords)
            {
                controlId = queryHeader;
                functionId = currentKeywords;
            }

            public ControlId ControlId { get { return controlId; } }

            public FunctionId FunctionId { get { return functionId; } }
        }
    }
}
