/*
 * Builds a slot's audio I/O: AssistantFactorySymbolSite inputs and EmulatorFactorySymbolSite
 * outputs. It is the audio builder used by CommandEditorSymbolSite.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;


namespace SB_32_24.Driver
{
	/// <summary>
	/// Implementation of a builder for AudioChannelRoutingMatrix objects.
	/// </summary>
	internal sealed class DomainDesignerSymbolSite : AudioDeviceIOBuilder<AssistantFactorySymbolSite, EmulatorFactorySymbolSite>
	{
		/// <summary>
		/// Channels are numbered from 1 up to InputCount, and from 1 up to OutputCount for outputs.
		/// </summary>
		protected override IEnumerable<AssistantFactorySymbolSite> BuildInputChannels(Slot slot)
		{ return AssistantFactorySymbolSite.LoadBuilderAndSaveStream(slot, 1, InputCount); }

		protected override IEnumerable<EmulatorFactorySymbolSite> BuildOutputChannels(Slot slot)
		{ return EmulatorFactorySymbolSite.LoadBuilderAndSaveStream(slot, 1, OutputCount); }
	}
}
