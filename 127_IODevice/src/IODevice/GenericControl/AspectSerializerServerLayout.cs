/*
 * Publishes the settings of every device in the collection as one array. It sends once as the
 * initial value at construction, again right after subscribing, and again whenever the collection
 * raises filterInitialized or firstKeywords.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using System.Linq;
using PRIRORA.SolraLor.GenericControl;

namespace PRIRORA.IODevice.GenericControl {
    /// <summary>
    /// Assigner function used to announce the settings of all IODevices.
    /// </summary>
    public sealed class AspectSerializerServerLayout : PackageEventArgsServerLayout {
        private readonly AddinSerializerServerLayout devices;

        public AspectSerializerServerLayout(AssignerRegularity regularity, int index, int subIndex, AddinSerializerServerLayout devices)
            : base("ConflictingDevicesSettings", regularity, index, subIndex, DisplayAs.MenuMultiSt,
                new DevicesSettingsValueEventArgs(BookmarkCollectionServerLayout.QuoteReference(devices).ToArray())) {
            this.devices = devices;
            this.devices.filterInitialized += OnDevicesChanged;
            this.devices.firstKeywords += OnSettingsAnnounced;
            SendSettings();
        }

        private void OnDevicesChanged(object sender, System.EventArgs e) {
            SendSettings();
        }

        private void OnSettingsAnnounced(object sender, StoreServiceServerLayout e) {
            SendSettings();
        }

        private void SendSettings() {
            // Each send rebuilds the whole array from the current collection rather than applying
            // only the change that triggered it.
            SendToDisplays(new DevicesSettingsValueEventArgs(BookmarkCollectionServerLayout.QuoteReference(devices).ToArray()));
        }
    }
}
