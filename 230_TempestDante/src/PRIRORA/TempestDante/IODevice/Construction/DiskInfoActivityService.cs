using SolteRen;
using SolteRen.Browsing;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DiskInfoActivityService
    {
        static readonly TraceSource trace = new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceDriversUpdater", SourceLevels.Warning);

        DeviceDriverLookup deviceDriverLookup;
        [Import]
        DeviceDriverLookup DeviceDriverLookup { get { return deviceDriverLookup; } set { deviceDriverLookup = value; } }

        ResourceContextActivityService deviceDriverIntegrator;
        [Import]
        ResourceContextActivityService DeviceDriverIntegrator { get { return deviceDriverIntegrator; } set { deviceDriverIntegrator = value; } }

        BookmarkEditorActivityService deviceDriverDestroyer;
        [Import]
        BookmarkEditorActivityService DeviceDriverDestroyer { get { return deviceDriverDestroyer; } set { deviceDriverDestroyer = value; } }

        #region BrowsedDeviceDriversUpdater
        /// <summary>
        /// Updates driver factory drivers that match the browsed device.  This updates existing drivers that match and may create new drivers that are needed.
        /// </summary>
        /// <param name="device">
        /// The device identification and browsed properties.
        /// </param>
        /// <param name="updatePermitted">
        /// Outputs whether the caller has permission to update resolved drivers.
        /// If the result is false then no drivers will be created or updated.
        /// </param>
        /// <returns>
        /// Returns a collection with the driver(s) that match the device.
        /// </returns>
        public HashSet<DanteDeviceDriver> IncreaseAction(BrowsedDeviceProperties device, out bool updatePermitted)
        {
            // Starts out permitted and is cleared only when an incompatible driver has already
            // been browsed and so cannot be removed.
            updatePermitted = true;
            HashSet<DanteDeviceDriver> resolvedDrivers;
            // Returns the drivers compatible with the browsed properties; resolvedDrivers receives
            // the drivers whose device ID matches but whose properties are incompatible.
            // resolvedDrivers may be null.
            HashSet<DanteDeviceDriver> matchingDevices = DeviceDriverLookup.GetDeviceDrivers(
                device,
                out resolvedDrivers);

            if (resolvedDrivers != null)
            {
                // If a driver in the Browsed Device Drivers collection is not in the collection of matching devices, then it matches the
                // device ID of the browse request but is not compatible with the browsed properties; these need to be removed from the factory collection.
                foreach (DanteDeviceDriver oldDriver in resolvedDrivers)
                {
                    if (oldDriver.HasBeenBrowsed)
                    {
                        DiskInfoActivityService.trace.TraceEvent(TraceEventType.Error, 0,
                            "UpdateExistingDeviceDrivers({0}): incompatible resolved driver {1} has been browsed, so can not be removed; it's not safe to create new drivers.",
                            device, oldDriver);

                        // The loop keeps going, so unbrowsed incompatible drivers are still
                        // deleted even after permission is refused.
                        updatePermitted = false;
                    }
                    else
                    {
                        // physically remove incompatible resolved drivers so that none remain without a browse call; you cannot delete a driver after browse
                        DiskInfoActivityService.trace.TraceEvent(TraceEventType.Warning, 0,
                            "UpdateExistingDeviceDrivers({0}): deleting incompatible resolved driver {1}.",
                            device, oldDriver);

                        DeviceDriverDestroyer.SelectAspect(oldDriver);
                    }
                }
            }

            // (Re)configure matching drivers.
            UpdateDrivers(matchingDevices, device);
            // The matching drivers are updated even when updatePermitted is false; the flag only
            // tells the caller whether it may build new drivers.
            return matchingDevices;
        }

        /// <summary>
        /// Configures unbrowsed drivers; for browsed drivers adds browse call with the browsed properties.
        /// </summary>
        /// <param name="driversToUpdate">
        /// The drivers to update/configure.
        /// </param>
        /// <param name="deviceToUpdate">
        /// The device properties to merge into the drivers.
        /// </param>
        void UpdateDrivers(IEnumerable<DanteDeviceDriver> driversToUpdate, BrowsedDeviceProperties deviceToUpdate)
        {
            foreach (DanteDeviceDriver driver in driversToUpdate)
            {
                // The name difference is captured before either browse path runs, because those
                // paths may change the driver's state.
                bool deviceNameUpdated = !driver.Name.Equals(deviceToUpdate.Name);

                // A browsed driver only gets the new properties merged in; the first browse runs
                // full integration through HandleFirstBrowseOfDevice.
                if (driver.HasBeenBrowsed)
                {
                    driver.AddFunctionAndClonePane(deviceToUpdate);
                }
                else
                {
                    HandleFirstBrowseOfDevice(driver, deviceToUpdate);
                }

                // Apply the browsed name if it differs and the driver is not applying its own name.
                if (deviceNameUpdated && !driver.IsApplyingName(driver.Name))
                {
                    // apply browse name
                    driver.Name = deviceToUpdate.Name;
                }

                // Once the browsed name is the one being applied, clear the pending name.
                if (driver.IsApplyingName(deviceToUpdate.Name))
                {
                    driver.ClearApplyingName();
                }
            }
        }
        void HandleFirstBrowseOfDevice(DanteDeviceDriver driver, BrowsedDeviceProperties device)
        {
            // also set up the integration environment for metering
            DeviceDriverIntegrator.IncreaseAction(driver, device);
            DiskInfoActivityService.trace.TraceEvent(TraceEventType.Information, 0,
                "HandleFirstBrowseOfDevice({0}, {1}): Applied browsed properties.", driver, device);
        }
        #endregion BrowsedDeviceDriversUpdater
    }
}
