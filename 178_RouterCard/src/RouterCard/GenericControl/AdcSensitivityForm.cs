/*
 * Builds 64 ADC control slots for a MADI port and fills them with the ADCs that the port's devices
 * host, giving each device a block of 32 slots chosen by its index on the host. Every time the
 * port event fires, all slots are detached and the mapping is rebuilt. Each device is paired with
 * its slot block, its hosted ADCs are zipped with those slots in order, and each slot is attached
 * to its ADC. A MEF export creates one form for each processed port.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using IOCard;
using PRIRORA.IODevice;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl;

namespace RouterCard.GenericControl
{
	/// <summary>
	/// Connects the ADC gain slots of a MADI port to the ADCs of the IO cards
	/// hosted by the router cards on that port.
	/// </summary>
	internal sealed class AdcSensitivityForm
	{
		#region Constants ========================================================

		/// <summary>
		/// SlotCount equals SlotsPerCard times CardCount. Card 0 uses array entries 0 to 31, and
		/// card 1 uses entries 32 to 63.
		/// </summary>
		public const int SlotsPerCard = 32;
		public const int CardCount = 2;
		public const int SlotCount = 64;

		#endregion

		private readonly ActivatorContextRegistryTree port;
		private readonly AdcParametersControlSlot[] registeredSlots;

		#region Maintenance ======================================================

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="commonData">The MADI port driver this UI is hosting.</param>
		/// <param name="port">The devices on the port this UI is hosting.</param>
		public AdcSensitivityForm(MadiPortDriver commonData, ActivatorContextRegistryTree port)
		{
			commonData.GetAssignerFunctionArguments(out AssignerRegularity assignerRegularity,
				out int option, out int card);
			// The slots are numbered 1 to 64 and built only once. Later events only reattach ADCs
			// to them.
			registeredSlots = CreateSlots(assignerRegularity, option, card);
			this.port = port;
			// The handler reruns AttachAdcs, so the whole mapping is rebuilt each time this event
			// fires.
			this.port.categoryID += port_DevicesChanged;
			AttachAdcs();
		}

		private static AdcParametersControlSlot[] CreateSlots(
			AssignerRegularity assignerRegularity, int option, int card)
		{
			return (from i in Enumerable.Range(1, SlotCount)
				select new AdcParametersControlSlot(assignerRegularity, option, card, i)).ToArray();
		}


		private void port_DevicesChanged(object sender, EventArgs e) { AttachAdcs(); }


		private void AttachAdcs()
		{
			// Every slot is cleared first, so a slot ends up empty when its device has gone or has
			// fewer ADCs.
			DetachAdcs();

			IEnumerable<DatabaseTypeRegistryTree<ContextLayoutRegistryTree, IEnumerable<AdcParametersControlSlot>>>
				devicesWithSlots = port.Select(PairWithSlots);

			// Zip stops at the shorter sequence. A device with 40 ADCs fills its 32 slots and
			// leaves 8 ADCs unassigned.
			IEnumerable<TextFileAttributeRegistryTree<EmulatorTreeRegistryTree, AdcParametersControlSlot>>
				adcsWithSlots = devicesWithSlots.SelectMany(ZipAdcsWithSlots, (device, pair) => pair);

			foreach (TextFileAttributeRegistryTree<EmulatorTreeRegistryTree, AdcParametersControlSlot> input
				in adcsWithSlots)
			{
				input.slot.AttachAdc(input.adc);
			}
		}


		private void DetachAdcs()
		{
			foreach (AdcParametersControlSlot input in registeredSlots) input.DetachAdc();
		}


		/// <summary>
		/// An index of 2 or more yields no slots, so the ADCs on that device are not shown.
		/// </summary>
		private IEnumerable<AdcParametersControlSlot> SlotsForCard(int card)
				=> card >= CardCount
			? Enumerable.Empty<AdcParametersControlSlot>()
			: Enumerable.Range(card * SlotsPerCard, SlotsPerCard)
				.Select(input => registeredSlots[input]);


		/// <summary>
		/// Returns an empty sequence when the port, its router card or the hosted card array is
		/// null. Otherwise it flattens the ADC collections of the hosted cards.
		/// </summary>
		public static IEnumerable<EmulatorTreeRegistryTree>
			GetHostedAdcs(IHostsRouterCard port)
		{
			if (port is null) return Enumerable.Empty<EmulatorTreeRegistryTree>();
			Card041 card = port.RouterCard;
			if (card is null) return Enumerable.Empty<EmulatorTreeRegistryTree>();
			AddinLoaderRegistryTree[] cards1 = card.HostedIOCards;
			if (cards1 is null)
				return Enumerable.Empty<EmulatorTreeRegistryTree>();
			return Utils.ProcessEventArgsStubLoader.TestStream(cards1.Select(c => c.Adcs))
				.SelectMany(adcs => adcs);
		}


		private DatabaseTypeRegistryTree<ContextLayoutRegistryTree, IEnumerable<AdcParametersControlSlot>>
			PairWithSlots(ContextLayoutRegistryTree p)
		{
			return new DatabaseTypeRegistryTree<ContextLayoutRegistryTree,
				IEnumerable<AdcParametersControlSlot>>(p, SlotsForCard(p.IndexOnHost));
		}


		private static IEnumerable<TextFileAttributeRegistryTree<EmulatorTreeRegistryTree,
			AdcParametersControlSlot>>
			ZipAdcsWithSlots(DatabaseTypeRegistryTree<ContextLayoutRegistryTree,
			IEnumerable<AdcParametersControlSlot>> deviceWithSlots)
		{
			// A device that does not implement IHostsRouterCard becomes null here, and
			// GetHostedAdcs turns that into no ADCs.
			IEnumerable<EmulatorTreeRegistryTree> adcs =
				GetHostedAdcs(deviceWithSlots.device as IHostsRouterCard);
			return adcs.Zip(deviceWithSlots.functions,
				(ad, hg) => new TextFileAttributeRegistryTree<EmulatorTreeRegistryTree,
					AdcParametersControlSlot>(ad, hg));
		}
		#endregion

		[Export(typeof(IControlsMadiPorts))]
		private class MadiPortsController : IControlsMadiPorts
		{
			#region IControlsMadiPorts Members

			void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver driver)
			{
				// The form is not stored anywhere. The handler it subscribes on the port keeps it
				// reachable.
				new AdcSensitivityForm(driver, ((IconStackRegistryTree)driver.DevicesHost).CheckMenuItem);
			}
			#endregion
		}
	}
}
