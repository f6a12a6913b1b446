/*
 * When built by composition, links the DSP audio, GPI and MIDI signal streamers to the local host
 * in the shared streamer registry. All four collaborators come in through the importing
 * constructor, and the association happens there, so nothing else has to be called.
 */
using System.ComponentModel.Composition;
using PRIRORA.DspIO;
using PRIRORA.GpiIO;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.ConsoleRouting
{
    /// <summary>
    ///     Associates various streamers with the local Host object.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class HostStreamerRegistration : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private HostStreamerRegistration(SignalTypeStreamerRegistry streamersRegistry, DspAudioSignalStreamer dspAudioMixerStreamer,
                                GpiSignalStreamer gpiStreamer, MidiSignalStreamer midiStreamer)
        {
            // The local host ID is read once and used for all three associations.
            var id = NetManager.Instance.LocalId;

            foreach (var streamer in new IStreamsSignalTypes[] {dspAudioMixerStreamer, gpiStreamer, midiStreamer})
            {
                streamersRegistry.AssociateStreamerWithHost(id, streamer);
            }
        }
    }
}
