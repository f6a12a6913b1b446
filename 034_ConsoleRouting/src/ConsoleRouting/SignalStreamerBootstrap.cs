/*
 * Registers the DSP audio, GPI and MIDI signal streamers for the local host at server start-up.
 * The composition container creates one shared instance and supplies the registry and all three
 * streamers to the importing constructor. All of the work happens in that constructor, so the
 * associations are made once, when the part is composed.
 */
namespace ConsoleRouting
{
	/// <summary>
	///   A component that is loaded when the server starts and associates the signal
	///   streamers with the local host.
	/// </summary>
	[System.ComponentModel.Composition.PartCreationPolicy (
		System.ComponentModel.Composition.CreationPolicy.Shared
		)]
	[System.ComponentModel.Composition.Export (
		typeof (PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent)
		)]
	internal sealed class SignalStreamerBootstrap : PRIRORA.UtilsLib.Platform.Composition.ServerBootstrapComponent
	{
		#region Construction

		[System.ComponentModel.Composition.ImportingConstructor()]
		private SignalStreamerBootstrap (
			PRIRORA.RoutingEngine.Streaming.SignalTypeStreamerRegistry streamerRegistry,
			PRIRORA.DspIO.DspAudioSignalStreamer dspAudioStreamer,
			PRIRORA.GpiIO.GpiSignalStreamer gpiStreamer,
			PRIRORA.MidiIO.MidiSignalStreamer midiStreamer
			)
		{
			PRIRORA.SolraLor.HostID localId =
				PRIRORA.SolraLor.NetManager.Instance.LocalId;
			PRIRORA.RoutingEngine.Streaming.IStreamsSignalTypes[] streamers =
				new PRIRORA.RoutingEngine.Streaming.IStreamsSignalTypes[] {
					dspAudioStreamer, gpiStreamer, midiStreamer
				};
			// Each streamer is associated with the same local host ID, in the order audio, GPI,
			// MIDI.
			foreach (PRIRORA.RoutingEngine.Streaming.IStreamsSignalTypes streamer in streamers)
			{
				streamerRegistry.AssociateStreamerWithHost (
					localId, streamer
					);
			}
		}

		#endregion Construction
	}
}
