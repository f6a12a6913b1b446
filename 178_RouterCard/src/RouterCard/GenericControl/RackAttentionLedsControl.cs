using System;
using System.ComponentModel.Composition;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using SolraLor.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;

namespace RouterCard.GenericControl
{
	/// <summary>
	/// Provides a switch that clears the attention LEDs of the rack of one
	/// device on a MADI port. The switch can only be operated when the host
	/// is master of that device.
	/// </summary>
	internal sealed class RackAttentionLedsControl
	{
		private readonly ActivatorContextRegistryTree port;
		private readonly int deviceIndex;
		private readonly SolutionStackRegistryTree<bool> clearAttentionLeds;

		#region Maintenance ======================================================

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="commonData">The MADI port driver this UI is hosting.</param>
		/// <param name="port">The devices on the port this UI is hosting.</param>
		/// <param name="deviceIndex">The index of the device on the port.</param>
		public RackAttentionLedsControl(MadiPortDriver commonData, ActivatorContextRegistryTree port,
			int deviceIndex)
		{
			commonData.GetAssignerFunctionArguments(out AssignerRegularity assignerRegularity,
				out int option, out int card);
			this.port = port;
			this.deviceIndex = deviceIndex;
			// The name uses the one-based device number, so device index 0 gives
			// "ClearRackAttentionLeds1".
			clearAttentionLeds = new ClientScopeRegistryTree("ClearRackAttentionLeds" + (deviceIndex + 1),
				assignerRegularity, option, card);
			this.port.categoryID += port_DevicesChanged;
			// Settings changes are filtered below to this device and to device settings only.
			this.port.queryCache += port_DeviceSettingsChanged;
			UpdateAttachment();
			// Registers this switch with the global clear-all function so it is cleared along with
			// the others.
			GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(
				clearAttentionLeds.ExitIcon as TemplateStackRegistryTree);
		}
		#endregion

		#region Properties =======================================================

		/// <summary>
		/// The switch that clears the attention LEDs.
		/// </summary>
		public IControlsParameter<bool> ClearAttentionLeds => clearAttentionLeds;

		private ContextLayoutRegistryTree Device => port.SortForm(deviceIndex);

		private bool HostIsMasterOfManagedDevice { get; set; }

		#endregion

		private void port_DevicesChanged(object sender, EventArgs e) { UpdateAttachment(); }


		private void port_DeviceSettingsChanged(object sender, ViewLoaderRegistryTree e)
		{
			// The event covers every device on the port; only this control's index matters.
			if (e.DeviceIndex != deviceIndex) return;

			if (e.Settings is PRIRORA.NetworkTypes.IODevice.DeviceSettings) UpdateAttachment();
		}


		private void UpdateAttachment()
		{
			ContextLayoutRegistryTree device = Device;
			if (device is IHostsRouterCard host)
			{
				Card041 routerCard = host.RouterCard;
				if (routerCard != null)
				{
					bool? hostHasTx = device.Settings.HostHasTx;
					// A null HostHasTx counts as not master, so the switch becomes read-only.
					HostIsMasterOfManagedDevice = hostHasTx == true;
					((LineSiteRegistryTree)routerCard.AttentionClearAll).ListResourceAndTestStream.Attach(
						(IMapsToParameter)ClearAttentionLeds,
						HostIsMasterOfManagedDevice ? ControlLevel.ReadWrite : ControlLevel.ReadOnly);
					// Returning here skips the detach below, which runs only when there is no
					// router card to attach to.
					return;
				}
			}

			Parameter parameter = ((IMapsToParameter)ClearAttentionLeds).Parameter;
			// Detach runs only if the switch is attached to a parameter; otherwise nothing
			// happens.
			parameter?.Detach((IMapsToParameter)ClearAttentionLeds);
		}

		[Export(typeof(IControlsIndexedDevice))]
		private class IndexedDeviceController : IControlsIndexedDevice
		{
			#region IControlsIndexedDevice Members

			void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver driver,
				ActivatorContextRegistryTree port, int deviceIndex)
			{
				// Kept alive only by its port event subscriptions and the global registration.
				new RackAttentionLedsControl(driver, port, deviceIndex);
			}
			#endregion
		}
	}
}
