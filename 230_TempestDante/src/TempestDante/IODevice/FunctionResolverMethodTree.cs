namespace PRIRORA.TempestDante.IODevice
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.DanteDotNet.DanteAPI;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;

    /// <summary>
    /// Updates existing device drivers for a browsed Dante device.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FunctionResolverMethodTree
    {
        /// <summary>
        /// TraceSource of trace messages from this file.
        /// </summary>
        private static readonly TraceSource TraceSource =
            new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceDriversUpdater", SourceLevels.Warning);

        /// <summary>
        /// Gets the device driver integrator.
        /// </summary>
        [Import]
        private AspectQueueMethodTree DeviceDriverIntegrator { get; set; }

        /// <summary>
        /// Gets the device driver destroyer.
        /// </summary>
        [Import]
        private PageQueueMethodTree DeviceDriverDestroyer { get; set; }

        /// <summary>
        /// Retrieve the cached Dante device drivers compatible with the Dante device properties and update them.
        /// </summary>
        /// <param name="browsedDeviceProperties">The device properties to perform a lookup.</param>
        /// <param name="constructionOk">Set to <c>false</c> if an incompatible driver has been browsed, so it's not safe to create new drivers.</param>
        /// <returns>
        ///     <see cref="DanteDeviceDriver"/> instances providing a virtual interface to the Dante device associated with
        ///     <paramref name="browsedDeviceProperties"/>.
        /// </returns>
        public HashSet<DanteDeviceDriver> CheckDatabase(BrowsedDeviceProperties browsedDeviceProperties, out bool constructionOk)
        {
            constructionOk = true;
            HashSet<DanteDeviceDriver> incompatibleDeviceDrivers;

            var compatibleDeviceDrivers =
                DeviceDriverLookup.Instance.GetDeviceDrivers(browsedDeviceProperties, out incompatibleDeviceDrivers);

            // first validate whether we can erect up-to-date device drivers of the correct type
            // before deleting any incompatible device drivers
            if (incompatibleDeviceDrivers != null)
            {
                // Browsed incompatible drivers are kept, and new construction is blocked;
                // unbrowsed ones are destroyed before compatible drivers are updated.
                foreach (var deviceDriver in incompatibleDeviceDrivers)
                {
                    if (deviceDriver.HasBeenBrowsed)
                    {
                        TraceSource.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "UpdateExistingDeviceDrivers({0}): incompatible resolved driver {1} has been browsed, so can not be removed; it's not safe to create new drivers.",
                            browsedDeviceProperties,
                            deviceDriver);
                        constructionOk = false;
                    }
                    else
                    {
                        TraceSource.TraceEvent(
                            TraceEventType.Warning,
                            0,
                            "UpdateExistingDeviceDrivers({0}): deleting incompatible resolved driver {1}.",
                            browsedDeviceProperties,
                            deviceDriver);
                        this.DeviceDriverDestroyer.RebuildServer(deviceDriver);
                    }
                }
            }

            this.UpdateExistingDeviceDrivers(compatibleDeviceDrivers, browsedDeviceProperties);

            return compatibleDeviceDrivers;
        }

        /// <summary>
        /// Update any existing device drivers with the latest information from the Dante device.
        /// </summary>
        /// <param name="deviceDrivers">The device drivers to update.</param>
        /// <param name="deviceProperties">The Dante device browsed device properties.</param>
        private void UpdateExistingDeviceDrivers(IEnumerable<DanteDeviceDriver> deviceDrivers, BrowsedDeviceProperties deviceProperties)
        {
            // Status defaults to Offline when the facade no longer knows the device.
            var deviceNetworkStatus = DeviceNetworkStatus.Offline;
            var dd = deviceProperties.DeviceId.GetDevice();
            if (dd != null)
            {
                deviceNetworkStatus = dd.GetDeviceNetworkStatus();
            }

            foreach (var deviceDriver in deviceDrivers)
            {
                // This is measured before any update, because publishing the properties may change
                // Name.
                var deviceNameChanged = !deviceDriver.Name.Equals(deviceProperties.Name);
                if (deviceDriver.HasBeenBrowsed)
                {
                    deviceDriver.FindXmlFileAndPublishLine(deviceProperties);
                }
                else
                {
                    this.DeviceDriverIntegrator.CheckDatabase(deviceDriver, deviceProperties);
                }

                // Keeps a locally applied rename in force instead of overwriting it with the
                // browsed name.
                if (deviceNameChanged && !deviceDriver.IsApplyingName(deviceDriver.Name))
                {
                    deviceDriver.Name = deviceProperties.Name;
                }

                // Once the browsed name matches the pending name, the rename has taken effect and
                // the pending state is cleared.
                if (deviceDriver.IsApplyingName(deviceProperties.Name))
                {
                    deviceDriver.ClearApplyingName();
                }

                deviceDriver.DeviceNetworkStatus = deviceNetworkStatus;
            }
        }
    }
}
