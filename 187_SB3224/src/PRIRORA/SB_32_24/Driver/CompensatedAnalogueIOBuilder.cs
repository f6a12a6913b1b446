/*
 * Builds the compensated analogue IO for a slot, like the plain analogue builder except that
 * inputs are PaneListConditionSet channels; outputs still use CommandCollectionConditionSet, each
 * built from the slot and the base's InputCount or OutputCount.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
	internal sealed class CompensatedAnalogueIOBuilder : AudioDeviceIOBuilder<PaneListConditionSet, CommandCollectionConditionSet>
	{
		public CompensatedAnalogueIOBuilder()
		{
		}

		protected override IEnumerable<PaneListConditionSet> BuildInputChannels(Slot slot)
		{
			return PaneListConditionSet.RebuildDeviceAndPublishAssistant(slot, InputCount);
		}

		protected override IEnumerable<CommandCollectionConditionSet> BuildOutputChannels(Slot slot)
		{
			return CommandCollectionConditionSet.RebuildDeviceAndPublishAssistant(slot, OutputCount);
		}
	}
}
