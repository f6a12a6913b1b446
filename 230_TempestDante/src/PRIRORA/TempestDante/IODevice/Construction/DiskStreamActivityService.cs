using SolteRen;
using SolteRen.Browsing;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBuildsDeviceDriversFromSettings))]

    /// <summary>
    /// A service to build device drivers from the settings.
    /// </summary>
    sealed class DiskStreamActivityService : FunctionInvokerActivityService, IBuildsDeviceDriversFromSettings
    {
        const DeviceOrigin settingsOrigin = DeviceOrigin.InitFromSettings;

        [ImportingConstructor]
        DiskStreamActivityService(ResourceContextActivityService integrator)
        {
            driverIntegrator = integrator;
        }

        #region IBuildsDeviceDriversFromSettings
        /// <summary>
        /// Builds fully configured device drivers from standalone settings.
        /// </summary>
        /// <param name="deviceSettings">
        /// Defines the device to be built.
        /// </param>
        /// <returns>
        /// Returns an instance of a fully configured driver that accurately represents the settings, or null if unsuccessful.
        /// </returns>
        /// <remarks>
        /// A device driver instance is built using the supplied settings.
        /// The device driver is then integrated into the Dante environment: partition(s)
        /// and/or channel metering is created for the device driver according to
        /// usage with the Dante environment and equipment within the environment.
        /// Finally, the settings are applied to the integrated device driver.
        /// </remarks>
        public DanteDeviceDriver BuildDeviceDriverFromSettings(DeviceSettings deviceSettings)
        {
            Type type = GetDriverType(deviceSettings);
            if (type == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): No device driver type available for settings {0}.",
                    deviceSettings);
                
                return null;
            }
            return BuildDeviceDriver(deviceSettings, type);
        }
        private DanteDeviceDriver BuildDeviceDriver(DeviceSettings deviceSettings, Type driverType)
        {  
            ushort deviceId;
            // Stops before any builder runs when no hosting index can be generated, so nothing is
            // built or integrated for these settings.
            if (!AttachQueue.GenerateHostingIndex(out deviceId))
            {
                return null;
            }

            DanteDeviceDriver deviceDriver;
            using (DeviceBuilder builder = new DeviceBuilder(AttachQueue))
            {
                // The builder is disposed straight after this call; the cast yields null when the
                // built object is not a DanteDeviceDriver, which the next check treats as failure.
                deviceDriver = builder.GetOrBuildDevice(deviceId, RemoveStub, driverType, settingsOrigin) as DanteDeviceDriver;
            }

            if (deviceDriver == null)
            {
                return null;
            }

            // Pre-integration settings must be applied before LoadActivity, because integration
            // reads the driver's state; the remaining settings come only after integration
            // succeeds.
            deviceDriver.ApplyPreIntegrationSettings(deviceSettings);

            // On failure the driver built above is not returned, and this method does nothing
            // further with it.
            if (!driverIntegrator.LoadActivity(deviceDriver, settingsOrigin))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): Failed during integration.", deviceDriver);
                return null;
            }

            // The full settings go on last, once groups, channels and metering exist for the
            // driver.
            deviceDriver.ApplySettings(0, deviceSettings);
            return deviceDriver;
        }

        static readonly TraceSource trace = new SeverityTraceSource("TempestDante.IODevice.Construction.OfflineDeviceDriversBuilder");

        Type GetDriverType(DeviceSettings deviceSettings)
        {
            ClassificationMatch match = new ClassificationMatch();
            match.settings = deviceSettings;
            // Takes the first supported classification whose Name equals the settings'
            // classification name. With no match, FirstOrDefault yields a default pair whose Value
            // is null, which the caller reports as "no driver type".
            return RemoveStub.SupportedClassifications.FirstOrDefault(match.Matches).Value;
        }
        #endregion IBuildsDeviceDriversFromSettings

        readonly ResourceContextActivityService driverIntegrator;

        sealed class ClassificationMatch
        {
            public DeviceSettings settings;
            internal bool Matches(KeyValuePair<Classification, Type> supported)
            {
                // Only the names are compared, so two classifications with the same name count as
                // one.
                return this.settings.Classification.Name == supported.Key.Name;
            }
        }
    }
}
