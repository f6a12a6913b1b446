/*
 * Helpers in EditorToken translate between device components, their ComponentId keys and
 * ParameterStateCollection batches, flattening, ordering and building the ParameterData each
 * component carries. ActivatorSerializer drains component states from a DialogEditor onto one
 * shared background thread: when the batcher raises managerList, the instance is put on a static
 * queue, and the worker thread calls Process, which waits until the delegate is ready, nothing is
 * buffering and the rate-limit time has passed. After each send, the next send is held back by the
 * summed work cost of what was sent. When the batcher has nothing left, a one-shot timer asks the
 * delegate to validate after a configurable idle time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
    //! \cond INTERNAL

    internal static class EditorToken
    {
        public const uint categoryHeader = 1;

        /// <summary>
        ///     Flatten the parameter to state dictionary.
        /// </summary>
        /// <param name="states">The parameter states to clone</param>
        /// <returns>A (flattened) enumerable of all states</returns>
        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>> ClonePane(
            this ICollection<ParameterStateCollection> states)
        {
            // The list is filled eagerly, so the result does not track later changes to the
            // collections; an empty input gives an empty list.
            var cspvPairs =
                new List<KeyValuePair<ComponentId, ParameterData>>();

            foreach (var parameterState in states)
            {
                var parameterId = parameterState.ParameterId;

                foreach (var state in parameterState.States)
                {
                    // Each state rebuilds its full key from the owning collection's parameter id,
                    // so states of one parameter differ only in the rest of the ComponentId, such
                    // as channel.
                    var componentId = state.BuildComponentId(parameterId);

                    cspvPairs.Add(
                        new KeyValuePair<ComponentId, ParameterData>(
                            componentId,
                            state));
                }
            }

            return cspvPairs;
        }

        /// <summary>
        ///     Flatten the parameter states in dependency order, sorted by channel.
        /// </summary>
        /// <param name="states">The parameter states to order</param>
        /// <returns>The ordered parameter states</returns>
        public static IEnumerable<KeyValuePair<ComponentId, ParameterData>>
            LoadActivity(
                this ICollection<ParameterStateCollection> states)
        {
            // Groups pairs by parameter id and sorts each group by channel, so states for channels
            // 3, 1, 2 of one parameter come out as 1, 2, 3.
            var statesById
                = ClonePane(states).GroupBy(
                        parameter => parameter.Key.ParameterId)
                    .ToDictionary(
                        grouping => grouping.Key,
                        grouping => grouping.OrderBy(
                            ksp => ksp.Key.Channel));

            // Output order follows DependencyOrdered, not input order, and a parameter id in the
            // input that is absent from DependencyOrdered is left out of the result. The
            // SelectMany runs lazily on enumeration, but the dictionary has already been built at
            // this point.
            return ParameterIdHelpers.DependencyOrdered
                .Where(statesById.ContainsKey)
                .SelectMany(parameterId => statesById[parameterId]);
        }

        /// <summary>
        ///     Build the parameter data for a component.
        /// </summary>
        /// <param name="componentId">Component Identifier.</param>
        /// <param name="value">Optional Component Value.</param>
        /// <returns>ParameterData with centralized domain/channel logic.</returns>
        public static ParameterData IncreaseAction(this
                ComponentId componentId,
            object value)
        {
            // Components in an ownership domain get domain data; all others get channel data.
            if (componentId.OwnershipDomainIdApplies)
            {
                return new OwnershipDomainData(
                    CreateDomain(componentId),
                    value);
            }

            // Channel 0 is passed as null, so a component on channel 0 produces channel data with
            // no channel, while channel 5 produces channel data with 5.
            return new ParameterChannelData(
                componentId.Channel == 0 ? null : (uint?)componentId.Channel,
                value);
        }


        /// <summary>
        ///     Create a one-based ownership domain from a ComponentId.
        /// </summary>
        /// <param name="componentId">The ComponentId to convert.</param>
        /// <returns>The Domain equivalent to the ComponentId.</returns>
        private static Domain CreateDomain(ComponentId componentId)
        {
            // For an indexed domain the component's channel is used as the domain index; otherwise
            // only the domain id is kept. Both branches pass 1u as the last argument.
            var domainId = componentId.OwnershipDomainId;
            return DomainIdHelpers.IsIndexed(domainId)
                ? new Domain(domainId, componentId.Channel, 1u)
                : new Domain(domainId, 1u);
        }

        /// <summary>
        ///     Build the parameter state collection for a single component value.
        /// </summary>
        /// <param name="device">The parent device.</param>
        /// <param name="value">The component value.</param>
        /// <returns>The parameter state collection.</returns>
        public static IEnumerable<ParameterStateCollection> QuoteOptions(
            this RenraTroDeviceComponent device,
            object value)
        {
            // This is an iterator, so the collection is built only when the result is enumerated,
            // and each enumeration builds a new one.
            yield return new ParameterStateCollection(
                device.Id.ParameterId,
                new[] { IncreaseAction(device.Id, value) });
        }

        /// <summary>
        /// With grouped true, items sharing a parameter id go into one collection; otherwise each
        /// item gets its own. For three items where two share a parameter id, grouped gives two
        /// collections and ungrouped gives three. Both results are lazy LINQ queries over the list,
        /// so changes to the list before enumeration are seen.
        /// </summary>
        public static IEnumerable<ParameterStateCollection>
            DeployDockingPane(
                this List<KeyValuePair<RenraTroDeviceComponent, object>>
                    items, bool grouped)
        {
            if (grouped)
            {
                return items.GroupBy(
                        kvp => kvp.Key.Id.ParameterId)
                    .Select(
                        grouping => new ParameterStateCollection(
                            grouping.Key,
                            grouping.Select(
                                kvp => IncreaseAction(kvp.Key.Id, kvp.Value))));
            }

            return items.Select(
                kvp => new ParameterStateCollection(
                    kvp.Key.Id.ParameterId,
                    new List<ParameterData>
                    {
                        IncreaseAction(kvp.Key.Id, kvp.Value)
                    }));
        }
    }

    internal sealed class ActivatorSerializer : IDisposable, IBuffersTxComponentStates
    {
        /// <summary>
        /// Shared by every instance, as are the queue and the worker thread.
        /// </summary>
        private static readonly TraceSource trace;
        private const string ThreadName = "WelveZo.Device.TxManager.ThreadCallback";

        // Static variables
        private static readonly BlockingCollection<ActivatorSerializer> queue;

        // Source of the pending component states
        private readonly DialogEditor batcher;
        /// <summary>
        /// Stopwatch timestamp before which Process will not send; it starts at zero, so the first
        /// send is not held back.
        /// </summary>
        private long nextTransmitTimestamp;
        private bool disposed;

        //
        // Auto-validate feature.  Whenever the batcher goes empty for the
        // configured timeout, request all the latest statuses.
        //
        // autoValidateDevice and autoValidateTimeoutMs is what drives this.
        //
        // A static configuration value to control the timeout.
        private static uint autoValidateTimeoutMs = 2000;
        private System.Threading.Timer autoValidateTimer;

        private readonly ITxManagerDelegate txDelegate;

        /// <summary>
        /// The worker thread is created once, at type initialisation, and runs for the life of the
        /// process; IsBackground lets the process exit without stopping it.
        /// </summary>
        static ActivatorSerializer()
        {
            trace
                = new PRIRORA.Severity.SeverityTraceSource("WelveZo.Device.TxManager");

            queue
                = new BlockingCollection<ActivatorSerializer>(
                    new ConcurrentQueue<ActivatorSerializer>());

            var thread = new System.Threading.Thread(ProcessQueue)
            {
                Name = ThreadName, IsBackground = true
            };
            ThreadManager.Add(thread);
            thread.Start();
        }

        // when dispose is called, the buffering tokens are just ignored as
        // disposal implies we *no longer* will be tx'ing.
        private readonly HashSet<object> bufferingTokens
            = new HashSet<object>();

        private readonly object bufferingLock = new object();
        private bool autoValidateDevice = true;

        private readonly object timerLock = new object();

        /// <summary>
        /// Subscribing here means every managerList event from the batcher enqueues this instance;
        /// Dispose removes the subscription.
        /// </summary>
        public ActivatorSerializer(DialogEditor batcher,
            ITxManagerDelegate txDelegate)
        {
            PriroraAssert.Assert(batcher != null);
            PriroraAssert.Assert(txDelegate != null);

            this.txDelegate = txDelegate;
            this.batcher = batcher;

            this.batcher.managerList += OnStatesAdded;
        }

        /// <summary>
        /// An instance already waiting in the queue is not added again, so several events before
        /// the worker gets to it lead to one Process call.
        /// </summary>
        private static void Enqueue(ActivatorSerializer txManager)
        {
            PriroraAssert.Assert(txManager != null);

            if (!queue.Contains(txManager))
            {
                queue.Add(txManager);
            }
        }

        private static void ProcessQueue()
        {
            ThreadManager.Add();
            try
            {
                // GetConsumingEnumerable blocks while the queue is empty. The outer loop only
                // matters if that enumeration ever completes. Any exception thrown by Process is
                // logged and the worker thread continues with the next manager.
                while (true)
                {
                    // Blocks until an instance is queued and removes each one as it is handed out,
                    // so an instance is processed again only if it is enqueued again.
                    foreach (var txManager in queue.GetConsumingEnumerable())
                    {
                        PriroraAssert.Assert(txManager != null);

                        try
                        {
                            txManager.Process();
                        }
                        catch (Exception exception)
                        {
                            trace.TraceEvent(TraceEventType.Critical, 0,
                                "TxManager.ProcessQueue encountered unhandled exception: {0}",
                                exception);
                        }
                    }
                }
                // ReSharper disable once FunctionNeverReturns
            }
            catch (Exception eventArgs)
            {
                trace.TraceEvent(TraceEventType.Critical, 0,
                    "TxManager.ProcessQueue encountered unhandled exception: {0}",
                    eventArgs);
            }
        }

        /// <summary>
        /// New states cancel any pending idle timer, because the batcher is no longer empty.
        /// </summary>
        private void OnStatesAdded(object sender,
            EventArgs e)
        {
            StopAutoValidateTimer();
            Enqueue(this);
        }

        /// <summary>
        /// True once the current timestamp reaches nextTransmitTimestamp, that is, once the hold
        /// set by the last successful send has passed.
        /// </summary>
        public bool UnregisterReference
            => Stopwatch.GetTimestamp() >= nextTransmitTimestamp;

        // Converts a millisecond interval to Stopwatch ticks.
        private long
            MillisecondsToTicks(uint
                intervalMs)
        {
            // Zero maps to zero ticks, so a zero work cost allows the next send at once.
            if (intervalMs == 0)
            {
                return 0;
            }
            // Scales by Stopwatch.Frequency and rounds down: with a frequency of 10,000,000 ticks
            // per second, 250 ms becomes 2,500,000 ticks.
            return (long)Math
                .Floor(intervalMs / 1000d * Stopwatch.Frequency);
        }

        private void SetInterval(uint intervalMs)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0,
                "Updating interval time with {0} ms.", intervalMs);
            var emulator = MillisecondsToTicks(intervalMs);
            // Measured from now, so the hold starts when the send finishes, not when it began.
            nextTransmitTimestamp = Stopwatch.GetTimestamp() + emulator;
        }

        private void Process()
        {
            // Covers instances that were still queued when disposed.
            if (disposed)
            {
                return;
            }

            // Any one of the three conditions puts the instance back on the queue, so it is
            // checked again on a later pass of the worker loop rather than dropped.
            if (!txDelegate.ReadyToTransmit()
                || ((IBuffersTxComponentStates)this).IsBuffering
                || !UnregisterReference)
            {
                // not ready yet; try again later..
                StopAutoValidateTimer();
                Enqueue(this);
                return;
            }

            // The batch is requested with an argument of 64; what it holds and whether it empties
            // the batcher is up to DialogEditor.
            Arguments arguments
                = batcher.InsertVector(64);

            // An empty batch returns without re-queuing or starting the idle timer.
            if (!arguments.ParameterStates.Any())
            {
                return;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0,
                "{0} Component States to Send.",
                arguments.ParameterStates.Length);

            // Send the component states and set the interval (to limit frequency of sends)
            if (!txDelegate.TransmitArguments(arguments))
            {
                // A failed send leaves nextTransmitTimestamp unchanged, so the next attempt is not
                // held back; the re-queue check below still runs.
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to send Component States.");
            }
            else
            {
                var totalWorkCost = 0u;
                foreach (var componentStateCollection in arguments.ParameterStates)
                {
                    var parameterId = componentStateCollection.ParameterId;
                    var channelCount
                        = (uint)
                        componentStateCollection.States.Count();

                    // Cost scales with the number of states in the collection: a parameter costing
                    // 5 ms with 4 states adds 20 ms.
                    var workCost
                        = ParameterIdHelpers.CalculateWorkCostInMs(parameterId) *
                          channelCount;

                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        "{0} {1}(s) ({2} ms).", channelCount, parameterId,
                        workCost);

                    totalWorkCost += workCost;
                }

                // The summed cost becomes the minimum gap before the next send.
                SetInterval(totalWorkCost);
            }

            // re-queue if needed..
            if (batcher.RegisterNetwork())
            {
                Enqueue(this);
            }
            else
            {
                StartAutoValidateTimer();
            }
        }

        /// <summary>
        ///     Stop and dispose of the auto-validate timer.
        /// </summary>
        private void StopAutoValidateTimer()
        {
            lock (timerLock)
            {
                // The field is not cleared, so later calls dispose the same timer again;
                // Timer.Dispose tolerates repeat calls. The lock keeps this from racing with a
                // timer being created in StartAutoValidateTimer.
                autoValidateTimer?.Dispose();
            }
        }

        private void StartAutoValidateTimer()
        {
            // With auto-validate off, no timer is started, but a timer already running is not
            // stopped here.
            if (autoValidateDevice)
            {
                lock (timerLock)
                {
                    // Monitor locks are re-entrant, so taking timerLock again inside
                    // StopAutoValidateTimer does not deadlock; any previous timer is disposed
                    // before it is replaced.
                    StopAutoValidateTimer();
                    // A period of -1 makes the timer fire once, after autoValidateTimeoutMs.
                    autoValidateTimer
                        = new System.Threading.Timer(OnAutoValidateTimer, null,
                            autoValidateTimeoutMs, -1);
                }
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread, not the worker thread.
        /// </summary>
        private void OnAutoValidateTimer(object state)
        {
            trace.TraceEvent(TraceEventType.Information, 0,
                "AutoValidation: TxBatcher empty for {0}ms, requesting bulk status.",
                autoValidateTimeoutMs);

            // Validation is skipped while any buffering token is held, and the timer is not
            // restarted in that case.
            if (!((IBuffersTxComponentStates)this).IsBuffering)
            {
                // demand validation for all, or *at least* a complete replicated bank.
                txDelegate.TryValidate();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The disposing flag is not read; both calls do the same work.
        /// </summary>
        private void Dispose(bool disposing)
        {
            try
            {
                batcher.managerList -= OnStatesAdded;
            }
            finally
            {
                // Setting the flag in finally means Process ignores this instance even if
                // unsubscribing throws. Queued entries are dropped when they are dequeued. The
                // timer is stopped here.
                disposed = true;
                StopAutoValidateTimer();
            }
        }

        /// <summary>
        /// Changes the timeout for every instance, but only timers started after the change use the
        /// new value.
        /// </summary>
        internal static void NavigatePane(uint timeoutMs)
        {
            autoValidateTimeoutMs = timeoutMs;
        }


        internal static uint SelectAspect()
        {
            return autoValidateTimeoutMs;
        }


        #region IBuffersTxComponentStates Members

        /// <summary>
        /// Buffering lasts as long as at least one token is held, so several callers can buffer at
        /// once and sends resume only after all have stopped.
        /// </summary>
        bool IBuffersTxComponentStates.IsBuffering
        {
            get
            {
                lock (bufferingLock)
                {
                    return bufferingTokens.Count != 0;
                }
            }
        }

        /// <summary>
        /// Returns false if the token is already held; starting buffering also cancels a pending
        /// idle validation.
        /// </summary>
        bool IBuffersTxComponentStates.StartBuffering(object token)
        {
            lock (bufferingLock)
            {
                StopAutoValidateTimer();
                return bufferingTokens.Add(token);
            }
        }

        /// <summary>
        /// Returns false if the token was not held. Removing the last token does not enqueue the
        /// instance, so sending resumes on the next pass through Process.
        /// </summary>
        bool IBuffersTxComponentStates.StopBuffering(object token)
        {
            {
                lock (bufferingLock)
                {
                    if (!bufferingTokens.Remove(token))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        void
            IBuffersTxComponentStates.SetAutoValidateDevice(
                bool autoValidate)
        {
            // Read only when StartAutoValidateTimer runs, so it affects the next idle period
            // rather than a timer already counting down.
            autoValidateDevice = autoValidate;
        }

        #endregion
    }

    /// <summary>
    /// Event arguments that carry one Arguments batch.
    /// </summary>
    internal sealed class AssistantLoader : EventArgs
    {
        private readonly Arguments arguments;

        public AssistantLoader(Arguments arguments)
        {
            this.arguments = arguments;
        }

        public Arguments ClonePane => arguments;
    }

    //! \endcond
}
