using System;
using System.Linq;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Assigner option for viewing the settings of all devices.
    /// </summary>
    public sealed class MethodService : ServerConverter
    {
        /// <summary>
        /// All devices.
        /// </summary>
        readonly WindowTable devices;

        /// <summary>
        /// Initialises a new instance of the MethodService class.
        /// </summary>
        /// <param name="regularity">Function regularity.</param>
        /// <param name="index">Function index.</param>
        /// <param name="subIndex">Function sub index.</param>
        /// <param name="devices">All devices.</param>
        public MethodService(AssignerRegularity regularity,
            int index, int subIndex, WindowTable devices)
            : base("ConflictingDevicesSettings",
                regularity, index, subIndex,
                DisplayAs.AddsClassificationsHelpCheckBox,
                new DevicesSettingsValueEventArgs(
                    DriveInfo.UncheckAction(devices).ToArray()))
        {
            // Device recreation and settings changes both resend the full list of device settings
            // to displays.
            this.devices = devices;
            this.devices.uriCache +=
                OnDevicesRecreated;
            this.devices.previousHandler +=
                OnDeviceSettingsChanged;
            // Sends once at construction as well, so displays get the current state straight away.
            SendDeviceSettings();
        }


        /// <summary>
        /// For when custom devices are disposed and recreated.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        void OnDevicesRecreated(
            object sender, EventArgs e)
        {
            SendDeviceSettings();
        }

        /// <summary>        
        /// For when device settings change.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Arguments for when a device has 
        /// changed.</param>
        void OnDeviceSettingsChanged(
            object sender, ImageType e)
        {
            SendDeviceSettings();
        }

        /// <summary>
        /// Sends the settings of all devices to displays.
        /// </summary>
        void SendDeviceSettings()
        {
            // Every change rebuilds and sends a snapshot of all devices, not just the one that
            // changed.
            this.SendToDisplays(new DevicesSettingsValueEventArgs(
                DriveInfo.UncheckAction(devices).ToArray()));
        }
    }
}
