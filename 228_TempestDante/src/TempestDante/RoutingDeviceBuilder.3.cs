/*
 * Keeps the routing device registry matched to the browser's allocated device indices. Each change
 * event starts a reconciliation pass. The pass starts asynchronous builds for indices that are not
 * yet registered and deregisters and disposes devices whose index has gone. A set of device names
 * currently being built stops duplicate builds while a build is still unregistered. The build
 * continuation removes the name and registers the device under the same lock.
 */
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
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.Severity;


namespace PRIRORA.TempestDante
{
    /// <summary>
    /// MEF exports this as a shared bootstrap component, so a container makes one instance and all
    /// importers use it.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutingDeviceBuilder
        : ServerBootstrapComponent
    {
        /// <summary>
        /// Prefix for the debug names given to the build, register and dispose threads.
        /// </summary>
        const string DebugNamePrefix = "TempestDante.RoutingDeviceBuilder";
        static readonly TraceSource trace = DiagnosticResources.Trace;
        readonly DeviceFactory deviceFactory;
        /// <summary>
        /// Held for a whole reconciliation pass, so passes from concurrent change events run one at
        /// a time.
        /// </summary>
        readonly object syncRoot = new object();
        /// <summary>
        /// Guarded by locking the set itself, not syncRoot, because build continuations touch it on
        /// other threads.
        /// </summary>
        readonly HashSet<string> deviceNamesBeingBuilt = new HashSet<string>();


        /// <summary>
        /// Subscribes to allocation changes, so every change to the allocated indices runs
        /// BuildRoutingDevices.
        /// </summary>
        private RoutingDeviceBuilder()
        {
            deviceFactory = SolteRenAccessor.Instance.DeviceFactory;
            SolteRen.Routing.Device.SetTrace(trace);

            BrowsedDevicesCollectionAccessor.Instance.BrowsedDevices.AllocatedIndicesChanged += DevicesChanged;
            BrowsedDevicesCollectionAccessor.Instance.DeviceBrowser.BrowsedDeviceNameChanged += BrowsedDevice_NameChanged;
        }


        /// <summary>
        /// For example, if the allocated indices are {1,2,4} and the registry holds {2,3}, this
        /// builds 1 and 4 and disposes 3. Builds finish later, so a pass that runs meanwhile sees 1
        /// and 4 as missing again. It calls BuildRoutingDevice for them, and the in-flight name
        /// check skips them.
        /// </summary>
        void BuildRoutingDevices()
        {
            trace.TraceEvent(TraceEventType.Start, 0, "ValidateRoutingDevices");
            try
            {
                lock (syncRoot)
                {
                    // Taken as a snapshot inside the lock, so both loops compare the same set of
                    // indices.
                    int[] actualDeviceIds = BrowsedDevicesCollectionAccessor.Instance.BrowsedDevices.AllocatedIndices;
                    HashSet<int> configuredDeviceIds
                        = new HashSet<int>(RoutingDeviceRegistry.Instance.DevicesById.Keys);

                    // First, build any missing devices.
                    foreach (var deviceId in actualDeviceIds.Where(id => !configuredDeviceIds.Contains(id)))
                    {
                        // Returns after starting the build. The device is registered later by the
                        // continuation.
                        BuildRoutingDevice(deviceId);
                    }//foreach

                    // Second, remove any superfluous devices.
                    foreach (var deviceId in configuredDeviceIds.Where(id => !actualDeviceIds.Contains(id)))
                    {
                        // Throws ArgumentException if the registry no longer holds the id, which
                        // ends this pass.
                        DisposeRoutingDevice(deviceId);
                    }//foreach
                }//lock
            }
            finally
            {
                trace.TraceEvent(TraceEventType.Stop, 0, "ValidateRoutingDevices");
            }
        }//BuildRoutingDevices


        /// <summary>
        /// Turns a browsing index into a DeviceId and then into a name. It logs a warning and
        /// returns if either step gives null. It then starts at most one build per device name.
        /// </summary>
        void BuildRoutingDevice(int deviceId)
        {
            trace.TraceEvent(TraceEventType.Start, 0, "BuildRoutingDevice({0})", deviceId);
            try
            {
                // get name from index
                DeviceId id = BrowsedDevicesCollectionAccessor.Instance.BrowsedDevices.GetDeviceIdByIndex(deviceId);
                if (id == null)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "BuildRoutingDevice({0}): failed to recover browsed device ID for provided browsing device index.", deviceId);
                    return;
                }

                string browsedDeviceName = id.ResolveIdToName();
                if (browsedDeviceName == null)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "BuildRoutingDevice({0}): failed to recover device name for provided browsing device index (browsed ID: {1}).", deviceId, id);
                    return;
                }

                lock (deviceNamesBeingBuilt)
                {
                    // The registry check and the name-set check happen under the same lock that
                    // the continuation uses. A later call therefore finds the device either
                    // registered or still in flight, never neither.
                    RoutingDevice already = RoutingDeviceRegistry.Instance.GetDeviceById(deviceId);
                    if (already != null)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "BuildRoutingDevice({0}) for {1}: browsing index is already registered against \"{2}\".", deviceId, browsedDeviceName, already.DebugName);
                        return;
                    }

                    // HashSet.Add returns false when the name is already present, meaning a build
                    // for this name is in progress.
                    if (!deviceNamesBeingBuilt.Add(browsedDeviceName)) // are we already building it?
                        return; // Already concurrently building devices, skip!

                    // The continuation is only scheduled here. The lock is released as soon as
                    // this call returns, not when the build finishes.
                    deviceFactory.BuildRemoteDeviceAsync(
                        browsedDeviceName,
                        new TaskCallbacks()
                        {
                            BeginTaskCallback = () => ThreadManager.AddAndSetDebugName(DebugNamePrefix + " build \"" + browsedDeviceName + "\""),
                            EndTaskCallback = ThreadManager.ClearDebugName,
                        }
                    ).ContinueWith(device =>
                    {
                        // The continuation runs even when the build faults; reading Result then
                        // throws, and the catch below logs it. The catch then removes the name
                        // from the in-flight set.
                        try
                        {
                            // Runs on the continuation's thread, so that thread gets its own debug
                            // name.
                            ThreadManager.AddAndSetDebugName(DebugNamePrefix + " register \"" + browsedDeviceName + "\"");
                            RoutingDevice d = device.Result;
                            lock (deviceNamesBeingBuilt)
                            {
                                // The name is removed before the null check, so a failed build can
                                // be tried again on the next pass.
                                deviceNamesBeingBuilt.Remove(browsedDeviceName);
                                if (d == null)
                                {
                                    trace.TraceEvent(TraceEventType.Warning, 0, "BuildRoutingDevice({0}).Register: failed to build routing device.", deviceId);
                                    return;
                                }

                                // A false result is only logged. The built device is left
                                // unregistered, and the name has already been released.
                                if (!RoutingDeviceRegistry.Instance.Register(deviceId, d))
                                {
                                    trace.TraceEvent(TraceEventType.Error, 0, "BuildRoutingDevice({0}).Register: built routing device \"{1}\" but failed to register.", deviceId, d.DebugName);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Covers faults from the build (through Result) and from registration.
                            // Removing the name again is harmless if it was already removed.
                            trace.TraceEvent(TraceEventType.Error, 0, "BuildRoutingDevice({0}).Register: failed with {1}", deviceId, ex);
                            lock (deviceNamesBeingBuilt)
                            {
                                deviceNamesBeingBuilt.Remove(browsedDeviceName);
                            }
                        }
                        finally
                        {
                            // Clears the debug name on every path, including the early return for
                            // a null device.
                            ThreadManager.ClearDebugName();
                        }
                    });
                }//lock
            }
            finally
            {
                trace.TraceEvent(TraceEventType.Stop, 0, "BuildRoutingDevice({0})", deviceId);
            }
        }//BuildRoutingDevice


        /// <summary>
        /// Deregisters at once and then disposes asynchronously. A pass that starts right after
        /// therefore no longer counts this id, even while disposal is still running.
        /// </summary>
        void DisposeRoutingDevice(int deviceId)
        {
            trace.TraceEvent(TraceEventType.Start, 0, "DisposeRoutingDevice({0})", deviceId);
            try
            {
                RoutingDevice d = RoutingDeviceRegistry.Instance.GetDeviceById(deviceId);
                if (d == null)
                {
                    // The trace Stop event in the finally block is still written before the
                    // exception reaches the caller.
                    throw new ArgumentException(string.Format("No known {0} for ID {1}", typeof(RoutingDevice), deviceId));
                }
                RoutingDeviceRegistry.Instance.Deregister(deviceId);

                deviceFactory.DisposeRoutingDeviceAsync(
                    d,
                    new TaskCallbacks()
                    {
                        BeginTaskCallback = () => ThreadManager.AddAndSetDebugName(DebugNamePrefix + " dispose \"" + d.DebugName + "\""),
                        EndTaskCallback = ThreadManager.ClearDebugName,
                    }
                );
            }
            finally
            {
                trace.TraceEvent(TraceEventType.Stop, 0, "DisposeRoutingDevice({0})", deviceId);
            }
        }//DisposeRoutingDevice


        /// <summary>
        /// Runs the pass on whichever thread raised the event. syncRoot serialises overlapping
        /// raises.
        /// </summary>
        private void DevicesChanged(object sender, EventArgs e)
        {
            BuildRoutingDevices();
        }//DevicesChanged


        private void BrowsedDevice_NameChanged(object sender, NodeEventArgs e)
        {
        }//BrowsedDevice_NameChanged
    }//RoutingDeviceBuilder
}//TempestDante
