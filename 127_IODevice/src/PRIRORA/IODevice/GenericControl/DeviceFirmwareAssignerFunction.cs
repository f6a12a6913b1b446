/*
 * Publishes the firmware version data of all online devices in a DeviceCollection to version
 * displays. The list is rebuilt and sent in full when the collection changes, when a device's
 * firmware versions change, or when a settings change carries an online state. The base receives
 * null as its initial value, and the constructor sends nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{

    public sealed class DeviceFirmwareAssignerFunction : OutputOnlyAssignerFunction
    {
        public DeviceFirmwareAssignerFunction(AssignerRegularity regularity, int regular, int index, DeviceCollection deviceCollection)

            : base("DeviceFirmware", regularity, regular, index, DisplayAs.DisplayAsVersionData, null)
        {
            this.deviceCollection = deviceCollection;

            this.deviceCollection.CollectionChanged += this.OnCollectionChanged;
            this.deviceCollection.SettingsChanged += this.OnSettingsChanged;
            this.deviceCollection.FirmwareVersionsChanged += this.OnFirmwareVersionsChanged;
        }

        private readonly DeviceCollection deviceCollection;
        /// <summary>
        /// Evaluated lazily on each enumeration, so it reflects IsOnline at the moment of the
        /// update.
        /// </summary>
        private IEnumerable<DeviceDriverBase> OnlineDevices => this.deviceCollection.Where(device => device.IsOnline);



        private IEnumerable<VersionData> FirmwareVersions
        {
            get
            {
                foreach (var device in this.OnlineDevices)
                {
                    // A device is skipped when GetFirmwareVersions returns false or yields a null
                    // list, and null entries inside a list are dropped.
                    if (device.GetFirmwareVersions(out var version) && (version != null))
                    {
                        foreach (var versionData in version.WhereNotNull())
                        {
                            yield return versionData;
                        }
                    }
                }
            }
        }

        private void OnCollectionChanged(object sender, EventArgs args)
        {
            this.UpdateDisplays();
        }
        private void OnSettingsChanged(object sender, SettingsEventArgs args)
        {
            // Only DeviceSettings with IsOnline set trigger an update; any other settings change
            // leaves the displays as they are.
            if (args.Settings is DeviceSettings settings)
            {
                if (settings.IsOnline.HasValue)
                {
                    this.UpdateDisplays();
                }
            }
        }
        private void OnFirmwareVersionsChanged(object sender, DeviceEventArgs args)
        {
            this.UpdateDisplays();
        }

        private void UpdateDisplays()
        {
            this.SendToDisplays(new VersionListValueEventArgs(this.FirmwareVersions.ToArray()));
        }
    }
}
