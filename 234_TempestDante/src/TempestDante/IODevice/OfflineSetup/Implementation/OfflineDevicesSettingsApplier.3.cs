/*
 * Builds Dante devices from saved offline-device settings. The device creator builds a device from
 * an entry's linked settings, and the offline device adder then registers it along with the
 * entry's browsed flag. The collection overload runs the single-entry overload for each entry and
 * ignores its results.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System.ComponentModel.Composition;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IAppliesOfflineDevicesSettings))]
    internal sealed class OfflineDevicesSettingsApplier : IAppliesOfflineDevicesSettings
    {
        #region Constructors

        [ImportingConstructor]
        private OfflineDevicesSettingsApplier(ActivatorQueueConditionSet deviceCreator, SelectionInvokerConditionSet offlineDeviceAdder)
        {
            this.deviceCreator = deviceCreator;
            this.offlineDeviceAdder = offlineDeviceAdder;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Entries are applied in collection order, and the ignored null results mean skipped
        /// entries go unreported.
        /// </summary>
        public void ApplySettings(OfflineDeviceSettingsCollection settings)
        {
            foreach (OfflineDeviceSettings offlineDeviceSettings in settings)
            {
                this.ApplySettings(offlineDeviceSettings);
            }
        }

        public ISpecifiesOfflineDevice ApplySettings(OfflineDeviceSettings offlineDeviceSettings)
        {
            var deviceSettings = offlineDeviceSettings.LinkedDeviceSettings;
            // Without linked settings nothing is created, and the caller receives null.
            if (deviceSettings == null)
            {
                return null;
            }

            var dante = this.deviceCreator.PublishAssistant(deviceSettings);
            // A failed creation stops here, so the adder is never called with a null device.
            if (dante == null)
            {
                return null;
            }

            // Whatever the adder returns, including null, is passed straight back to the caller.
            return this.offlineDeviceAdder.AddDanteDevice(dante, offlineDeviceSettings.HasLinkedDeviceEverBeenBrowsed);
        }

        #endregion

        #region Private Members

        private readonly ActivatorQueueConditionSet deviceCreator; 

        private readonly SelectionInvokerConditionSet offlineDeviceAdder;

        #endregion
    }
}
