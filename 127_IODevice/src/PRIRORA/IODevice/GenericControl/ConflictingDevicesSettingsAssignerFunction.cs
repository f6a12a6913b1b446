/*
 * Sends the settings of every device in a DeviceCollection to settings displays as one array. The
 * whole array is resent whenever the collection changes or any device's settings change, and the
 * function takes no input. The initial value given to the base comes from the same collection, and
 * the constructor pushes it once more after subscribing.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{

    public sealed class ConflictingDevicesSettingsAssignerFunction : OutputOnlyAssignerFunction
    {
        public ConflictingDevicesSettingsAssignerFunction(AssignerRegularity regularity, int regular, int index, DeviceCollection deviceCollection)

            : base(
                "ConflictingDevicesSettings", regularity, regular, index, DisplayAs.DisplayAsIODeviceSettings,
                new DevicesSettingsValueEventArgs(deviceCollection.Settings().ToArray()))
        {
            this.deviceCollection = deviceCollection;

            this.deviceCollection.CollectionChanged += this.OnCollectionChanged;
            this.deviceCollection.SettingsChanged += this.OnSettingsChanged;

            this.UpdateDisplays();
        }

        private readonly DeviceCollection deviceCollection;
        private void OnCollectionChanged(object sender, EventArgs args)
        {
            this.UpdateDisplays();
        }
        private void OnSettingsChanged(object sender, SettingsEventArgs args)
        {
            this.UpdateDisplays();
        }
        private void UpdateDisplays()
        {
            // ToArray takes a fresh snapshot on each update, so the array sent is unaffected by
            // later additions or removals.
            this.SendToDisplays(new DevicesSettingsValueEventArgs(this.deviceCollection.Settings().ToArray()));
        }
    }
}
