/*
 * Queues actions from any thread and runs them when the base class asks for pending requests to be
 * submitted. Each routing device is tested first, then the high-priority queue is drained until
 * empty, then normal actions run one at a time while the base's pending request count stays below
 * 500. Normal actions left over wait in their queue for the next submission.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet
{
    internal sealed class ConnectionSite : SolteRen.Routing.Devices
    {
        private const uint MaximumSimultaneousDanteDeviceMonitorSessions = 500;

        private readonly ConcurrentQueue<Action>    actions              = new ConcurrentQueue<Action>();
        private readonly ConcurrentQueue<Action>    highPriorityActions  = new ConcurrentQueue<Action>();

        /// <see cref="SolteRen.Routing.Devices.Devices"/>
        public ConnectionSite(SolteRen.Environment environment, TraceSource traceSource)
            : base(environment, traceSource, MaximumSimultaneousDanteDeviceMonitorSessions)
        {
        }

        public void LoadActivity(Action action)
        {
            actions.Enqueue(action);
        }

        public void IncreaseAction(Action action)
        {
            highPriorityActions.Enqueue(action);
        }

        protected override void SubmitPendingRequests()
        {
            foreach (var device in PRIRORA.DanteDotNet.Routing.RoutingDevice.All)
            {
                device.TestOptions();
            }

            CloseStub();

            // The cap is checked before each dequeue, so if an action raises PendingRequestCount
            // it can stop the loop. The remaining actions stay queued rather than being dropped.
            while ((PendingRequestCount < MaximumSimultaneousDanteDeviceMonitorSessions)
                   && actions.TryDequeue(out var action))
            {
                action();
            }
        }

        /// <summary>
        /// Draining until TryDequeue fails also runs high-priority actions that are enqueued while
        /// draining. There is no cap on how many run.
        /// </summary>
        private void CloseStub()
        {
            while (highPriorityActions.TryDequeue(out var action))
            {
                action();
            }
        }
    }
}
