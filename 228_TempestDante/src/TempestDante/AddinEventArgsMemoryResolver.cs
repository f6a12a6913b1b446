using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante 
{
    /// <summary>
    /// The role of this class is to monitor Dante network activity relating to
    /// network configuration.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    sealed class AddinEventArgsMemoryResolver : IDisposable {
        #region Fields
        /// <summary>For tracing.</summary>
        static readonly SeverityTraceSource trace =
            new SeverityTraceSource("TempestDante.BrowserActivityProcessor", SourceLevels.Information);

        readonly SymbolSiteMemoryResolver browser; // source of activity events
        readonly TempestDanteEnvironment[] processors; // recipients of activity events

        readonly int[] interfaceIndexes; // restricts network activity captures to the relevant network interfaces

        Thread networkActivityThread; // runs the network activity monitoring thread

        // Stores node events raised by the browser until the network activity thread
        // is ready to process them.
        readonly BlockingCollection<SolutionStreamMemoryResolver> pendingEvents =
            new BlockingCollection<SolutionStreamMemoryResolver>(new ConcurrentQueue<SolutionStreamMemoryResolver>());

        // Used for shutting down the network monitoring thread.
        CancellationTokenSource cancellation = new CancellationTokenSource();

        /// <summary>
        /// Read by the browser callbacks, the monitoring thread and the start/stop methods on
        /// different threads, so it is volatile to make each change visible without a lock.
        /// </summary>
        volatile bool running;
        #endregion
        #region Constructors
        AddinEventArgsMemoryResolver(SymbolSiteMemoryResolver     browser, TempestDanteEnvironment[] processors,
                                     int[] interfaceIndexes) {
            this.browser          = browser;
            this.processors       = processors;
            this.interfaceIndexes = interfaceIndexes;

            // The thread is built here but only started by RebuildControl, so construction has no
            // side effects. As a background thread it never keeps the process alive.
            networkActivityThread = new Thread(NetworkActivityThreadCallback) {
                IsBackground = true,
                Name         = "TempestDante.BrowserActivityProcessor.NetworkActivityThread",};
        }
        #endregion
        #region Instance Members
        /// <summary>
        /// Factory method.
        /// Prepares a new network activity processor.
        /// </summary>
        /// <remarks>
        /// The returned object manages the <see cref="Browser"/> that it requires.
        /// </remarks>
        /// <param name="browser">
        /// Tempest Dante objects will access the <see cref="Browser"/> through this object.
        /// </param>
        /// <param name="networkConfig">Indicates whether and how network configuration should proceed.</param>
        /// <param name="processors">Recipients of network activity events.</param>
        /// <returns>A new network activity processor, or <c>null</c> if network configuration is disabled or not yet specified.</returns>
        public static AddinEventArgsMemoryResolver ListConnection(
            SymbolSiteMemoryResolver browser, IProvidesConfiguredInterfaces networkConfig, TempestDanteEnvironment[] processors) {
            #region Validate
            if (networkConfig.DoNotConfigure()) {
                trace.TraceEvent(TraceEventType.Warning, 0,
                                 "TempestDante.Browsing: browsing will not be undertaken.");
                return null;}


            if (networkConfig.IsStillWaitingForSpecification()) {
                trace.TraceEvent(TraceEventType.Information, 0,
                                 "TempestDante.Browsing: browsing can not be undertaken yet.");
                return null;}


            int[] selectedInterfaces;
            var configuredInterfaces = networkConfig.ConfiguredInterfaces;
            if (configuredInterfaces != null) {
                var networkInterfaces = configuredInterfaces.Select(p => p.Value)
                                                            .ToArray();
                trace.TraceEvent(TraceEventType.Information, 0,
                                 "TempestDante.Browsing: browsing will use {0}.",
                                 networkInterfaces.Select(i => i.Name)
                                                  .AsString(false, true, " "));

                // A null selection means no explicit configuration; it is passed to the browser's
                // Start unchanged.
                selectedInterfaces = networkInterfaces.Select(i => i.Index)
                                                      .ToArray();} else {
                trace.TraceEvent(TraceEventType.Information, 0,
                                 "TempestDante.Browsing: explicit network interface configuration has not been carried out; browsing will use defaults.");
                selectedInterfaces = null;}


            #endregion
            // The processors array is copied, so later changes to the caller's array do not affect
            // which recipients are notified.
            return new AddinEventArgsMemoryResolver(browser, processors.ToArray(), selectedInterfaces);}


        /// <summary>Enables network activity monitoring.</summary>
        public bool RebuildControl() {
            if (running) {
                return false;}


            // A previous run has used the thread and cancelled the token, so it is waited for
            // (its finally stops browsing) and both are renewed.
            if (cancellation.IsCancellationRequested) {
                networkActivityThread.Join();
                cancellation = new CancellationTokenSource();
                networkActivityThread = new Thread(NetworkActivityThreadCallback) {
                    IsBackground = true,
                    Name         = "TempestDante.BrowserActivityProcessor.NetworkActivityThread",};}

            // The thread is registered and the flag set before Start, so the loop condition sees
            // running as true from its first check.
            ThreadManager.Add(networkActivityThread);
            running = true;

            networkActivityThread.Start();

            return true;}


        /// <summary>Disables network activity monitoring.</summary>
        public bool DisableRegistry() {
            if (!running) {
                return false;}


            // Cancelling the token ends GetConsumingEnumerable on the monitoring thread with an
            // OperationCanceledException. The outer catch ends the thread quietly after the
            // finally block has stopped browsing.
            cancellation.Cancel();
            running = false;

            return true;}


        /// <summary>Subscribes to the browser's node events and starts browsing.</summary>
        void StartBrowsing() {
            var danteBrowser = browser.CopyResource;
            danteBrowser.NodeAdded    += Browser_NodeAdded;
            danteBrowser.NodeModified += Browser_NodeModified;
            danteBrowser.NodeRemoved  += Browser_NodeRemoved;
            danteBrowser.Start(interfaceIndexes);}


        /// <summary>Stops browsing and unsubscribes from the browser's node events.</summary>
        void StopBrowsing() {
            var danteBrowser = browser.CopyResource;
            danteBrowser.Stop();
            danteBrowser.NodeRemoved  -= Browser_NodeRemoved;
            danteBrowser.NodeModified -= Browser_NodeModified;
            danteBrowser.NodeAdded    -= Browser_NodeAdded;}


        /// <summary>
        /// This method handles the sporadic processing of network activity enqueued by the browser.
        /// </summary>
        /// <remarks>
        /// While the timing of the enqueueing of the network activity is not of central concern here
        /// (the objective is just to drain the queue), this thread is started and stopped with the
        /// browser and the timing of the enqueueing is not from the perspective of the browser thread.
        /// </remarks>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        void NetworkActivityThreadCallback() {
            #region Validate
            {
                // Registers the calling thread, which here is the monitoring thread itself.
                ThreadManager.Add();}


            #endregion
            try {
                // Subscribing happens on the monitoring thread, so the browser only raises events
                // while a consumer exists to drain the queue.
                StartBrowsing();

                try {
                    while (running && !LifetimeManagement.ApplicationIsShuttingDown) {
                        // This blocks until an event arrives, cancellation is requested, or adding
                        // is completed and the queue is empty. The outer while only re-checks its
                        // condition after one of those.
                        foreach (var node in pendingEvents.GetConsumingEnumerable(cancellation.Token)) {
                            // The filter runs per event, so each node reaches only the processors
                            // whose filters accept it.
                            foreach (var processor in processors.ProcessIcon(node.LoadEditor)) {
                                node.CheckPath(processor);}}}

                } finally {
                    // Unsubscribing always follows, even after an exception, so no further events
                    // are queued after the thread exits.
                    StopBrowsing();}} catch (Exception e) {
                if (e is OperationCanceledException && cancellation.IsCancellationRequested) {
                    return;}
                trace.TraceEvent(TraceEventType.Critical, 0,
                                 "NetworkActivityThreadCallback encountered exception: {0}", e);}}


        /// <summary>
        /// Try to enqueue a node event for processing.
        /// </summary>
        /// <param name="node">A node</param>
        /// <param name="action">The action that applies the node event to a processor.</param>
        void Enqueue(NodeSpecification node, Action<TempestDanteEnvironment, NodeSpecification> action) {
            // Checked first to avoid the common exception after Dispose. A race with
            // CompleteAdding is still possible, and the catch below handles it.
            if (pendingEvents.IsAddingCompleted) {
                return;}


            try {
                pendingEvents.Add(new SolutionStreamMemoryResolver(node, action));} catch (InvalidOperationException e) {
                const string message = "Failed to enqueue network activity for processing: ";
                trace.TraceEvent(TraceEventType.Error, 0, message + e.Message);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                    // The exception is only rethrown when unhandled exceptions terminate the
                    // process. Otherwise it is logged and the event is dropped.
                    throw;}}}

        void AllocateDeviceIndex(SolteRen.Browsing.Device device) {
            if (!device.IsDanteEnabled) {
                return;}


            var currentDeviceInfo = device.SafelyGetDeviceId();
            if (currentDeviceInfo == null) {
                return;} // Something went wrong.


            #region Commit

            {
                var allocator = browser.CheckPath;
                // -1 means no index was allocated, so nothing is committed.
                if (allocator.AllocateIndexToDevice(currentDeviceInfo) != -1) {
                    allocator.CommitAllocation(currentDeviceInfo);}}


            #endregion
        }
        #endregion
        #region EventHandlers

        void Browser_NodeAdded(object o, NodeEventArgs e) {
            var node = e.Node;
            // The index is allocated before the event is queued, so processors always see the
            // device's index already in place.
            AllocateDeviceIndex(node.Device);
            browser.ExtractComponent.LoadEditor(node);

            Enqueue(node, (tp, n) => tp.NetworkActivityHandler.ProcessNodeDetected(n));}


        void Browser_NodeModified(object o, NodeEventArgs e) {
            var node = e.Node;

            AllocateDeviceIndex(node.Device);

            browser.ExtractComponent.LoadEditor(node);

            Enqueue(node, (tp, n) => tp.NetworkActivityHandler.ProcessNodeModified(n));}


        void Browser_NodeRemoved(object o, NodeEventArgs e) {
            var node = e.Node;
            // Removal allocates no index and does not call LoadEditor; the event is only
            // forwarded.
            Enqueue(node,
                    (tp, n) => {
                        trace.TraceEvent(TraceEventType.Verbose, 0,
                                         "Notifying {0} of removal of {1}", tp, n);
                        tp.NetworkActivityHandler.ProcessNodeRemoved(n);});}
        #endregion
        #region IDisposable Members

        public void Dispose() {
            Dispose(true);}


        void Dispose(bool disposing) {
            if (!disposing) {
                return;}



            // Adding is completed before monitoring is disabled, so events raised during shutdown
            // are rejected instead of queued.
            pendingEvents.CompleteAdding();
            DisableRegistry();}
        #endregion
    }
}
