/*
 * Tracks I/O devices hosted on main DSP core primary MADI ports as a single shared, composed
 * service that is also reachable through the static Instance. When a port range driver is
 * registered, each of its main DSP core ports gets the current supported classifications, a
 * callback that runs device detection on unaccounted memory activity, and a handler for added
 * devices. Each added device is integrated into the environment and put in the Remote group; if
 * integration throws, the device is removed and disposed instead. The public methods load, force
 * or clear devices by global port index, and classification changes are pushed to every registered
 * port.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class DeviceManager
    {
        /// <summary>
        /// The constructor sets this; a second composition would overwrite it.
        /// </summary>
        private static DeviceManager instance;

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("IODevice.DeviceManager",
                                                                                         SourceLevels.Information);

        /// <summary>
        /// Every device that integrates successfully is assigned to this grouping.
        /// </summary>
        public static readonly GroupingID DefaultGroupingId = new GroupingID("Remote");


        private readonly IEnvironment environment;

        [ImportingConstructor]
        private DeviceManager([Import] IEnvironment environment)
        {
            this.environment = environment;
            // The subscriptions are made before the instance is published; the registries' events
            // then keep this instance reachable.
            DeviceFactoryRegistry.Instance.SupportedClassificationsChanged += OnSupportedClassificationsChanged;
            MadiPortRangeDrivers.MadiPortRangeDriverRegistered += OnMadiPortRangeDriverRegistered;
            instance = this;
        }

        private DomainsManager DomainsManager
        {
            get
            {
                return CoreComponentsImporter.DomainsManager;
            }
        }

        public static DeviceManager Instance
        {
            get
            {
                // Reading Instance before composition fails this assert.
                PriroraAssert.Assert(instance != null, "DeviceManager has not been composed yet.");
                return instance;
            }
        }

        /// <summary>
        /// This flattens every registered range driver's primary ports, keeps only main DSP core
        /// ports and concatenates their hosted devices; it is re-evaluated lazily on each
        /// enumeration.
        /// </summary>
        public IEnumerable<DeviceDriverBase> AllDeviceDrivers
        {
            get
            {
                return
                    MadiPortRangeDrivers.AllRegisteredMadiPortRangeDrivers.SelectMany(rangeDriver => rangeDriver.PrimaryMadiPortDrivers)
                                        .OfType<MainDspCorePrimaryMadiPortDriver>()
                                        .SelectMany(portDriver => portDriver.DevicesHost.HostedDevices);
            }
        }

        public MadiPortRangeDriversRegistry MadiPortRangeDrivers
        {
            get
            {
                return MadiPortRangeDriversRegistry.Instance;
            }
        }

        public IEnvironment Environment
        {
            get
            {
                return environment;
            }
        }

        /// <summary>
        /// Returns false with a warning when the port cannot accept attachments, and true when
        /// GetOrBuildDevice returns a non-null driver; an index with no port throws
        /// ArgumentOutOfRangeException from GetDevicesHost.
        /// </summary>
        public bool LoadDevice(DeviceSettings deviceSettings, int globalPortIndex)
        {
            PriroraAssert.Assert((object) deviceSettings != null && deviceSettings.Classification != null,
                             "deviceSettings != null && deviceSettings.Classification != null");
            var devicesHost = GetAttachableDevicesHost(globalPortIndex);
            if(devicesHost == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0,
                                      "{0} LoadDevice(\"{1}\" on {2}): no host at index", this, deviceSettings,
                                      globalPortIndex);
                return false;
            }
            return new DeviceBuilder(devicesHost).GetOrBuildDevice(deviceSettings, DeviceFactoryRegistry.Instance,
                                                         DeviceOrigin.Loaded) != null;
        }

        /// <summary>
        /// This works the same as LoadDevice, except that it marks the origin as Forced and returns
        /// false without tracing.
        /// </summary>
        public bool ForceDevice(DeviceSettings deviceSettings, int globalPortIndex)
        {
            PriroraAssert.Assert((object) deviceSettings != null && deviceSettings.Classification != null,
                             "deviceSettings != null && deviceSettings.Classification != null");
            var devicesHost = GetAttachableDevicesHost(globalPortIndex);
            if(devicesHost == null)
            {
                return false;
            }
            return new DeviceBuilder(devicesHost).GetOrBuildDevice(deviceSettings, DeviceFactoryRegistry.Instance,
                                                         DeviceOrigin.Forced) != null;
        }

        public bool ForceDevice(Type deviceType, int globalPortIndex, int indexOnHost = 0)
        {
            PriroraAssert.Assert(deviceType != null, "deviceType is null.");
            var devicesHost = GetAttachableDevicesHost(globalPortIndex);
            if(devicesHost == null)
            {
                return false;
            }
            // Takes the first factory whose classification map contains deviceType among its
            // values; the classification key itself is not used here.
            var factory =
                DeviceFactoryRegistry.Instance.Factories.FirstOrDefault(
                    candidate => candidate.SupportedClassifications.Values.Contains(deviceType));
            if(factory == null)
            {
                throw new ArgumentException("No registered factory associated with device driver type", "deviceType");
            }
            return
                new DeviceBuilder(devicesHost).GetOrBuildDevice((ushort) indexOnHost, factory, deviceType,
                                                      DeviceOrigin.Forced) != null;
        }

        private void OnMadiPortRangeDriverRegistered(object sender, MadiPortRangeDriverEventArgs e)
        {
            foreach(
                var portDriver in
                    e.MadiPortRangeDriver.PrimaryMadiPortDrivers.OfType<MainDspCorePrimaryMadiPortDriver>())
            {
                // Unaccounted memory activity on this port is routed into detection through
                // OnUnaccountedActivityInMemory.
                portDriver.HandleUnaccountedActivityInMemory = OnUnaccountedActivityInMemory;
                var devicesHost = portDriver.DevicesHost;
                // Seeds the host with the classifications current at registration; later changes
                // arrive through OnSupportedClassificationsChanged.
                devicesHost.SetSupportedClassifications(DeviceFactoryRegistry.Instance.SupportedClassifications);
                devicesHost.HostedDevices.AddedDevice += OnAddedDevice;
            }
        }

        private void OnSupportedClassificationsChanged(object sender, ClassificationsValueEventArgs e)
        {
            foreach(
                var portDriver in
                    MadiPortRangeDrivers.AllRegisteredMadiPortRangeDrivers.SelectMany(rangeDriver => rangeDriver.PrimaryMadiPortDrivers)
                                        .OfType<MainDspCorePrimaryMadiPortDriver>())
            {
                // Only ports registered at the time of the event receive the new set; ports
                // registered later are seeded in OnMadiPortRangeDriverRegistered.
                portDriver.DevicesHost.SetSupportedClassifications(e.Classifications);
            }
        }

        /// <summary>
        /// Runs the registered detectors for activityIndex over the port host's memory, read from
        /// memoryOffset, and returns true only when a device was built.
        /// </summary>
        private bool OnUnaccountedActivityInMemory(
            MainDspCorePrimaryMadiPortDriver madiPortDriver, int activityIndex, uint[] memory, uint memoryOffset)
        {
            if (madiPortDriver == null)
            {
                throw new ArgumentNullException("madiPortDriver");
            }
            if(memory == null)
            {
                throw new ArgumentException("memory");
            }
            var deviceBuilder = new DetectedDeviceBuilder(madiPortDriver.DevicesHost, memory){MemoryOffset = memoryOffset};
            return deviceBuilder.DetectAndBuildDevice(DeviceDetectorRegistry.Instance.Detectors, activityIndex) != null;
        }

        /// <summary>
        /// An unknown index throws, while a port of another type only logs a warning and returns
        /// null, so callers can treat it as a soft failure.
        /// </summary>
        private DevicesHost GetDevicesHost(int globalPortIndex)
        {
            var madiPortDriver = MadiPortRangeDrivers.FindMadiPortByGlobalIndex(globalPortIndex);
            if(madiPortDriver == null)
            {
                throw new ArgumentOutOfRangeException("globalPortIndex", "No port associated with index");
            }
            var portDriver = madiPortDriver as MainDspCorePrimaryMadiPortDriver;
            if(portDriver == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0,
                                      "Requested port does not support I/O devices");
                return null;
            }
            var devicesHost = portDriver.DevicesHost;
            PriroraAssert.Assert(devicesHost != null, "devicesHost is null.");
            return devicesHost;
        }

        /// <summary>
        /// Adds the AcceptsAttachments check on top of GetDevicesHost; ClearDevice and
        /// ClearAllDevices call GetDevicesHost directly, so removal still works on hosts that
        /// refuse attachments.
        /// </summary>
        private DevicesHost GetAttachableDevicesHost(int globalPortIndex)
        {
            var devicesHost = GetDevicesHost(globalPortIndex);
            if(devicesHost == null ||
                devicesHost.AcceptsAttachments == false)
            {
                return null;
            }
            return devicesHost;
        }

        /// <summary>
        /// The Start and Stop trace events bracket the whole attempt, and the finally block emits
        /// Stop on the early returns too.
        /// </summary>
        private void IntegrateHostedDeviceIntoEnvironment(DeviceDriverBase device)
        {
            PriroraAssert.Assert(device != null, "device is null.");
            try
            {
                Trace.TraceEvent(TraceEventType.Start, 0, "IntegrateHostedDeviceIntoEnvironment(\"{0}\")",
                                      device);
                try
                {
                    device.IntegrateIntoEnvironment(Environment);
                }
                catch(Exception exception)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                                          "Failed to integrate \"{0}\" into \"{1}\" because: {2}", device, Environment,
                                          exception.Message);
                    // Only a DevicesHost host is asked to remove the device; with any other host
                    // the failed device stays where it is, not integrated.
                    var devicesHost = device.Host as DevicesHost;
                    if(devicesHost == null)
                    {
                        return;
                    }
                    // Removal uses the Force policy, and the device is disposed only when removal
                    // succeeds, so a driver still held by the collection is not disposed.
                    if(devicesHost.HostedDevices.Remove(device, DeviceCollection.RemovalPolicy.Force) ==
                        DeviceCollection.Result.Success)
                    {
                        device.Dispose();
                    }
                    return;
                }
                // Grouping happens only after successful integration; an exception from
                // AssignToGroup is not caught here and reaches whoever raised AddedDevice.
                AssignToDefaultGroup(device);
                Trace.TraceEvent(TraceEventType.Information, 0, "Integrated \"{0}\"", device);
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "IntegrateHostedDeviceIntoEnvironment(\"{0}\")",
                                      device);
            }
        }

        private void AssignToDefaultGroup(DeviceDriverBase device)
        {
            PriroraAssert.Assert(device != null, "device is null.");
            // The group is assigned by the device's net host address.
            DomainsManager.AssignToGroup(device.NetHost.Address, DefaultGroupingId);
        }

        public bool ClearDevice(int globalPortIndex, ushort indexOnHost, DeviceCollection.RemovalPolicy policy = DeviceCollection.RemovalPolicy.Try)
        {
            var devicesHost = GetDevicesHost(globalPortIndex);
            if(devicesHost == null)
            {
                return false;
            }
            DeviceDriverBase deviceDriver;
            // RemoveAtIndex reports the outcome and outputs the removed driver, which is then used
            // for tracing and disposal.
            switch(devicesHost.HostedDevices.RemoveAtIndex(indexOnHost, out deviceDriver, policy))
            {
            case DeviceCollection.Result.NoDevice:
                Trace.TraceEvent(TraceEventType.Information, 0, "No device to clear at index {0} on \"{1}\"",
                                      indexOnHost, devicesHost);
                return false;
            // The policy refused removal, so the device stays hosted and is not disposed.
            case DeviceCollection.Result.ActionInhibited:
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to clear \"{0}\" at index {1} on \"{2}\"",
                                      deviceDriver, indexOnHost, devicesHost);
                return false;
            case DeviceCollection.Result.Success:
                Trace.TraceEvent(TraceEventType.Information, 0, "Cleared device \"{0}\"",
                                      deviceDriver);
                break;
            default:
                // Any other result value is treated as outside the expected range.
                throw new ArgumentOutOfRangeException();
            }
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver is null.");
            // The removed driver is disposed here, so a true result leaves no hosted driver for
            // the caller to clean up.
            deviceDriver.Dispose();
            return true;
        }

        public bool ClearAllDevices(int globalPortIndex, DeviceCollection.RemovalPolicy policy = DeviceCollection.RemovalPolicy.Try)
        {
            var devicesHost = GetDevicesHost(globalPortIndex);
            if(devicesHost == null)
            {
                return false;
            }
            // Returns true whether or not the policy let PurgeDevices remove every device.
            devicesHost.PurgeDevices(policy);
            return true;
        }

        private void OnAddedDevice(object sender, DeviceEventArgs deviceEventArgs)
        {
            PriroraAssert.Assert(deviceEventArgs != null, "deviceEventArgs is null.");
            // Every device added to a subscribed host's collection goes through integration.
            IntegrateHostedDeviceIntoEnvironment(deviceEventArgs.DeviceDriver);
        }
    }
}
