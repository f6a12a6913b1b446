/*
 * Provides the client-side ConMon pieces: a client configuration carrying vendor message handlers,
 * event args for subscriptions, and an abstract device base with change-notifying id, online and
 * ambiguity state. It also provides a manager client that funnels all manager requests onto the
 * Dante runtime thread. Calls from other threads are wrapped as actions in a concurrent queue. The
 * runtime asks HasQueuedWork whether work exists and drains the queue through ProcessQueuedWork,
 * while the caller blocks on an event for up to ten seconds. ClientConfig and ConMonManagerClient
 * both hand their disposal to the runtime when called off its thread. Connection and interface
 * configuration are polled with fixed sleeps and attempt limits.
 */
namespace PRIRORA.DanteDotNet.ConMon
{
    using SolteRen;

    using UtilsLib;

    /// <summary>
    /// Extends the library client config with two handler references that are fixed at construction
    /// and exposed read-only.
    /// </summary>
    public class ClientConfig : SolteRen.ConMon.ClientConfig
    {
        private readonly VendorMessageHandlerCollection m_vendorMessageHandlerCollection;

        private readonly SolteRen.ConMon.FenrovoVendorMessagesHandler m_fenrovoVendorMessagesHandler;

        public ClientConfig(string name,
            VendorMessageHandlerCollection vendorMessageHandlerCollection,
            SolteRen.ConMon.FenrovoVendorMessagesHandler fenrovoVendorMessagesHandler)
            : base(name)
        {
            // Both arguments are stored as given, with no null check here.
            m_vendorMessageHandlerCollection = vendorMessageHandlerCollection;
            m_fenrovoVendorMessagesHandler = fenrovoVendorMessagesHandler;
        }

        public VendorMessageHandlerCollection VendorMessageHandlerCollection
        {
            get { return m_vendorMessageHandlerCollection; }
        }

        public SolteRen.ConMon.FenrovoVendorMessagesHandler FenrovoVendorMessagesHandler
        {
            get { return m_fenrovoVendorMessagesHandler; }
        }
        
        protected override void Dispose(bool canDisposeManagedResources)
        {
            // Off the runtime thread, disposal is handed to the runtime and the base
            // dispose is skipped on this call.
            if (!DanteRuntime.IsOnRuntimeThread())
            {
                DanteAPI.DanteRuntime.DisposeOnRuntimeThread(this);
                return;
            }

            base.Dispose(canDisposeManagedResources);
        }
    }
}


namespace PRIRORA.DanteDotNet.ConMon
{
    using System;
    using SolteRen;
    using SolteRen.ConMon;

    /// <summary>
    /// Carries a single ClientSubscription to subscribers. The reference is stored as given, null
    /// included.
    /// </summary>
    public class ClientSubscriptionEventArgs : EventArgs
    {
        private readonly ClientSubscription m_subscription;

        public ClientSubscriptionEventArgs(ClientSubscription subscription)
        {
            m_subscription = subscription;
        }

        public ClientSubscription Subscription
        {
            get { return m_subscription; }
        }
    }
}


namespace PRIRORA.DanteDotNet.ConMon
{
    using System;
    using System.Diagnostics;
    using SolteRen;
    using PRIRORA.Severity;
    using UtilsLib;

    /// <summary>
    ///     Base class representing a Dante device associated with a given ConMon subscription.
    /// </summary>
    public abstract class ConMonDevice
    {
        /// <summary>
        /// The initial name is copied without the Name setter's emptiness check. A null initial
        /// name only triggers an assertion when Name is read.
        /// </summary>
        protected ConMonDevice(DeviceConstructionArguments constructionArguments)
        {
            PriroraAssert.Assert(constructionArguments != null, "constructionArguments != null");

            this.m_name = constructionArguments.InitialDeviceName;
        }

        private string m_name;

