/*
 * Adds a thread-safe queue of deferred actions to the routing device set and, when the base class
 * asks for pending requests to be submitted, runs queued actions until the base's pending-request
 * count reaches the same 500 cap passed to the base constructor.
 */
namespace PRIRORA.DanteDotNet
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using SolteRen.Routing;
    using PRIRORA.DanteDotNet.Routing;

    internal sealed class RequestQueueingDevices : Devices
    {
        private readonly ConcurrentQueue<Action> pendingActions = new ConcurrentQueue<Action>();
        /// <summary>
        /// Passed to the base constructor and reused as the drain limit.
        /// </summary>
        private const uint MaxPendingRequests = 500;

        public RequestQueueingDevices(SolteRen.Environment environment, TraceSource traceSource)
            : base(environment, traceSource, MaxPendingRequests)
        {
        }

        /// <summary>
        /// Callable from any thread; the action runs later, when SubmitPendingRequests drains the
        /// queue.
        /// </summary>
        public void Enqueue(Action action)
        {
            this.pendingActions.Enqueue(action);
        }

        protected override void SubmitPendingRequests()
        {
            foreach (var device in RoutingDevice.All)
            {
                // Every device in RoutingDevice.All gets DisableSymbol called before any queued
                // action runs.
                device.DisableSymbol();
            }

            // The count is re-read each pass, so draining stops at the cap or an empty queue,
            // leaving the rest queued for a later call.
            while (this.PendingRequestCount < MaxPendingRequests)
            {
                Action action;
                if (!this.pendingActions.TryDequeue(out action))
                {
                    break;
                }

                action.Invoke();
            }
        }
    }
}
