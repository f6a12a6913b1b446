/*
 * Turns saved offline device settings into registered offline devices. The collection overload
 * applies each entry through the single-entry overload. That overload accepts only entries whose
 * linked settings are IODevice.DeviceSettings. It gets or builds a driver from the factory and
 * adds it to the shared ConfigurationContainer, along with whether the linked device was ever
 * browsed.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    // ReSharper disable once ClassNeverInstantiated.Global
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IAppliesOfflineDevicesSettings))]
    internal sealed class OfflineDeviceSettingsApplier : IAppliesOfflineDevicesSettings
    {
        private readonly OfflineDeviceDriverFactory deviceDriverFactory;
        private readonly ConfigurationContainer offlineDevices;

        // ReSharper disable once UnusedMember.Local
        [ImportingConstructor]
        private OfflineDeviceSettingsApplier(OfflineDeviceDriverFactory deviceDriverFactory, ConfigurationContainer offlineDevices)
        {
            this.deviceDriverFactory = deviceDriverFactory;
            this.offlineDevices = offlineDevices;
        }

        public void ApplySettings(OfflineDeviceSettingsCollection settings)
        {
            // Results are discarded, so an entry that yields null is skipped silently and the loop
            // continues.
            foreach (OfflineDeviceSettings setting in settings)
            {
                ApplySettings(setting);
            }
        }

        public ISpecifiesOfflineDevice ApplySettings(OfflineDeviceSettings offlineDeviceSettings)
        {
            // The type pattern also fails when LinkedDeviceSettings is null, so such entries
            // return null here.
            if (offlineDeviceSettings.LinkedDeviceSettings is not PRIRORA.NetworkTypes.IODevice.DeviceSettings deviceSettings)
            {
                return null;
            }

            DanteDeviceDriver newDevice = deviceDriverFactory.GetOrBuildDeviceDriver(deviceSettings);
            // Null is returned when the factory produces no driver; otherwise the result is
            // whatever AddDanteDevice returns for the new device.
            return newDevice is null 
                ? null 
                : offlineDevices.AddDanteDevice(newDevice, offlineDeviceSettings.HasLinkedDeviceEverBeenBrowsed);

        }
    }
}