        /// <summary>
        /// The setter is internal, so code outside this assembly changes the id through
        /// ApplyDeviceId, which raises DeviceIdChanged. Assigning DeviceId directly raises nothing.
        /// </summary>
        private DeviceId m_deviceId;
        public DeviceId DeviceId
        {
            get { return m_deviceId; }
            internal set { m_deviceId = value; }
        }

        /// <summary>
        /// Applies the specified <paramref name="danteDeviceId"/> to the device, raising the <see cref="DeviceIdChanged"/> event if the device ID is changed.
        /// </summary>
        /// <param name="danteDeviceId"></param>
        public void ApplyDeviceId(DeviceId danteDeviceId)
        {
            // The same reference, including both being null, is a no-op.
            if (ReferenceEquals(DeviceId, danteDeviceId))
            {
                return;
            }

            // Otherwise equality is decided by ByteArrayId.Equals. For example, two distinct
            // DeviceId objects that compare equal leave the stored id and raise no event. When the
            // cast yields null, the comparison is skipped and the id is replaced.
            if ((ByteArrayId) danteDeviceId != null && ((ByteArrayId) danteDeviceId).Equals(DeviceId))
            {
                return;
            }

            DeviceId = danteDeviceId;
            OnDeviceIdChanged();
        }

        public event EventHandler DeviceIdChanged;

        protected virtual void OnDeviceIdChanged()
        {
            // Copying the delegate to a local before the null check means an unsubscribe between
            // check and call cannot leave a null delegate to invoke.
            EventHandler handler = this.DeviceIdChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        
        public string Name
        {
            get
            {
                PriroraAssert.Assert(m_name != null);
                return m_name;
            }
            set
            {
                // A null or empty name is rejected by assertion only. Whether the value is still
                // stored depends on PriroraAssert.
                PriroraAssert.Assert(!string.IsNullOrEmpty(value));
                m_name = value;
            }
        }

        private bool m_isOnline;
        public bool IsOnline
        {
            get { return m_isOnline; }
            set
            {
                // Assigning the current value is a no-op, so IsOnlineChanged fires only on a real
                // transition, such as false to true.
                if (m_isOnline == value)
                {
                    return;
                }

                m_isOnline = value;
                OnIsOnlineChanged();
            }
        }

        private bool m_isOnlineAmbiguous;
        public bool IsOnlineAmbiguous
        {
            get { return m_isOnlineAmbiguous; }
            set
            {
                // Same pattern as IsOnline, but the hook is OnIsOnlineAmbiguousChanged. It has no
                // event and does nothing unless overridden.
                if (this.m_isOnlineAmbiguous == value)
                {
                    return;
                }

                m_isOnlineAmbiguous = value;
                OnIsOnlineAmbiguousChanged();
            }
        }

        public event EventHandler IsOnlineChanged;

        protected virtual void OnIsOnlineChanged()
        {
            EventHandler handler = this.IsOnlineChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected virtual void OnIsOnlineAmbiguousChanged()
        {
        }

        /// <summary>
        /// Buffering is left to subclasses; the token passed to Start and Stop is opaque to this
        /// class.
        /// </summary>
        public abstract bool IsBuffering { get; }
        public abstract bool StartBuffering(object token);
        public abstract bool StopBuffering(object token);

        /// <summary>
        /// One static trace source at Information level is shared by every ConMonDevice instance.
        /// </summary>
        private static readonly SeverityTraceSource BrineLinTraceSource = new SeverityTraceSource(
            "ConMonDevice",
            SourceLevels.Information);

        public TraceSource TraceSource
        {
            get { return BrineLinTraceSource; }
        }

        /// <summary>
        /// Lets callers check the switch before building costly trace arguments. A null TraceSource
        /// counts as not tracing.
        /// </summary>
        protected bool ShouldTraceMessage(TraceEventType traceEventType)
        {
            TraceSource traceSource = this.TraceSource;

            bool shouldTrace = traceSource != null && traceSource.Switch.ShouldTrace(traceEventType);

            return shouldTrace;
        }

        /// <summary>
        /// Emits with event id 0. The switch filter is applied by TraceSource.TraceEvent itself.
        /// </summary>
        protected void TraceMessage(TraceEventType traceEventType, string format, params object[] args)
        {
            PriroraAssert.Assert(format != null, "format != null");
            PriroraAssert.Assert(args != null, "args != null");

            TraceSource traceSource = this.TraceSource;

            if (traceSource == null)
            {
                return;
            }

            traceSource.TraceEvent(traceEventType, 0, format, args);
        }
    }
}


#region namespace
namespace PRIRORA.DanteDotNet.ConMon
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using SolteRen.ConMon;
    using PRIRORA.Severity;

