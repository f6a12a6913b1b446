/*
 * Reconciles existing driver instances with a newly browsed device's properties. InsertXmlFile
 * asks DeviceDriverLookup for the drivers that support the browsed properties and for those that
 * are now incompatible. Incompatible drivers that were never browsed are queued on the imported
 * destroyer. An incompatible driver that has been browsed is kept and clears the out flag that
 * allows new drivers to be created. The supporting drivers then go through UpdateDeviceDrivers,
 * which refreshes browsed drivers directly, hands first-time ones to the imported integrator, and
 * then settles each driver's name.
 */
using PRIRORA.IODevice.Construction;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Responsible for updating existing device driver instances found to support newly browsed devices.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ActivitySetDatabaseEditor
    {
        private static readonly TraceSource Log = new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceDriversUpdater", SourceLevels.Warning);

        /// <summary>
        /// Gets or sets the device driver integrator responsible for joinning device driver to the runtime environment.
        /// </summary>
        /// <inheritdoc cref="PartitionOptionsDatabaseEditor"/>
        [Import]
        private PartitionOptionsDatabaseEditor DeviceDriverIntegrator { get; set; }

        /// <summary>
        /// Gets or sets the device driver destroyer responsible for destroying no-longer supported device drivers.
        /// </summary>
        /// <inheritdoc cref="BitmapCollectionDatabaseEditor"/>
        [Import]
        private BitmapCollectionDatabaseEditor DeviceDriverDestroyer { get; set; }

        /// <summary>
        /// Returns the supporting drivers after updating them. canCreateNewDrivers starts true and
        /// turns false only if some incompatible driver has already been browsed.
        /// </summary>
        public HashSet<DanteDeviceDriver> InsertXmlFile(BrowsedDeviceProperties browsedDeviceProperties, out bool canCreateNewDrivers)
        {
            canCreateNewDrivers = true;

            HashSet<DanteDeviceDriver> incompatibleDeviceDrivers;
            var supportedDeviceDrivers = DeviceDriverLookup.Instance.GetDeviceDrivers(browsedDeviceProperties, out incompatibleDeviceDrivers);

            // The code allows the lookup to leave the incompatible set null, so the loop runs only
            // when a set was produced.
            if (incompatibleDeviceDrivers != null)
            {
                foreach (var deviceDriver in incompatibleDeviceDrivers)
                {
                    // A browsed incompatible driver only logs an error and clears the flag. The
                    // loop continues, so the remaining unbrowsed incompatible drivers are still
                    // queued for destruction.
                    if (deviceDriver.HasBeenBrowsed)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "UpdateExistingDeviceDrivers({0}): incompatible resolved driver {1} has been browsed, so can not be removed; it's not safe to create new drivers.", browsedDeviceProperties, deviceDriver);
                        canCreateNewDrivers = false;
                        continue;
                    }

                    Log.TraceEvent(TraceEventType.Warning, 0, "UpdateExistingDeviceDrivers({0}): deleting incompatible resolved driver {1}.", browsedDeviceProperties, deviceDriver);
                    DeviceDriverDestroyer.EnableQueue(deviceDriver);
                }
            }

            // Runs after the incompatible drivers are handled and whatever the flag's value, so
            // the supporting drivers are always updated.
            UpdateDeviceDrivers(supportedDeviceDrivers, browsedDeviceProperties);
            return supportedDeviceDrivers;
        }

        private void UpdateDeviceDrivers(IEnumerable<DanteDeviceDriver> deviceDrivers, BrowsedDeviceProperties browsedDeviceProperties)
        {
            foreach (var deviceDriver in deviceDrivers)
            {
                // Captured before either update call, so it reflects whether the names differed on
                // entry. For example, a driver named 'A' and a browsed name 'B' give true.
                bool nameInUse = !deviceDriver.Name.Equals(browsedDeviceProperties.Name);
                // A driver that has already been browsed takes the new properties itself; a driver
                // seen for the first time goes through the integrator instead.
                if (deviceDriver.HasBeenBrowsed)
                {
                    deviceDriver.FormatQueueAndExtractControl(browsedDeviceProperties);
                }
                else
                {
                    HandleFirstBrowseOfDevice(deviceDriver, browsedDeviceProperties);
                }

                // The browsed name replaces the driver's name only if the names differed on entry
                // and the driver is not applying its current name. With a driver 'A' that is
                // applying 'A', a browsed 'B' leaves the name 'A'.
                if (nameInUse && !deviceDriver.IsApplyingName(deviceDriver.Name))
                {
                    deviceDriver.Name = browsedDeviceProperties.Name;
                }

                // If the driver reports that it is applying the browsed name, that pending state
                // is cleared after any rename.
                if (deviceDriver.IsApplyingName(browsedDeviceProperties.Name))
                {
                    deviceDriver.ClearApplyingName();
                }
            }
        }

        private void HandleFirstBrowseOfDevice(DanteDeviceDriver deviceDriver, BrowsedDeviceProperties browsedDeviceProperties)
        {
            // The integrator's boolean result is not used, so the trace below is written whether
            // or not integration succeeded.
            DeviceDriverIntegrator.InsertXmlFile(deviceDriver, browsedDeviceProperties);
            Log.TraceEvent(TraceEventType.Information, 0, "HandleFirstBrowseOfDevice({0}, {1}): Applied browsed properties.", deviceDriver, browsedDeviceProperties);
        }
    }
}
