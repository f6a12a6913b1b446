/*
 * Runs once at bootstrap. It associates the DSP audio, GPI and MIDI signal streamers with the
 * local host in the streamer registry, in that order, so that the three signal types can be
 * streamed from this host.
 */
using System.ComponentModel.Composition;

using PRIRORA.DspIO;
using PRIRORA.GpiIO;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib.Composition;
namespace ConsoleRouting
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class SignalStreamerRegistration : IServerBootstrapComponent
	{
		[ImportingConstructor]
		private SignalStreamerRegistration(NetManager netManager, SignalTypeStreamerRegistry streamerRegistry, DspAudioSignalStreamer dspStreamer, GpiSignalStreamer gpiStreamer, MidiSignalStreamer midiStreamer)
		{
			HostID localId = netManager.LocalId;
			IStreamsSignalTypes[] array = new IStreamsSignalTypes[]
			{
				dspStreamer,
				gpiStreamer,
				midiStreamer
			};
			for (int i = 0; i < array.Length; i++)
			{
				IStreamsSignalTypes streamer = array[i];
				streamerRegistry.AssociateStreamerWithHost(localId, streamer);
			}
		}
	}
}
