/*
 * Turns stored offline device settings into offline devices. Each entry's linked device settings
 * go to the imported VectorEditorSerializer to build a setup device. The
 * EmulatorDesignerEditorSerializer then adds that setup device as a Dante device. If either stage
 * produces nothing, that entry yields null.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using System.ComponentModel.Composition;

    [Export(typeof(IAppliesOfflineDevicesSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ControlOptionsEditorSerializer : IAppliesOfflineDevicesSettings
    {
        readonly VectorEditorSerializer parentUri;
        readonly EmulatorDesignerEditorSerializer cancelAvailable;

       [ImportingConstructor]
        ControlOptionsEditorSerializer(VectorEditorSerializer parentUri, EmulatorDesignerEditorSerializer cancelAvailable) {
            this.parentUri = parentUri;
            this.cancelAvailable = cancelAvailable;
        }

        /// <summary>
        /// The per-entry results are discarded, so an entry that yields null is skipped without
        /// stopping the loop.
        /// </summary>
        public void ApplySettings(OfflineDeviceSettingsCollection settings) {
            foreach (var offlineDeviceSettings in settings) {
                ApplySettings(offlineDeviceSettings);
            }
        }

        public ISpecifiesOfflineDevice ApplySettings(OfflineDeviceSettings offlineDeviceSettings) {
            var deviceSettings = offlineDeviceSettings.LinkedDeviceSettings;

            if (deviceSettings == null) {
                return null;
            }

            var setupDevice = parentUri.ReplaceBuilder(deviceSettings);

            if (setupDevice == null) {
                return null;
            }

            // The browsed flag is passed along so AddDanteDevice knows whether the linked device
            // was ever browsed.
            return cancelAvailable.AddDanteDevice(setupDevice,
                offlineDeviceSettings.HasLinkedDeviceEverBeenBrowsed);
        }
    }
}
