/*
 * Builds the analogue audio IO for a slot, with PathServiceConditionSet input channels and
 * CommandCollectionConditionSet output channels, each created from the slot and the base builder's
 * InputCount or OutputCount.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
	internal sealed class AnalogueIOBuilder : AudioDeviceIOBuilder<PathServiceConditionSet, CommandCollectionConditionSet>
	{
		public AnalogueIOBuilder()
		{
		}

		protected override IEnumerable<PathServiceConditionSet> BuildInputChannels(Slot slot)
		{
			return PathServiceConditionSet.RebuildDeviceAndPublishAssistant(slot, InputCount);
		}

		protected override IEnumerable<CommandCollectionConditionSet> BuildOutputChannels(Slot slot)
		{
			return CommandCollectionConditionSet.RebuildDeviceAndPublishAssistant(slot, OutputCount);
		}
	}
}
