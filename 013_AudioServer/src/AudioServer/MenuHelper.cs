/*
 * Decides whether addresses under the local host's HcVirtualTieLinesSubHostID sub-host are
 * allocated for dual domain. The constructor builds that sub-host address, the sorted remote MADI
 * slot numbers and the number of slots per bridge device, and registers itself through
 * AddAddressChecker. When blacklight port modes are supported, it also assigns one cached control
 * per bridge device to the ConfiguredBlacklightPortMode function. TryCheckAddress later reads the
 * slot's port mode from those cached controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.ConsoleIO;
using PRIRORA.DualDomainRouting.RouteInhibition;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
 
namespace AudioServer
{
	class MenuHelper : DualDomainAllocationChecker
	{
		private readonly PRIRORA.SolraLor.Address virtualTieLinesAddress;
		private readonly ushort[] remoteMadiSlots;
		private readonly int bridgeDeviceCount;
		private readonly int slotsPerBridgeDevice;
		private readonly Dictionary<int, CachedEventAssignerControl> portModeControls;
		public MenuHelper()
		{
			virtualTieLinesAddress = new PRIRORA.SolraLor.Address(Singleton<PRIRORA.SolraLor.LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID, (ushort)SubHostIdExtensions.HcVirtualTieLinesSubHostID);
			// Connector indices become one-based slot numbers and are sorted, so a slot's position
			// in the array groups slots by bridge device; for example, indices {5, 4} become {5,
			// 6}.
			remoteMadiSlots = PRIRORA.AudioEngineLib.AudioEngine.RemoteMadiConnectorIndices.Select(index => (ushort)(index + 1)).OrderBy(slot => slot).ToArray();
			bridgeDeviceCount = AssignerRegularityHelper.NumRegulars((AssignerRegularity)42);
			AddAddressChecker(this);
			// Integer division: 8 slots over 2 devices gives 4 slots per device.
			slotsPerBridgeDevice = remoteMadiSlots.Length / this.bridgeDeviceCount;
 
			if (Options.Options.SupportsBlacklightPortModes)
			{
				portModeControls = new Dictionary<int, CachedEventAssignerControl>(AssignerRegularityHelper.NumRegulars((AssignerRegularity)42));
				foreach (var bridgeDevice in AssignerRegularityHelper.AllRegulars((AssignerRegularity)42))
				{
					CachedEventAssignerControl control = new CachedEventAssignerControl("BridgeDevicePortModeCheckerControl", (AssignerRegularity)42, bridgeDevice, 0);
					portModeControls[bridgeDevice] = control;
					Assigner.TheAssigner.AssignById(control, (FunctionId)new NetworkFunctionId("ConfiguredBlacklightPortMode", (AssignerRegularity)42, bridgeDevice, (ushort)0, AssignerFunctionLocation.AudioServer));
				}
			}
		}
		/// <summary>
		/// Returns true, meaning "handled", for any address nested in the tie-lines sub-host. Other
		/// addresses return false with the out value false.
		/// </summary>
		protected override bool TryCheckAddress(Address address, out bool isAddressAllocatedForDualDomain)
		{
			isAddressAllocatedForDualDomain = false;
			if (virtualTieLinesAddress.Nests(address))
			{
				if (Options.Options.SupportsBlacklightPortModes)
				{
					var portMode = GetPortMode(address.Slot);
					var isCableBridgeDevice = portMode == BlacklightPortMode.BlacklightBridge || portMode == BlacklightPortMode.XLightBridge;
					// With port modes supported, an address counts only when its bridge device is
					// in BlacklightBridge or XLightBridge mode and its domain is outside the
					// operator layer.
					isAddressAllocatedForDualDomain = isCableBridgeDevice && !IsDomainInOperatorLayer(address);
				}
				else
				{
					isAddressAllocatedForDualDomain = !IsDomainInOperatorLayer(address);
				}
 
				return true;
			}
 
			return false;
		}
 
		private BlacklightPortMode GetPortMode(ushort slot)
		{
			var bridgeDevice = GetBridgeDevice(slot);
			var control = this.portModeControls[bridgeDevice];
			// The mode comes from the control's last display event. If that event has another
			// type, the assert fails and None is returned, which counts as not allocated.
			if (control.LastDisplayEventArgs is EnumValueEventArgs<BlacklightPortMode> portModeArgs)
			{
				return portModeArgs.EnumValue;
			}
 
			PriroraAssert.Fail($"Unexpected event args: {control.LastDisplayEventArgs}");
			return BlacklightPortMode.None;
		}
 
		private int GetBridgeDevice(int slot)
		{
			// The slot's position divided by the slots per device, plus one, gives the one-based
			// device: with 4 per device, position 5 gives 5/4+1 = 2. A slot that is not in the
			// array gives -1/4+1 = 1.
			return Array.IndexOf(remoteMadiSlots, (ushort)slot) / slotsPerBridgeDevice + 1;
		}
	}
}
