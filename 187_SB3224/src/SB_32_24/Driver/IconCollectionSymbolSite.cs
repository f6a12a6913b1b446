/*
 * Builds a slot's audio I/O from ComponentQueueSymbolSite inputs and EmulatorFactorySymbolSite
 * outputs.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Implements a builder for IllumNode and AuxOutput objects.
	/// </summary>
	internal sealed class IconCollectionSymbolSite : AudioDeviceIOBuilder<ComponentQueueSymbolSite, EmulatorFactorySymbolSite>
	{
		/// <summary>
		/// Inputs are numbered from 1 to InputCount and outputs from 1 to OutputCount, as in the
		/// other audio builders.
		/// </summary>
		protected override IEnumerable<ComponentQueueSymbolSite> BuildInputChannels(Slot slot)
		{
			return ComponentQueueSymbolSite.LoadBuilderAndSaveStream(slot, 1, InputCount);
		}

		protected override IEnumerable<EmulatorFactorySymbolSite> BuildOutputChannels(Slot slot)
		{
			return EmulatorFactorySymbolSite.LoadBuilderAndSaveStream(slot, 1, OutputCount);
		}
	}
}
