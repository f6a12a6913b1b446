/*
 * Binds a per-index command that clears a router card's attention LEDs to the card hosted by the
 * device at that index in the store. An exported handler creates one instance per index; the
 * constructor builds the bool parameter, subscribes to two store events, binds once, and then
 * registers the parameter's connection with the global clear-all function. Each rebind attaches
 * the parameter with TX commands allowed only when the device settings say the host has TX, and
 * detaches it when the device has no router card.
 */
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
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;

namespace RouterCard.GenericControl
{
	internal sealed class ToolbarEditorServerLayout
	{
		readonly AddinSerializerServerLayout _store;
		readonly int _portIndex;
		readonly MethodServerLayout<bool> _clearAllAttentionLedsParameter;

		bool _hostIsMasterOfManagedDevice;

		[Export(typeof(IControlsIndexedDevice))]
		class FormProviderServerLayout : IControlsIndexedDevice
		{
			void IControlsIndexedDevice.ProcessDeviceIndexOnPort( PrimaryMadiPortDriver port,  AddinSerializerServerLayout store, int interfaceIndex)
			{
				 new ToolbarEditorServerLayout(port, store, interfaceIndex);
			}
		}

		public ToolbarEditorServerLayout ( MadiPortDriver port, AddinSerializerServerLayout store, int portIndex)
		{
			 AssignerRegularity regularity;
			int assignerIndex;
			int functionIndex;
			port.GetAssignerFunctionArguments(out regularity, out assignerIndex, out functionIndex);

			_store = store;
			_portIndex = portIndex;

			// Names are one-based, so index 0 gives ClearRackAttentionLeds1.
			_clearAllAttentionLedsParameter = new NodeHelperServerLayout(
				"ClearRackAttentionLeds" + (portIndex + 1),
				regularity,
				assignerIndex,
				functionIndex);

			_store.filterInitialized += DeviceAddedHandler;
			_store.firstKeywords += DeviceChangedHandler;

			UpdateEditor ();

			GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(
				_clearAllAttentionLedsParameter.CloseWindow as ConnectionType);
		}

		void  DeviceAddedHandler(object sender,  EventArgs e)
		{
			UpdateEditor ();
		}

		void  DeviceChangedHandler(object sender,  StoreServiceServerLayout e)
		{
			 // Changes for other indices are ignored, and only a change carrying DeviceSettings
			 // triggers a rebind.
			 if (e.DeviceIndex != _portIndex)
				return;

			if (e.Settings is DeviceSettings)
				UpdateEditor ();
		}

		DeviceOptionsServerLayout  DisconnectAspect
		{
			get {  return _store.DisableWindow(_portIndex);  }
		}

		bool  HostIsMasterOfManagedDevice
		{
			set {  _hostIsMasterOfManagedDevice = value;  }
			get {  return _hostIsMasterOfManagedDevice;  }
		}

		void  UpdateEditor()
		{
			DeviceOptionsServerLayout device = DisconnectAspect;
			var rackCardHost = device as IHostsRouterCard;
			Card041 rackCard = rackCardHost == null
				? null
				: rackCardHost.RouterCard;

			// This path is taken when the device at this index is not a router card host or hosts
			// no card.
			if ( rackCard == null)
			{
				var parameter = ((IMapsToParameter) ClearAllAttentionLedsParameter).Parameter;
				if (parameter != null)
					parameter.Detach((IMapsToParameter) ClearAllAttentionLedsParameter);
				return;
			}

			 DeviceSettings settings = device.Settings;
			// Any value other than exactly true leaves the host without command rights.
			HostIsMasterOfManagedDevice = settings.HostHasTx == true;

			// The control level follows the current TX setting at every rebind.
			rackCard.AttentionClearAll.NetParameter.Attach(
				_clearAllAttentionLedsParameter,
				HostIsMasterOfManagedDevice
					? ControlLevel.TxCommandsAllowed
					: ControlLevel.CommandsNotAllowed);
		}

		public IControlsParameter<bool> ClearAllAttentionLedsParameter
		{
			get {  return _clearAllAttentionLedsParameter; }
		}
	}
}
