/*
 * Keeps the routing-device registry in step with the browsing index allocator. Each change in
 * allocated indices runs ValidateRoutingDevices, which compares the allocator's indices with the
 * registry's IDs. It starts an asynchronous build for each new index, and it deregisters and
 * asynchronously disposes the device at each index that has gone. A continuation registers each
 * finished device. A set of device names still being built, locked on itself, stops the same name
 * being built twice while a build is pending. The class is exported as a shared bootstrap
 * component, so the container creates one builder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using SolteRen.Routing;

using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.Process;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.Routing
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutingDeviceBuilder :
        IServerBootstrapComponent
    {
        private const string debugNamePrefix = "TempestDante.RoutingDeviceBuilder";

        private static readonly TraceSource traceSource = DiagnosticResources.Trace;

        private readonly DeviceFactory _deviceFactory;
        private readonly DeviceProber _deviceProber;
        private readonly RoutingDeviceRegistry _deviceRegistry;

        /// <summary>
        /// Serialises whole validation passes, so concurrent index-change events cannot both
        /// compare against the same registry state and act on it twice.
        /// </summary>
        private readonly object _lockObjForCoherence = new object();

        /// <summary>
        /// Holds device names rather than indices, and also serves as the lock object that keeps
        /// the registry check, this set and registration consistent with each other.
        /// </summary>
        private readonly HashSet<string> _inFlightInitialisation =
            new HashSet<string>();

        [ImportingConstructor]
        private RoutingDeviceBuilder(
            DeviceProber deviceProber,
            IProvidesDeviceFactory deviceFactoryProvider,
            RoutingDeviceRegistry deviceRegistry)
        {
            _deviceFactory = deviceFactoryProvider.DeviceFactory;
            _deviceProber = deviceProber;
            _deviceRegistry = deviceRegistry;

            // This subscription is the only way validation runs, so the registry is first filled
            // when the allocator next reports a change.
            deviceProber.IndexAllocator.AllocatedIndicesChanged += OnAllocatedIndicesChanged;
            deviceProber.Browser.BrowsedDeviceNameChanged += OnBrowsedDeviceNameChanged;
        }

        private void ValidateRoutingDevices()
        {
            traceSource.TraceEvent(TraceEventType.Start, 0, nameof(ValidateRoutingDevices));

            try
            {
                lock (_lockObjForCoherence)
                {
                    var currentUngroupedDeviceIndicies = _deviceProber.IndexAllocator.AllocatedIndices;
                    // The keys are copied before either loop, so deregistering in the second loop
                    // does not alter the set being iterated.
                    var knownDevicesIndicies = new HashSet<int>(_deviceRegistry.DevicesById.Keys);

                    // For example, allocator indices [1, 2, 4] and registry keys [1, 3] give
                    // builds for 2 and 4 and a disposal for 3. A build still in progress is not
                    // yet registered, so a later pass calls BuildRoutingDevice again for it, and
                    // the in-flight set turns that call away.
                    foreach (var newDeviceIndex in currentUngroupedDeviceIndicies.Where(i => !knownDevicesIndicies.Contains(i)))
                    {
                        BuildRoutingDevice(newDeviceIndex);
                    }

                    foreach (var deletedDeviceIndex in knownDevicesIndicies.Where(i => !currentUngroupedDeviceIndicies.Contains(i)))
                    {
                        DisposeRoutingDevice(deletedDeviceIndex);
                    }
                }
            }
            finally
            {
                traceSource.TraceEvent(TraceEventType.Stop, 0, nameof(ValidateRoutingDevices));
            }
        }

        private void BuildRoutingDevice(int deviceIndex)
        {
            traceSource.TraceEvent(TraceEventType.Start, 0, "{0}({1})", nameof(BuildRoutingDevice), deviceIndex);

            try
            {
                var deviceId = _deviceProber.IndexAllocator.GetDeviceIdByIndex(deviceIndex);
                // Returning without registering leaves the index unknown, so the next validation
                // pass tries it again.
                if (deviceId == null)
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0,
                        "{0}({1}): failed to recover browsed device ID for provided browsing device index.", nameof(BuildRoutingDevice),
                        deviceIndex);

                    return;
                }

                var deviceName = deviceId.ResolveIdToName();
                if (deviceName == null)
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0,
                        "{0}({1}): failed to recover device name for provided browsing device index (browsed ID: {2}).", nameof(BuildRoutingDevice),
                        deviceIndex, deviceId);

                    return;
                }

                lock (_inFlightInitialisation)
                {
                    // Checked under the same lock that the continuation holds while registering,
                    // so a build that finished in the meantime is seen here.
                    var deviceAtIndex = _deviceRegistry.GetDeviceById(deviceIndex);
                    if (deviceAtIndex != null)
                    {
                        traceSource.TraceEvent(TraceEventType.Warning, 0,
                            "{0}({1}) for {2}: browsing index is already registered against \"{3}\".", nameof(BuildRoutingDevice),
                            deviceIndex, deviceName, deviceAtIndex.DebugName);

                        return;
                    }

                    // A false result means a build for this name is already pending, and the call
                    // is skipped without a trace.
                    if (!_inFlightInitialisation.Add(deviceName)) return;

                    // The returned task is not awaited; the continuation runs however the build
                    // ends, including a faulted build.
                    _deviceFactory.BuildRemoteDeviceAsync(
                            deviceName,
                            new TaskCallbacks
                            {
                                BeginTaskCallback = () => ThreadManager.AddAndSetDebugName(debugNamePrefix + "build \"" + deviceName + "\""),
                                EndTaskCallback = ThreadManager.ClearDebugName
                            })
                        .ContinueWith(
                            task =>
                            {
                                try
                                {
                                    ThreadManager.AddAndSetDebugName(debugNamePrefix + " register \"" + deviceName + "\"");

                                    // Result rethrows a faulted build as an AggregateException,
                                    // which the catch below logs and then removes the name from the
                                    // in-flight set, so a later pass can build it again.
                                    var device = task.Result;
                                    lock (_inFlightInitialisation)
                                    {
                                        // Removing the name and registering happen inside one
                                        // lock, so BuildRoutingDevice never sees a finished device
                                        // that is neither in flight nor registered.
                                        _inFlightInitialisation.Remove(deviceName);

                                        // The index stays unregistered, so a later validation pass
                                        // can try the build again.
                                        if (device == null)
                                        {
                                            traceSource.TraceEvent(TraceEventType.Warning, 0,
                                                "{0}({1}).Register: failed to build routing device.",
                                                nameof(BuildRoutingDevice),
                                                deviceIndex);
                                        }
                                        else
                                        {
                                            if (!_deviceRegistry.Register(deviceIndex, device))
                                            {
                                                traceSource.TraceEvent(TraceEventType.Error, 0,
                                                    "{0}({1}).Register: built routing device \"{2}\" but failed to register.",
                                                    nameof(BuildRoutingDevice),
                                                    deviceIndex, device.DebugName);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Also catches exceptions thrown by Register, and clears the
                                    // in-flight entry in those cases as well.
                                    traceSource.TraceEvent(
                                        TraceEventType.Error, 0,
                                        "{0}({1}).Register: failed with {2}",
                                        nameof(BuildRoutingDevice),
                                        deviceIndex, ex);
                                    lock (_inFlightInitialisation)
                                    {
                                        _inFlightInitialisation.Remove(deviceName);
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
                traceSource.TraceEvent(TraceEventType.Stop, 0, "{0}({1})", nameof(BuildRoutingDevice), deviceIndex);
            }
        }

        private void DisposeRoutingDevice(int deviceIndex)
        {
            traceSource.TraceEvent(TraceEventType.Start, 0, "{0}({1})", nameof(DisposeRoutingDevice), deviceIndex);

            try
            {
                var device = _deviceRegistry.GetDeviceById(deviceIndex);
                // Only registry keys are passed in, inside the validation lock, so this throw
                // reaches the caller only if the registry changes that key by other means.
                if (device == null)
                {
                    throw new ArgumentException(string.Format("No known {0} for ID {1}", typeof(RoutingDevice), deviceIndex));
                }

                // Deregistering before the asynchronous disposal removes the device from the
                // registry at once, so the next pass does not try to dispose it again.
                _deviceRegistry.Deregister(deviceIndex);

                _deviceFactory.DisposeRoutingDeviceAsync(
                    device,
                    new TaskCallbacks
                    {
                        BeginTaskCallback = () => ThreadManager.AddAndSetDebugName(debugNamePrefix + "dispose \"" + device.DebugName + "\""),
                        EndTaskCallback = ThreadManager.ClearDebugName
                    });
            }
            finally
            {
                traceSource.TraceEvent(TraceEventType.Stop, 0, "{0}({1})", nameof(DisposeRoutingDevice), deviceIndex);
            }
        }

        private void OnAllocatedIndicesChanged(object sender, EventArgs unused)
        {
            // Runs the whole pass on the thread that raised the event, so that thread waits on the
            // validation lock and on the registry work.
            ValidateRoutingDevices();
        }

        private void OnBrowsedDeviceNameChanged(object sender, NodeEventArgs unused)
        {
        }
    }
}
