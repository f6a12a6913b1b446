using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using SolteRen.Routing;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Builds and registers routing devices that should be present, and disposes of and deregisters those that should
    /// not.
    /// </summary>
    /// <seealso cref="Utils.SymbolContextStubLoader" />
    [Export(typeof(SymbolContextStubLoader))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutingDeviceBuilder : SymbolContextStubLoader
    {
        #region Fields

        private const string TaskNamePrefix = "TempestDante.RoutingDeviceBuilder";
        private readonly BrowsedDeviceIndexAllocator indexAllocator;
        private readonly DeviceFactory deviceFactory;
        private readonly object validationLock = new object();
        private readonly RoutingDeviceRegistry registry;
        private readonly List<string> pendingDeviceNames = new List<string>();

        private static readonly TraceSource trace = DiagnosticResources.Trace;

        #endregion

        /// <summary>
        /// Initialize new instance of <see cref="RoutingDeviceBuilder" /> type.
        /// </summary>
        /// <param name="indexAllocator">
        /// Routing device index allocator to drive the manager policy from. This must be the same instance as that used
        /// to allocate indices in the Tempest's routing use-case as it watches for an event triggered when indices have
        /// been allocated to devices, to drive its (fairly lazy) registration policy.
        /// NOTE: That will probably always be the case since it's the only instance created in-process and the
        /// Tempest's routing use-case is obviously the only consumer.
        /// </param>
        /// <param name="deviceFactoryProvider">Device factory provider.</param>
        /// <param name="registry">Routing device registry.</param>
        [ImportingConstructor]
        private RoutingDeviceBuilder(
            BrowsedDeviceIndexAllocator indexAllocator,
            IProvidesDeviceFactory deviceFactoryProvider,
            RoutingDeviceRegistry registry)
        {
            deviceFactory = deviceFactoryProvider.DeviceFactory;
            this.registry = registry;
            this.indexAllocator = indexAllocator;
            // The subscription is made in the constructor and never removed. Because the part is
            // Shared, one builder listens for as long as the allocator lives.
            this.indexAllocator.AllocatedIndicesChanged += OnAllocatedIndicesChanged;
        }

        private void ValidateRoutingDevices()
        {
            trace.TraceEvent(TraceEventType.Start, 0, "ValidateRoutingDevices");

            try
            {
                // Serialises whole passes so that two change events cannot both see the same index
                // as missing and both try to build or dispose it.
                lock (validationLock)
                {
                    var allocatedIndices = indexAllocator.AllocatedIndices;
                    // A snapshot of the registry keys, so disposing can deregister entries
                    // while this enumeration is still running.
                    var deviceIndices = registry.DevicesById.Keys.ToList();

                    foreach (
                        var index in allocatedIndices.Where(
                            index => !deviceIndices.Contains(index)))
                    {
                        BuildRoutingDevice(index);
                    }

                    // This runs after the build loop. Builds are asynchronous, so a device started
                    // above is not yet in the registry and is never disposed in the same pass.
                    foreach (
                        var index in deviceIndices.Where(
                            index => !allocatedIndices.Contains(index)))
                    {
                        DisposeRoutingDevice(index);
                    }
                }
            }
            finally
            {
                trace.TraceEvent(TraceEventType.Stop, 0, "ValidateRoutingDevices");
            }
        }

        /// <summary>
        /// Builds and registers a device for the provided device index.
        /// </summary>
        /// <param name="deviceIndex">Device index of device to build and register.</param>
        private void BuildRoutingDevice(
            Int32 deviceIndex)
        {
            trace.TraceEvent(TraceEventType.Start, 0, "BuildRoutingDevice({0})", deviceIndex);

            try
            {
                var deviceId = indexAllocator.GetDeviceIdByIndex(deviceIndex);

                // An allocated index with no device ID is logged and skipped. It is not built now,
                // and nothing retries it until the allocated indices change again.
                if (deviceId == null)
                {
                    trace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "BuildRoutingDevice({0}): failed to recover device ID for provided Tempest device index.",
                        deviceIndex);

                    return;
                }

                var deviceName = deviceId.ResolveIdToName();

                if (deviceName == null)
                {
                    trace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "BuildRoutingDevice({0}): failed to recover device name for provided Tempest device index.",
                        deviceIndex);

                    return;
                }

                // This lock covers both the registry check and the pending-name list, and the
                // continuation takes the same lock. Without it, the continuation could remove a
                // name between the two checks and let a second build start.
                lock (pendingDeviceNames)
                {
                    var existingDevice =
                        AssemblyResolverStubLoader.ConnectWindow<int, RoutingDevice>(registry.DevicesById, deviceIndex, null);

                    // The index already has a registered device, so building another would give
                    // two devices for one slot. This is logged as an error and no build is
                    // started.
                    if (existingDevice != null)
                    {
                        trace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "BuildRoutingDevice({0}) for {1}: index is already registered against \"{2}\".",
                            deviceIndex,
                            deviceName,
                            existingDevice.Names.ProvisionalName);

                        return;
                    }

                    // A build for this name is already in flight, so a second request is dropped.
                    // This stops repeated index-change events from starting duplicate builds
                    // before the first one has registered.
                    if (pendingDeviceNames.Contains(deviceName))
                    {
                        return;
                    }

                    pendingDeviceNames.Add(deviceName);

                    // Pending entries are keyed by device name, not by index. If the same name is
                    // reached through two indices, only the first index gets a device.
                    deviceFactory.BuildRemoteDeviceAsync(
                        deviceName,
                        new TaskCallbacks
                        {
                            BeginTaskCallback = () => StoreEventArgsStubLoader.SplitStore($"{TaskNamePrefix}build \"{deviceName}\""),
                            EndTaskCallback = OnBuildTaskEnded
                        })
                        .ContinueWith(
                            task =>
                                {
                                    // The continuation opens its own task scope for registration.
                                    // The finally block closes it even if task.Result throws for a
                                    // faulted build.
                                    StoreEventArgsStubLoader.SplitStore($"{TaskNamePrefix} register \"{deviceName}\"");
                                    try
                                    {
                                        // Rethrows any failure from the build task. In that case
                                        // the catch below removes the pending name, so a later pass
                                        // can build that name again.
                                        var device = task.Result;

                                        lock (pendingDeviceNames)
                                        {
                                            // Clearing the name before the null or register check
                                            // lets a failed build be retried the next time the
                                            // allocated indices change, since the name no longer
                                            // blocks a new request.
                                            pendingDeviceNames.Remove(deviceName);

                                            if (device == null)
                                            {
                                                trace.TraceEvent(
                                                    TraceEventType.Warning,
                                                    0,
                                                    "BuildRoutingDevice({0}): failed to build routing device.",
                                                    deviceIndex);
                                            }
                                            else if (!registry.Register(deviceIndex, device))
                                            {
                                                trace.TraceEvent(
                                                    TraceEventType.Error,
                                                    0,
                                                    "BuildRoutingDevice({0}): built routing device \"{1}\" but failed to register.",
                                                    deviceIndex,
                                                    device.Names.ProvisionalName);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        lock (pendingDeviceNames)
                                        {
                                            pendingDeviceNames.Remove(deviceName);
                                        }
                                        throw;
                                    }
                                    finally
                                    {
                                        StoreEventArgsStubLoader.DisconnectDialog();
                                    }
                                });
                }
            }
            finally
            {
                trace.TraceEvent(TraceEventType.Stop, 0, "BuildRoutingDevice({0})", deviceIndex);
            }
        }

        /// <summary>
        /// Disposes the device with the provided device index, and deregisters it.
        /// </summary>
        /// <param name="deviceIndex">Device index of device to dispose and deregister.</param>
        private void DisposeRoutingDevice(
            Int32 deviceIndex)
        {
            trace.TraceEvent(TraceEventType.Start, 0, "DisposeRoutingDevice({0})", deviceIndex);

            try
            {
                var device = registry.GetDeviceById(deviceIndex);
                // Only the pass that found this index in the registry calls this method, so a
                // missing device means the registry changed underneath it. That surfaces as an
                // exception out of the event handler.
                if (device == null)
                {
                    throw new ArgumentException($"No known {typeof(RoutingDevice)} for ID {deviceIndex}");
                }

                // The device is deregistered before disposal starts, so a pass running during the
                // asynchronous dispose sees the index as free. If the index is allocated again, a
                // new device can be built while the old one is still being torn down.
                registry.Deregister(deviceIndex);
                deviceFactory.DisposeRoutingDeviceAsync(
                    device,
                    new TaskCallbacks
                    {
                        BeginTaskCallback = () => StoreEventArgsStubLoader.SplitStore($"{TaskNamePrefix}dispose \"{device.Names.ProvisionalName}\""),
                        EndTaskCallback = OnDisposeTaskEnded
                    });
            }
            finally
            {
                trace.TraceEvent(TraceEventType.Stop, 0, "DisposeRoutingDevice({0})", deviceIndex);
            }
        }

        /// <summary>
        /// Event handler for a change to the set of allocated routing device indices.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void OnAllocatedIndicesChanged(
            Object sender,
            EventArgs e)
        {
            // Runs on whichever thread raised the event. The validation lock makes concurrent
            // raises safe to overlap.
            ValidateRoutingDevices();
        }

        private static void OnBuildTaskEnded() { StoreEventArgsStubLoader.DisconnectDialog(); }

        private static void OnDisposeTaskEnded() { StoreEventArgsStubLoader.DisconnectDialog(); }
    }
}
