/*
 * Handles a device reported by browsing. It builds a properties object from the device, then
 * queues one action that updates existing drivers through the updater. That action then uses the
 * builder to build drivers only of types not already present. Building is skipped when the updater
 * reports an incompatible browsed driver it could not remove. CopyBuilder separately pushes a
 * network status to the drivers found by the device's name.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using SolteRen.Browsing;
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class FunctionListOutlineAttribute
    {
        private static readonly TraceSource trace =
            new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceHandler", SourceLevels.Information);
        private readonly AssemblyProviderOutlineAttribute driversUpdater;
        private readonly TemplateTokenOutlineAttribute driverBuilder;

        [ImportingConstructor]
        internal FunctionListOutlineAttribute(AssemblyProviderOutlineAttribute driversUpdater, TemplateTokenOutlineAttribute driverBuilder)
        {
            this.driversUpdater = driversUpdater;
            this.driverBuilder = driverBuilder;
        }

        public void AttachWindow(Device browsedDevice)
        {
            PriroraAssert.Assert(browsedDevice != null, "browsedDevice != null");
            // Null means browsing has not supplied every required property, and nothing is queued.
            BrowsedDeviceProperties properties = BrowsedDeviceProperties.CopyBuilder(browsedDevice);
            if (properties == null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    "UpdateOrBuildDeviceDrivers({0}): Browsing has not provided all required properties; aborting update/build.", browsedDevice);
                return;
            }

            // Update and build run together as one queued action, and the closure captures the
            // properties built above.
            DriverOperationQueue.Instance.EnqueueAction(() =>
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateOrBuildDeviceDrivers({0})", browsedDevice);

                bool mayBuildNewDrivers;
                // The returned set holds the matching drivers, and it is passed on so the builder
                // skips their types.
                HashSet<DanteDeviceDriver> existingDrivers = this.driversUpdater.AttachWindow(properties, out mayBuildNewDrivers);
                if (!mayBuildNewDrivers)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        "UpdateOrBuildDeviceDrivers({0}): Prohibited from building new driver(s) for {1}.", browsedDevice, properties);
                    return;
                }

                HashSet<DanteDeviceDriver> builtDrivers = this.BuildNewDeviceDrivers(properties, existingDrivers);
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    "UpdateOrBuildDeviceDrivers({0}): Built {1} driver(s) for {2}.", browsedDevice, builtDrivers.Count, properties);
            });
        }

        // Propagate network status to device drivers
        public void CopyBuilder(Device device, NodeNetworkStatus nodeNetworkStatus)
        {
            // Drivers are found by the device's name; when none match, nothing changes.
            foreach (DanteDeviceDriver driver in
                DeviceDriverLookup.Instance.GetDeviceDrivers(device.Name, false))
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "Updating device driver {0} with device network status {1}", driver, nodeNetworkStatus);
                driver.NodeNetworkStatus = nodeNetworkStatus;
            }
        }

        private HashSet<DanteDeviceDriver> BuildNewDeviceDrivers(BrowsedDeviceProperties browsedDeviceProperties, HashSet<DanteDeviceDriver> existingDeviceDrivers)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(existingDeviceDrivers != null, "existingDeviceDrivers != null");

            // For example, if the existing set holds one driver of type X, the predicate rejects X
            // and the builder may produce only other types.
            var existingTypes = new HashSet<Type>(from driver in existingDeviceDrivers
                                                    select driver.GetType());

            return this.driverBuilder.AttachWindow(browsedDeviceProperties, type => !existingTypes.Contains(type));
        }
    }
}
