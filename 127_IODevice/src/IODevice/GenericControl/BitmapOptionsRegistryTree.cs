/*
 * Publishes the settings of a device collection to list-view displays. It publishes again whenever
 * the collection raises categoryID for a device change or queryCache for a settings change. The
 * value given to the base and every later publication are built the same way:
 * ProcessDictionaryRegistryTree.LoadControl runs over the devices, and the result is turned into
 * an array.
 */
using System.Linq;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{
    public sealed class BitmapOptionsRegistryTree : FunctionDictionaryRegistryTree
    {
        private readonly ActivatorContextRegistryTree devices;

        public BitmapOptionsRegistryTree(AssignerRegularity regularity, int index, int subIndex,  ActivatorContextRegistryTree devices)
            : base ("ConflictingDevicesSettings", regularity, index, subIndex, DisplayAs.ListView,
                new DevicesSettingsValueEventArgs(ProcessDictionaryRegistryTree
                    .LoadControl(devices)
                    .ToArray()))
        {
            this.devices = devices;

            this.devices.categoryID += OnDevicesChanged;
            this.devices.queryCache += OnSettingsChanged;

            // Sent once right after subscribing, so displays get the current settings even if
            // neither event fires.
            PublishSettings();
        }

        void OnDevicesChanged(object sender, System.EventArgs args)
        {
            PublishSettings();
        }

        void OnSettingsChanged(object sender, ViewLoaderRegistryTree args)
        {
            PublishSettings();
        }

        void PublishSettings()
        {
            SendToDisplays(
                new DevicesSettingsValueEventArgs(
                    ProcessDictionaryRegistryTree
                    .LoadControl(devices)
                    .ToArray()));
        }
    }
}
