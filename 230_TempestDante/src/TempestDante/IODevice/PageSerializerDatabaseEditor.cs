/*
 * Rebuilds a driver from stored device settings. The driver type is found by matching the
 * settings' classification name against the global factory's supported classifications. If nothing
 * matches, no driver is built. Otherwise a hosting index is reserved, DeviceBuilder creates the
 * driver with Configured origin, pre-integration settings are applied, the integrator joins the
 * driver to the environment, and only then are the full settings applied. Any failing step yields
 * null.
 */
using PRIRORA.Config;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Construction;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// A builder of device drivers which are to be built from serialized settings, e.g. from device items in the configuration.
    /// </summary>
    [Export(typeof (IBuildsDeviceDriversFromSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PageSerializerDatabaseEditor : IBuildsDeviceDriversFromSettings
    {
        private const DeviceOrigin Origin = DeviceOrigin.Configured;
        private static readonly TraceSource Log = new SeverityTraceSource("TempestDante.IODevice.Construction.OfflineDeviceDriversBuilder");
        private readonly PartitionOptionsDatabaseEditor deviceDriverIntegrator;

        [ImportingConstructor]
        private PageSerializerDatabaseEditor(PartitionOptionsDatabaseEditor deviceDriverIntegrator)
        {
            this.deviceDriverIntegrator = deviceDriverIntegrator;
        }

        /// <summary>
        /// Returns null when no type matches the classification or when any build step fails, so
        /// callers must check the result.
        /// </summary>
        public DanteDeviceDriver BuildDeviceDriverFromSettings(DeviceSettings deviceSettings)
        {
            Type deviceDriverType = GetDeviceDriverType(deviceSettings: deviceSettings);

            if (deviceDriverType == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): No device driver type available for settings {0}.", deviceSettings);
                return null;
            }

            return BuildDeviceDriver(deviceSettings, deviceDriverType);
        }

        private DanteDeviceDriver BuildDeviceDriver(DeviceSettings deviceSettings, Type deviceDriverType)
        {
            ushort deviceNumber;
            // The index obtained here is the number passed to the builder; if none is available,
            // nothing is built.
            if (!DevicesHost.Instance.GenerateHostingIndex(out deviceNumber))
            {
                return null;
            }

            DanteDeviceDriver deviceDriver;
            // The builder is disposed as soon as the driver is obtained. A result that is not a
            // DanteDeviceDriver becomes null through the 'as' cast.
            using (var deviceBuilder = new DeviceBuilder(DevicesHost.Instance))
            {
                deviceDriver = deviceBuilder.GetOrBuildDevice(deviceNumber, GlobalDanteDeviceDriversFactory.Instance, deviceDriverType, DeviceOrigin.Configured) as DanteDeviceDriver;
            }

            if (deviceDriver == null)
            {
                return null;
            }

            // Pre-integration settings go in before integration, and ApplySettings runs only after
            // integration succeeds. A failed integration returns null with the full settings never
            // applied.
            deviceDriver.ApplyPreIntegrationSettings(deviceSettings);

            if (!deviceDriverIntegrator.EnableQueue(deviceDriver, DeviceOrigin.Configured))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): Failed during integration.", deviceDriver);
                return null;
            }

            deviceDriver.ApplySettings(0, deviceSettings);
            return deviceDriver;
        }

        private Type GetDeviceDriverType(DeviceSettings deviceSettings)
        {
            // Classifications are compared by Name only. When nothing matches, FirstOrDefault
            // yields a default pair whose Value is null, which the caller treats as no type.
            return GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications.FirstOrDefault(kvp => kvp.Key.Name == deviceSettings.Classification.Name).Value;
        }
    }
}
