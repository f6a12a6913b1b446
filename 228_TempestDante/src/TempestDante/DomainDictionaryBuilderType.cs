/*
 * Runs a background worker that turns browse notifications about added, modified and removed nodes
 * into queued work items, then hands each item to the listeners that
 * MemoryTreeBuilderType.SearchDevice returns for the stored environments. BuildImage uses the
 * interface configuration to decide whether browsing happens at all and on which interface
 * indexes. The browser's event handlers allocate device indexes and push items onto a blocking
 * FIFO queue, and the worker thread subscribes to the browser, drains the queue and unsubscribes
 * when it ends. RegisterReference starts the worker and PublishQueue cancels it; Dispose closes
 * the queue before cancelling, so events raised after that are dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SolteRen;
using SolteRen.ConMon;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Processes node discovery during browse updates.
    /// </summary>
    internal sealed class DomainDictionaryBuilderType : IDisposable
    {
        private static readonly SeverityTraceSource severity = new SeverityTraceSource("TempestDante.BrowserActivityProcessor", true);

        /// <summary>
        /// Returns null only when no interfaces are configured and ConfiguresToSpecification is
        /// set. With no configured interfaces otherwise, the index array stays null and is passed
        /// to Start as null. For example, configured managers with Index 3 and 7 give {3, 7}. The
        /// environments array is copied, so later changes to the caller's array are not seen.
        /// </summary>
        public static DomainDictionaryBuilderType BuildImage(DirectoryQueueBuilderType parentName, 
                                                       IProvidesConfiguredInterfaces lastSyncObject, 
                                                       TempestDanteEnvironment[] nextWrapper)
        {
            int[] containerID = null;
            var interfaces = lastSyncObject.ConfiguredInterfaces;
            if (interfaces != null)
            {
                var managers = interfaces.Select(kvp => kvp.Value).ToArray();
                Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Information, 0, 
                    "TempestDante.Browsing: browsing will use {0}.", 
                    managers.Select(manager => manager.Name).AsString(false, true, " "));
                containerID = managers.Select(manager => manager.Index).ToArray();
            }
            else
            {
                if (lastSyncObject.ConfiguresToSpecification)
                {
                    Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Information, 0, 
                        "TempestDante.Browsing: host environment specified a blank NIC configuration; browsing will not be undertaken.");
                    return null;
                }
                Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Information, 0, 
                    "TempestDante.Browsing: explicit network interface configuration has not been carried out; browsing will use defaults.");
            }

            return new DomainDictionaryBuilderType(parentName, 
                                             nextWrapper.ToArray(), 
                                             containerID);
        }

        private DomainDictionaryBuilderType(DirectoryQueueBuilderType context, TempestDanteEnvironment[] environments, int[] interfaceIndexes)
        {
            context_ = context;
            environments_ = environments;
            interfaceIndexes_ = interfaceIndexes;
            // The thread is a background thread, so it does not keep the process alive. It is only
            // created here; RegisterReference starts it.
            networkActivityThread_ = new Thread(NetworkActivityThreadCallback)
            {
                IsBackground = true,
                Name = "TempestDante.BrowserActivityProcessor.NetworkActivityThread"
            };  
        }

        /// <summary>
        /// Browser event handlers add to this queue from their own threads, and only the worker
        /// thread consumes it.
        /// </summary>
        private readonly BlockingCollection<NodeTypeBuilderType> activityQueue = new BlockingCollection<NodeTypeBuilderType>(new ConcurrentQueue<NodeTypeBuilderType>());
        private readonly DirectoryQueueBuilderType context_;
        private readonly TempestDanteEnvironment[] environments_;
        private readonly int[] interfaceIndexes_;
        private Thread networkActivityThread_;
        private CancellationTokenSource cancellation = new CancellationTokenSource();

        /// <summary>
        /// Volatile because callers write it while the worker thread reads it in its loop
        /// condition.
        /// </summary>
        private volatile bool running;

        /// <summary>
        /// Returns false when already running. Join blocks until the earlier worker has left its
        /// loop, which happens once PublishQueue has cancelled it. running is set before Start so
        /// the worker's loop condition holds as soon as the thread begins.
        /// </summary>
        public bool RegisterReference()
        {
            if (running)
                return false;
            if (networkActivityThread_.ThreadState != System.Threading.ThreadState.Unstarted)
            {
                // A thread runs only once, so the previous worker is waited for and replaced.
                networkActivityThread_.Join();
                networkActivityThread_ = new Thread(NetworkActivityThreadCallback)
                {
                    IsBackground = true,
                    Name = networkActivityThread_.Name
                };
            }
            // A cancelled source stays cancelled. Reusing it would make the new worker's
            // enumeration throw at once.
            if (cancellation.IsCancellationRequested)
                cancellation = new CancellationTokenSource();
            ThreadManager.Add(networkActivityThread_);
            running = true;
            networkActivityThread_.Start();
            return true;
        }

        /// <summary>
        /// Returns false when not running. It only signals cancellation and does not wait for the
        /// worker to exit.
        /// </summary>
        public bool PublishQueue()
        {
            if (!running)
                return false;
            cancellation.Cancel();
            running = false;
            return true;
        }

        private void StartBrowsing()
        {
            var br = context_.AllocateTemplate;
            // Handlers are attached before Start, so events raised as soon as browsing begins are
            // not missed.
            br.NodeAdded += OnNodeAdded;
            br.NodeModified += OnNodeModified;
            br.NodeRemoved += OnNodeRemoved;
            br.Start(interfaceIndexes_);
        }

        private void StopBrowsing()
        {
            var br = context_.AllocateTemplate;
            // The browser is stopped before the handlers are detached, so events raised while it
            // shuts down are still queued.
            br.Stop();
            br.NodeRemoved -= OnNodeRemoved;
            br.NodeModified -= OnNodeModified;
            br.NodeAdded -= OnNodeAdded;
        }

        private void NetworkActivityThreadCallback()
        {
            ThreadManager.Add();
            try
            {
                StartBrowsing();
                try
                {
                    while (running && !LifetimeManagement.ApplicationIsShuttingDown)
                    {
                        // Cancelling the token from PublishQueue makes this enumeration throw
                        // OperationCanceledException. The outer catch ends the thread quietly, and
                        // the finally block still stops browsing. If adding has been completed,
                        // the enumeration instead ends once the queue is empty.
                        foreach (var activity in activityQueue.GetConsumingEnumerable(cancellation.Token))
                        {
                            // Each item is delivered to the returned listeners one by one on this
                            // thread. An exception from a handler leaves the loop, runs the
                            // finally block and is traced as critical below.
                            foreach (var listener in MemoryTreeBuilderType.SearchDevice(environments_, activity.SearchDevice))
                                activity.CheckAction(listener);
                        }
                    }
                }
                finally
                {
                    StopBrowsing();
                }
            }
            catch (Exception x)
            {
                // Only a cancellation caused by this object's own token ends the thread silently.
                // Any other exception, including a cancellation from elsewhere, is logged.
                if (x is OperationCanceledException && cancellation.IsCancellationRequested)
                    return;
                severity.TraceEvent(TraceEventType.Critical, 0, "NetworkActivityThreadCallback encountered exception: {0}", x);
            }
        }

        private void EnqueueActivity(NodeSpecification node, Action<TempestDanteEnvironment, NodeSpecification> action)
        {
            // After Dispose has completed adding, new events are dropped without a trace.
            if (activityQueue.IsAddingCompleted)
                return;
            try
            {
                // Add can still throw if CompleteAdding runs between the check above and this
                // call. That failure is traced and rethrown only when unhandled exceptions are set
                // to terminate the process.
                activityQueue.Add(new NodeTypeBuilderType(node, action));
            }
            catch (InvalidOperationException x)
            {
                severity.TraceEvent(TraceEventType.Error, 0, "Failed to enqueue network activity for processing: " +
                                                             x.Message);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }
       
        private void AllocateDeviceIndex(SolteRen.Browsing.Device device)
        {
            // Only Dante-enabled devices with a readable id get an index.
            if (!device.IsDanteEnabled)
                return;
            var deviceId = device.SafelyGetDeviceId();
            if (deviceId == null)
                return;
            var map = context_.CheckAction;
            // The allocation is committed only when AllocateIndexToDevice returns an index other
            // than -1.
            if (map.AllocateIndexToDevice(deviceId) != -1)
                map.CommitAllocation(deviceId);
        }

        private void OnNodeAdded(object sender, NodeEventArgs e)
        {
            var nodeSpecification = e.Node;
            AllocateDeviceIndex(nodeSpecification.Device);
            context_.DetachMethod.SearchDevice(nodeSpecification);
            // The lambda picks which NetworkActivityHandler method each listener receives once the
            // item is dequeued.
            EnqueueActivity(nodeSpecification, (env,desc)=>env.NetworkActivityHandler.ProcessNodeDetected(desc));
        }

        private void OnNodeModified(object sender, NodeEventArgs e)
        {
            var nodeSpecification = e.Node;
            AllocateDeviceIndex(nodeSpecification.Device);
            context_.DetachMethod.SearchDevice(nodeSpecification);
            EnqueueActivity(nodeSpecification, (env, desc) => env.NetworkActivityHandler.ProcessNodeModified(desc));
        }

        private void OnNodeRemoved(object sender, NodeEventArgs e)
        {
            var nodeSpecification = e.Node;
            // Removal skips index allocation and the DetachMethod call, and each listener's
            // notification is traced before its handler runs.
            EnqueueActivity(nodeSpecification, (env, desc) =>
                              {
                                  severity.TraceEvent(TraceEventType.Information, 0, "Notifying {0} of removal of {1}", env,
                                                       desc);
                                  env.NetworkActivityHandler.ProcessNodeRemoved(desc);
                              });
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Dispose(false) does nothing.
            if (!disposing)
                return;
            // Completing the queue first stops the handlers from adding more items before the
            // worker is cancelled. Items still queued at cancellation may not be delivered.
            activityQueue.CompleteAdding();
            PublishQueue();
        }
    }
}
