/*
 * Applies the base class's redundancy rule to the shared MADI buffer cards controller, using the
 * console's sample rate status. Constructing it sets the initial state and subscribes to that
 * controller's events through the base constructor.
 */
using System.ComponentModel.Composition;
using PRIRORA.Madi.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof (IServerBootstrapComponent))]
	internal sealed class MadiBufferCardsRedundancyEnforcer : MadiRedundancyEnforcer, IServerBootstrapComponent
	{
		[ImportingConstructor]
		private MadiBufferCardsRedundancyEnforcer(GlobalMadiBufferCardsController madiBufferCardsController, ConsoleSampleRateStatus sampleRateStatus) : base(madiBufferCardsController, sampleRateStatus)
		{ }
	}
}
