/*
 * Maps the ADCs on router cards hosted by the devices in a store onto a fixed bank of 64 control
 * slots for one MADI port. An exported handler builds one instance per port; the constructor
 * creates the slots from the port's assigner arguments, attaches ADCs once, and repeats that each
 * time the store raises filterInitialized. Each rebuild detaches every slot, gives each device the
 * 32-slot block chosen by its DisableNode value, and pairs that device's ADCs with the block in
 * order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using IOCard;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl;
using PRIRORA.UtilsLib;

namespace RouterCard.GenericControl
{
	internal sealed class AspectContextServerLayout
	{
		/// <summary>
		/// 32 ADCs per card times 2 cards gives the 64 slots in MaxMadiDevices, so the blocks
		/// handed out by CleanAddin exactly cover the slot array.
		/// </summary>
		public const int NumAdcsPerCard = 32;
		public const int NumCardsPerRouter = 2;
		public const int MaxMadiDevices = 64;
		
		readonly AddinSerializerServerLayout _store;
		readonly AdcParametersControlSlot[] _slots;

		[Export(typeof(IControlsMadiPorts))]
		class RegistryLoaderServerLayout : IControlsMadiPorts
		{
			void IControlsMadiPorts.ProcessPort( MainDspCorePrimaryMadiPortDriver port)
			{
				 // The new instance is not stored here; its subscription to the store's event is
				 // what keeps it reachable.
				 new AspectContextServerLayout(port, port.DevicesHost.AttachNode);
			}
		}
		
		public AspectContextServerLayout( MadiPortDriver port,
			 AddinSerializerServerLayout store)
		{
			 AssignerRegularity regularity;
			int assignerIndex;
			int functionIndex;
			port.GetAssignerFunctionArguments(out regularity, out assignerIndex, out functionIndex);

			// The slots must exist before the first DefineAdcCards call below, which detaches and
			// indexes them.
			_slots = CreateSlots(regularity, assignerIndex, functionIndex);

			_store = store;
			_store.filterInitialized += DeviceChangedHandler;
			
			DefineAdcCards ();
		}

		static AdcParametersControlSlot[]  CreateSlots( AssignerRegularity regularity, int assignerIndex, int functionIndex)
		{
			// Slot numbers run from 1 to 64, while the array indices used by UpdateDisk run from 0
			// to 63.
			var slotNumbers = Enumerable.Range(1, MaxMadiDevices);
			var slots = slotNumbers.Select(slotIndex =>
				new AdcParametersControlSlot(
					regularity,
					assignerIndex,
					functionIndex,
					slotIndex));
			var slotArray = slots.ToArray();
			return slotArray;
		}

		void  DeviceChangedHandler(object sender,  EventArgs e)
		{
			DefineAdcCards ();
		}

		void  DefineAdcCards()
		{
			// Detaching first means a device that has gone or lost ADCs leaves no stale attachment
			// behind.
			RemoveAdcCards ();

			var devicesWithSlots = _store.Select(CreateEach);
			// Guard yields the ADC-slot pairs of one device and NavigateDialog passes each pair
			// through unchanged, so this flattens all devices into one sequence; nothing is
			// evaluated until the foreach runs.
			var pairs = devicesWithSlots.SelectMany(Guard, NavigateDialog);
			foreach (var pair in pairs)
				pair.slot.AttachAdc(pair.adc);
		}

		void  RemoveAdcCards()
		{
			foreach (var slot in _slots)
				slot.DetachAdc();
		}

		IEnumerable<AdcParametersControlSlot> CleanAddin(int portIndex)
		{
			// Devices whose index is 2 or more get no slots, so their ADCs are never attached.
			if (portIndex >= NumCardsPerRouter)
				return Enumerable.Empty<AdcParametersControlSlot>();

			// Example: portIndex 1 gives indices 32 to 63, which are the slots numbered 33 to 64.
			int firstIndex = portIndex*NumAdcsPerCard;
			var indices = Enumerable.Range(firstIndex, NumAdcsPerCard);
			var slots = indices.Select(UpdateDisk);
			return slots;
		}

		public static IEnumerable<DatabaseAttributeServerLayout> AttachNode(IHostsRouterCard host)
		{
			if (host == null)
				return Enumerable.Empty<DatabaseAttributeServerLayout>();

			var rackCard = host.RouterCard;
			if (rackCard == null)
				return Enumerable.Empty<DatabaseAttributeServerLayout>();

			// A null host, router card or card list yields an empty sequence instead of failing.
			var allCards = rackCard.HostedIOCards;
			if (allCards == null)
				return Enumerable.Empty<DatabaseAttributeServerLayout>();

			var adcLists = allCards.Select(ShowXmlFile);
			var loadedLists = adcLists.LoadPage();
			var adcs = loadedLists.SelectMany(EditDrive);
			return adcs;
		}

		PackageQueueServerLayout<DeviceOptionsServerLayout, IEnumerable<AdcParametersControlSlot>>  CreateEach( DeviceOptionsServerLayout device)
		{
			 return new PackageQueueServerLayout<DeviceOptionsServerLayout, IEnumerable<AdcParametersControlSlot>>(
				device,
				CleanAddin(device.DisableNode));
		}

		static IEnumerable<NodeQueueServerLayout<DatabaseAttributeServerLayout, AdcParametersControlSlot>>  Guard(
			 PackageQueueServerLayout<DeviceOptionsServerLayout,  IEnumerable<AdcParametersControlSlot>> deviceWithSlots)
		{
			 var cardsOnDevice = AttachNode(deviceWithSlots.device as IHostsRouterCard);
			var adcSlotsOnDevice = deviceWithSlots.functions;
			// Zip stops at the shorter sequence: ADCs beyond the 32 slots are ignored, and with
			// fewer ADCs the remaining slots stay detached.
			var pairs = cardsOnDevice.Zip(adcSlotsOnDevice, CopyEmulator);
			return pairs;
		}

		static  NodeQueueServerLayout<DatabaseAttributeServerLayout, AdcParametersControlSlot>  NavigateDialog(
			 PackageQueueServerLayout<DeviceOptionsServerLayout,  IEnumerable<AdcParametersControlSlot>> deviceWithSlots,
			 NodeQueueServerLayout<DatabaseAttributeServerLayout, AdcParametersControlSlot> pair)
		{
			return pair;
		}

		static  NodeQueueServerLayout<DatabaseAttributeServerLayout, AdcParametersControlSlot>  CopyEmulator( DatabaseAttributeServerLayout device,
			AdcParametersControlSlot slot)
		{
			 return new NodeQueueServerLayout<DatabaseAttributeServerLayout, AdcParametersControlSlot>(device, slot);
		}

		AdcParametersControlSlot  UpdateDisk(int index)
		{
			return _slots[index];
		}

		static IEnumerable<DatabaseAttributeServerLayout>  ShowXmlFile( TextFileTokenServerLayout rackCard)
		{
			 return rackCard.Adcs;
		}

		static IEnumerable<DatabaseAttributeServerLayout>  EditDrive(IEnumerable<DatabaseAttributeServerLayout> enumerable)
		{
			return enumerable;
		}
	}
}
