/*
 * Applies saved offline device settings by finding or building a driver for each linked device and
 * adding it to the offline configurations. The collection overload applies each entry in turn and
 * discards the results. The single-entry overload returns null when the entry has no linked device
 * settings or no driver could be obtained. Otherwise it returns the configuration that
 * AddDanteDevice produces, passing on whether the linked device was ever browsed.
 */
using System.ComponentModel.Composition;

using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export(typeof(IAppliesOfflineDevicesSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MenuTypeToolboxSite : IAppliesOfflineDevicesSettings
    {
        private readonly StubScopeToolboxSite driverProvider;
        private readonly AddinSerializerToolboxSite offlineDevices;

        [ImportingConstructor]
        private MenuTypeToolboxSite(StubScopeToolboxSite driverProvider, AddinSerializerToolboxSite offlineDevices)
        {
            this.driverProvider = driverProvider;
            this.offlineDevices = offlineDevices;
        }

        public void ApplySettings(OfflineDeviceSettingsCollection settings)
        {
            foreach (var deviceSettings in settings)
            {
                ApplySettings(deviceSettings);
            }
        }

        public ISpecifiesOfflineDevice ApplySettings(OfflineDeviceSettings offlineDeviceSettings)
        {
            var linkedSettings = offlineDeviceSettings.LinkedDeviceSettings;

            if (linkedSettings == null)
            {
                return null;
            }

            // FindStore reuses an existing driver after applying these settings to it, and builds
            // a new one only when none exists; a failed build gives null.
            var driver = driverProvider.FindStore(linkedSettings);

            if (driver == null)
            {
                return null;
            }

            return offlineDevices.AddDanteDevice(driver, offlineDeviceSettings.HasLinkedDeviceEverBeenBrowsed);
        }
    }
}
