/*
 * Holds the MIDI source and dest registries as one shared MEF part, passing the MIDI signal to the
 * base. Both registries are created once in the constructor from the same imported domains manager
 * and returned as they are through the overrides.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.MidiIO {
	[Export]
	[PartCreationPolicy (CreationPolicy.Shared)]
	public class MidiIORegistry : RoutableIORegistry <IMidiSource, IMidiDest> {

		private readonly Registry <IMidiSource> sources;
		private readonly Registry <IMidiDest> dests;

		[ImportingConstructor]
		public MidiIORegistry ([Import] DomainsManager domainsManager) : base (Signals.MidiSignal) {
			this.sources = new Registry<IMidiSource>(domainsManager);
			this.dests = new Registry<IMidiDest>(domainsManager);
		}

		public override Registry<IMidiSource> Sources { get { return sources; } }
		public override Registry <IMidiDest> Dests { get { return dests; } }
	}
}
