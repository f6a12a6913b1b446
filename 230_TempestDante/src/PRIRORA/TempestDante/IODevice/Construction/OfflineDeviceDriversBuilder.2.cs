using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Builds Dante device drivers from saved settings for a device that wasn't browsed in on the current Dante network.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IBuildsDeviceDriversFromSettings))]
    internal sealed class OfflineDeviceDriversBuilder : IBuildsDeviceDriversFromSettings
    {
        /// <summary>
        /// The Device Origin, where the device was loaded from.
        /// </summary>
        private const DeviceOrigin DevOrigin = DeviceOrigin.Settings;

        /// <summary>
        /// Integrator to add a device driver to a running environment.
        /// </summary>
        private readonly DeviceDriverIntegrator m_deviceDriverIntegrator;

        /// <summary>
        /// The <see cref="TraceSource"/> for this class
        /// </summary>
        private static readonly TraceSource Log = new SeverityTraceSource("TempestDante.IODevice.Construction.OfflineDeviceDriversBuilder");

        /// <summary>
        /// Constructor
        /// </summary>
        [ImportingConstructor]
        private OfflineDeviceDriversBuilder(DeviceDriverIntegrator deviceDriverIntegrator)
        {
            m_deviceDriverIntegrator = deviceDriverIntegrator;
        }

        #region - IBuildsDeviceDriversFromSettings -

        /// <summary>
        /// <para>Build a device driver for device identified by deviceSettings; device has not been seen on the network.</para>
        /// </summary>
        /// <param name="deviceSettings">The <see cref="DeviceSettings"/> for device( being built)</param>
        /// <returns>new <see cref="DanteDeviceDriver"/> if successful, else null.</returns>
        public DanteDeviceDriver BuildDeviceDriverFromSettings(DeviceSettings deviceSettings)
        {
            // get the type of the device
            Type deviceType = GetDeviceDriverType(deviceSettings);
            // A settings classification with no matching name among the factory's supported
            // classifications yields a null type, so nothing is built or integrated.
            if (deviceType == null)
            {
                Log.TraceEvent( TraceEventType.Error, 0,
                               "BuildDeviceDriverFromSettings({0}): " + "No device driver type available for settings {0}.", deviceSettings);
                return null;
            }
            // build the device (or get cached)
            return BuildDeviceDriver(deviceSettings, deviceType);

        }

        /// <summary>
        /// Builds the device using the device driver factory
        /// </summary>
        /// <param name="deviceSettings">Device settings</param>
        /// <param name="deviceType">Type of the device to create.</param>
        private DanteDeviceDriver BuildDeviceDriver(DeviceSettings deviceSettings, Type deviceType)
        {
            // build a device id
            ushort deviceId;
            // Every failure path in this method returns null, so the caller cannot tell a missing
            // hosting index from a failed build or a failed integration.
            if (!DevicesHost.Instance.GenerateHostingIndex(out deviceId))
            {
                return null;
            }
            // use the device builder to construct the device for the specified type on the specified device id
            DanteDeviceDriver deviceDriver;
            using (var deviceBuilder = new DeviceBuilder(DevicesHost.Instance))
            {
                // The "as" cast turns a device of a non-Dante type into null, which is then
                // treated the same as a failed build.
                deviceDriver = deviceBuilder.GetOrBuildDevice(deviceId, GlobalDanteDeviceDriversFactory.Instance, deviceType, DevOrigin) as DanteDeviceDriver;
            }
            if (deviceDriver == null)
            {
                return null;
            }
            // apply "pre-integration" settings
            deviceDriver.ApplyPreIntegrationSettings(deviceSettings);
            // integrate the device into the environment
            if (!m_deviceDriverIntegrator.IntegrateDeviceDriver(deviceDriver, DevOrigin))
            {
                // The driver was already built and had pre-integration settings applied when
                // integration fails; only null is returned and nothing here removes it.
                Log.TraceEvent(TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): Failed during integration.", deviceDriver);
                return null;
            }
            // apply settings to device
            deviceDriver.ApplySettings(0, deviceSettings);
            return deviceDriver;
        }

        /// <summary>
        /// Gets the device driver type supporting the classification of <paramref name="deviceSettings"/>.
        /// </summary>
        private Type GetDeviceDriverType(DeviceSettings deviceSettings)
        {
            // Types are matched by classification name only, so two classifications with the same
            // name resolve to whichever pair the factory enumerates first.
            return GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications.FirstOrDefault(f => f.Key.Name == deviceSettings.Classification.Name).Value;
        }

        #endregion
    }

} // End namespace
