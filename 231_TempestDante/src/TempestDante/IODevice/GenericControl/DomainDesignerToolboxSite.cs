/*
 * Collects SNMP health data for Dante devices, keyed by index on the host. It keeps two
 * collections under one lock. hostedIndices follows devices that are integrated into or removed
 * from the host. healthInfos gains an entry for each controlled index whenever the monitor reports
 * that the allocated indices changed. ChangeVector joins the two: it returns health data for
 * hosted indices that have an entry and are selected for publishing, or for all of them when the
 * option says so. A diagnostics command sets the publishing flag on every entry.
 */
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.GenericControl.Snmp;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace TempestDante.IODevice.GenericControl {
    internal class DomainDesignerToolboxSite {
        /// <summary>
        /// With the switch at Information, the Verbose messages below are filtered out unless the
        /// level is raised.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteDevicesSnmpHealthMonitor", SourceLevels.Information);

        private readonly LineScopeToolboxSite devicesMonitor;
        /// <summary>
        /// Entries are only added or reset, never removed. The data for an index therefore survives
        /// the device leaving and is reused if the index comes back.
        /// </summary>
        private readonly Dictionary<int, DanteDeviceHealthInfo> healthInfos = new Dictionary<int, DanteDeviceHealthInfo>();
        /// <summary>
        /// Indices of Dante devices currently integrated in the host. ChangeVector reports only
        /// these.
        /// </summary>
        private readonly HashSet<int> hostedIndices = new HashSet<int>();
        /// <summary>
        /// Guards both collections, because host events, monitor events, ChangeVector and the
        /// command may run on different threads.
        /// </summary>
        private readonly object syncRoot = new object();

        internal DomainDesignerToolboxSite(LineScopeToolboxSite danteDevicesMonitor) {
            PriroraAssert.Assert(danteDevicesMonitor != null, nameof(danteDevicesMonitor) + " is null");

            devicesMonitor = danteDevicesMonitor;
            DeviceCollection hostedDevices = DanteDevicesHost.Instance.HostedDevices;
            hostedDevices.HostedDeviceIntegrated += OnHostedDeviceIntegrated;
            hostedDevices.RemovedDevice += OnRemovedDevice;

            devicesMonitor.AllocatedIndicesChanged += OnAllocatedIndicesChanged;
            RegisterCommands();
        }

        /// <summary>
        /// Just connects the changes to the list of allocated indices to our idevice we can update our data appropriately.
        /// </summary>
        private void OnAllocatedIndicesChanged(object? sender, EventArgs e) {
            // The controlled set is read before the lock is taken, and the driver lookups happen
            // inside the lock.
            HashSet<int> controlledIndices = devicesMonitor.ControlledIndices;
            List<int> unknownIndices = new List<int>();

            lock (syncRoot) {
                foreach (int controlledIndex in controlledIndices) {
                    DeviceDriverBase? device = DanteDevicesHost.Instance.HostedDevices.GetDevice(controlledIndex);
                    if (device != null) {
                        // A device without a NetHost gets HostID.Default.
                        HostID hostId = device.NetHost?.Address.HostID ?? HostID.Default;
                        if (!healthInfos.ContainsKey(controlledIndex)) {
                            // The PSU count is read only when the entry is first created. A reused
                            // entry keeps its original count even when a different device takes
                            // over the index.
                            ushort connectionCount = device.GetValue(specification => specification.PsuCount);
                            healthInfos.Add(controlledIndex, new DanteDeviceHealthInfo(hostId, controlledIndex, connectionCount));
                            trace.TraceEvent(TraceEventType.Verbose, 0, $"Creating health info for HostID {hostId} and IndexOnHost {controlledIndex}");
                        }
                        else {
                            HostID currenttHostId = healthInfos[controlledIndex].HostId;
                            // Same index, different host: index 3 first seen with host A and later
                            // controlled under host B keeps its entry and only switches the
                            // HostID.
                            if (currenttHostId != hostId) {
                                healthInfos[controlledIndex].UpdateHostId(hostId);
                                trace.TraceEvent(TraceEventType.Verbose, $"Health data with HostID {currenttHostId} (IndexOnHost {controlledIndex}) being re-used for " +
                                                                          $"HostID: {hostId}, updating HostID.");
                                trace.TraceEvent(TraceEventType.Verbose, $"Health info: {healthInfos[controlledIndex]}");
                            }
                        }
                    }
                    else {
                        // Indices with no driver in the host are collected here and traced
                        // together after the lock is released.
                        unknownIndices.Add(controlledIndex);
                    }
                }
            }

            // Checking the switch first avoids building the message when Verbose tracing is off.
            if (unknownIndices.Count > 0 && trace.Switch.ShouldTrace(TraceEventType.Verbose)) {
                StringBuilder unknownIndicesMessageBuilder = new StringBuilder();
                unknownIndices.ForEach(index => unknownIndicesMessageBuilder.Append(index.ToString() + " "));
                trace.TraceEvent(TraceEventType.Verbose, 0, $"Unable to find dante drivers for the following controlled indices: {unknownIndicesMessageBuilder}, " +
                                                             "possibly purged by the user.");
            }
        }

        public SysHealthDataType ChangeVector() {
            List<SysHealthNetworkIoDevice> output = new List<SysHealthNetworkIoDevice>();
            lock (syncRoot) {
                foreach (int indexOnHost in hostedIndices) {
                    // A hosted index that has never been among the controlled indices has no
                    // entry, so it is skipped with a warning.
                    if (healthInfos.TryGetValue(indexOnHost, out DanteDeviceHealthInfo healthInfo)) {
                        // The global option overrides the per-device selection.
                        if (Options.Options.SnmpShowsAllDanteDevices || healthInfo.IsSelectedForPublishing) {
                            output.Add(healthInfo.GetHealthData());
                        }
                    }
                    else {
                        trace.TraceEvent(TraceEventType.Warning, 0, $"Found hosted device with IndexOnHost {indexOnHost}, but no associated health data.");
                    }
                }
            }
            return new SysHealthNetworkIoDevicesData(output.ToArray());
        }

        private void OnHostedDeviceIntegrated(object? sender, DeviceEventArgs e) {
            if (e == null) {
                trace.TraceEvent(TraceEventType.Warning, 0, "HostedDeviceEventHandler received null DeviceEventArgs.");
                return;
            }

            if (e.DeviceDriver is DanteDeviceDriver driver) {
                // Assumes the integrated driver has a NetHost. The ! only silences the nullable
                // check.
                HostID hostId = driver.NetHost!.Address.HostID;
                bool isNewAddition = false;
                lock (syncRoot) {
                    // The set is changed only inside the lock, and the trace runs after the lock
                    // so logging does not hold it.
                    if (!hostedIndices.Contains(driver.IndexOnHost)) {
                        hostedIndices.Add(driver.IndexOnHost);
                        isNewAddition = true;
                    }
                }
                if (isNewAddition) {
                    trace.TraceEvent(TraceEventType.Verbose, 0, $"Adding '{driver.Name}' with HostID {hostId} to the list of hosted devices that we track.");
                }
                else {
                    trace.TraceEvent(TraceEventType.Warning, 0, $"Attempted to add '{driver.Name}' with HostID {hostId} to the list of hosted devices that we track, but it already exist. " +
                                                               "It should've been purged before re-adding.");
                }
            }
            else {
                trace.TraceEvent(TraceEventType.Warning, 0, $"HostedDeviceEventHandler received args with driver of type {e.DeviceDriver.GetType()}, expected: {typeof(DanteDeviceDriver)}.");
            }
        }

        private void OnRemovedDevice(object? sender, DeviceEventArgs e) {
            if (e == null) {
                trace.TraceEvent(TraceEventType.Warning, 0, $"RemovedDeviceEventHandler received null args, expected: {typeof(DanteDeviceDriver)}.");
                return;
            }
            if (e.DeviceDriver is DanteDeviceDriver driver) {
                HostID hostId = driver.NetHost!.Address.HostID;
                trace.TraceEvent(TraceEventType.Verbose, 0, $"RemovedDeviceEventHandler received notification of dante device being removed with NetHost.Address.HostID: {hostId}.");

                lock (syncRoot) {
                    // Removal drops the index from the hosted set but only resets the health
                    // entry, which stays in healthInfos for reuse.
                    if (hostedIndices.Contains(driver.IndexOnHost)) {
                        hostedIndices.Remove(driver.IndexOnHost);
                    }
                    else {
                        trace.TraceEvent(TraceEventType.Warning, 0, $"RemovedDeviceEventHandler received args with driver {e.DeviceDriver.Name} with HostID {hostId}, but was not currently being tracked.");
                    }

                    if (healthInfos.TryGetValue(driver.IndexOnHost, out DanteDeviceHealthInfo healthInfo)) {
                        healthInfo.ResetData();
                    }
                }
            }
            else {
                trace.TraceEvent(TraceEventType.Warning, 0, $"RemovedDeviceEventHandler received args with driver of type {e.DeviceDriver.GetType()}, expected: {typeof(DanteDeviceDriver)}.");
            }
        }

        private void RegisterCommands() {
            // Registers a command under the DanteDeviceSnmp level that forwards its flag to
            // SetAllDevicesPublishingSnmp.
            Singleton<Interp>.Instance.FindOrAddLevel("DanteDeviceSnmp", "Diagnostics for Dante Device SNMP.")
                .AddCmd(new ConfigConverterToolboxSite(SetAllDevicesPublishingSnmp).Cmd);
        }

        private void SetAllDevicesPublishingSnmp(bool isPublishing) {
            lock (syncRoot) {
                // Only entries that already exist are changed. Entries created after the call are
                // not affected by it.
                foreach (DanteDeviceHealthInfo healthInfo in healthInfos.Values) {
                    healthInfo.SetIsDevicePublishingSnmpValue(isPublishing);
                }
            }
        }
    }
}
