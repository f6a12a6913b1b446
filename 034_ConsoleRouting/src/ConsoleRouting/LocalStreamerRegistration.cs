/*
 * Associates the audio, GPI and MIDI signal streamers with the local host in the streamer
 * registry. This happens at construction, when the composition container builds this shared
 * bootstrap part and injects its four dependencies.
 */
using PRIRORA.DspIO;
using PRIRORA.GpiIO;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;


namespace ConsoleRouting
{
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class LocalStreamerRegistration : ServerBootstrapComponent
	{
		[ImportingConstructor]
		private LocalStreamerRegistration(
			SignalTypeStreamerRegistry   registrar,
			DspAudioSignalStreamer audioStreamer,
			GpiSignalStreamer      gpiStreamer,
			MidiSignalStreamer     midiStreamer)
		{
			var localId = NetManager.Instance.LocalId;
			var streamers = new IStreamsSignalTypes[]{
				audioStreamer, gpiStreamer, midiStreamer};

			// Each streamer is registered against the same local host id, with one call per signal
			// type.
			foreach( var streamer in streamers )
				registrar.AssociateStreamerWithHost(localId, streamer);
		}
	}
}
