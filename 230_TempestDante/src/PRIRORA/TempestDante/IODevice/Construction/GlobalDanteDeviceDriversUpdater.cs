using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel.Composition;
using PRIRORA.Severity;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Responsible for updating Dante device drivers based on changes in a device's browsed properties.
    /// </summary>
    /// <remarks>
    /// <para>In particular it is used by <see cref="GlobalDanteDeviceDriversBuilder"/> to handle a <see cref="BrowsedDeviceProperties"/> that reflects changes
    /// in the configuration of the device that map to existing Dante device drivers.</para>
    /// </remarks>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class GlobalDanteDeviceDriversUpdater
    {
        /// <summary>
        /// Causes a <see cref="DanteDeviceDriver"/>(s) to be integrated into the environment (and made active). 
        /// </summary>
        [Import]
        private DeviceDriverIntegrator DeviceDriverIntegrator { get; set; }

        /// <summary>
        /// Destroys a <see cref="DanteDeviceDriver"/>, removing it from the environment.
        /// </summary>
        [Import]
        private DeviceDriverDestroyer DeviceDriverDestroyer { get; set; }

        /// <summary>
        /// The <see cref="TraceSource"/> for this class
        /// </summary>
        private static readonly TraceSource Log = new SeverityTraceSource   ("TempestDante.IODevice.BrowseHandling.BrowsedDeviceDriversUpdater", SourceLevels.Warning);

        #region - Public Functions -

        /// <summary>
        /// Updates existing Dante device drivers based on the specified <see cref="BrowsedDeviceProperties"/>.
        /// </summary>
        /// <returns>the set of compatible existing <see cref="DanteDeviceDriver"/>s.</returns>
        public HashSet<DanteDeviceDriver> UpdateExistingDeviceDrivers(BrowsedDeviceProperties browsedDeviceProperties, out bool shouldBuildNewDevices)
        {
            // assume new device drivers may be built
            shouldBuildNewDevices = true;
            // get Dante device driver(s) that support these properties
            HashSet<DanteDeviceDriver> danteDeviceDrivers = DeviceDriverLookup.Instance.GetDeviceDrivers(browsedDeviceProperties, out HashSet<DanteDeviceDriver> incompatibleDanteDeviceDrivers);
            // if there are incompatible device drivers...
            if (incompatibleDanteDeviceDrivers != null)
            {
                // One browsed incompatible driver is enough to block building new drivers, but the
                // loop keeps going so the unbrowsed incompatible ones are still destroyed.
                foreach (DanteDeviceDriver incompatibleDeviceDriver in incompatibleDanteDeviceDrivers)
                {
                    // if it's already been browsed to, we won't delete it, and we also won't build any more device drivers to support the properties...
                    if (incompatibleDeviceDriver.HasBeenBrowsed)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "UpdateExistingDeviceDrivers({0}): incompatible resolved driver {1} has been browsed, so can not be removed; it's not safe to create new drivers.",
                            browsedDeviceProperties, incompatibleDeviceDriver);
                        // ...and don't build new ones...
                        shouldBuildNewDevices = false;
                    }
                    else
                    {
                        // ...else delete it from the system.
                        Log.TraceEvent(TraceEventType.Warning, 0, "UpdateExistingDeviceDrivers({0}): deleting incompatible resolved driver {1}.", browsedDeviceProperties,
                                       incompatibleDeviceDriver);
                        // Only drivers never browsed are destroyed, since a browsed driver may
                        // already be in use for the live device.
                        DeviceDriverDestroyer.Destroy(incompatibleDeviceDriver);
                    }
                }
            }
            // amend the compatible device drivers based on the browsed device properties
            ApplyBrowsedProperties(danteDeviceDrivers, browsedDeviceProperties);
            // The compatible set is returned even when building is prohibited; the caller decides
            // what to do with it.
            return danteDeviceDrivers;
        }

        #endregion

        #region - Private Operations -

        /// <summary>
        /// Update produced device drivers according to the browsed device properties passed in.
        /// </summary>
        /// <param name="compatibleDeviceDrivers">Existing compatible Dante device drivers that should be assigned <paramref name="browsedDeviceProperties"/>.</param>
        /// <param name="browsedDeviceProperties">The <see cref="BrowsedDeviceProperties"/> obtained about the device.</param>
        private void ApplyBrowsedProperties(IEnumerable<DanteDeviceDriver> compatibleDeviceDrivers, BrowsedDeviceProperties browsedDeviceProperties)
        {
            foreach (var deviceDriver in compatibleDeviceDrivers)
            {
                // we use this to catch changes in the device driver name
                var nameChanged = !deviceDriver.Name.Equals(browsedDeviceProperties.Name);

                if (deviceDriver.HasBeenBrowsed)
                {
                    // already browsed: merge the new browsed properties
                    deviceDriver.MergeBrowsedProperties(browsedDeviceProperties);
                }
                else
                {
                    // otherwise it is the first Browse so let the system know.
                    HandleFirstBrowseOfDevice(deviceDriver, browsedDeviceProperties);
                }
                // check for changed device driver name not due to MergeBrowsedProperties
                if (nameChanged && !deviceDriver.IsApplyingName(deviceDriver.Name))
                {
                    // The browsed name overwrites the driver's name only when the driver is not
                    // applying that name itself, so a rename in progress is not undone.
                    deviceDriver.Name = browsedDeviceProperties.Name;
                }

                // the browsed name has arrived, so stop waiting for it
                if (deviceDriver.IsApplyingName(browsedDeviceProperties.Name))
                {
                    // Once the browsed name matches the pending name, the rename has reached the
                    // device and the pending state is cleared.
                    deviceDriver.ClearApplyingName();
                }
            }
        }

        /// <summary>
        /// Process a device that was browsed for the first time
        /// </summary>
        /// <param name="deviceDriver">The new device</param>
        /// <param name="browsedDeviceProperties">The resultant <see cref="BrowsedDeviceProperties"/> from the browsed device.</param>
        private void HandleFirstBrowseOfDevice(DanteDeviceDriver deviceDriver, BrowsedDeviceProperties browsedDeviceProperties)
        {
            // On first browse the integrator sets the browsed properties and may start metering,
            // instead of merging them.
            DeviceDriverIntegrator.HandleFirstBrowseOfDevice(deviceDriver, browsedDeviceProperties);
            Log.TraceEvent(TraceEventType.Information, 0, "HandleFirstBrowseOfDevice({0}, {1}): " + "Applied browsed properties.", deviceDriver,
                           browsedDeviceProperties);
        }

        #endregion
    }

} // End namespace
