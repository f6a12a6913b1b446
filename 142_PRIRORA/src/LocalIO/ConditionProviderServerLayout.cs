/*
 * Creates sixteen ADC control slots for a card index and attaches each one to the card's ADC at
 * the same position. Zip pairs slots and ADCs in order and stops at the shorter sequence, so
 * surplus slots or surplus ADCs are left unattached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard.GenericControl;
using IOCard;

namespace LocalIO
{
	internal sealed class ConditionProviderServerLayout
	{
		public ConditionProviderServerLayout(TextFileTokenServerLayout card, int index)
      {
         var adcSlots = CreateSlots(index);
         foreach(var adcArgs in adcSlots.Zip(card.Adcs, PairSlot))
           adcArgs.slot.AttachAdc(adcArgs.adc);
      }

		static private IEnumerable<AdcParametersControlSlot> CreateSlots(int index)
		{
			var slotFactory = new SlotFactory { index = index };
			
			// Slot numbers run 1 to 16, so the card's first ADC lands on slot 1 and its sixteenth
			// on slot 16.
			return Enumerable.Range(1, 16)
				.Select(slotFactory.Create);
		}

		static private SolutionScopeServerLayout<AdcParametersControlSlot, DatabaseAttributeServerLayout> PairSlot(AdcParametersControlSlot slot, DatabaseAttributeServerLayout adc)
		{
			return new SolutionScopeServerLayout<AdcParametersControlSlot, DatabaseAttributeServerLayout>(slot, adc);
		}

		private sealed class SlotFactory
		{
			public int index;
			
			public AdcParametersControlSlot Create(int adcNumber)
			{
				return new AdcParametersControlSlot(AssignerRegularity.Blackout, this.index, 0, adcNumber);
			}
		}
	}
}
