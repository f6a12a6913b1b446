/*
 * Reconciles the drivers already registered for a browsed device with that device's latest browse
 * properties. AttachWindow asks DeviceDriverLookup for the drivers that match the properties and
 * for a second set that it treats as incompatible. It tears down each incompatible driver that has
 * not been browsed, then refreshes every matching driver's properties, name and network status
 * through UpdateExistingDeviceDrivers. Its out flag tells the caller whether building new drivers
 * may go ahead. The integrator and destroyer arrive by MEF property import and must be set before
 * AttachWindow runs.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Destruction;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class AssemblyProviderOutlineAttribute
    {
        private static readonly TraceSource trace =
            new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceDriversUpdater", SourceLevels.Warning);

        private BookmarkListOutlineAttribute deviceDriverIntegrator;
        private DeviceDriverDestroyer deviceDriverDestroyer;

        [Import]
        private BookmarkListOutlineAttribute DeviceDriverIntegrator
        {
            get
            {
                return this.deviceDriverIntegrator;
            }

            set
            {
                this.deviceDriverIntegrator = value;
            }
        }

        [Import]
        private DeviceDriverDestroyer DeviceDriverDestroyer
        {
            get
            {
                return this.deviceDriverDestroyer;
            }

            set
            {
                this.deviceDriverDestroyer = value;
            }
        }

        /// <summary>
        /// Returns the matching drivers. The flag starts true and only the loop below clears it, so
        /// a null or empty incompatible set leaves building allowed.
        /// </summary>
        public HashSet<DanteDeviceDriver> AttachWindow(BrowsedDeviceProperties browsedDeviceProperties, out bool mayBuildNewDrivers)
        {
            mayBuildNewDrivers = true;

            HashSet<DanteDeviceDriver> existingDrivers;
            // The out set holds the drivers the loop below treats as incompatible; it may be null,
            // which skips the loop entirely.
            HashSet<DanteDeviceDriver> resolvedDrivers = DeviceDriverLookup.Instance.GetDeviceDrivers(browsedDeviceProperties, out existingDrivers);

            // Destroy incompatible drivers provided they haven't been browsed.
            if (existingDrivers != null)
            {
                foreach (DanteDeviceDriver driver in existingDrivers)
                {
                    // A browsed driver is kept. The loop continues, so every other incompatible
                    // driver is still checked, and the flag stays false for the rest of the call.
                    if (driver.HasBeenBrowsed)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "UpdateExistingDeviceDrivers({0}): incompatible resolved driver {1} has been browsed, so can not be removed; " +
                            "it's not safe to create new drivers.", browsedDeviceProperties, driver);
                        mayBuildNewDrivers = false;
                        continue;
                    }

                    trace.TraceEvent(TraceEventType.Warning, 0,
                        "UpdateExistingDeviceDrivers({0}): deleting incompatible resolved driver {1}.",
                        browsedDeviceProperties, driver);
                    // Only an incompatible driver that has never been browsed reaches this
                    // teardown.
                    this.DeviceDriverDestroyer.TearDownDeviceDriver(driver);
                }
            }

            // Update existing device drivers with the browsed device's properties.
            this.UpdateExistingDeviceDrivers(resolvedDrivers, browsedDeviceProperties);

            return resolvedDrivers;
        }

        private void UpdateExistingDeviceDrivers(IEnumerable<DanteDeviceDriver> deviceDrivers, BrowsedDeviceProperties browsedDeviceProperties)
        {
            // Defaults to Error when no device matches the browsed id, so every driver in the loop
            // then receives Error.
            NodeNetworkStatus nodeNetworkStatus = NodeNetworkStatus.Error;

            var device = DeviceExtensions.GetDevice(browsedDeviceProperties.DeviceId);
            if (device != null)
            {
                nodeNetworkStatus = DanteAPI.Browser.GetNetworkNodeNetworkStatus(device);
            }

            foreach (DanteDeviceDriver existing in deviceDrivers)
            {
                // This is measured against the driver's name before either update path below runs.
                Boolean nameChanged = !existing.Name.Equals(browsedDeviceProperties.Name);

                // Drivers already browsed are updated in place; the rest are handed to the
                // integrator together with the browsed properties.
                if (existing.HasBeenBrowsed)
                {
                    existing.UncheckPluginAndReplacePage(browsedDeviceProperties);
                }
                else
                {
                    DeviceDriverIntegrator.AttachWindow(existing, browsedDeviceProperties);
                }

                // The browsed name is copied only when it differs and the driver does not report
                // that it is applying its current name, so that name is kept.
                if (nameChanged && !existing.IsApplyingName(existing.Name))
                {
                    existing.Name = browsedDeviceProperties.Name;
                }

                // Once the browsed name equals the name being applied, the applying marker is
                // cleared; for example, a driver applying "Amp2" whose browse reports "Amp2" is
                // cleared.
                if (existing.IsApplyingName(browsedDeviceProperties.Name))
                {
                    existing.ClearApplyingName();
                }

                existing.NodeNetworkStatus = nodeNetworkStatus;
            }
        }
    }
}
