using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.DspIO;
using PRIRORA.GpiIO;
using PRIRORA.MidiIO;

namespace ConsoleRouting
{
    /// <summary>
    /// Export that associates the DSP, GPI and MIDI signal streamers with the local host at startup.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class LocalStreamerRegistration : ServerBootstrapComponent
    {
        #region APPLICATION STARTUP METHODS

        /// <summary>
        /// Runs once at composition; all three streamers are tied to the local host id, none to
        /// remote hosts.
        /// </summary>
        [ImportingConstructor]
        private LocalStreamerRegistration(SignalTypeStreamerRegistry streamerRegistry,
                                          DspAudioSignalStreamer dspStreamer, GpiSignalStreamer gpiStreamer,
                                          MidiSignalStreamer midiStreamer)
        {
            // Associate dynamic streamers with the local node.
            HostID source = NetManager.Instance.LocalId;

            // Registration order is DSP, GPI, then MIDI.
            foreach (IStreamsSignalTypes iStreamer in new IStreamsSignalTypes[] {dspStreamer, gpiStreamer, midiStreamer})
            {
                streamerRegistry.AssociateStreamerWithHost(source, iStreamer);
            }
        }

        #endregion
    }
}
