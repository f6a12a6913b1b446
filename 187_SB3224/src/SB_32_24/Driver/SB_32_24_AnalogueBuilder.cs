/*
 * Supplies an audio IO builder with SB 32.24 analogue input and output channels for a slot.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    /// <summary>
    /// SB 32.24 analogue channel builder
    /// </summary>
    internal sealed class SB_32_24_AnalogueBuilder : AudioDeviceIOBuilder<SB_32_24_AnalogueInput, SB_32_24_AnalogueOutput>
	{
		public SB_32_24_AnalogueBuilder() { }

		protected override IEnumerable<SB_32_24_AnalogueInput> BuildInputChannels( Slot slot )
		{
			// Both directions pass the same first argument of 1 and differ only in count, which
			// comes from this builder's InputCount or OutputCount and not from the slot.
			return SB_32_24_AnalogueInput.Create( slot, 1, this.InputCount );
		}

		protected override IEnumerable<SB_32_24_AnalogueOutput> BuildOutputChannels( Slot slot )
		{
			return SB_32_24_AnalogueOutput.Create( slot, 1, this.OutputCount );
		}
	}
}