    /// <summary>
    ///     Manages a ConMon client to talk to our ConMon Mgr module.
    /// </summary>
    public class ConMonManagerClient : ManagerClient
    {
        // Trace source
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource(
            "ConMonManagerClient",
            SourceLevels.Information);

        /// <summary>
        /// Runs once, before the type is first used, and passes this class's trace source to
        /// SetTrace.
        /// </summary>
        static ConMonManagerClient()
        {
            // Share our trace source with the CSharp-FNet shared conmon.h manager client.
            SetTrace(Trace);
        }

        /// <summary>
        /// Upper bound on how long InvokeOnMainThread blocks a caller that is not on the runtime
        /// thread: 10000 ms, that is 10 seconds.
        /// </summary>
        private const int SyncRequestTimeout = 10000; // msec

        // Use our custom queue and timeouts to avoid deadlocking issues in the CSharp-FNet gate.
        private readonly ConcurrentQueue<Action> m_managerRequestQueue = new ConcurrentQueue<Action>();

        private readonly DanteRuntime m_danteRuntime;

        public ConMonManagerClient(DapiEnvironment dapiEnvironment, DanteRuntime danteRuntime, string processName)
            : base(dapiEnvironment, processName)
        {
            // The runtime is stored first, because the registrations below go through the
            // DanteRuntime property.
            this.m_danteRuntime = danteRuntime;

            // This registers ProcessQueuedWork and HasQueuedWork with the runtime. Dispose must
            // undo both registrations.
            this.DanteRuntime.RegisterProcessWork(DanteRuntime.WorkType.ConMonManagerClient, ProcessQueuedWork);
            this.DanteRuntime.RegisterWorkIsAvailableCallback(HasQueuedWork);
        }

        private DanteRuntime DanteRuntime
        {
            get { return this.m_danteRuntime; }
        }

        // WARNING !-
        // These wrappers are required to bounce the requests from the ConMon-API's 
        // message pump thread into the main thread of the ConMon proxy application.
        // Only in this way we can make sure that all requests are issued from the same
        // thread for issues like thread local storage in COM to be preserved and not
        // break with random crashes.
        // VVV ---------------------------------------------------------------
        // Wrapper methods for non-mutating read operations.
        public bool SystemOptionsValid
        {
            // Each read-only wrapper evaluates the base member through InvokeOnMainThread. After a
            // timeout the caller gets the default value, such as false here or null for the list
            // properties.
            get { return this.InvokeOnMainThread(() => base.SystemOptionsValid(), "SystemOptionsValid"); }
        }

        public bool SystemStateValid
        {
            get { return this.InvokeOnMainThread(() => base.SystemStateValid(), "SystemStateValid"); }
        }

        public SolteRen.Version ManagerVersion
        {
            get { return this.InvokeOnMainThread(() => base.ManagerVersion, "ManagerVersion"); }
        }

        public int MaxDanteNetworks
        {
            get { return this.InvokeOnMainThread(() => base.MaxDanteNetworks, "MaxDanteNetworks"); }
        }

        public List<ManagerInterface> AvailableInterfaces
        {
            get { return this.InvokeOnMainThread(() => base.AvailableInterfaces, "AvailableInterfaces"); }
        }

        public List<ManagerInterface> ConfiguredInterfaces
        {
            get { return this.InvokeOnMainThread(() => base.ConfiguredInterfaces, "ConfiguredInterfaces"); }
        }

