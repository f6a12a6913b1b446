using System;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.MidiIO
{
    /// <summary>
    /// Registry of MIDI sources and destinations. For driver-independent management of signal feeds
    /// </summary>
    public class MidiIoRegistry : RoutableIORegistry<IMidiSource, IMidiDest>
    {
        private readonly Registry<IMidiSource> _Sources;
        private readonly Registry<IMidiDest> _Dests;

        internal MidiIoRegistry() : base(Signals.Midi)
        {
            // Both registries share the one domains manager taken from the imported core
            // components when the instance is first made.
            DomainsManager domains = CoreComponentsImporter.DomainsManager;
            _Sources = new Registry<IMidiSource>(domains);
            _Dests = new Registry<IMidiDest>(domains);
        }

        /// <summary>
        /// Lazy gives thread-safe creation on first use of Instance.
        /// </summary>
        private static readonly Lazy<MidiIoRegistry> mRegistryHolder = new Lazy<MidiIoRegistry>(() => new MidiIoRegistry());

        /// <summary>
        /// Singleton instance of the MIDI filter-switch
        /// </summary>
        public static MidiIoRegistry Instance => mRegistryHolder.Value;

        public override Registry<IMidiSource> Sources => _Sources;

        public override Registry<IMidiDest> Dests => _Dests;
    }
}
