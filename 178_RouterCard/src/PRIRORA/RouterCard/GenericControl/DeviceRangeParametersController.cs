/*
 * Holds 64 gain-control slots for one port and gives each device's ADCs a slot in that device's
 * own block of 32. The slots are built once, and all of them share the connection type and input
 * and output counts read from the port. The ADCs come from the router card that a device hosts,
 * taken from that card's hosted IO cards. On every change to the device collection, all slots are
 * detached and the whole mapping is rebuilt. The nested Builder creates one controller per port,
 * and the event subscription keeps the controller reachable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RouterCard.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.RouterCard.GenericControl
{
	/// <summary>
	/// Manages rack parameters for channels on devices.
	/// </summary>
	public class DeviceRangeParametersController
	{
		/// <summary>
		/// Each device owns a run of slots that starts at its index times 32, so device 1 owns
		/// slots 32 to 63.
		/// </summary>
		public const int ControlSlotsPerDevice = 32;
		public const int MaxDevices = 2;
		public const int ControlSlotCount = ControlSlotsPerDevice * MaxDevices;

		private readonly DeviceCollection devices;
		private readonly AdcParametersControlSlot[] controlSlots;

		private DeviceRangeParametersController(MadiPortDriver port, DeviceCollection devices)
		{
			AssignerRegularity functionsConnectionPointType;
			int functionsNumberOfInputs, functionsNumberOfOutputs;
			port.GetAssignerFunctionArguments(
				out functionsConnectionPointType,
				out functionsNumberOfInputs,
				out functionsNumberOfOutputs);
			// The port is queried before the slots exist, because every slot is built with the
			// same three arguments.
			controlSlots = CreateControlSlots(functionsConnectionPointType, functionsNumberOfInputs, functionsNumberOfOutputs);

			this.devices = devices;
			// The handler is subscribed before the first attach, so any later change to the
			// collection rebuilds the mapping.
			this.devices.CollectionChanged += OnDevicesCollectionChanged;
			AttachAdcs();
		}

		// Construct the 64 control slots.
		private static AdcParametersControlSlot[] CreateControlSlots(
			AssignerRegularity connectionPointType,
			int numberOfInputs,
			int numberOfOutputs)
		{
			// Range(1, 64) numbers the slots 1 to 64, while GetSlot looks them up by their
			// zero-based array position.
			return Enumerable
				.Range(1, ControlSlotCount)
				.Select(x => new AdcParametersControlSlot(connectionPointType, numberOfInputs, numberOfOutputs, x))
				.ToArray();
		}

		private void OnDevicesCollectionChanged(object sender, EventArgs e)
		{
			AttachAdcs();
		}

		private void AttachAdcs()
		{
			// Clearing every slot first means a slot whose device left, or whose device now has
			// fewer ADCs, ends up empty.
			DetachAdcs();

			// For each device, its slot block is zipped with its ADCs, and the pairs are flattened
			// into a single sequence.
			foreach (var assignment in devices
				.Select(GetDeviceSlots)
				.SelectMany(PairAdcsWithSlots, SelectAssignment))
			{
				assignment.slot.AttachAdc(assignment.adc);
			}
		}

		private void DetachAdcs()
		{
			foreach (var slot in controlSlots)
			{
				slot.DetachAdc();
			}
		}

		private static IEnumerable<AdcSlotPair<CardInput, AdcParametersControlSlot>> PairAdcsWithSlots(
			DeviceFunctionsPair<DeviceDriverBase, IEnumerable<AdcParametersControlSlot>> deviceSlots)
		{
			// Zip stops at the shorter sequence: with 10 ADCs, slots 11 to 32 of the block stay
			// empty, and with 40 ADCs, the last 8 get no slot. A device that isn't an
			// IHostsRouterCard yields no ADCs.
			return GetAttachableAdcs(deviceSlots.device as IHostsRouterCard)
				.Zip(deviceSlots.functions, CreateAssignment);
		}

		/// <summary>
		/// Any missing link (no host, no card, no hosted card list) gives an empty sequence.
		/// Otherwise the ADC lists of the hosted cards are joined in order.
		/// </summary>
		public static IEnumerable<CardInput> GetAttachableAdcs(IHostsRouterCard routerCardHost)
		{
			if (routerCardHost == null)
			{
				return Enumerable.Empty<CardInput>();
			}

			var card = routerCardHost.RouterCard;
			if (card == null)
			{
				return Enumerable.Empty<CardInput>();
			}

			var cards = card.HostedIOCards;
			if (cards == null)
			{
				return Enumerable.Empty<CardInput>();
			}

			return cards
				.Select(hostedCard => hostedCard.Adcs)
				.WhereNotNull().SelectMany(adcs => adcs);
		}

		private static AdcSlotPair<CardInput, AdcParametersControlSlot> CreateAssignment(
			CardInput adc,
			AdcParametersControlSlot slot)
		{
			return new AdcSlotPair<CardInput, AdcParametersControlSlot>(adc, slot);
		}

		/// <summary>
		/// Used as the result selector for SelectMany, it drops the device and keeps only the pair.
		/// </summary>
		private static AdcSlotPair<CardInput, AdcParametersControlSlot> SelectAssignment(
			DeviceFunctionsPair<DeviceDriverBase, IEnumerable<AdcParametersControlSlot>> deviceSlots,
			AdcSlotPair<CardInput, AdcParametersControlSlot> assignment)
		{
			return assignment;
		}

		private DeviceFunctionsPair<DeviceDriverBase, IEnumerable<AdcParametersControlSlot>> GetDeviceSlots(DeviceDriverBase device)
		{
			return new DeviceFunctionsPair<DeviceDriverBase, IEnumerable<AdcParametersControlSlot>>(
				device, GetSlotsForDeviceIndex(device.IndexOnHost));
		}

		private IEnumerable<AdcParametersControlSlot> GetSlotsForDeviceIndex(int deviceIndex)
		{
			// Indexes of 2 or more get no slots, so their ADCs stay unattached.
			if (deviceIndex >= MaxDevices)
			{
				return Enumerable.Empty<AdcParametersControlSlot>();
			}

			// For example, index 1 gives Range(32, 32), which is array positions 32 to 63. The
			// lookup is deferred until AttachAdcs enumerates it.
			return Enumerable.Range(deviceIndex * ControlSlotsPerDevice, ControlSlotsPerDevice).Select(GetSlot);
		}

		private AdcParametersControlSlot GetSlot(int slotIndex)
		{
			return controlSlots[slotIndex];
		}

		// Builds a rack of 64 control slots.
		public class Builder : IControlsMadiPorts
		{
			void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
			{
				// The controller isn't stored here; it is held only by its CollectionChanged
				// subscription.
				new DeviceRangeParametersController(port, port.DevicesHost.HostedDevices);
			}
		}
	}
}
