/*
 * Builds the digital IO for a slot, with QueueTreeConditionSet inputs and SymbolConditionSet
 * outputs, each created from the slot and the base builder's InputCount or OutputCount.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
	internal sealed class DigitalIOBuilder : AudioDeviceIOBuilder<QueueTreeConditionSet, SymbolConditionSet>
	{
		public DigitalIOBuilder()
		{
		}

		protected override IEnumerable<QueueTreeConditionSet> BuildInputChannels(Slot slot)
		{
			return QueueTreeConditionSet.RebuildDeviceAndPublishAssistant(slot, InputCount);
		}

		protected override IEnumerable<SymbolConditionSet> BuildOutputChannels(Slot slot)
		{
			return SymbolConditionSet.RebuildDeviceAndPublishAssistant(slot, OutputCount);
		}
	}
}
