/*
 * At bootstrap, associates the DSP audio, GPI and MIDI signal streamers with the local host's ID
 * in the signal type streamer registry. MEF creates one shared instance and supplies the registry
 * and all three streamers.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.DspIO;
using PRIRORA.GpiIO;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;

namespace ConsoleRouting {
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class SignalStreamerRegistration : ServerBootstrapComponent {
        [ImportingConstructor]
        private SignalStreamerRegistration(SignalTypeStreamerRegistry registry, DspAudioSignalStreamer dspStreamer, GpiSignalStreamer gpiIOStreamer, MidiSignalStreamer midiIOStreamer) {
            var localHostID = PRIRORA.SolraLor.NetManager.Instance.LocalId;
            // The streamers are associated one at a time, in the order DSP, GPI, MIDI.
            foreach (var item in new IStreamsSignalTypes[] { dspStreamer, gpiIOStreamer, midiIOStreamer })
            {
                registry.AssociateStreamerWithHost(localHostID, item);
            }
        }
    }
}
