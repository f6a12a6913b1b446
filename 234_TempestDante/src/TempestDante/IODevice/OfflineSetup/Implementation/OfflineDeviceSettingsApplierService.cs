/*
 * Turns stored offline device settings into drivers. For each entry with linked device settings,
 * it asks DeviceFactory for a driver, which reuses a matching existing driver when there is one.
 * The driver is then registered with the offline devices view options, together with whether the
 * linked device was ever browsed.
 */
using System.ComponentModel.Composition;

using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Converts settings for offline devices into devices.
    ///
    /// Builds drivers for offline devices and registers them.
    /// </summary>
    [Export(typeof(IAppliesOfflineDevicesSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class OfflineDeviceSettingsApplierService : IAppliesOfflineDevicesSettings
    {
        readonly DeviceFactory deviceFactory;
        readonly OptionsResolverViewOptions offlineDevices;


        [ImportingConstructor]
        OfflineDeviceSettingsApplierService(DeviceFactory deviceFactory, OptionsResolverViewOptions offlineDevices)
        {
            this.deviceFactory = deviceFactory;
            this.offlineDevices = offlineDevices;
        }

        /// <summary>
        /// The per-entry results are discarded, and an exception from one entry stops the entries
        /// after it.
        /// </summary>
        public void ApplySettings(OfflineDeviceSettingsCollection settings)
        {
            foreach (var deviceSettings in settings)
            {
                ApplySettings(deviceSettings);
            }
        }

        public ISpecifiesOfflineDevice ApplySettings(OfflineDeviceSettings offlineDeviceSettings)
        {
            var linkedDeviceSettings = offlineDeviceSettings.LinkedDeviceSettings;

            // Entries without linked device settings produce no driver and return null.
            if (linkedDeviceSettings == null)
            {
                return null;
            }

            var danteDevice = deviceFactory.AddCommand(linkedDeviceSettings);

            // A driver the factory could not build comes back null and is not registered; a build
            // timeout throws from AddCommand instead.
            return danteDevice == null ? null : offlineDevices.AddDanteDevice(danteDevice, offlineDeviceSettings.HasLinkedDeviceEverBeenBrowsed);
        }
    }
}
