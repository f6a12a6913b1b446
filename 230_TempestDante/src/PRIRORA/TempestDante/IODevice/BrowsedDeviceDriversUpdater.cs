using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.Severity;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Updates the existing device drivers when a device is found on
    ///     the network.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BrowsedDeviceDriversUpdater
    {
        private static readonly TraceSource SourceTrace =
            new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceDriversUpdater",
                SourceLevels.Warning);
        [Import]
        private DeviceDriverIntegrator DeviceDriverIntegrator { get; set; }

        [Import]
        private DeviceDriverDestroyer DeviceDriverDestroyer { get; set; }
        /// <summary>
        ///     Returns
        ///     matchingDeviceDrivers
        ///     given a transient
        ///     BrowsedDevice
        ///     object. The returned
        ///     matchingDeviceDrivers
        ///     are guaranteed to be safe to modify.
        ///
        ///     Incompatible drivers will be destroyed only if they have not been
        ///     browsed. They may have been connected to manually.
        /// </summary>
        /// <param name="browseDetails">
        ///     The
        ///     NetworkNode
        ///     details to be used to determine the driver
        ///     type.
        /// </param>
        /// <returns>
        ///     The set of
        ///     DanteDeviceDrivers
        ///     that match the browsed device.
        /// </returns>
        /// <effects>
        ///     Device driver collection and device driver themselves may be modified.
        /// </effects>
        public HashSet<DanteDeviceDriver> UpdateExistingDeviceDrivers(BrowsedDeviceProperties browseDetails, out bool isDeviceDriverRegenerationSafe)
        {
            // Stays true unless an incompatible driver has been browsed and therefore cannot be
            // removed.
            isDeviceDriverRegenerationSafe = true;
            // Retrieve the driver, always retrieving an instance of the right type.
            HashSet<DanteDeviceDriver> incompatibleDrivers;
            HashSet<DanteDeviceDriver> compatibleDrivers =
                DeviceDriverLookup.Instance.GetDeviceDrivers(browseDetails, out incompatibleDrivers);

            // Delete the incompatible device drivers.
            if (incompatibleDrivers != null)
            {
                foreach (DanteDeviceDriver deviceDriver in incompatibleDrivers)
                {
                    // Browsed incompatible drivers are kept; only unbrowsed ones, such as manually
                    // connected drivers, are torn down.
                    if (deviceDriver.HasBeenBrowsed)
                    {
                        SourceTrace.TraceEvent(TraceEventType.Error, 0,
                            "UpdateExistingDeviceDrivers({0}): incompatible resolved driver {1} has been browsed, so can not be removed; it's not safe to create new drivers.",
                            browseDetails, deviceDriver);

                        // No early exit here: every incompatible driver is still checked, so the
                        // rest are torn down where possible.
                        isDeviceDriverRegenerationSafe = false;
                    }
                    else
                    {
                        SourceTrace.TraceEvent(TraceEventType.Warning, 0,
                        "UpdateExistingDeviceDrivers({0}): deleting incompatible resolved driver {1}.", browseDetails, deviceDriver);

                        DeviceDriverDestroyer.TearDownDeviceDriver(deviceDriver);
                    }
                }
            }
            // Runs even when regeneration is reported unsafe, so compatible drivers are still
            // updated.
            ApplyDeviceProperties(compatibleDrivers, browseDetails);
            return compatibleDrivers;
        }
        /// <summary>
        ///     Apply the
        ///     deviceProperties
        ///     to each driver.
        /// </summary>
        private void ApplyDeviceProperties(IEnumerable<DanteDeviceDriver> deviceDrivers, BrowsedDeviceProperties deviceProperties)
        {
            // Get the network status only once instead of for every network device driver decided to be compatible
            NodeNetworkStatus deviceStatus = default(NodeNetworkStatus);
            // When the device id resolves to no Device, every driver receives the default network
            // status.
            if (deviceProperties.DeviceId.GetDevice() is Device device)
            {
                // Read once and shared by all compatible drivers.
                deviceStatus = PRIRORA.DanteDotNet.DanteAPI.Browser.GetNetworkNodeNetworkStatus(device);
            }

            foreach (DanteDeviceDriver deviceDriver in deviceDrivers)
            {
                // Browsed drivers are updated in place; others go through the integrator first.
                if (deviceDriver.HasBeenBrowsed)
                {
                    deviceDriver.ApplyBrowsedPropertiesLate(deviceProperties);
                }
                else
                {
                    DeviceDriverIntegrator.HandleFirstBrowseOfDevice(deviceDriver, deviceProperties);
                }

                // Name and status are set last, after the browsed or integration path has run, for
                // every driver.
                deviceDriver.Name = deviceProperties.Name;
                deviceDriver.NodeNetworkStatus = deviceStatus;
            }
        }
    }
}
