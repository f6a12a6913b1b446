/*
 * Applies stored offline device settings by passing each entry's linked device settings to the
 * injected ComponentConverterConditionInfo to get a driver, then handing that driver to the
 * injected BitmapContextConditionInfo to get an offline device specifier. It is exported under its
 * own type and under IAppliesOfflineDevicesSettings as one shared part. An entry with no linked
 * settings, or whose conversion yields no driver, produces null.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export]
    [Export(typeof(IAppliesOfflineDevicesSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RegistryTreeConditionInfo : IAppliesOfflineDevicesSettings
    {
        private readonly ComponentConverterConditionInfo activeManager;
        private readonly BitmapContextConditionInfo wrapperSet;

        [ImportingConstructor]
        private RegistryTreeConditionInfo(ComponentConverterConditionInfo activeManager, BitmapContextConditionInfo wrapperSet)
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }

        /// <summary>
        /// The batch form discards each per-entry result, so entries that yield null are skipped
        /// without notice.
        /// </summary>
        public void ApplySettings(OfflineDeviceSettingsCollection settings)
        {
            foreach (OfflineDeviceSettings g in settings)
            {
                ApplySettings(g);
            }
        }

        public ISpecifiesOfflineDevice ApplySettings(OfflineDeviceSettings offlineDeviceSettings)
        {
            DeviceSettings f = offlineDeviceSettings.LinkedDeviceSettings;
            if (f == null)
            {
                return null;
            }

            // The entry's browsed flag is passed along with the driver, so AddDanteDevice also
            // receives whether the linked device was ever browsed.
            DanteDeviceDriver g = activeManager.ReplaceControl(f);
            return g == null ? null : wrapperSet.AddDanteDevice(g, offlineDeviceSettings.HasLinkedDeviceEverBeenBrowsed);
        }
    }
}
