/*
 * Gathers system health data for Dante devices using two index collections guarded by one lock.
 * hostedIndices follows the DanteDevicesHost: an index is added when a device is integrated and
 * removed when it is removed. healthInfos gains a DanteDeviceHealthInfo per controlled index
 * whenever the associated DanteDevicesMonitor reports that its allocated indices changed.
 * GetHealthData reports only the indices that are both hosted and have health info. Health info
 * entries are never removed here, so an entry is reused when a device returns at the same index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.GenericControl.Snmp;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.GenericControl
{
    /// <summary>
    /// Retrieves health information from a set of dante devices that are identified by
    /// the associated DanteDevicesMonitor instance.
    /// </summary>
    internal class DanteDevicesSnmpHealthMonitor
    {
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource(nameof(DanteDevicesSnmpHealthMonitor), SourceLevels.Information);

        private readonly DanteDevicesMonitor danteDevicesMonitor;
        /// <summary>
        /// Keyed by device index; entries are only ever added, so they outlive device removal and
        /// reconnection.
        /// </summary>
        private readonly Dictionary<int, DanteDeviceHealthInfo> healthInfos = new Dictionary<int, DanteDeviceHealthInfo>();
        /// <summary>
        /// Indices of Dante devices currently integrated into the host; this set decides which
        /// devices GetHealthData reports.
        /// </summary>
        private readonly HashSet<int> hostedIndices = new HashSet<int>();
        /// <summary>
        /// Every read or write of healthInfos and hostedIndices in this class takes this lock.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Subscribes to host and monitor events only. Devices integrated before construction are
        /// not added to hostedIndices, and no health info exists until the first
        /// AllocatedIndicesChanged.
        /// </summary>
        internal DanteDevicesSnmpHealthMonitor(DanteDevicesMonitor danteDevicesMonitor)
        {
            PriroraAssert.Assert(null != danteDevicesMonitor, $"{nameof(danteDevicesMonitor)} is null");

            this.danteDevicesMonitor = danteDevicesMonitor;

            var hostedDevices = DanteDevicesHost.Instance.HostedDevices;
            hostedDevices.HostedDeviceIntegrated += HostedDeviceEventHandler;
            hostedDevices.RemovedDevice += RemovedDeviceEventHandler;

            this.danteDevicesMonitor.AllocatedIndicesChanged += AllocatedIndicesChangedHandler;
        }

        /// <summary>
        /// Registers device health info objects for all hosted devices that are monitored by the associated DanteDevicesMonitor.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Empty event args.</param>
        private void AllocatedIndicesChangedHandler(object sender, EventArgs e)
        {
            // Get all hosted devices as per our jurisdiction.
            var controlledIndices = danteDevicesMonitor.ControlledIndices;
            // Controlled indices with no hosted driver, collected so that a single warning can be
            // logged after the lock is released.
            var unresolvedIndices = new List<int>();

            lock (syncRoot)
            {
                foreach (var index in controlledIndices)
                {
                    var driver = DanteDevicesHost.Instance.HostedDevices.GetDevice(index);
                    if (null != driver)
                    {
                        // An existing entry is kept, so PsuCount is read only once per index, when
                        // its entry is first created.
                        if (!healthInfos.ContainsKey(index))
                        {
                            var psuCount = driver.GetValue(sa => sa.PsuCount);
                            healthInfos.Add(index, new DanteDeviceHealthInfo(index, psuCount));
                        }
                    }
                    else
                    {
                        unresolvedIndices.Add(index);
                    }
                }
            }

            // Runs outside the lock. For example, unresolved indices 3 and 7 produce
            // "...controlled indices: 3 7 " with a trailing space.
            if (unresolvedIndices.Count > 0)
            {
                var indicesStringBuilder = new StringBuilder();
                unresolvedIndices.ForEach(i => indicesStringBuilder.Append(i + " "));
                Logger.TraceEvent(TraceEventType.Warning, 0, "Unable to find dante drivers for the following controlled indices: " + indicesStringBuilder);
            }
        }

        public SysHealthDataType GetHealthData()
        {
            var healthDatas = new List<SysHealthNetworkIoDevice>();

            lock (syncRoot)
            {
                // Iterates hosted indices rather than healthInfos, so a removed device drops out
                // of the report while its health info stays.
                foreach (var index in hostedIndices)
                {
                    if (healthInfos.TryGetValue(index, out var healthInfo))
                    {
                        healthDatas.Add(healthInfo.GetHealthData());
                    }
                    else
                    {
                        Logger.TraceEvent(TraceEventType.Warning, 0, $"Found hosted device with IndexOnHost {index}, but no associated health data.");
                    }
                }
            }

            // With no hosted devices the result wraps an empty array.
            return new SysHealthNetworkIoDevicesData(healthDatas.ToArray());
        }

        #region HostedDeviceEventHandler

        private void HostedDeviceEventHandler(object sender, DeviceEventArgs e)
        {
            // Null arguments are logged and otherwise ignored.
            if (null == e)
            {
                Logger.TraceEvent(TraceEventType.Warning, 0, $"{nameof(HostedDeviceEventHandler)} received null {nameof(DeviceEventArgs)}.");
                return;
            }

            if (e.DeviceDriver is DanteDeviceDriver deviceDriver)
            {
                // The host ID is used only in the log messages below.
                var hostId = deviceDriver.NetHost.Address.HostID;
                var deviceAdded = false;

                lock (syncRoot)
                {
                    // A second integration at an index without a removal in between leaves the set
                    // unchanged and only logs a warning.
                    if (!hostedIndices.Contains(deviceDriver.IndexOnHost))
                    {
                        hostedIndices.Add(deviceDriver.IndexOnHost);
                        deviceAdded = true;
                    }
                }

                // Logging happens after the lock is released.
                if (deviceAdded)
                {
                    Logger.TraceEvent(TraceEventType.Verbose, 0, "Adding '" + deviceDriver.Name + "' with HostID " + hostId + " to the list of hosted devices that we track.");
                }
                else
                {
                    Logger.TraceEvent(TraceEventType.Warning, 0, "Attempted to add '" + deviceDriver.Name + "' with HostID " + hostId + " to the list of hosted devices that we track, but it already exist. It should've been purged before re-adding.");
                }
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Warning, 0, $"{nameof(HostedDeviceEventHandler)} received args with driver of type { e.DeviceDriver.GetType() }, expected: { typeof(DanteDeviceDriver) }.");
            }
        }

        #endregion

        #region RemovedDeviceEventHandler

        /// <summary>
        /// Removes device from set of monitored hosted devices.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void RemovedDeviceEventHandler(object sender, DeviceEventArgs e)
        {
            if (null == e)
            {
                Logger.TraceEvent(TraceEventType.Warning, 0, $"{nameof(RemovedDeviceEventHandler)} received null args, expected: { typeof(DanteDeviceDriver) }.");
                return;
            }

            if (e.DeviceDriver is DanteDeviceDriver deviceDriver)
            {
                // Used only for logging.
                var hostId = deviceDriver.NetHost.Address.HostID;

                Logger.TraceEvent(TraceEventType.Verbose, 0, $"{nameof(RemovedDeviceEventHandler)} received notification of dante device being removed with NetHost.Address.HostID: { hostId }.");

                lock (syncRoot)
                {
                    // Only the hosted index is dropped; the health info for this index stays in
                    // healthInfos.
                    if (hostedIndices.Contains(deviceDriver.IndexOnHost))
                    {
                        hostedIndices.Remove(deviceDriver.IndexOnHost);
                    }
                    else
                    {
                        Logger.TraceEvent(TraceEventType.Warning, 0, $"{nameof(RemovedDeviceEventHandler)} received args with driver { e.DeviceDriver.Name } with HostID {hostId}, but was not currently being tracked.");
                    }
                }
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Warning, 0, $"{nameof(RemovedDeviceEventHandler)} received args with driver of type { e.DeviceDriver.GetType() }, expected: { typeof(DanteDeviceDriver) }.");
            }
        }
        #endregion
    }
}
