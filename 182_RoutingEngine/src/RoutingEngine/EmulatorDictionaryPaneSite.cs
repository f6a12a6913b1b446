using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine {
    /// <summary>Emulation dictionary entry.
    ///
    /// A pair of network addresses which determines whether an emulator should
    /// intercept packets traveling between those addresses.
    /// </summary>
    class EmulatorDictionaryPaneSite {
        /// <summary>Source address.</summary>
        public OptionsContextPaneSite Source { get; private set; }
        /// <summary>Destination address.</summary>
        public OptionsContextPaneSite Dest { get; private set; }
        /// <summary>True iff packets from Source to Dest should be intercepted.</summary>
        public bool AttachAssistant {
            // Both ends must be set and both must carry SymbolFactoryPaneSite.currentOptions; one
            // unset end or any other choice yields false.
            get {
                // Read each property once, so the null check and the comparison see the same
                // objects.
                var source = Source; var dest = Dest;
                if (source == null || dest == null) return false;
                return source.Result == SymbolFactoryPaneSite.currentOptions &&
                    dest.Result == SymbolFactoryPaneSite.currentOptions;
            }
        }
        /// <summary>
        /// Each segment is zipped from the start of the whole emulator path, so every segment gets
        /// its own pairs. Each zip stops at the shorter sequence, and a missing node never produces
        /// an entry.
        /// </summary>
        public static IEnumerable<EmulatorDictionaryPaneSite> DisconnectServer(ActivatorServicePaneSite emulator, NodeSetPaneSite rt) {
            // Zip each route segment with the whole emulator path; the emulator node is the source.
            return rt.Addresses.SelectMany(
                b => b.Zip(emulator.FlattenedAddresses,
                    (bn, en) => new EmulatorDictionaryPaneSite() { Source = en, Dest = bn }));
        }
        /// <summary>
        /// Segments pair by position. Extra segments on either side are dropped, and within a
        /// segment pairing stops at the shorter one.
        /// </summary>
        public static IEnumerable<EmulatorDictionaryPaneSite> AttachContext(ActivatorServicePaneSite emulator, NodeSetPaneSite rt) {
            var self = emulator.Addresses;
            var route = rt.Addresses;
            // For each pair of segments, zip those segments together.
            return self.Zip(route, (es, rs) =>
                es.Zip(rs,
                    (pn, rn) => new EmulatorDictionaryPaneSite() { Source = pn, Dest = rn }))
            // Next, flatten all emulator dictionary entries across all segments.
            .SelectMany(p => p);
        }
        public static IEnumerable<EmulatorDictionaryPaneSite> CloseConfig(ActivatorServicePaneSite emulator, NodeSetPaneSite rt) {
            // Create one emulator dictionary entry for each pair of corresponding nodes.
            var self = emulator.FlattenedAddresses;
            var route = rt.FlattenedAddresses;
            // Pairs nodes by position across both flattened paths. The output is as long as the
            // shorter path, and is empty if either path is empty.
            return self.Zip(route, (pn, rn) => new EmulatorDictionaryPaneSite() { Source = pn, Dest = rn });
        }
        /// <summary>Create emulator dictionary entries from two paths.</summary>
        /// <param name="emulator">The emulator path.</param>
        /// <param name="rt">The route.</param>
        public static IEnumerable<EmulatorDictionaryPaneSite> DisableNode(ActivatorServicePaneSite emulator, NodeSetPaneSite rt) {
            // Uses node-by-node pairing.
            return EmulatorDictionaryPaneSite.CloseConfig(emulator, rt);
        }
    }
}
