/*
 * Applies saved offline device settings by turning each entry's linked settings into a device
 * through the registry provider, then adding that device through the document provider. The
 * single-entry overload stops and returns null in two cases: when there are no linked settings, or
 * when the registry provider yields no device. Otherwise it returns the result of AddDanteDevice.
 * The collection overload applies each entry in turn and discards the returned values.
 */
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export(typeof (IAppliesOfflineDevicesSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PackageOptionsToolbarProvider : IAppliesOfflineDevicesSettings
    {
        private readonly RegistryTypeToolbarProvider _registry;
        private readonly XmlFileDictionaryToolbarProvider _document;

        [ImportingConstructor]
        private PackageOptionsToolbarProvider(RegistryTypeToolbarProvider registry, XmlFileDictionaryToolbarProvider document)
        {
            _registry = registry;
            _document = document;
        }

        public void ApplySettings(OfflineDeviceSettingsCollection settings)
        {
            // Entries that return null are skipped silently, so one unusable entry does not stop
            // the rest.
            foreach (OfflineDeviceSettings deviceSettings in settings)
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

            // A null device here means the document provider is never called for this entry.
            var device = _registry.ReplacePage(linkedSettings);
            if (device == null)
            {
                return null;
            }

            // The browsed flag is passed through unchanged from the saved settings.
            return _document.AddDanteDevice(device, offlineDeviceSettings.HasLinkedDeviceEverBeenBrowsed);
        }
    }
}
