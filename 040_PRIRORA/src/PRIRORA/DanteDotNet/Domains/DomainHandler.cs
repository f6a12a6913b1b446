/*
 * Adapts the base domain handler to a runtime that does its work in time slices. Each Request*
 * call only enqueues a closure that calls the matching base operation, and the runtime later
 * drains the queue through ProcessQueuedWork after polling HasQueuedWork. Both callbacks are
 * registered in the constructor and removed in Dispose, which runs on the runtime thread.
 * GetCurrentDomainInfo is the synchronous exception: it runs the base query directly on the
 * runtime thread, or queues it and blocks for up to ten seconds from any other thread. State and
 * domain data changes reported by the base are forwarded as the StateChanged and DomainDataChanged
 * events.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using SolteRen.Domains;
using PRIRORA.Severity;

namespace PRIRORA.DanteDotNet.Domains
{
    public class DomainHandler : SolteRen.Domains.DomainHandler
    {
        /// <summary>
        /// Shared by all instances and also handed to the base class, so both log under this
        /// class's name.
        /// </summary>
        private static readonly SeverityTraceSource trace;
        /// <summary>
        /// Longest wait, in milliseconds, that GetCurrentDomainInfo spends blocked when called off
        /// the runtime thread.
        /// </summary>
        private const int currentDomainInfoTimeoutMs = 10_000;
        private readonly DanteRuntime danteRuntime;
        /// <summary>
        /// Backing delegates for the events, changed only through the compare-exchange loops in the
        /// accessors.
        /// </summary>
        private EventHandler stateChanged;
        private EventHandler domainDataChanged;

        static DomainHandler()
        {
            trace = new SeverityTraceSource(nameof(DomainHandler), SourceLevels.Information);
            SolteRen.Domains.DomainHandler.SetTrace(trace);
        }

        /// <summary>
        /// Reused across ProcessQueuedWork calls and restarted at the start of each one to time
        /// that slice.
        /// </summary>
        private readonly Stopwatch workStopwatch = new Stopwatch();
        /// <summary>
        /// Concurrent so that requests can be enqueued from any thread while the runtime drains it.
        /// Actions run in the order they were enqueued.
        /// </summary>
        private readonly ConcurrentQueue<Action> workQueue = new ConcurrentQueue<Action>();

        public DomainHandler(DapiEnvironment dapiEnvironment, DanteRuntime danteRuntime) : base(dapiEnvironment)
        {
            this.danteRuntime = danteRuntime;
            // Queued work can only run once these registrations exist. Dispose removes both of
            // them.
            this.DanteRuntime.RegisterProcessWork(DanteRuntime.WorkType.DomainHandler, ProcessQueuedWork);
            this.DanteRuntime.RegisterWorkIsAvailableCallback(HasQueuedWork);
        }

        private DanteRuntime DanteRuntime => danteRuntime;

        public event EventHandler StateChanged
        {
            add
            {
                EventHandler previousEvent, newEvent;
                // Lock-free add: combining delegates builds a new delegate, and the exchange
                // stores it only if no other thread has replaced stateChanged since it was read.
                // Otherwise the loop retries with the newer value.
                do
                {
                    previousEvent = stateChanged;
                    newEvent = previousEvent + value;
                } while (previousEvent != System.Threading.Interlocked.CompareExchange(ref stateChanged, newEvent, previousEvent));
            }

            remove
            {
                EventHandler previousEvent, newEvent;
                // Same retry loop for removal. Removing a handler that was never added leaves the
                // delegate unchanged.
                do
                {
                    previousEvent = stateChanged;
                    newEvent = previousEvent - value;
                } while (previousEvent != System.Threading.Interlocked.CompareExchange(ref stateChanged, newEvent, previousEvent));
            }
        }

        public DomainHandlerState State => LastKnownState;

        public event EventHandler DomainDataChanged
        {
            add
            {
                EventHandler previousEvent, newEvent;
                // Same compare-exchange pattern as StateChanged, applied to domainDataChanged.
                do
                {
                    previousEvent = domainDataChanged;
                    newEvent = previousEvent + value;
                } while (previousEvent != System.Threading.Interlocked.CompareExchange(ref domainDataChanged, newEvent, previousEvent));
            }

            remove
            {
                EventHandler previousEvent, newEvent;
                do
                {
                    previousEvent = domainDataChanged;
                    newEvent = previousEvent - value;
                } while (previousEvent != System.Threading.Interlocked.CompareExchange(ref domainDataChanged, newEvent, previousEvent));
            }
        }

        public void RequestStartDiscovery(DomainHandlerRequest request)
        {
            // Only queues the call. The base StartDiscovery runs later, when the runtime calls
            // ProcessQueuedWork, after any requests queued before it. The other Request* methods
            // behave the same way.
            workQueue.Enqueue(() => StartDiscovery(request));
        }

        public void RequestStopDiscovery(DomainHandlerRequest request)
        {
            workQueue.Enqueue(() => StopDiscovery(request));
        }

        public void RequestSetManualDdm(SetManualDdmRequest request)
        {
            workQueue.Enqueue(() => SetManualDdm(request));
        }

        public void RequestInitiateConnection(InitiateConnectionRequest request)
        {
            workQueue.Enqueue(() => InitiateConnection(request));
        }

        public void RequestDisconnect(DomainHandlerRequest request)
        {
            workQueue.Enqueue(() => Disconnect(request));
        }

        public void RequestGetAddress(GetAddressRequest request)
        {
            workQueue.Enqueue(() => GetAddress(request));
        }

        public void RequestGetDomainData(GetDomainDataRequest request)
        {
            workQueue.Enqueue(() => GetDomainData(request));
        }

        public void RequestGetCurrentDomainInfo(GetCurrentDomainInfoRequest request)
        {
            workQueue.Enqueue(() => GetCurrentDomainInfo(request));
        }

        public bool IsInUnmanagedDomain()
        {
            return !IsInManagedDomain();
        }

        /// <summary>
        /// Outside the Connected state this is false, and so IsInUnmanagedDomain is true, without
        /// querying the domain.
        /// </summary>
        public bool IsInManagedDomain()
        {
            if (State != DomainHandlerState.Connected)
            {
                return false;
            }

            // A null result, from a failed or timed-out query, counts as unmanaged.
            var danteDomainInfo = GetCurrentDomainInfo();
            return danteDomainInfo != null && !danteDomainInfo.IsAdHocDomain;
        }

        public DanteDomainInfo GetCurrentDomainInfo()
        {
            var getCurrentDomainInfoRequest = new GetCurrentDomainInfoRequest();

            // On the runtime thread the base query runs inline. Queuing it and waiting here would
            // block the thread that has to run the queued work.
            if (DanteRuntime.IsOnRuntimeThread())
            {
                base.GetCurrentDomainInfo(getCurrentDomainInfoRequest);
            }

            else
            {
                // Set by the queued action once the base query has run and filled in the request
                // object that is read below.
                var mre = new ManualResetEvent(false);
                workQueue.Enqueue(() =>
                {
                    base.GetCurrentDomainInfo(getCurrentDomainInfoRequest);
                    mre.Set();
                });
                try
                {
                    // On timeout the event is not disposed, so a queued action that runs late can
                    // still call Set on it. WasSuccessful is checked below regardless, which gives
                    // null if the query has not succeeded.
                    if (!mre.WaitOne(currentDomainInfoTimeoutMs))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Timed out waiting for current domain info request response");
                    }
                    else
                    {
                        mre.Dispose();
                    }
                }
                catch (Exception)
                {
                }
            }

            if (getCurrentDomainInfoRequest.WasSuccessful)
            {
                return getCurrentDomainInfoRequest.CurrentDomainInfo;
            }

            return null;
        }

        public void RequestSetCurrentDomain(SetCurrentDomainRequest request)
        {
            workQueue.Enqueue(() => SetCurrentDomain(request));
        }

        public void QueryWritePermissions(QueryWritePermissionRequest queryWritePermissionRequest)
        {
            workQueue.Enqueue(() => QueryWritePermission(queryWritePermissionRequest));
        }

        private bool HasQueuedWork()
        {
            return !workQueue.IsEmpty;
        }

        /// <summary>
        /// Drains the queue until it is empty or the slice has run longer than maxDurationMs. The
        /// limit is checked only before each action, so one long action can overrun it. For
        /// example, with maxDurationMs of 5 and actions taking 3 ms each, actions start at 0 and 3
        /// ms, and the check at 6 ms yields with the rest left queued. A throwing action is logged
        /// and counted, and draining continues.
        /// </summary>
        private bool ProcessQueuedWork(uint maxDurationMs)
        {
            workStopwatch.Restart();
            var completed = true;
            uint processedRequestCount = 0;

            while (HasQueuedWork())
            {
                if (workStopwatch.ElapsedMilliseconds > maxDurationMs)
                {
                    completed = false;
                    trace.TraceEvent(TraceEventType.Verbose, 0, "ProcessQueuedWork - yielding after {0} requests in {1} ms", processedRequestCount, workStopwatch.ElapsedMilliseconds);
                    break;
                }

                // A failed dequeue ends this slice but leaves completed true. Anything still
                // queued waits for a later call.
                if (!workQueue.TryDequeue(out var action) || action == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Unable to dequeue work action.");
                    break;
                }

                try
                {
                    action.Invoke();
                }
                catch (Exception exception)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, $"Failed to invoke work action with {exception}");
                }

                ++processedRequestCount;
            }

            workStopwatch.Stop();

            if (processedRequestCount > 0)
            {
                var elapsedMs = workStopwatch.ElapsedMilliseconds;
                trace.TraceEvent(TraceEventType.Verbose, 0, "ProcessQueuedWork ended. {0,2} requests in {1,3} ms {2}", processedRequestCount, elapsedMs, completed ? "C" : "A");
            }

            // True is returned on every path. The trace marks C when the queue was drained and A
            // when the time limit cut the slice short.
            return true;
        }

        protected override void HandleStateChanged(DomainHandlerState oldState, DomainHandlerState newState)
        {
            // Base handling runs first. Subscribers are notified only when the state actually
            // changed, with a null sender and EventArgs.Empty, so they must read State themselves.
            base.HandleStateChanged(oldState, newState);

            if (newState != oldState)
            {
                stateChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        protected override void HandleDomainDataChanged()
        {
            base.HandleDomainDataChanged();
            // Raised on every base notification, without any check for a real change.
            domainDataChanged?.Invoke(null, EventArgs.Empty);
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            // Unregistering from the runtime and the base dispose happen only on the runtime
            // thread. From another thread, the handler is handed to the runtime to dispose instead.
            if (DanteRuntime.IsOnRuntimeThread())
            {
                try
                {
                    // When false, the runtime registrations are left in place and only the base
                    // dispose runs.
                    if (canDisposeManagedResources)
                    {
                        this.DanteRuntime.UnregisterWorkIsAvailableCallback(HasQueuedWork);
                        this.DanteRuntime.UnregisterProcessWork(DanteRuntime.WorkType.DomainHandler);
                    }
                }

                finally
                {
                    // Placed in finally so the base dispose still runs if unregistering throws.
                    base.Dispose(canDisposeManagedResources);
                }
            }

            else
            {
                this.DanteRuntime.DisposeOnRuntimeThread(this);
            }
        }
    }
}
