/*
 * Runs at server bootstrap as a single shared component. It registers the injected DSP audio, GPI
 * and MIDI signal streamers with the streamer registry, each against the local host's ID only. No
 * streamer is associated with any other host.
 */
using System.ComponentModel.Composition;
using PRIRORA.DspIO;
using PRIRORA.GpiIO;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace ConsoleRouting
{
    /// <summary>
    /// Exported as a bootstrap component so the container builds it; all of its work happens in the
    /// constructor.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FileConverter : ServerBootstrapComponent
    {
        [ImportingConstructor]
        FileConverter(
            SignalTypeStreamerRegistry registry,
            DspAudioSignalStreamer dspAudioSignalStreamer,
            GpiSignalStreamer gpiSignalStreamer,
            MidiSignalStreamer midiSignalStreamer)
        {
            // Read once before the loop so all three streamers get the same host ID.
            var localServerId = NetManager.Instance.LocalId;
            foreach (var streamsSignalTypes in new IStreamsSignalTypes[]
                                                   {
                                                       dspAudioSignalStreamer,
                                                       gpiSignalStreamer,
                                                       midiSignalStreamer
                                                   })
            {
                // Associate all signal type streamers with the local host
                // (we're not interested in foreign hosts in this application).
                registry.AssociateStreamerWithHost(localServerId, streamsSignalTypes);
            }
        }
    }
}
