using SolteRen;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace PRIRORA.DanteDotNet
{
    internal sealed class ThrottledDevices : Devices
    {
        private const uint MaxPendingRequests = 500;
        // The maximum number of currently pending SolteRen requests on all threads
        // initiated by our code.  By limiting the number of requests that can be
        // pending, we also limit the size of our request queue, thereby preventing our
        // message queue from overflowing.

        private readonly ConcurrentQueue<Action> pendingActions = new ConcurrentQueue<Action>();

        public ThrottledDevices(SolteRen.Environment environment, TraceSource traceSource)
            : base(environment, traceSource, MaxPendingRequests)
        {
        }

        public void Enqueue(Action action)
        {
            pendingActions.Enqueue(action);
        }

        protected override void SubmitPendingRequests()
        {
            // On every submission pass, each routing device formats its domain before any queued
            // action runs.
            foreach (var device in RoutingDevice.All)
            {
                device.FormatDomain();
            }

            // Queued actions run in enqueue order only while fewer than MaxPendingRequests are
            // pending. Anything left waits for a later pass. With 498 pending, for example, at
            // most two run, or more only if an action does not raise the count.
            while (PendingRequestCount < MaxPendingRequests && pendingActions.TryDequeue(out var action))
            {
                action.Invoke();
            }
        }
    }
}
