/*
 * Builds SB 32.24 channels for a slot, pairing basic analogue inputs with the same
 * SB_32_24_AnalogueOutput type the full analogue builder uses.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
	/// <summary>
	/// SB 32.24 basic analogue channel builder
	/// </summary>
	internal sealed class SB_32_24_BasicAnalogueBuilder : AudioDeviceIOBuilder<SB_32_24_BasicAnalogueInput, SB_32_24_AnalogueOutput>
	{
		public SB_32_24_BasicAnalogueBuilder() { }

		protected override IEnumerable<SB_32_24_BasicAnalogueInput> BuildInputChannels( Slot slot )
		{
			// The counts come from this builder's InputCount and OutputCount, and both sides pass
			// 1 as the first number.
			return SB_32_24_BasicAnalogueInput.Create( slot, 1, this.InputCount );
		}

		protected override IEnumerable<SB_32_24_AnalogueOutput> BuildOutputChannels( Slot slot )
		{
			return SB_32_24_AnalogueOutput.Create( slot, 1, this.OutputCount );
		}
	}
}
