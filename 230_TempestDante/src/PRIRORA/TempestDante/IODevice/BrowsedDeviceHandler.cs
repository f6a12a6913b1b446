/*
 * CleanAspect reads a BrowsedDeviceProperties block from a browsed device and, only when one is
 * produced, hands the update-or-build work to DriverOperationQueue. That queued step first has
 * BrowsedDeviceDriversUpdater update the drivers that already exist. Then, if the updater allows
 * it, BrowsedDeviceDriverBuilder builds drivers whose types are not already among those existing
 * drivers. SortVector(Device, NodeNetworkStatus) is separate: it copies a network status onto each
 * driver that DeviceDriverLookup returns for the device's name.
 */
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

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Updates or builds <see cref="DanteDeviceDriver"/>s for a browsed <see cref="Device"/> from its
    /// <see cref="BrowsedDeviceProperties"/>, and passes network status changes on to existing drivers.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BrowsedDeviceHandler
    {
        /// <summary>
        /// Updates drivers that already exist for a device and reports whether new drivers may be
        /// built afterwards.
        /// </summary>
        private readonly BrowsedDeviceDriversUpdater existingDriverUpdater;

        /// <summary>
        /// Builds new drivers, keeping only the candidate types that pass the filter given by
        /// BuildMissingDeviceDrivers.
        /// </summary>
        private readonly BrowsedDeviceDriverBuilder driverBuilder;

        [ImportingConstructor]
        internal BrowsedDeviceHandler(BrowsedDeviceDriversUpdater existingDriverUpdater,
                                       BrowsedDeviceDriverBuilder driverBuilder) {
            this.existingDriverUpdater = existingDriverUpdater;
            this.driverBuilder = driverBuilder;
        }

        private static readonly TraceSource traceSource =
            new SeverityTraceSource(
                "TempestDante.IODevice.BrowseHandling.BrowsedDeviceHandler",
                SourceLevels.Information);

        public void CleanAspect(Device browsedDevice) {
            PriroraAssert.Assert(browsedDevice != null, "browsedDevice != null");
            // A null block means the required properties are incomplete, so nothing is queued and
            // no driver is touched.
            var block = BrowsedDeviceProperties.SortVector(browsedDevice);
            if (block == null) {
                BrowsedDeviceHandler.traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                 "UpdateOrBuildDeviceDrivers({0}): Browsing has not provided all required properties; aborting update/build.",
                                                 browsedDevice);
                return;
            }

            // The lambda captures both the device and the block read above, so the queued work
            // uses these properties and does not read them again.
            DriverOperationQueue.Instance.EnqueueAction(() => UpdateOrBuildDeviceDrivers(browsedDevice, block));
        }

        public void SortVector(Device browsedDevice, NodeNetworkStatus nodeNetworkStatus) {
            // Drivers are matched by device name only, and the false argument goes to the lookup
            // unchanged. If the lookup yields no drivers, the status is simply not applied
            // anywhere.
            foreach (var driver in DeviceDriverLookup.Instance.GetDeviceDrivers(browsedDevice.Name, false)) {
                BrowsedDeviceHandler.traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                 "Updating device driver {0} with device network status {1}",
                                                 driver, nodeNetworkStatus);
                driver.NodeNetworkStatus = nodeNetworkStatus;
            }
        }

        private void UpdateOrBuildDeviceDrivers(Device browsedDevice,
                                                BrowsedDeviceProperties
                                                 browsedDeviceProperties) {
            BrowsedDeviceHandler.traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateOrBuildDeviceDrivers({0})",
                                             browsedDevice);

            HashSet<DanteDeviceDriver> existingDeviceDrivers;
            bool allowedToBuild;
            // The returned set holds the drivers the updater already had. allowedToBuild gates the
            // build step, and the set tells the builder which types to skip.
            existingDeviceDrivers = existingDriverUpdater.UpdateExistingDeviceDrivers(browsedDeviceProperties, out allowedToBuild);

            // Existing drivers have already been updated at this point, even when building is
            // refused.
            if (!allowedToBuild) {
                BrowsedDeviceHandler.traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                 "UpdateOrBuildDeviceDrivers({0}): Prohibited from building new driver(s) for {1}.",
                                                 browsedDevice, browsedDeviceProperties);
                return;
            }
            HashSet<DanteDeviceDriver> builtDriverSet = this.BuildMissingDeviceDrivers(browsedDeviceProperties, existingDeviceDrivers);

            BrowsedDeviceHandler.traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                             "UpdateOrBuildDeviceDrivers({0}): Built {1} driver(s) for {2}.",
                                             browsedDevice, builtDriverSet.Count, browsedDeviceProperties);
        }

        private HashSet<DanteDeviceDriver>
            BuildMissingDeviceDrivers(BrowsedDeviceProperties browsedDeviceProperties,
                         HashSet<DanteDeviceDriver> existingDeviceDrivers) {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(existingDeviceDrivers != null, "existingDeviceDrivers != null");

            // Collects the runtime types of the existing drivers. For example, if the only
            // existing driver is of type A, the filter below rejects A and accepts a candidate of
            // type B.
            var driverTypesActive = new HashSet<Type>(
                existingDeviceDrivers.Select(driver => driver.GetType()));

            // The builder applies the predicate to each candidate type, so at most one driver per
            // type is added on top of the existing drivers.
            return driverBuilder.BuildDriversForBrowsedDevice(browsedDeviceProperties, newDriverType => !driverTypesActive.Contains(newDriverType));
        }
    }
}
