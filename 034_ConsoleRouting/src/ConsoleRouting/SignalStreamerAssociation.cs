/*
 * Associates the DSP audio, GPI and MIDI signal streamers with the local host in the signal type
 * streamer registry, once, when composition creates this shared bootstrap component.
 */
using System.ComponentModel.Composition;
using PRIRORA.DspIO;
using PRIRORA.GpiIO;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib.Platform.Composition;

namespace ConsoleRouting
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SignalStreamerAssociation : ServerBootstrapComponent
    {
        #region Constructors

        [ImportingConstructor]
        private SignalStreamerAssociation(SignalTypeStreamerRegistry signalTypeStreamerRegistry, DspAudioSignalStreamer dspAudioSignalStreamer, GpiSignalStreamer gpiSignalStreamer,
                                  MidiSignalStreamer midiSignalStreamer)
        {
            var localHostId = NetManager.Instance.LocalId;
            // The three streamers are associated one after another against the same local host id;
            // no result of the association is checked.
            foreach (var streamer in new IStreamsSignalTypes[] {dspAudioSignalStreamer, gpiSignalStreamer, midiSignalStreamer})
            {
                signalTypeStreamerRegistry.AssociateStreamerWithHost(localHostId, streamer);
            }
        }

        #endregion Constructors
    }
}
