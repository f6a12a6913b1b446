/*
 * Publishes an array built by ServerOptions.AttachAssistant from a DeviceLoader, through a
 * numeric-label assigner function named "ConflictingDevicesSettings". The same array is computed
 * for the initial value, published again at the end of the constructor, and rebuilt on every
 * device-list or settings event.
 */
using System;
using System.Linq;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Provides a function that contains a list of devices that currently conflict.
    /// </summary>
	public sealed class ContextScope : ProcessTree
	{
        #region Private Fields

        private readonly DeviceLoader devices;
        #endregion

		public ContextScope(AssignerRegularity handler, int child, int index, DeviceLoader devices)
			: base("ConflictingDevicesSettings", handler, child, index, DisplayAs.NumericLabel, 
                   new DevicesSettingsValueEventArgs(ServerOptions.AttachAssistant(devices).ToArray()))
		{
            this.devices = devices;

            this.devices.nameHandle += OnDevicesChanged;
            this.devices.firstVersion += OnSettingsChanged;

            PublishSettings();
		}

        void OnDevicesChanged(object sender, EventArgs e)
        {
            PublishSettings();
        }

        /// <summary>
        /// Every settings change republishes, whatever settings type or online state it carries.
        /// </summary>
        void OnSettingsChanged(object sender, FormEditor e)
        {
            PublishSettings();
        }

        void PublishSettings()
        {
            SendToDisplays(new DevicesSettingsValueEventArgs(ServerOptions.AttachAssistant(devices).ToArray()));
        }
	}
}
