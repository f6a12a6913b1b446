/*
 * Turns stored offline device settings into Dante devices by loading each entry's linked device
 * settings and then adding the loaded device. The collection overload runs the single-entry
 * overload on every entry in order and ignores what it returns. The single-entry overload stops
 * and returns null at the first missing piece (no linked settings, or nothing loaded); otherwise
 * it returns whatever the adder returns.
 */
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// One shared MEF instance is exported both under its own type and as
    /// IAppliesOfflineDevicesSettings.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IAppliesOfflineDevicesSettings))]
    internal sealed class StoreScopeActivityService : IAppliesOfflineDevicesSettings
    {
        private readonly IconAttributeActivityService deviceLoader;
        private readonly ActionSerializerActivityService deviceAdder;

        [ImportingConstructor]
        private StoreScopeActivityService
        (
          IconAttributeActivityService deviceLoader,
          ActionSerializerActivityService deviceAdder
        )
        {
            this.deviceLoader = deviceLoader;
            this.deviceAdder = deviceAdder;
        }

        public void ApplySettings
        (
          OfflineDeviceSettingsCollection settings
        )
        {
            foreach (var deviceSettings in settings)
            {
                // Entries that yield null are skipped silently, so one bad entry does not stop the
                // rest.
                ApplySettings(deviceSettings);
            }
        }

        public ISpecifiesOfflineDevice ApplySettings
        (
          OfflineDeviceSettings offlineDeviceSettings
        )
        {
            var linkedSettings = offlineDeviceSettings.LinkedDeviceSettings;

            // Entries with no linked device settings have nothing to load, so nothing is added.
            if (linkedSettings == null)
            {
                return null;
            }

            var device = deviceLoader.LoadActivity
            (
              linkedSettings
            );

            if (device == null)
            {
                return null;
            }

            // The browsed flag is always passed as a non-null nullable, so the adder always
            // receives a definite true or false.
            return deviceAdder.AddDanteDevice
            (
              device,
              new Boolean?
              (
                offlineDeviceSettings.HasLinkedDeviceEverBeenBrowsed
              )
            );
        }
    }
}
