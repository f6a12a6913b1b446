/*
 * Turns offline device settings into devices: each entry's linked settings go to the template
 * allocator, and a non-null template is added to the device collection, whose result is returned;
 * entries lacking either yield null.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Exported under both the interface and the concrete type; the Shared policy makes both kinds
    /// of import receive one instance per container.
    /// </summary>
    [Export(typeof(IAppliesOfflineDevicesSettings))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ViewTokenBuilderType : IAppliesOfflineDevicesSettings
    {
        private readonly BookmarkSiteBuilderType templateAllocator;
        private readonly ComponentCollectionBuilderType deviceCollection;

        [ImportingConstructor]
        private ViewTokenBuilderType(BookmarkSiteBuilderType templateAllocator, ComponentCollectionBuilderType deviceCollection)
        {
            this.templateAllocator = templateAllocator;
            this.deviceCollection = deviceCollection;
        }

        /// <summary>
        /// Per-entry results are discarded, so skipped entries are invisible to the caller.
        /// </summary>
        public void ApplySettings(OfflineDeviceSettingsCollection settings)
        {
            foreach (var offlineDeviceSettings in settings)
            {
                ApplySettings(offlineDeviceSettings);
            }
        }

        public ISpecifiesOfflineDevice ApplySettings(OfflineDeviceSettings offlineDeviceSettings)
        {
            var deviceSettings = offlineDeviceSettings.LinkedDeviceSettings;
            if (deviceSettings == null)
            {
                return null;
            }
            var template = templateAllocator.AllocateTemplate(deviceSettings);
            // Returning here leaves the device collection untouched.
            if (template == null)
            {
                return null;
            }

            return deviceCollection.AddDanteDevice(template);
        }
    }
}
