using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace PRIRORA.AssignerGroups
{
    /// <summary> Pair of a control group and a function group </summary>
    /// <typeparam name="T0"> Type of the control group. </typeparam>
    /// <typeparam name="T1"> Type of the function group. </typeparam>
    internal sealed class ActivatorFactory<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 controlGroup;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 functionGroup;

        /// <summary> Class constructor </summary>
        /// <param name="controlGroup">  The control group. </param>
        /// <param name="functionGroup"> The function group. </param>
        [DebuggerHidden]
        public ActivatorFactory(T0 controlGroup, T1 functionGroup)
        {
            this.controlGroup = controlGroup;
            this.functionGroup = functionGroup;
        }

        /// <summary> Gets a value indicating the contained control group </summary>
        public T0 containedControlGroup => controlGroup;

        /// <summary> Gets the contained function group </summary>
        public T1 containedFunctionGroup => functionGroup;

        /// <summary>
        ///     Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="value"> Object to compare with the current object. </param>
        /// <returns>
        ///     <c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Two pairs are equal only when both members are equal under their types' default
            // comparers, which matches GetHashCode.
            return value is ActivatorFactory<T0, T1> other && EqualityComparer<T0>.Default.Equals(controlGroup, other.controlGroup) && EqualityComparer<T1>.Default.Equals(functionGroup, other.functionGroup);
        }

        /// <summary> A hash code for this object </summary>
        /// <returns> An int. </returns>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Combines both fields with a fixed seed and multiplier, so pairs with equal members
            // hash alike. Unchecked keeps the seed product from failing on overflow; the rest
            // relies on the project's default overflow setting.
            return (unchecked(-784656359 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(controlGroup)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(functionGroup);
        }

        /// <summary> Returns a string that represents the current object </summary>
        /// <returns> A string that represents the current object. </returns>
        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ containedControlGroup = {0}, containedFunctionGroup = {1} }}", new object[]
            {
                controlGroup?.ToString(),
                functionGroup?.ToString()
            });
        }
    }

    /// <summary> Assignment scope </summary>
    internal sealed class FunctionScope : IDisposable
    {
        /// <summary> The severity source </summary>
        private static readonly SeverityTraceSource severitySource = new SeverityTraceSource("GroupContentAssigner");

        /// <summary> Signals that requests are pending </summary>
        private readonly AutoResetEvent requestSignal = new AutoResetEvent(false);

        /// <summary> The synchronization object </summary>
        private readonly object syncRoot = new Object();

        /// <summary> Set once the scope has been disposed </summary>
        private volatile bool disposed;

        /// <summary> The requests </summary>
        private Dictionary<NetworkControlId, AssignmentRequest> requests = null;

        public FunctionScope()
        {
            var thread = new Thread(ProcessRequests)
            {
                IsBackground = true,
                Name = "Grouping Make Assignment",
                Priority = ThreadPriority.Normal
            };
            // The thread is registered before it starts, so it is already known to ThreadManager
            // while it runs.
            ThreadManager.Add(thread);
            thread.Start();
        }

        /// <summary> Requests an assignment of a function group to a control group </summary>
        /// <param name="controlId">  Identifier of the control group. </param>
        /// <param name="functionId"> Identifier of the function group. </param>
        public void DisconnectBitmap(NetworkControlId controlId, NetworkFunctionId functionId)
        {
            AssignmentRequest request = new AssignmentRequest(controlId, functionId);
            lock (syncRoot)
            {
                // A later request for the same control replaces the earlier one, so each control
                // keeps only its latest function group until the worker drains the batch.
                if (null != requests && requests.ContainsKey(controlId))
                {
                    requests[controlId] = request;
                }
                else
                {
                    // The dictionary is created lazily because the worker sets it to null each
                    // time it takes a batch; null means nothing is pending.
                    requests = requests ?? new Dictionary<NetworkControlId, AssignmentRequest>();
                    requests.Add(controlId, request);
                }
            }
            // The event is set outside the lock. Several calls before the worker wakes fold into a
            // single wake-up, and the worker then takes every request queued so far.
            requestSignal.Set();
        }

        /// <summary> Processes the queued assignment requests </summary>
        private void ProcessRequests()
        {
            ThreadManager.Add((string)null);
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown && !disposed)
            {
                // The shutdown flag is checked only after a signal arrives, so an idle worker
                // stays blocked here. The thread is a background thread, so it does not keep the
                // process alive.
                requestSignal.WaitOne();
                Dictionary<NetworkControlId, AssignmentRequest> pending;
                lock (syncRoot)
                {
                    // The whole batch is swapped out under the lock so that assignments run
                    // without holding it. New requests go into a fresh dictionary and do not
                    // change the one being iterated.
                    pending = requests;
                    requests = null;
                }
                if (null != pending)
                {
                    foreach (var kvp in pending)
                    {
                        try
                        {
                            var cgid = kvp.Value.ControlId;
                            var fgid = kvp.Value.FunctionId;
                            // Each identifier passes its own Location alongside itself, so control
                            // and function groups may sit at different locations.
                            Assigner.TheAssigner.AssignById(cgid, cgid.Location, fgid, fgid.Location);
                        }
                        catch (Exception ex)
                        {
                            severitySource.TraceEvent(TraceEventType.Error, 0, "Assignment failed with {0}", ex);
                            // When unhandled exceptions are meant to end the process, the error is
                            // rethrown after logging and ends this worker thread. Otherwise the
                            // failure is only logged and the rest of the batch still runs.
                            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            {
                                throw;
                            }
                        }
                    }
                }
            }
            lock (syncRoot)
            {
                if (disposed)
                {
                    requestSignal.Dispose();
                }
            }
        }

        public void Dispose()
        {
            lock (syncRoot)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                requestSignal.Set();
            }
        }

        /// <summary> An assignment request </summary>
        private class AssignmentRequest
        {
            /// <summary> Identifier for the control </summary>
            private readonly NetworkControlId controlId;

            /// <summary> Identifier for the function </summary>
            private readonly NetworkFunctionId functionId;

            /// <summary> Class constructor </summary>
            /// <param name="controlId">  Identifier of the control group. </param>
            /// <param name="functionId"> Identifier of the function group. </param>
            public AssignmentRequest(NetworkControlId controlId, NetworkFunctionId functionId)
            {
                this.controlId = controlId;
                this.functionId = functionId;
            }

            /// <summary> Gets the identifier of the control group </summary>
            public NetworkControlId ControlId => this.controlId;

            /// <summary> Gets the identifier of the function group </summary>
            public NetworkFunctionId FunctionId => this.functionId;
        }
    }

    /// <summary> A configuration site. </summary>
    internal class ConfigSite : AssignerControl
    {
        private bool? ledOn;
        private readonly FunctionGroupSwapper functionGroupSwapper;
        private readonly LedDrivenGroupSwapper ledSwapper;
        private PrepareEventArgs lastPrepare;

        /// <summary> Class constructor </summary>
        /// <param name="name">       The name. </param>
        /// <param name="regularity"> The regularity. </param>
        /// <param name="width">      The width. </param>
        /// <param name="height">     The height. </param>
        /// <param name="ledSwapper">Group LED control.</param>
        public ConfigSite(string name, AssignerRegularity regularity, int width, int height, LedDrivenGroupSwapper ledSwapper)
          : base(name, regularity, width, height)
        {
            functionGroupSwapper = new FunctionGroupSwapper();
            this.ledSwapper = ledSwapper;
        }

        /// <summary>
        /// Gets a value indicating whether the LED is currently on.
        /// </summary>
        public bool DetachSolution => ledOn.GetValueOrDefault();

        /// <summary> Gets the function group swapper </summary>
        public FunctionGroupSwapper FunctionGroupSwapper => functionGroupSwapper;

        /// <summary> Displays a value </summary>
        /// <param name="e"> Value event information </param>
        public override void Display(ValueEventArgs e)
        {
            // Reads the field once so that the null check and the validity check act on the same
            // Prepare even if Prepare replaces it meanwhile.
            var prep = lastPrepare;
            // LED values are applied only after a Prepare that reported known output; otherwise
            // the value is ignored and the LED state stays put.
            if (prep != null && prep.OutputValid == OutputValidity.Known)
            {
                var v = e as LedValueEventArgs;
                if (v != null)
                {
                    ApplyLedState(v.LedStatus == LedStatus.On);
                }
            }
        }

        /// <summary> Prepares for value display </summary>
        /// <param name="e"> Prepare event information </param>
        public override void Prepare(PrepareEventArgs e)
        {
            lastPrepare = e;
            // Unknown output is treated as the LED going off, so a site that loses valid output
            // hands on a switch-off just as a real off would.
            if (lastPrepare.OutputValid != OutputValidity.Known)
            {
                ApplyLedState(false);
            }
        }

        /// <summary> Applies a change of the LED state </summary>
        /// <param name="on"> True if the LED is on. </param>
        private void ApplyLedState(bool on)
        {
            // The null start state makes the first known LED value always take effect, whether on
            // or off. After that, only real changes act, so a repeated value never swaps or
            // switches off twice.
            if (!ledOn.HasValue || ledOn.Value != on)
            {
                ledOn = on;
                if (on)
                {
                    FunctionGroupSwapper.Swap();
                }
                else
                {
                    HandleLedSwitchOff();
                }
            }
        }

        /// <summary> Handles the LED switching off </summary>
        private void HandleLedSwitchOff()
        {
            ledSwapper.HandleLedSwitchOff();
        }
    }
}
