using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using SolteRen.Browsing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using NodeSpecification = PRIRORA.DanteDotNet.Browsing.NodeSpecification;

namespace PRIRORA.TempestDante.IODevice
{
     /// <summary>
     /// One shared instance is composed, so every notification goes through the same repository and
     /// loader.
     /// </summary>
     [PartCreationPolicy(CreationPolicy.Shared)]
     [Export]
     internal sealed class BrowsedDeviceHandler
    {
        private readonly DeviceDriverRepository deviceDriverRepository;
        private readonly DeviceDriverLoader deviceDriverLoader;

        [ImportingConstructor]
        internal BrowsedDeviceHandler(DeviceDriverRepository deviceDriverRepository, DeviceDriverLoader deviceDriverLoader)
        {
            this.deviceDriverRepository = deviceDriverRepository;
            this.deviceDriverLoader = deviceDriverLoader;
        }

        /// <summary>
        /// Information traces are only emitted when the source level is raised above the default of
        /// Warning.
        /// </summary>
        private static readonly TraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceHandler", SourceLevels.Warning);

        public void UpdateOrBuildDeviceDrivers(Device browsedDevice)
        {
            // Property reading and logging both need the device, so a null device is rejected
            // before any work is done.
            PriroraAssert.Assert(browsedDevice !=  null, "browsedDevice != null");

            traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0})", browsedDevice);

            var browsedDeviceProperties = BrowsedDeviceProperties.FromDevice(browsedDevice);
            // A null result means browsing has not yet supplied every required property; the
            // device is skipped now and handled again on a later detect or modify notification.
            if (browsedDeviceProperties == null) { traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0}): Browsing has not provided all required properties; aborting update/build.", browsedDevice); return; }

            // The repository lookup and the driver build run together as one unit on the shared
            // serial executor, so concurrent detect and modify notifications for the same device
            // cannot both see the same driver kind as missing and build it twice.
            SerialExecutor.Instance.Execute(() =>
            {
                bool buildPermitted;
                var existingDeviceDrivers = this.deviceDriverRepository.GetDeviceDrivers(browsedDeviceProperties, out buildPermitted);
                // When building is not permitted, the existing drivers are left as they are and
                // nothing new is loaded.
                if (!buildPermitted) { traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0}): Prohibited from building new driver(s) for {1}.", browsedDevice, browsedDeviceProperties); return; }

                var builtDeviceDrivers = SupplementDeviceDrivers(browsedDeviceProperties, existingDeviceDrivers);
                traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0}): Built {1} driver(s) for {2}.", browsedDevice, builtDeviceDrivers.Count, browsedDeviceProperties);
            });
        }

        /// <summary>
        /// Builds new <see cref="DanteDeviceDriver"/>(s) for the specified <paramref name="browsedDeviceProperties"/>
        /// whose types are not yet among the specified <paramref name="existingDeviceDrivers"/>.
        /// </summary>
        /// <param name="browsedDeviceProperties">The <see cref="BrowsedDeviceProperties"/> to build new <see cref="DanteDeviceDriver"/>(s) for.</param>
        /// <param name="existingDeviceDrivers">The <see cref="DanteDeviceDriver"/>(s) being supplemented.</param>
        /// <returns>The <see cref="DanteDeviceDriver"/>(s) that were built as supplements to <paramref name="existingDeviceDrivers"/>.</returns>
        private HashSet<DanteDeviceDriver> SupplementDeviceDrivers(BrowsedDeviceProperties browsedDeviceProperties, HashSet<DanteDeviceDriver> existingDeviceDrivers)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(existingDeviceDrivers != null, "existingDeviceDrivers != null");

            // Drivers are matched by their concrete runtime type, so a device with one driver of a
            // given type never receives a second of that type, while any other type can still be
            // built.
            var existingDriverTypes = new HashSet<Type>(existingDeviceDrivers.Select(driver => driver.GetType()));
            Func<Type, bool> isMissingDriverType = driverType => !existingDriverTypes.Contains(driverType);

            return deviceDriverLoader.LoadDeviceDrivers(browsedDeviceProperties, isMissingDriverType);
        }
    }

    /// <summary>
    /// Builds IO Device drivers for newly browsed Dante devices notified through calls to the <see cref='ProcessNodeDetected'/> and <see cref='ProcessNodeModified'/> methods.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class BrowsedDeviceActivityHandler : IHandlesNetworkActivity
    {
        private readonly BrowsedDeviceHandler browsedDeviceHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="BrowsedDeviceActivityHandler"/> class
        /// with the specified <paramref name="browsedDeviceHandler"/>.
        /// </summary>
        /// <param name="browsedDeviceHandler">Used to update or build <see cref="DanteDeviceDriver"/>(s).</param>
        [ImportingConstructor]
        private BrowsedDeviceActivityHandler(BrowsedDeviceHandler browsedDeviceHandler)
        {
            this.browsedDeviceHandler = browsedDeviceHandler;
        }

        /// <summary>
        /// Important: All the "Process" interface's are called any time the browsing module passes new data to the driver server
        /// in the management system.  This is not the same as when a new IODev is created.
        /// </summary>
        /// <param name="nodeSpecification">The detected node.</param>
        void IHandlesNetworkActivity.ProcessNodeDetected(NodeSpecification nodeSpecification)
        {
            // These notifications can arrive many times for the same device, so building must be
            // repeatable; the missing-type filter makes a repeat build nothing that already
            // exists.
            if (nodeSpecification.SpecifiesDevice) { this.browsedDeviceHandler.UpdateOrBuildDeviceDrivers(nodeSpecification.Device); }
        }

        void IHandlesNetworkActivity.ProcessNodeModified(NodeSpecification nodeSpecification)
        {
            if (nodeSpecification.SpecifiesDevice) { this.browsedDeviceHandler.UpdateOrBuildDeviceDrivers(nodeSpecification.Device); }
        }

        /// <summary>
        /// Removing a node needs no driver work here, so existing drivers are left untouched.
        /// </summary>
        void IHandlesNetworkActivity.ProcessNodeRemoved(NodeSpecification nodeSpecification)
        {
            //Nothing to do.
        }
    }
}
