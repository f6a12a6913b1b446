/*
 * Binds a boolean parameter controller to the AttentionClearAll parameter of the router card in
 * the device at one slot of a device collection. The constructor reads assigner arguments from the
 * port driver and subscribes to collection and settings changes. It attaches at once and registers
 * the controller's function with the global clear-all function. Each relevant change re-runs
 * UpdateAttachment, which attaches with Control when the host transmits to the device, with
 * Monitor otherwise, and detaches when the slot holds no router card.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using System;
using System.ComponentModel.Composition;

namespace RouterCard.GenericControl
{
	/// <summary>
	/// Connects a ClearRackAttentionLeds parameter controller to the attention clearing parameter of the router card hosted by the device at a given index of a device collection.
	/// </summary>
	internal sealed class ClearRackAttentionLedsController
	{
		public ClearRackAttentionLedsController(MadiPortDriver portDriver, DeviceCollection devices, int deviceIndex)
		{
			AssignerRegularity scheme;
			int number;
			int offset;
			portDriver.GetAssignerFunctionArguments(out scheme, out number, out offset);

			this.devices = devices;
			this.deviceIndex = deviceIndex;
			// The name uses the one-based index, so device index 0 gives ClearRackAttentionLeds1.
			this.parameterController = new ClearAttentionLedsParameterController("ClearRackAttentionLeds" + (deviceIndex + 1).ToString(), scheme, number, offset);

			this.devices.CollectionChanged += OnCollectionChanged;
			this.devices.SettingsChanged += OnSettingsChanged;
			// Attaching here reflects the slot's current contents without waiting for a change
			// event.
			UpdateAttachment();

			GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(this.parameterController.GenericFunction as BoolGenericFunction);
		}

		public IControlsParameter<bool> Controller
		{
			get
			{
				return parameterController;
			}
		}

		private DeviceDriverBase Device
		{
			get
			{
				return devices.GetDevice(deviceIndex);
			}
		}

		private bool HostIsMasterOfManagedDevice
		{
			get
			{
				return hostIsMasterOfManagedDevice;
			}

			set
			{
				hostIsMasterOfManagedDevice = value;
			}
		}

		private void OnCollectionChanged(object sender, EventArgs e)
		{
			UpdateAttachment();
		}

		private void OnSettingsChanged(object sender, SettingsEventArgs e)
		{
			// Settings for other slots are ignored, and only DeviceSettings are handled, since
			// they carry HostHasTx.
			if (e.DeviceIndex != this.deviceIndex)
			{
				return;
			}

			if (e.Settings is DeviceSettings)
			{
				UpdateAttachment();
			}
		}

		private void UpdateAttachment()
		{
			DeviceDriverBase device = Device;
			if (device is IHostsRouterCard host)
			{
				Card041 routerCard = host.RouterCard;
				if (routerCard is not null)
				{
					bool? hostHasTx = device.Settings.HostHasTx;
					// A HostHasTx of null counts as false, giving Monitor access.
					HostIsMasterOfManagedDevice = hostHasTx.HasValue && hostHasTx.Value;
					routerCard.AttentionClearAll.NetParameter.Attach((IMapsToParameter)Controller, HostIsMasterOfManagedDevice ? ControlLevel.Control : ControlLevel.Monitor);
					return;
				}
			}

			IMapsToParameter mapping = (IMapsToParameter)Controller;
			// A controller that is not attached has no Parameter, so nothing is detached.
			mapping.Parameter?.Detach(mapping);
		}

		private readonly DeviceCollection devices;

		private readonly int deviceIndex;

		private readonly ParameterController<bool> parameterController;

		private bool hostIsMasterOfManagedDevice;

		[Export(typeof(IControlsIndexedDevice))]
		private class Factory : IControlsIndexedDevice
		{
			public Factory()
			{
			}

			void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver portDriver, DeviceCollection devices, int deviceIndex)
			{
				// The instance is not stored; it stays reachable through the event subscriptions
				// and the global registration made in its constructor.
				new ClearRackAttentionLedsController(portDriver, devices, deviceIndex);
			}
		}
	}
}