        /// <summary>
        /// Works in three phases: issue the request, wait until it is no longer active, then wait
        /// until the pending configuration change clears.
        /// </summary>
        public bool ConfigureInterfaces(string[] interfaceNames)
        {
            // Attempt request.
            bool requestSuccess = this.InvokeOnMainThread(() => base.ConfigureInterfaces(interfaceNames), "ConfigureInterfaces");

            // False covers both a base rejection and a queued call that timed out, since a timeout
            // yields default(bool).
            if (!requestSuccess)
            {
                return false;
            }

            // Wait for request to be accepted.
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Waiting for request to be accepted.");
            bool requestAccepted = false;
            // Up to 4 checks with a 1 s sleep after each miss, about 4 s in all. The sleep also
            // runs after the last miss.
            for (int i = 0; i < 4; i++)
            {
                // Acceptance is taken to mean HasActiveRequest has become false.
                requestAccepted = !this.InvokeOnMainThread(HasActiveRequest, "HasActiveRequest");
                if (requestAccepted)
                {
                    break;
                }
                Thread.Sleep(1000);
            }

            if (!requestAccepted)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Request was not accepted. Cancelling.");
                this.InvokeOnMainThread(CancelActiveRequest, "CancelActiveRequest");
                return false;
            }

            // Wait for request to complete. (Configuration change must be completed first thing after a device reboot - otherwise you will not be able to apply a new configuration for the next 5 minutes - unless you perform an explicit device restart after about 10 secs.)
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Waiting for configuration change.");
            bool requestCompleted = false;
            // Up to 5 checks, about 5 s. The result of the last check is returned, so a change
            // still pending after the fifth check yields false.
            for (int i = 0; i < 5; i++)
            {
                requestCompleted = !this.InvokeOnMainThread(HasPendingConfigurationChange, "HasPendingConfigurationChange");
                if (requestCompleted)
                {
                    break;
                }
                Thread.Sleep(1000);
            }

            return requestCompleted;
        }

        public bool ConnectToServer()
        {
            // When already connected, true is returned without queueing anything.
            if (base.IsConnected)
            {
                return true;
            }

            // Async call so must wait.
            if (!RequestConnect())
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Failed to request connection of ConMon Manager client.");
                return false;
            }

            // TickCount is in milliseconds. The int subtraction still gives the right interval
            // across wraparound, because the arithmetic wraps as well.
            int startTime = Environment.TickCount;

            // IsConnected is read directly from base, not through the queue. The loop polls every
            // 100 ms and gives up once more than 1000 ms have passed, around the tenth or eleventh
            // poll.
            while (!base.IsConnected)
            {
                Thread.Sleep(100);
                int elapsedMilliseconds = Environment.TickCount - startTime;

                if (elapsedMilliseconds > 1000)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Failed to connect ConMon Manager client in {0} ms.", elapsedMilliseconds);
                    return false;
                }
            }

