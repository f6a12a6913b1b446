using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Updates existing Dante device drivers, and builds new ones, for a device obtained by browsing.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class GlobalDanteDeviceDriversBuilder
    {
        /// <summary>
        /// Updates the existing device drivers of a browsed device.
        /// </summary>
        private readonly GlobalDanteDeviceDriversUpdater m_deviceDriversUpdater;

        /// <summary>
        /// Builds new device drivers for a browsed device.
        /// </summary>
        private readonly DeviceDriverFactory m_deviceDriverFactory;

        /// <summary>
        /// Logger for this class.
        /// </summary>
        private static readonly TraceSource Log = new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceHandler", SourceLevels.Warning);

        #region - Constructors -

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deviceDriversUpdater">Updates the existing device drivers of a browsed device.</param>
        /// <param name="deviceDriverFactory">Builds new device drivers for a browsed device.</param>
        [ImportingConstructor]
        internal GlobalDanteDeviceDriversBuilder(GlobalDanteDeviceDriversUpdater deviceDriversUpdater, DeviceDriverFactory deviceDriverFactory)
        {
            m_deviceDriversUpdater = deviceDriversUpdater;
            m_deviceDriverFactory = deviceDriverFactory;
        }

        #endregion

        #region - Public Functions -

        /// <summary>
        /// Updates existing Dante device driver(s) or builds new ones as necessary based on the specified browsed device.
        /// </summary>
        /// <param name="browsedDevice">The browsed device used to update/build any resultant Dante device drivers.</param>
        public void UpdateOrBuildDeviceDrivers(SolteRen.Browsing.Device browsedDevice)
        {
            PriroraAssert.Assert(browsedDevice != null, "browsedDevice != null");
            Log.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0})", browsedDevice);
            // create BrowsedDeviceProperties from the Dante Device
            var newMergedBrowsedDeviceProperties = BrowsedDeviceProperties.CreateFromDevice(browsedDevice);

            // Browses without the full set of required properties are dropped here and are not
            // queued.
            if (newMergedBrowsedDeviceProperties == null)
            {
                Log.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0}): Browsing has not provided all required properties; aborting update/build.",
                    browsedDevice);
                return;
            }

            // the update/build is done on the browse handling queue
            BrowseHandlingQueue.Instance.Enqueue(() =>
            {
                var shouldBuildNewDevices = true;
                // get the compatible device drivers, after dealing with any incompatible ones
                var compatibleDeviceDrivers = m_deviceDriversUpdater.UpdateExistingDeviceDrivers(newMergedBrowsedDeviceProperties, out shouldBuildNewDevices);

                // When a browsed incompatible driver still exists, no new drivers are built, so
                // the device stays modelled only by its existing drivers.
                if (!shouldBuildNewDevices)
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0}): Prohibited from building new driver(s) for {1}.", browsedDevice, newMergedBrowsedDeviceProperties);
                    return;
                }

                // build the device drivers that don't exist yet
                var updatedDeviceDrivers = BuildNewDeviceDrivers(newMergedBrowsedDeviceProperties, compatibleDeviceDrivers);
                Log.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0}): Built {1} driver(s) for {2}.", browsedDevice, updatedDeviceDrivers.Count, newMergedBrowsedDeviceProperties);
            });
        }

        /// <summary>
        /// Builds the Dante device drivers of types not among the existing ones for a specified <see cref="BrowsedDeviceProperties"/>.
        /// </summary>
        /// <param name="browsedDeviceProperties">The <see cref="BrowsedDeviceProperties"/> to build with/apply.</param>
        /// <param name="updatedDeviceDrivers">existing compatible Dante device drivers.</param>
        /// <returns>a <see cref="HashSet{T}"/> of built Dante device drivers.</returns>
        private HashSet<DanteDeviceDriver> BuildNewDeviceDrivers(BrowsedDeviceProperties browsedDeviceProperties, HashSet<DanteDeviceDriver> updatedDeviceDrivers)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(updatedDeviceDrivers != null, "existingDeviceDrivers != null");

            // exclude the types of the existing device drivers
            HashSet<Type> pre10MappingClasses = new HashSet<Type>( updatedDeviceDrivers.Select(d => d.GetType()));
            Func<Type, bool> deviceDriverFillter = c => !pre10MappingClasses.Contains(c);
            return m_deviceDriverFactory.BuildDeviceDrivers(browsedDeviceProperties, deviceDriverFillter);
        }

        #endregion
    }
} // End namespace
