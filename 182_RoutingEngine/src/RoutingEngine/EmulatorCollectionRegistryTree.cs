using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Interfaces;
using PRIRORA.SolraLor.Templates;

namespace PRIRORA.RoutingEngine {
	/// <summary>
	/// Holds the sources and destinations affected by a link status change.
	/// </summary>
	public class EmulatorCollectionRegistryTree {
		IEnumerable<DomainName> sources;
		IEnumerable<DomainName> destinations;
		DomainName clientName;
		Layers layer;
		bool replace;

		/// <summary>
		/// Creates an arguments object for a link status change.
		/// </summary>
		/// <param name="sources">The sources of the link status change.</param>
		/// <param name="destinations">The destinations of the link status change.</param>
		public EmulatorCollectionRegistryTree(IEnumerable<DomainName> sources, IEnumerable<DomainName> destinations) {
			// Both collections are stored as given, so later changes to them show through these
			// properties.
			Sources = sources;
			Destinations = destinations;
			// Every new instance starts at the ConnectionParameters layer until Layer is set.
			Layer = Layers.ConnectionParameters;
		}

		/// <summary>
		/// Holds the list of sources for the link status change.
		/// </summary>
		public IEnumerable<DomainName> Sources {
			get { return sources; }
			private set { sources = value; }
		}

		/// <summary>
		/// Holds the list of destinations for the link status change.
		/// </summary>
		public IEnumerable<DomainName> Destinations {
			get { return destinations; }
			private set { destinations = value; }
		}

		public DomainName ClientName {
			get { return clientName; }
			set { clientName = value; }
		}

		public Layers Layer {
			get { return layer; }
			set { layer = value; }
		}

		public bool Replace {
			get { return replace; }
			set { replace = value; }
		}
	}
}
