/*
 * Publishes the firmware versions of all currently connected devices as the "DeviceFirmware"
 * value. Three provider events trigger a rebuild: a general change, a change to one device, and a
 * settings change that carries an IsOnline value. Each rebuild lists the connected devices again,
 * collects their versions through AddDeployment and sends the whole list to the displays as one
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    public sealed class GroupHelperServerLayout : PackageEventArgsServerLayout
    {
        public GroupHelperServerLayout(AssignerRegularity assignerAspect, int boundaryState, int activeManager, AddinSerializerServerLayout activationManager) :
            base("DeviceFirmware", assignerAspect, boundaryState, activeManager, DisplayAs.Raw)
        {
            _deviceProvider = activationManager;
            _deviceProvider.filterInitialized += OnDevicesChanged;
            _deviceProvider.firstKeywords += OnDeviceSettingsChanged;
            _deviceProvider.outputLength += OnDeviceChanged;
        }

        private readonly AddinSerializerServerLayout _deviceProvider;

        private System.Collections.Generic.IEnumerable<DeviceOptionsServerLayout> OnlineDevices => _deviceProvider.Where(IsConnected);

        private void OnDevicesChanged(object sender, System.EventArgs e)
        {
            UpdateDisplays();
        }

        private void OnDeviceSettingsChanged(object sender, StoreServiceServerLayout e)
        {
            // Only settings that include an IsOnline value can change which devices count as
            // connected, so other settings changes are ignored.
            if (e.Settings is DeviceSettings deviceSettings && deviceSettings.IsOnline.HasValue)
            {
                UpdateDisplays();
            }
        }

        private void OnDeviceChanged(object sender, DeviceEventArgs e)
        {
            UpdateDisplays();
        }

        /// <summary>
        /// The iterator is lazy: the provider and each device are queried only when the sequence is
        /// enumerated. A device is skipped when AddDeployment returns false or gives a null array,
        /// and the rest pass through ToolboxOptionsServerLayout.LoadPage before being yielded.
        /// </summary>
        private IEnumerable<VersionData> FirmwareVersions
        {
            get
            {
                foreach (DeviceOptionsServerLayout device in OnlineDevices)
                {
                    if (device.AddDeployment(out VersionData[] versions) && versions != null)
                    {
                        foreach (VersionData version in ToolboxOptionsServerLayout.LoadPage(versions))
                        {
                            yield return version;
                        }
                    }
                }
            }
        }

        private void UpdateDisplays()
        {
            // ToArray enumerates FirmwareVersions once, at send time, so displays get a fixed
            // snapshot and not a live sequence.
            SendToDisplays(new VersionListValueEventArgs(FirmwareVersions.ToArray()));
        }

        private static bool IsConnected(DeviceOptionsServerLayout inDevice)
        {
            return inDevice.ConnectActivator;
        }
    }
}
