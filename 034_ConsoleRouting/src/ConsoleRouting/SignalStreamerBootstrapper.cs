using System.ComponentModel.Composition;
using PRIRORA.DspIO;
using PRIRORA.GpiIO;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib.Composition;

namespace ConsoleRouting
{
    /// <summary>
    /// Associates the DSP audio, GPI and MIDI signal streamers with the local host.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class SignalStreamerBootstrapper : ServerBootstrapComponent
    {
        #region Constructors 

        /// <summary>
        /// Associates each of the given signal streamers with the local host.
        /// </summary>
        [ImportingConstructor]
        private SignalStreamerBootstrapper(
            SignalTypeStreamerRegistry registry,
            DspAudioSignalStreamer dspAudioStreamer,
            GpiSignalStreamer gpiStreamer,
            MidiSignalStreamer midiStreamer)
        {
            HostID e = NetManager.Instance.LocalId;
            // Each of the three streamers is associated with the local host once, when the shared
            // part is composed.
            IStreamsSignalTypes[] k = new IStreamsSignalTypes[3] {
                dspAudioStreamer, 
                gpiStreamer, 
                midiStreamer
            };
            foreach (IStreamsSignalTypes m in k)
                registry.AssociateStreamerWithHost(e, m);
        }
        
        #endregion Constructors 
    }
}
