/*
 * Rebuilds Dante device drivers from saved device settings and integrates them as loaded devices.
 * The entry point finds a driver type in the global drivers factory by classification name. It
 * rejects settings whose id already belongs to a driver of another classification. It then builds
 * the driver through a DeviceBuilder on the Dante devices host. Settings are applied in two stages
 * around integration, along with any stored configuration snapshot, the network status and the
 * allowed state. MEF creates one shared instance, and the constructor also publishes it through
 * the static Instance property.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// A device driver builder that can compose device drivers based upon their settings and IO devices
    /// </summary>
    [Export]
    [Export(typeof(IBuildsDeviceDriversFromSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class OfflineDeviceDriversBuilder : IBuildsDeviceDriversFromSettings
    {
        /// <summary>
        /// Every driver built here is marked Loaded, both when the DeviceBuilder creates it and
        /// when it is integrated.
        /// </summary>
        private const DeviceOrigin DeviceOrigin = DeviceOrigin.Loaded;

        private static readonly System.Diagnostics.TraceSource Trace =
            new SeverityTraceSource("TempestDante.IODevice.Construction.OfflineDeviceDriversBuilder");

        private static OfflineDeviceDriversBuilder instance;
        private readonly global::PRIRORA.TempestDante.IODevice.DeviceDriverIntegrator activityContext;

        [ImportingConstructor]
        private OfflineDeviceDriversBuilder(global::PRIRORA.TempestDante.IODevice.DeviceDriverIntegrator context)
        {
            // Instance must still be unset here; a second construction trips the assert, and the
            // newer object then replaces the stored one.
            PriroraAssert.Assert(Instance == null, "Instance == null");
            activityContext = context;
            Instance = this;
        }

        public static OfflineDeviceDriversBuilder Instance
        {
            get { return instance; }
            private set { instance = value; }
        }

        /// <summary> Build a device driver from settings. </summary>
        /// <param name="deviceSettings"> The device settings. </param>
        /// <returns> The device driver if success, otherwise null. </returns>
        public DanteDeviceDriver BuildDeviceDriverFromSettings(DeviceSettings deviceSettings)
        {
            // This overload discards the error text; callers that need the reason use the overload
            // with the out parameter.
            return BuildDeviceDriverFromSettings(deviceSettings, out _);
        }

        /// <summary> Build a device driver from settings. </summary>
        /// <param name="deviceSettings"> The device settings. </param>
        /// <param name="errorMessage">   Message describing the error. </param>
        /// <returns> The device driver if success, otherwise null. </returns>
        public DanteDeviceDriver BuildDeviceDriverFromSettings(DeviceSettings deviceSettings, out string errorMessage)
        {
            PriroraAssert.Assert(deviceSettings != null, "deviceSettings is null");

            // A null type means no supported classification has a name equal to the settings'
            // classification name.
            var softwarePluginType = this.FindDeviceDriverType(deviceSettings);
            if (softwarePluginType == null)
            {
                errorMessage = string.Format("No device driver type available for settings {0}.", deviceSettings.Classification);
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): {1}.", deviceSettings, errorMessage);
                return null;
            }

            var existingDeviceDriver = DeviceDriverLookup.Instance.GetDeviceDriver(deviceSettings.Id);
            // An existing driver under the same id is accepted only if its classification equals
            // the one in the settings; otherwise building stops with an error.
            if (existingDeviceDriver != null &&
                !existingDeviceDriver.Classification.Equals(deviceSettings.Classification))
            {
                errorMessage = string.Format("Existing device driver of different type {0}.", existingDeviceDriver.Classification);
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): {1}.", deviceSettings, errorMessage);
                return null;
            }
            // The message is set to empty before building, so a null result from BuildDeviceDriver
            // still comes with an empty error message.
            errorMessage = string.Empty;

            return BuildDeviceDriver(deviceSettings, softwarePluginType);
        }

        /// <summary> Builds a device driver. </summary>
        /// <param name="deviceSettings"> The device settings. </param>
        /// <param name="deviceType">     Type of the device. </param>
        /// <returns> The new device driver, or null. </returns>
        private DanteDeviceDriver BuildDeviceDriver(DeviceSettings deviceSettings, Type deviceType)
        {
            ushort hostingIndex;
            // If no hosting index can be generated, the method returns null without tracing
            // anything.
            if (!DanteDevicesHost.Instance.GenerateHostingIndex(out hostingIndex))
            {
                return null;
            }

            DanteDeviceDriver deviceDriver;
            // The builder is disposed once the driver is obtained; a result that is not a
            // DanteDeviceDriver becomes null through the cast.
            using (var deviceBuilder = new DeviceBuilder(DanteDevicesHost.Instance))
            {
                deviceDriver =
                    deviceBuilder.GetOrBuildDevice(hostingIndex, GlobalDanteDeviceDriversFactory.Instance, deviceType, DeviceOrigin) as DanteDeviceDriver;
            }
            if (deviceDriver == null)
            {
                return null;
            }
            // The settings need to be applied BEFORE integration.
            deviceDriver.ApplyPreIntegrationSettings(deviceSettings);
            // If integration fails, the failure is traced and null is returned, so the remaining
            // settings and state are not applied.
            if (!activityContext.IntegrateDeviceDriver(deviceDriver, DeviceOrigin))
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): Failed during integration.", deviceDriver);
                return null;
            }

            // Any stored configuration for this device id is loaded after integration and before
            // ApplySettings runs.
            if (DanteDeviceConfigurationSnapshotter.Instance.TryRetrieveSnapshotDataLookup(deviceDriver.DeviceId, out DanteDeviceConfigurationMemento device))
            {
                deviceDriver.LoadConfigData(device);
            }

            // The full settings are applied with 0 as the first argument, and only after
            // integration has succeeded.
            deviceDriver.ApplySettings(0, deviceSettings);

            // Network status is copied only when a network device with the driver's name is found;
            // otherwise NodeNetworkStatus is left as it is.
            var networkDevice = DeviceExtensions.GetDevice(deviceDriver.Name);
            if (networkDevice != null)
            {
                deviceDriver.NodeNetworkStatus = DanteAPI.Browser.GetNetworkNodeNetworkStatus(networkDevice);
            }

            // The allowed check uses the name from the settings, not the driver's name.
            deviceDriver.IsAllowed = SolraLor.NetManager.Instance.AllowedDevicesDatabase.IsDeviceAllowed(deviceSettings.Name);

            return deviceDriver;
        }

        private Type FindDeviceDriverType(DeviceSettings deviceSettings)
        {
            // Matching is by classification name only, and the dictionary is rebuilt from the
            // registered factories on each access; with no match, the default pair gives a null
            // Value.
            var result = GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications.FirstOrDefault(kvp => kvp.Key.Name == deviceSettings.Classification.Name);
            return result.Value;
        }
    }
}
