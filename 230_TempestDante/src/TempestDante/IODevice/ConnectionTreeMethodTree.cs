namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.DanteDotNet.DanteAPI;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Snapshotting;
    using Device = SolteRen.Browsing.Device;

    /// <summary>
    /// <para>
    /// Export the default device driver builder of type <see cref="IBuildsDeviceDriversFromSettings"/>.
    /// </para>
    /// </summary>
    [Export(typeof(IBuildsDeviceDriversFromSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ConnectionTreeMethodTree : IBuildsDeviceDriversFromSettings
    {
        /// <summary>
        /// Drivers from this builder are grouped as settings-origin devices.
        /// </summary>
        private const DeviceOrigin OriginOfDevice = DeviceOrigin.Settings;

        /// <summary>
        /// TraceSource of trace messages from this file.
        /// </summary>
        private static readonly TraceSource TraceSource = new SeverityTraceSource("TempestDante.IODevice.Construction.OfflineDeviceDriversBuilder");

        /// <summary>
        /// Used to integrate new <see cref="DanteDeviceDriver"/> instances built from <see cref="DeviceSettings"/> objects.
        /// </summary>
        private readonly AspectQueueMethodTree deviceDriverIntegrator;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ConnectionTreeMethodTree"/> class.
        /// </summary>
        /// <param name="integrator">Integrator used to integrate new device drivers.</param>
        [ImportingConstructor]
        private ConnectionTreeMethodTree([Import] AspectQueueMethodTree integrator)
        {
            this.deviceDriverIntegrator = integrator;
        }

        /// <summary>
        /// Build and integrate and configure a new Dante device driver from the <see cref="DeviceSettings"/> instance.
        /// </summary>
        /// <param name="deviceSettings">The settings to build the driver from.</param>
        /// <returns>The new Dante device driver instance; otherwise null.</returns>
        public DanteDeviceDriver BuildDeviceDriverFromSettings(DeviceSettings deviceSettings)
        {
            // A null type means no supported classification has the same name as the settings; the
            // failure is logged and null returned.
            var deviceType = this.GetDeviceType(deviceSettings);
            if (deviceType == null)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "BuildDeviceDriverFromSettings({0}): No device driver type available for settings {0}.",
                    deviceSettings);
                return null;
            }

            return this.BuildDeviceDriver(deviceSettings, deviceType);
        }

        /// <summary>
        /// Build, integrate and configure a device driver of the given type from the settings.
        /// </summary>
        /// <param name="deviceSettings">The settings to build the driver from.</param>
        /// <param name="deviceType">The device driver type.</param>
        /// <returns>The new device driver; otherwise null.</returns>
        private DanteDeviceDriver BuildDeviceDriver(DeviceSettings deviceSettings, Type deviceType)
        {
            ushort hostingIndex;
            // With no free hosting index, null is returned without logging.
            if (!DevicesHost.Instance.GenerateHostingIndex(out hostingIndex))
            {
                return null;
            }

            DanteDeviceDriver deviceDriver;

            using (var builder = new DeviceBuilder(DevicesHost.Instance))
            {
                deviceDriver =
                    builder.GetOrBuildDevice(hostingIndex, GlobalDanteDeviceDriversFactory.Instance, deviceType, DeviceOrigin.Settings) as
                    DanteDeviceDriver;
            }

            if (deviceDriver == null)
            {
                return null;
            }

            // Pre-integration settings must be applied before integration, which may depend on
            // them; the remaining settings follow later.
            deviceDriver.ApplyPreIntegrationSettings(deviceSettings);

            if (!this.deviceDriverIntegrator.RebuildServer(deviceDriver, OriginOfDevice))
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "BuildDeviceDriverFromSettings({0}): Failed during integration.",
                    deviceDriver);
                return null;
            }

            DanteDeviceConfigurationMemento savedConfig;
            // The snapshot is loaded before ApplySettings, so values from the settings override
            // values restored from the snapshot.
            if (DanteDeviceConfigurationSnapshotter.Instance.TryRetrieveSnapshotDataLookup(deviceDriver.DeviceId, out savedConfig))
            {
                // We have a saved snapshot for this device, so apply its configuration to the device.
                // This will happen if a Unit was saved and loaded in a previous session of the application.  All dynamic devices
                // are offline by default when the app starts up.
                deviceDriver.LoadConfigData(savedConfig);
            }

            // The driver name is used for the status lookup below, so it must be set by the
            // settings steps first.
            deviceDriver.ApplySettings(0, deviceSettings);

            // Track status.
            Device dd = deviceDriver.Name.GetDevice();
            if (dd != null)
            {
                deviceDriver.DeviceNetworkStatus = dd.GetDeviceNetworkStatus();
            }

            return deviceDriver;
        }

        /// <summary>
        /// Get the device type corresponding to the device classification of the device settings.
        /// </summary>
        /// <param name="deviceSettings">The device settings.</param>
        /// <returns>The device type for the supplied device settings; otherwise null.</returns>
        private Type GetDeviceType(DeviceSettings deviceSettings)
        {
            // Classifications are matched by name only; with no match, FirstOrDefault returns a
            // default pair whose Value is null.
            return
                GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications.FirstOrDefault(
                    kvp => kvp.Key.Name == deviceSettings.Classification.Name).Value;
        }
    }
}
