using PRIRORA.CmdInterp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.TempestDante.IODevice.GenericControl.Snmp;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.GenericControl.Construction;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.GenericControl
{
    /// <summary>
    /// This class manages our collection of hosted dante devices.
    /// It keeps health data for each of them and collects it on request.
    /// </summary>
    class DanteDevicesSnmpHealthMonitor
    {
        /// <summary>
        /// Our diagnostic trace point.
        /// </summary>
        static SeverityTraceSource trace = new SeverityTraceSource("DanteDevicesSnmpHealthMonitor", SourceLevels.Information);

        /// <summary>
        /// Indicates which devices are controlled by the application.
        /// </summary>
        readonly DanteDevicesMonitor devicesMonitor;

        /// <summary>
        /// Keeps track of devices that ARE hosted, and we're collecting data for.
        /// </summary>
        Dictionary<int, DanteDeviceHealthInfo> healthInfos = new Dictionary<int, DanteDeviceHealthInfo>(); // IndexOnHost, info

        /// <summary>
        /// This is the list of dante devices that we're tracking. When the 
        /// device list changes then we'll process the new items and remove any old ones.
        /// These are indexed by their key.
        /// </summary>
        HashSet<int> hostedDeviceIndices = new HashSet<int>();

        /// <summary>
        /// Generic locking object to protect shared data.
        /// </summary>
        object syncObject = new object();

        /// <summary>
        /// Constructor.
        /// </summary>
        internal DanteDevicesSnmpHealthMonitor(DanteDevicesMonitor danteDevicesMonitor)
        {
            // A null monitor would fail only later, in OnAllocatedIndicesChanged, so it is checked
            // before any event is wired.
            PriroraAssert.Assert(danteDevicesMonitor != null, "danteDevicesMonitor is null");
            // Save the device monitor reference.
            devicesMonitor = danteDevicesMonitor;
            // Register to receive HostedDeviceIntegrated events.
            DevicesHost daiIoDeviceList = (DevicesHost)DanteDevicesHost.Instance;
            // Handlers are attached before the command is deployed, so the command can only ever
            // act on a collection that is already being kept up to date.
            daiIoDeviceList.HostedDevices.HostedDeviceIntegrated += new EventHandler<DeviceEventArgs>(HostedDeviceEventHandler);
            // Register to receive RemovedDevice events.
            daiIoDeviceList.HostedDevices.RemovedDevice += new EventHandler<DeviceEventArgs>(RemovedDeviceEventHandler);
            // Register to receive AllocatedIndicesChanged events.
            devicesMonitor.AllocatedIndicesChanged += new EventHandler(OnAllocatedIndicesChanged);
            // Deploy the diagnostic command.
            DeployCommand();
        }

        /// <summary>
        /// This sets up stuff that must be done.
        /// It assumes that the object has been constructed.
        /// </summary>
        void DeployCommand()
        {
            // FindOrAddLevel reuses an existing level with this name, so a second instance adds
            // its command to the same level rather than creating another.
            CmdLevel levelOne = Singleton<Interp>.Instance.FindOrAddLevel("DanteDeviceSnmp", "Diagnostics for Dante Device SNMP.");
            // The command holds a delegate to this instance, so it stays reachable for as long as
            // the interpreter keeps the command.
            levelOne.AddCmd(new SetAllDevicesPublishingSnmpCommand(SetAllDevicesPublishingSnmp).Cmd);
        }

        /// <summary>
        /// This is where we sort out the DanteDevicesMonitor's
        /// index collections, when they're updated.
        /// This may add health info for newly controlled hosted device indexes.
        /// </summary>
        void OnAllocatedIndicesChanged(object sender, EventArgs e)
        {
            // This is the full list of hosted devices we control.
            HashSet<int> list = devicesMonitor.ControlledIndices;
            // Missing indices are collected here and traced after the lock is released, so string
            // building does not extend the time the lock is held.
            List<int> deadDeviceNames = new List<int>();
            lock (syncObject)
            {
                // Health infos are only ever added or updated here, never removed, so an index
                // that leaves the controlled set keeps its entry and its publishing switch.
                foreach (int hostedDeviceIndex in list) // This devices IndexOnHost.
                {
                    // A controlled index can have no driver, for example after the user purges it;
                    // such indices get no health info until a driver appears.
                    DeviceDriverBase element = ((DevicesHost)DanteDevicesHost.Instance).HostedDevices.GetDevice(hostedDeviceIndex);
                    if (element != null)
                    {
                        Host elementHost = element.NetHost;
                        // A driver with no NetHost is recorded under HostID.Default, and a later
                        // pass replaces that with the real HostID once the host exists.
                        HostID elementHostID = elementHost == null ? HostID.Default : elementHost.Address.HostID;
                        if (!healthInfos.ContainsKey(hostedDeviceIndex))
                        {
                            // The PSU count is read only when the info is first created; a later
                            // change in the driver's specification does not resize an existing
                            // info.
                            ushort psuCount = DeviceSpecificationAttribute.GetValue<ushort>(element, delegate (DeviceSpecificationAttribute deviceAttribute)
                            {
                                return deviceAttribute.PsuCount;
                            });
                            healthInfos.Add(hostedDeviceIndex, new DanteDeviceHealthInfo(elementHostID, hostedDeviceIndex, psuCount));
                            trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("Creating health info for HostID {0} and IndexOnHost {1}", elementHostID, hostedDeviceIndex));
                        }
                        else 
                        {   // Check if the HostID has change for the current device's IndexOnHost.
                            // There can be a situation wherein the Emulator (and its dependent Dante Devices)
                            // are destroyed, and then re-created with a different HostID.
                            HostID existingHostId = healthInfos[hostedDeviceIndex].HostId;
                            // The same IndexOnHost can come back under a new HostID, so the
                            // existing info is kept and only its HostID is changed, which
                            // preserves its publishing switch.
                            if (existingHostId != elementHostID)
                            {
                                healthInfos[hostedDeviceIndex].UpdateHostId(elementHostID);
                                trace.TraceEvent(TraceEventType.Verbose, 
                                    string.Format("Health data with HostID {0} (IndexOnHost {1}) being re-used for HostID: {2}, updating HostID.",
                                    existingHostId, hostedDeviceIndex, elementHostID));
                                trace.TraceEvent(TraceEventType.Verbose, string.Format("Health info: {0}", healthInfos[hostedDeviceIndex]));
                            }
                        }
                    }
                    else  // We're building a list of missing indices, that we will trace.
                        deadDeviceNames.Add(hostedDeviceIndex);
                }
            }
            // The verbose check runs before the index list is built, so nothing is formatted when
            // verbose tracing is off.
            if (deadDeviceNames.Count > 0)
            {
                if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    IndexListBuilder strList = new IndexListBuilder();
                    // IndexListBuilder does not create its own StringBuilder, so one must be
                    // assigned before AddIndex is called.
                    strList.builder = new StringBuilder();
                    deadDeviceNames.ForEach(strList.AddIndex);
                    trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("Unable to find dante drivers for the following controlled indices: {0}, possibly purged by the user.", strList.builder));
                }
            }
        }

        /// <summary>
        /// Will return a <see cref="SysHealthNetworkIoDevicesData"/> comprising all hosted devices and their relevant health data.
        /// </summary>
        public SysHealthDataType GetHealthData()
        {
            // The returned data can hold no devices, for example when none are hosted or none are
            // selected; the result is then an empty array, never null.
            List<SysHealthNetworkIoDevice> hostedDevices = new List<SysHealthNetworkIoDevice>();
            // Enumerate our collection of present IndexOnHost values.
            lock (syncObject)
            {
                // Only devices that are currently hosted are reported. A device that has a health
                // info but has been removed is left out, even when its info was reset.
                foreach (int deviceIndex in hostedDeviceIndices) // for each hosted device.
                {
                    if (healthInfos.TryGetValue(deviceIndex, out DanteDeviceHealthInfo healthInfo)) // if we have a health info for that device.
                    {
                        // The global option overrides every per-device switch, so each hosted
                        // device that has an info is reported whatever its own setting is.
                        if (Options.Options.SnmpShowsAllDanteDevices || healthInfo.IsSelectedForPublishing)
                            hostedDevices.Add(healthInfo.GetHealthData());
                    }
                    else
                        trace.TraceEvent(TraceEventType.Warning, 0, 
                            string.Format("Found hosted device with IndexOnHost {0}, but no associated health data.", deviceIndex));
                }
            }
            var result = new SysHealthNetworkIoDevicesData(hostedDevices.ToArray());
            return result;
        }

        /// <summary>
        /// This is called when a device is integrated into our collection of hosted
        /// devices. Normally where we add the device to our collection and associate it with
        /// its IndexOnHost value.
        /// </summary>
        void HostedDeviceEventHandler(object sender, DeviceEventArgs e)
        {
            if (e == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "HostedDeviceEventHandler received null DeviceEventArgs.");
                return;
            }

            // Any driver that is not a Dante driver is ignored here, and only a warning is traced.
            if (e.DeviceDriver is DanteDeviceDriver driver)
            {
                // NetHost is read outside the lock, and only for tracing; if NetHost is null here,
                // the handler throws before any state is changed.
                HostID hostId = driver.NetHost.Address.HostID;
                bool addedSuccessfully = false;
                lock (syncObject)
                {
                    // A duplicate integration does not change the set, so adding the same index
                    // twice leaves exactly one entry.
                    if (!hostedDeviceIndices.Contains((int)driver.IndexOnHost))
                    {
                        hostedDeviceIndices.Add((int)driver.IndexOnHost);
                        addedSuccessfully = true;
                    }
                }
                if (addedSuccessfully)
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        string.Format("Adding '{0}' with HostID {1} to the list of hosted devices that we track.", driver.Name, hostId));
                else
                    trace.TraceEvent(TraceEventType.Warning, 0,
                        string.Format("Attempted to add '{0}' with HostID {1} to the list of hosted devices that we track, but it already exist. It should've been purged before re-adding.", driver.Name, hostId));
            }
            else
                trace.TraceEvent(TraceEventType.Warning, 0, 
                    string.Format("{0} received args with driver of type {1}, expected: {2}.", "HostedDeviceEventHandler", e.DeviceDriver.GetType(), typeof(DanteDeviceDriver)));
        }

        /// <summary>
        /// Handles 'RemovedDevice' device hosted device events, so that we trace out
        /// when a device has been removed from the DAI application, perhaps, and so that
        /// we can update our own data structures to remove any associated devices.
        /// </summary>
        void RemovedDeviceEventHandler(object sender, DeviceEventArgs e)
        {
            if (e == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, 
                    string.Format("{0} received null args, expected: {1}.", "RemovedDeviceEventHandler", typeof(DanteDeviceDriver)));
                return;
            }

            // Only a Dante driver removes an index from the set, so any other driver type changes
            // nothing.
            if (e.DeviceDriver is DanteDeviceDriver driver)
            {
                HostID hostId = driver.NetHost == null ? HostID.Default : driver.NetHost.Address.HostID;
                trace.TraceEvent(TraceEventType.Verbose, 0, 
                    string.Format("{0} received notification of dante device being removed with NetHost.Address.HostID: {1}.", "RemovedDeviceEventHandler", hostId));
                lock (syncObject)
                {
                    if (hostedDeviceIndices.Contains((int)driver.IndexOnHost))
                        hostedDeviceIndices.Remove((int)driver.IndexOnHost);
                    else
                        trace.TraceEvent(TraceEventType.Warning, 0,
                            string.Format("{0} received args with driver {1} with HostID {2}, but was not currently being tracked.", "RemovedDeviceEventHandler", e.DeviceDriver.Name, hostId));
                    // The health info is reset and kept rather than removed, so the device keeps
                    // its publishing switch and PSU count if it is hosted again.
                    if (healthInfos.TryGetValue((int)driver.IndexOnHost, out DanteDeviceHealthInfo healthInfo))
                        healthInfo.ResetData();
                    // We don't remove it from the list of known devices, since it still exist as a dead device.
                }
            }
            else
                trace.TraceEvent(TraceEventType.Warning, 0, 
                    string.Format("{0} received args with driver of type {1}, expected: {2}.", "RemovedDeviceEventHandler", e.DeviceDriver.GetType(), typeof(DanteDeviceDriver)));
        }

        /// <summary>
        /// The new value reaches every known health info, including those of devices that are not
        /// hosted at the moment.
        /// </summary>
        void SetAllDevicesPublishingSnmp(bool isPublishing)
        {
            lock (syncObject)
            {
                foreach (DanteDeviceHealthInfo deviceHealthInfo in healthInfos.Values)
                {
                    deviceHealthInfo.SetIsDevicePublishingSnmpValue(isPublishing);
                }
            }
        }

        sealed class IndexListBuilder
        {
            public StringBuilder builder;

            /// <summary>
            /// Constructor.
            /// </summary>
            public IndexListBuilder()
            {
            }

            /// <summary>
            /// Appends an index to the list.
            /// </summary>
            internal void AddIndex(int index)
            {
                // Each index is followed by a space, so the list ends with a trailing space, e.g.
                // indices 3 and 7 give "3 7 ".
                builder.Append(index.ToString() + " ");
            }
        }
    }
}
