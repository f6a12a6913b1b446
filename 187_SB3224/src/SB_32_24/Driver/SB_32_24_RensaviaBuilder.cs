/*
 * Supplies an audio IO builder with SB 32.24 RENSAVIA network input and output channels for a
 * slot; SB_32_24_DeviceDriver returns it as its Rensavia channels builder.
 */
using PRIRORA.WelveZo;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Defines a builder for SB 32.24 device RENSAVIA (digital) network channels.
	/// </summary>
	internal sealed class SB_32_24_RensaviaBuilder : AudioDeviceIOBuilder<SB_32_24_InputRensavia, SB_32_24_OutputRensavia>
	{
		public SB_32_24_RensaviaBuilder() { }

		protected override IEnumerable<SB_32_24_InputRensavia> BuildInputChannels( Slot slot )
		{
			// Both sides pass 1 as the first number, with counts taken from this builder's
			// InputCount and OutputCount.
			return SB_32_24_InputRensavia.Create( slot, 1, this.InputCount );
		}

		protected override IEnumerable<SB_32_24_OutputRensavia> BuildOutputChannels( Slot slot )
		{
			return SB_32_24_OutputRensavia.Create( slot, 1, this.OutputCount );
		}
	}
}
