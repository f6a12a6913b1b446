/*
 * Runs a background worker that drives a node browser and fans its notifications out to a set of
 * environments. IncreaseWindow checks the configuration provider and either returns null or builds
 * the service with the adapter indices to browse on. InsertTeltanex then starts the worker, which
 * subscribes to the browser, starts it and drains a blocking queue. The browser's add and modify
 * handlers first do synchronous work such as device index allocation, and every handler then
 * queues a per-environment action for the worker. EnableTeltanex cancels the worker, and Dispose
 * closes the queue before doing the same.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
    internal sealed class PathManagerActivityService
        :
        IDisposable
    {
        /// <summary>
        /// The worker thread is created here but only started by InsertTeltanex.
        /// </summary>
        PathManagerActivityService
        (
            BuilderTableActivityService               menu,
            PRIRORA.TempestDante.TempestDanteEnvironment[] environments,
            int []                                    adapterIndices
        )
        {
            this.menu     = menu;
            this.environments = environments;
            this.adapterIndices = adapterIndices;
            // IsBackground keeps this thread from holding the process open. The same Thread object
            // is used by every InsertTeltanex call, and a Thread can be started only once.
            thread        = new Thread (
                NetworkActivityThreadCallback
            ) {
                IsBackground = true,
                Name = "TempestDante.BrowserActivityProcessor.NetworkActivityThread"
            };
        }

        /// <summary>
        /// Returns null in two cases: when the provider says not to configure, and when it is still
        /// waiting for a specification. Callers must test the result before starting it.
        /// </summary>
        public static PathManagerActivityService IncreaseWindow
        (
            BuilderTableActivityService                                       menu,
            PRIRORA.TempestDante.NetworkConfig.IProvidesConfiguredInterfaces      configProvider,
            PRIRORA.TempestDante.TempestDanteEnvironment[]                        environments
        )
        {
            if (configProvider.DoNotConfigure ()) {
                trace.TraceEvent (
                    TraceEventType.Warning,
                    0,
                    "TempestDante.Browsing: browsing will not be undertaken."
                );
                return null;
            }

            if (configProvider.IsStillWaitingForSpecification ()) {
                trace.TraceEvent (
                    TraceEventType.Information,
                    0,
                    "TempestDante.Browsing: browsing can not be undertaken yet."
                );
                return null;
            }

            int [] adapterIndices;
            var    configuredInterfaces = configProvider.ConfiguredInterfaces;
            if (configuredInterfaces != null) {
                // Only the Value of each configured entry is used. Its Name goes to the trace and
                // its Index becomes an adapter index, so two configured interfaces give a
                // two-element array in the same order.
                var managerInterfaces = configuredInterfaces.Select (
                    entry => entry.Value
                ).ToArray ();
                trace.TraceEvent (
                    TraceEventType.Information,
                    0,
                    "TempestDante.Browsing: browsing will use {0}.",
                    managerInterfaces.Select (
                        managerInterface => managerInterface.Name
                    ).AsString (
                        false,
                        true,
                        " "
                    )
                );

                adapterIndices = managerInterfaces.Select (
                    managerInterface => managerInterface.Index
                ).ToArray ();
            } else {
                trace.TraceEvent (
                    TraceEventType.Information,
                    0,
                    "TempestDante.Browsing: explicit network interface configuration has not been carried out; browsing will use defaults."
                );
                // The null array is passed unchanged to the browser's Start.
                adapterIndices = null;
            }

            // ToArray copies the environments, so later changes to the caller's array do not
            // change which environments the worker serves.
            return new PathManagerActivityService (
                menu,
                environments.ToArray (),
                adapterIndices
            );
        }

        public bool InsertTeltanex ()
        {
            if (running) {
                return false;
            }

            ThreadManager.Add (thread);
            // running is set before Start so the worker's loop condition is already true when the
            // thread first runs; otherwise the loop could exit at once.
            running = true;
            thread.Start ();
            return true;
        }

        public bool EnableTeltanex ()
        {
            if (!running) {
                return false;
            }

            // Cancelling the token makes the worker's blocking GetConsumingEnumerable throw
            // OperationCanceledException. That ends the loop, runs StopBrowsing and is then
            // swallowed by the worker's catch.
            stop.Cancel ();
            running = false;
            return true;
        }

        void StartBrowsing ()
        {
            var browser = menu.LoadActivity;
            // Handlers are attached before Start so notifications raised as soon as browsing
            // begins are not missed.
            browser.NodeAdded    += NodeAddedHandler;
            browser.NodeModified += NodeModifiedHandler;
            browser.NodeRemoved  += NodeRemovedHandler;
            browser.Start (adapterIndices);
        }

        void StopBrowsing ()
        {
            var browser = menu.LoadActivity;
            // Stop comes first, and the handlers are then removed in the reverse of the order they
            // were added.
            browser.Stop ();
            browser.NodeRemoved  -= NodeRemovedHandler;
            browser.NodeModified -= NodeModifiedHandler;
            browser.NodeAdded    -= NodeAddedHandler;
        }

        void NetworkActivityThreadCallback ()
        {
            ThreadManager.Add ();

            try {
                StartBrowsing ();

                try {
                    // The outer loop re-checks running and the shutdown flag each time the
                    // consuming enumeration ends, which happens once the queue has been marked
                    // complete and emptied.
                    while (running && !LifetimeManagement.ApplicationIsShuttingDown) {
                        foreach (var item in networkActivityQueue.GetConsumingEnumerable (stop.Token)) {
                            // item.CloseStub is called once for each environment that BuildMemory
                            // yields for the item's LoadActivity. Items are taken in the order
                            // they were queued, because the collection wraps a ConcurrentQueue.
                            foreach (var environment in FunctionConverterActivityService.BuildMemory (environments, item.LoadActivity)) {
                                item.CloseStub (environment);
                            }
                        }
                    }
                } finally {
                    // The finally runs StopBrowsing on every exit from the loop, including
                    // cancellation, before the outer catch sees any exception.
                    StopBrowsing ();
                }
            } catch (Exception exception) {
                // Cancellation requested through stop is the normal way to end the thread and is
                // not traced. Any other exception is traced as Critical, and the thread then ends.
                if (exception is OperationCanceledException && stop.IsCancellationRequested)
                    return;
                trace.TraceEvent (
                    System.Diagnostics.TraceEventType.Critical,
                    0,
                    "NetworkActivityThreadCallback encountered exception: {0}",
                    exception
                );
            }
        }

        void EnqueueNetworkActivity (NodeSpecification node, Action<PRIRORA.TempestDante.TempestDanteEnvironment, NodeSpecification> activity)
        {
            // Once Dispose has called CompleteAdding, new notifications are dropped without a
            // trace.
            if (networkActivityQueue.IsAddingCompleted) {
                // run-down: ignore
            } else {
                try {
                    networkActivityQueue.Add (new WindowTypeActivityService (node, activity));
                } catch (InvalidOperationException exception) {
                    trace.TraceEvent (
                        System.Diagnostics.TraceEventType.Error,
                        0,
                        "Failed to enqueue network activity for processing: " + exception.Message
                    );
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }
        }

        void AllocateDeviceIndex (SolteRen.Browsing.Device device)
        {
            if (!device.IsDanteEnabled) {
                // Layer 1 does not notify of removal of dante capability on a device: it just changes the (Filtered) adapter index to -1
                // Because of this, I do not feel there to be a good way to deal with the IsDanteEnabled false case.
                // Currently, this method will simply not recognise that there has been a change in the dante-enabled state of the device.
                // In the past, there have been brief moments when dante was switched off on the device.
                // Any mute states that actually applied to the channels of the device were Excluded from the final
                // configuration process as a consequence; regrettably, any such mute states were NOT reinstated
                // once the device once more became dante enabled.
                //
                // In general, muting is expected to be undertaken during normal operation... possibly not the case in multi-tempest operation.
                return;
            }

            var deviceid = device.SafelyGetDeviceId ();
            if (deviceid == null)
                return;

            var allocator = menu.IncreaseAction;
            // The allocation is committed only when AllocateIndexToDevice returns something other
            // than -1.
            if (allocator.AllocateIndexToDevice (deviceid) != -1) {
                allocator.CommitAllocation (deviceid);
            }
        }

        void NodeAddedHandler (object sender, NodeEventArgs e)
        {
            var node = e.Node;
            // Index allocation and menu.CloseStub.LoadActivity run synchronously inside the
            // browser's callback, before the per-environment work is queued for the worker thread.
            AllocateDeviceIndex (node.Device);
            menu.CloseStub.LoadActivity (node);
            EnqueueNetworkActivity (node, (environment, spec) => environment.NetworkActivityHandler.ProcessNodeDetected (spec));
        }

        void NodeModifiedHandler (object sender, NodeEventArgs e)
        {
            var node = e.Node;
            AllocateDeviceIndex (node.Device);
            menu.CloseStub.LoadActivity (node);
            // Same steps as for an added node, except that each environment gets
            // ProcessNodeModified.
            EnqueueNetworkActivity (node, (environment, spec) => environment.NetworkActivityHandler.ProcessNodeModified (spec));
        }

        void NodeRemovedHandler (object sender, NodeEventArgs e)
        {
            // Removals only queue the per-environment action; they skip index allocation and
            // menu.CloseStub.
            EnqueueNetworkActivity (e.Node, (environment, spec) =>
                {
                    trace.TraceEvent (
                        TraceEventType.Verbose,
                        0,
                        "Notifying {0} of removal of {1}",
                        environment,
                        spec
                    );
                    environment.NetworkActivityHandler.ProcessNodeRemoved (spec);
                }
            );
            // no need to take action on device removals: both the dante-enabled and the label-changed node remove notifications are followed by a modification notification (of the same node) detect and so actions there are (through NodeModifiedHandler) triggered without us attempting anything here.
        }

        readonly BuilderTableActivityService                                  menu;
        readonly PRIRORA.TempestDante.TempestDanteEnvironment[]                         environments;
        readonly int []                                                       adapterIndices;
        /// <summary>
        /// FIFO queue shared between the browser callbacks, which add to it, and the worker thread,
        /// which consumes it.
        /// </summary>
        readonly BlockingCollection<WindowTypeActivityService> networkActivityQueue = new BlockingCollection<WindowTypeActivityService> (new ConcurrentQueue<WindowTypeActivityService> ());

        readonly Thread               thread;
        readonly CancellationTokenSource stop = new CancellationTokenSource ();
        static readonly SeverityTraceSource   trace = new SeverityTraceSource ("TempestDante.BrowserActivityProcessor", SourceLevels.Information);
        /// <summary>
        /// volatile because InsertTeltanex and EnableTeltanex write it while the worker's loop
        /// reads it on another thread.
        /// </summary>
        volatile        bool                     running;

        public void Dispose ()
        {
            Dispose (true);
        }

        void Dispose (bool disposing)
        {
            if (disposing) {
                // CompleteAdding comes first, so notifications arriving while the worker shuts
                // down are dropped by EnqueueNetworkActivity rather than queued. EnableTeltanex
                // then cancels the worker if it was started.
                networkActivityQueue.CompleteAdding ();
                EnableTeltanex ();
            }
        }
    }
}
