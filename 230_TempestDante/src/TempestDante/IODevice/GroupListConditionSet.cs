/*
 * Builds a Dante device driver from stored DeviceSettings and marks it with the
 * persistent-parameters origin. The driver type is found by matching the settings' classification
 * name against the global factory's supported classifications. Then a hosting index is reserved,
 * the device is got or built through a DeviceBuilder, pre-integration settings are applied, the
 * driver is passed to the drives manager's DeleteStore, and finally the full settings are applied.
 * Every failure along this path yields null to the caller.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Snapshotting;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// A <see cref="IBuildsDeviceDriversFromSettings"/> for building Fenrovo Dante device drivers
    /// down from offline <see cref="DeviceSettings"/>.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBuildsDeviceDriversFromSettings))]
    internal sealed class GroupListConditionSet : IBuildsDeviceDriversFromSettings
    {
        #region Constants

        #region Static Fields


        private const DeviceOrigin deviceOrigin = DeviceOrigin.PersistentParameters;

        private readonly DriveAttributeConditionSet drivesManager;

        [ImportingConstructor]
        private GroupListConditionSet(DriveAttributeConditionSet drivesManager)
        {
            this.drivesManager = drivesManager;
        }

        private static readonly TraceSource TraceSource = new SeverityTraceSource("TempestDante.IODevice.Construction.OfflineDeviceDriversBuilder");
        #endregion Static Fields
        #endregion Constants

        public DanteDeviceDriver BuildDeviceDriverFromSettings(DeviceSettings deviceSettings)
        {
            var deviceDriverType = this.FindDeviceDriverType(deviceSettings);
            if (deviceDriverType == null)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): No device driver type available for settings {0}.", deviceSettings);
                return null;
            }

            return this.BuildDeviceDriver(deviceSettings, deviceDriverType);
        }

        private DanteDeviceDriver BuildDeviceDriver(DeviceSettings deviceSettings, Type deviceDriverType)
        {
            ushort deviceIndex;
            // When no hosting index is available the build returns null without a trace message,
            // unlike the integration failure below.
            if (!DevicesHost.Instance.GenerateHostingIndex(out deviceIndex))
            {
                return null;
            }

            DanteDeviceDriver deviceDriver;
            using (var deviceBuilder = new DeviceBuilder(DevicesHost.Instance))
            {
                // The as-cast turns a built device of any other type into null, which the next
                // check treats as failure.
                deviceDriver = deviceBuilder.GetOrBuildDevice(deviceIndex, GlobalDanteDeviceDriversFactory.Instance, deviceDriverType, GroupListConditionSet.deviceOrigin) as
                               DanteDeviceDriver;
            }

            if (deviceDriver == null)
            {
                return null;
            }

            // Pre-integration settings must be in place before DeleteStore runs. The full settings
            // are applied only after it succeeds, so a false result stops the build before
            // ApplySettings is reached.
            deviceDriver.ApplyPreIntegrationSettings(deviceSettings);

            if (!this.drivesManager.DeleteStore(deviceDriver, GroupListConditionSet.deviceOrigin))
            {
                GroupListConditionSet.TraceSource.TraceEvent(TraceEventType.Error,
                              0,
                              "BuildDeviceDriverFromSettings({0}): Failed during integration.",
                              deviceDriver);
                return null;
            }

            deviceDriver.ApplySettings(0, deviceSettings);

            return deviceDriver;
        }

        private Type FindDeviceDriverType(DeviceSettings deviceSettings)
        {
            // Matching compares classification names rather than Classification instances, so
            // settings carrying a separate but equally named classification object still find the
            // factory's type.
            return GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications.FirstOrDefault(
                kvp => kvp.Key.Name == deviceSettings.Classification.Name).Value;
        }
    }
}