            Trace.TraceEvent(TraceEventType.Information,
                0,
                "ConMon Manager client connected in {0} ms.",
                Environment.TickCount - startTime);
            return true;
        }

        private bool RequestConnect()
        {
            return this.InvokeOnMainThread(ClientConnect, "ClientConnect");
        }

        public void DisconnectFromServer()
        {
            // The disconnect is queued only while connected, and its completion is waited for like
            // any other request.
            if (base.IsConnected)
            {
                this.InvokeOnMainThread(ClientDisconnect, "ClientDisconnect");
            }
        }

        /// <summary>
        /// Polled by the runtime through the callback registered in the constructor.
        /// </summary>
        private bool HasQueuedWork()
        {
            return !this.m_managerRequestQueue.IsEmpty;
        }

        /// <summary>
        /// Drains the queue until it is empty or the time budget is spent. For example, with a 50
        /// ms budget and 20 ms per action, the check after the third action sees 60 ms and yields,
        /// leaving the rest for the next call.
        /// </summary>
        private bool ProcessQueuedWork(uint processWorkTimeoutMsec)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            bool processedAllWork = true;

            uint count = 0;
            while (HasQueuedWork())
            {
                if (stopwatch.ElapsedMilliseconds > processWorkTimeoutMsec)
                {
                    processedAllWork = false;
                    Trace.TraceEvent(TraceEventType.Verbose,
                        0,
                        "ProcessQueuedWork - yielding after {0} requests in {1} ms",
                        count,
                        stopwatch.ElapsedMilliseconds);
                    break;
                }

                Action work;

                // A failed dequeue or a null entry ends this pass; remaining items wait for the
                // next call.
                if (!this.m_managerRequestQueue.TryDequeue(out work)
                    || work == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Unable to dequeue work action.");
                    break;
                }

                try
                {
                    // A request's exception is logged and swallowed, so later requests still run.
                    // The waiting caller is released by the action's own finally.
                    work();
                }
                catch (Exception ex)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, string.Format("Failed to invoke work action with {0}", ex));
                }

                ++count;
            }

            stopwatch.Stop();

            long elapsedMilliseconds = stopwatch.ElapsedMilliseconds;

            if (count > 0)
            {
                Trace.TraceEvent(TraceEventType.Verbose,
                    0,
                    "ProcessQueuedWork ended. {0,2} requests in {1,3} ms {2}",
                    count,
                    elapsedMilliseconds,
                    (processedAllWork ? "C" : "A"));
            }

            // Returns true in every case, including a yield on timeout. processedAllWork only
            // selects the letter written to the trace.
            return true;
        }

        /// <summary>
        ///     Cleans up queued work and performs base dispose.
        /// </summary>
        /// <param name="canDisposeManagedResources">Whether to dispose of managed resources.</param>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            // Full teardown happens only on the runtime thread. Otherwise the runtime is asked
            // to dispose this client.
            if (DanteRuntime.IsOnRuntimeThread())
            {
                try
                {
                    // Unregistration happens only for managed disposal. Base dispose runs in
                    // finally even if unregistration throws.
                    if (canDisposeManagedResources)
                    {
                        this.DanteRuntime.UnregisterWorkIsAvailableCallback(HasQueuedWork);

                        this.DanteRuntime.UnregisterProcessWork(DanteRuntime.WorkType.ConMonManagerClient);
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
            else
            {
                this.DanteRuntime.DisposeOnRuntimeThread(this);
            }
        }

        /// <summary>
        /// Adapts a void action to the generic overload; the true result is discarded.
        /// </summary>
        private void InvokeOnMainThread(Action action, string description)
        {
            this.InvokeOnMainThread(() =>
                {
                    action();
                    return true;
                },
                description);
        }

        private TResult InvokeOnMainThread<TResult>(Func<TResult> func, string description)
        {
            // Manager client queries should only be issued on the main worker thread.
            if (DanteRuntime.IsOnRuntimeThread())
            {
                // On the runtime thread the function runs inline. Queuing here would wait on work
                // that only this blocked thread could drain, so it would always time out.
                return func();
            }

            // The event is signalled in the queued action's finally, so the waiter is released
            // whether func returns or throws.
            ManualResetEvent completionEvent = new ManualResetEvent(false);
            // Captured by the lambda. It holds default(TResult) unless the queued function
            // finishes before the wait ends.
            TResult actionResult = default(TResult);

            this.m_managerRequestQueue.Enqueue(() =>
                {
                    try
                    {
                        actionResult = func();
                    }
                    finally
                    {
                        completionEvent.Set();
                    }
                });

            try
            {
                // Waits up to SyncRequestTimeout. On timeout the event is not disposed, because
                // the queued action may still set it later.
                if (!completionEvent.WaitOne(SyncRequestTimeout))
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Timed out waiting for {0}", description);
                }
                else
                {
                    // The queued action has already set the event and does not touch it again.
                    completionEvent.Dispose();
                }
            }
            catch (Exception)
            {
            }

            return actionResult;
        }
    }
}
#endregion
