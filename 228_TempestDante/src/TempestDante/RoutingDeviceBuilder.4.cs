/*
 * Keeps a registry of routing devices in step with the set of browsing indices the browsing
 * monitor reports as allocated. Every AllocatedIndicesChanged event runs ValidateRoutingDevices
 * under validationLock. That pass builds a device for each allocated index that is not registered
 * and disposes each registered index that is no longer allocated. A build turns the index into a
 * device ID, then into a name, then starts an asynchronous build whose continuation registers the
 * result. The devicesBeingBuilt set, guarded by its own lock, stops a second build of the same
 * name while one is in flight. Disposal removes a device from the registry at once and then
 * disposes it asynchronously.
 */
namespace PRIRORA.TempestDante
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.TempestDante.Routing;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    ///     Used to keep the routing devices in step with the state of the browser.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutingDeviceBuilder : IServerBootstrapComponent
    {
        /// <summary>
        /// Prefix for the thread debug names given to the build, register and dispose work.
        /// </summary>
        private const string TaskName = "TempestDante.RoutingDeviceBuilder";

        private readonly DeviceFactory deviceFactory;

        /// <summary>
        /// Supplies both the allocated indices and the lookup from an index to a browsed device ID.
        /// </summary>
        private readonly SymbolSiteMemoryResolver browsingMonitor;

        private readonly RoutingDeviceRegistry deviceRegistry;

        /// <summary>
        ///     The names of the devices whose builds are in progress.
        /// </summary>
        private readonly HashSet<string> devicesBeingBuilt = new HashSet<string>();

        /// <summary>
        ///     Used where necessary to prevent overlap.
        /// </summary>
        private readonly object validationLock = new object();

        private static readonly TraceSource Tracer = DiagnosticResources.Trace;

        /// <summary>
        /// The constructor only attaches handlers and never calls ValidateRoutingDevices. Indices
        /// already allocated when it runs are therefore handled at the next AllocatedIndicesChanged
        /// event.
        /// </summary>
        [ImportingConstructor]
        private RoutingDeviceBuilder(SymbolSiteMemoryResolver browsingMonitor,
            IProvidesDeviceFactory deviceFactoryProvider, RoutingDeviceRegistry deviceRegistry)
        {
            this.deviceFactory = deviceFactoryProvider.DeviceFactory;
            this.browsingMonitor = browsingMonitor;
            this.deviceRegistry = deviceRegistry;
            browsingMonitor.CheckPath.AllocatedIndicesChanged += this.OnAllocatedIndicesChanged;
            browsingMonitor.ExtractComponent.BrowsedDeviceNameChanged +=
                this.OnBrowsedDeviceNameChanged;
        }

        private void ValidateRoutingDevices()
        {
            Tracer.TraceEvent(TraceEventType.Start, 0, "ValidateRoutingDevices");
            try
            {
                // This lock stops two change events from diffing at the same time. Builds finish
                // after it is released, though, so a later pass can still see an index as
                // unregistered while its build is pending; devicesBeingBuilt covers that case.
                lock (this.validationLock)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    var allocated = this.browsingMonitor.CheckPath.AllocatedIndices;
                    // The registry keys are copied into a snapshot set. Deregistering in the
                    // second loop then changes the registry, not the collection being enumerated.
                    var registered =
                        new HashSet<int>(this.deviceRegistry.DevicesById.Keys);

                    // ReSharper disable once SimplifyLinqExpression
                    foreach (var allocatedVector in allocated.Where(index => !registered.Contains(index)))
                    {
                        // For example, allocated {1, 2, 3} and registered {2, 4} build devices for
                        // 1 and 3 and dispose 4.
                        this.BuildRoutingDevice(allocatedVector);
                    }

                    // ReSharper disable once SimplifyLinqExpression
                    foreach (var registeredVector in registered.Where(index => !allocated.Contains(index)))
                    {
                        // DisposeRoutingDevice throws when the index is no longer registered. Such
                        // an exception ends this pass, and any remaining indices wait for a later
                        // change event.
                        this.DisposeRoutingDevice(registeredVector);
                    }
                }
            }
            finally
            {
                Tracer.TraceEvent(TraceEventType.Stop, 0, "ValidateRoutingDevices");
            }
        }

        private void BuildRoutingDevice(int index)
        {
            Tracer.TraceEvent(TraceEventType.Start, 0, "BuildRoutingDevice({0})", index);
            try
            {
                // A null descriptor means the monitor no longer knows this index. The index stays
                // unregistered, so a later pass tries it again.
                var descriptor = this.browsingMonitor.CheckPath
                    .GetDeviceIdByIndex(index);

                if (descriptor == null)
                {
                    Tracer.TraceEvent(TraceEventType.Warning, 0,
                        "BuildRoutingDevice({0}): failed to recover browsed device ID for provided " +
                        "browsing device index.", index);

                    return;
                }

                // A failure to resolve the name is also only logged, and it leaves the index free
                // for a later retry.
                var deviceName = descriptor.ResolveIdToName();
                if (deviceName == null)
                {
                    Tracer.TraceEvent(TraceEventType.Warning, 0,
                        "BuildRoutingDevice({0}): failed to recover device name for provided browsing " +
                        "device index (browsed ID: {1}).", index, descriptor);

                    return;
                }

                // The continuation takes this same lock when it clears the name and registers the
                // device. The registry check, the in-flight check and the registration therefore
                // never interleave across threads.
                lock (this.devicesBeingBuilt)
                {
                    // Re-checks the registry by index, because a build that finished after the
                    // snapshot may already have registered it.
                    var device = this.deviceRegistry.GetDeviceById(index);
                    if (device != null)
                    {
                        Tracer.TraceEvent(TraceEventType.Warning, 0,
                            "BuildRoutingDevice({0}) for {1}: browsing index is already registered " +
                            "against \"{2}\".", index, deviceName, device.DebugName);

                        return;
                    }

                    // Add returns false when a build for this name is already in flight. The index
                    // is then skipped without a log entry and picked up by a later pass if it is
                    // still unregistered.
                    if (!this.devicesBeingBuilt.Add(deviceName))
                    {
                        return;
                    }

                    // The build is started but not awaited, so the Stop trace in the finally block
                    // marks the start of the build, not its completion.
                    this.deviceFactory.BuildRemoteDeviceAsync(deviceName,
                            new TaskCallbacks
                            {
                                BeginTaskCallback = delegate
                                {
                                    // The factory runs these callbacks around its work to set and
                                    // then clear the worker thread's debug name.
                                    ThreadManager.AddAndSetDebugName(
                                        TaskName + " build \"" + deviceName + "\"");
                                },
                                EndTaskCallback = delegate
                                {
                                    ThreadManager.ClearDebugName();
                                },
                            })
                        .ContinueWith(delegate(Task<RoutingDevice> task)
                        {
                            try
                            {
                                ThreadManager.AddAndSetDebugName(TaskName + " register \"" + deviceName + "\"");

                                // Result rethrows the exception of a faulted build, wrapped in an
                                // AggregateException, which sends control to the catch below.
                                var built = task.Result;

                                lock (this.devicesBeingBuilt)
                                {
                                    // The name is released on every path (a null result, a failed
                                    // registration, success or an exception), so the same name can
                                    // be built again later.
                                    this.devicesBeingBuilt.Remove(deviceName);

                                    if (built == null)
                                    {
                                        // A null build is only logged, and the index stays
                                        // unregistered until the next AllocatedIndicesChanged
                                        // event triggers another attempt.
                                        Tracer.TraceEvent(TraceEventType.Warning, 0,
                                            "BuildRoutingDevice({0}).Register: failed to build routing " +
                                            "device.", index);
                                    }
                                    else if (!this.deviceRegistry.Register(index, built))
                                    {
                                        Tracer.TraceEvent(TraceEventType.Error, 0,
                                            "BuildRoutingDevice({0}).Register: built routing device " +
                                            "\"{1}\" but failed to register.", index,
                                            built.DebugName);
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                Tracer.TraceEvent(TraceEventType.Error, 0,
                                    "BuildRoutingDevice({0}).Register: failed with {1}", index,
                                    exception);
                                // The catch takes the lock again to release the name, because an
                                // exception can arrive before or after the removal in the try
                                // block.
                                lock (this.devicesBeingBuilt)
                                {
                                    this.devicesBeingBuilt.Remove(deviceName);
                                }
                            }
                            finally
                            {
                                ThreadManager.ClearDebugName();
                            }
                        });
                }
            }
            finally
            {
                Tracer.TraceEvent(TraceEventType.Stop, 0, "BuildRoutingDevice({0})", index);
            }
        }

        private void DisposeRoutingDevice(int index)
        {
            Tracer.TraceEvent(TraceEventType.Start, 0, "DisposeRoutingDevice({0})", index);
            try
            {
                var device = this.deviceRegistry.GetDeviceById(index);

                if (device == null)
                {
                    // Both callers take indices from the registry, so this throw is reached only
                    // when the registry changed between the snapshot and this call.
                    throw new ArgumentException(string.Format("No known {0} for ID {1}", typeof(RoutingDevice),
                        index));
                }

                // Deregistering before the asynchronous disposal stops a later validation pass
                // from finding the device and disposing it a second time.
                this.deviceRegistry.Deregister(index);

                // The disposal is not awaited, so the device may still be shutting down when this
                // method returns.
                this.deviceFactory.DisposeRoutingDeviceAsync(device, new TaskCallbacks
                {
                    BeginTaskCallback = delegate
                    {
                        ThreadManager.AddAndSetDebugName(
                            TaskName + " dispose \"" + device.DebugName + "\"");
                    },
                    EndTaskCallback = delegate { ThreadManager.ClearDebugName(); },
                });
            }
            finally
            {
                Tracer.TraceEvent(TraceEventType.Stop, 0, "DisposeRoutingDevice({0})", index);
            }
        }

        private void OnAllocatedIndicesChanged(object sender, EventArgs e) =>
            this.ValidateRoutingDevices();

        /// <summary>
        /// Name changes trigger no rebuild; only changes to the allocated indices reach
        /// ValidateRoutingDevices.
        /// </summary>
        private void OnBrowsedDeviceNameChanged(object sender, NodeEventArgs e)
        {
        }
    }
}
