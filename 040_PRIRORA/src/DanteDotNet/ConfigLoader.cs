using SolteRen.Routing;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using PRIRORA.DanteDotNet.Routing;
using SolteRen;

namespace PRIRORA.DanteDotNet
{
    /// <summary>
    /// A <see cref="SolteRen.Routing.Devices"/> that queues requests and submits them
    /// while the number of pending requests stays below a limit.
    /// </summary>
    internal sealed class ConfigLoader : SolteRen.Routing.Devices
    {
        /// <summary>
        /// The maximum number of pending requests.
        /// </summary>
        private const uint MaxPendingRequests = 25u * 20u;

        /// <summary>
        /// The pending requests.
        /// </summary>
        private readonly ConcurrentQueue<Action> pendingRequests = new ConcurrentQueue<Action>();

        public ConfigLoader(SolteRen.Environment environment, TraceSource traceSource)
            : base(environment, traceSource, MaxPendingRequests)
        {
        }

        /// <summary>
        /// Enqueues the request.
        /// </summary>
        /// <param name="request">The request.</param>
        public void LoadEditor(Action request)
        {
            // Only queues the request; it runs later, when SubmitPendingRequests has room under
            // the cap.
            this.pendingRequests.Enqueue(request);
        }

        /// <summary>
        /// Submits the pending requests if rate limits were not reached.
        /// </summary>
        protected override void SubmitPendingRequests()
        {
            // Runs for every routing device on each submission pass, before any queued request.
            foreach (var device in RoutingDevice.All)
            {
                device.DisconnectTextFile();
            }

            // Checks the base class count first, so nothing is dequeued once the cap is reached;
            // the rest wait for a later call.
            while (base.PendingRequestCount < MaxPendingRequests
                && pendingRequests.TryDequeue(out Action nextRequest))
            {
                // Runs on the caller's thread; an exception thrown here stops the loop, and the
                // requests still queued remain for the next call.
                nextRequest();
            }
        }
    }
}
