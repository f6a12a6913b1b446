using System.Collections.Generic;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Leg data includes leg description and the ports this leg is
	/// connected to.
	/// </summary>
	public class BuilderListServerLayout
	{
		/// <summary>
		/// Source port.
		/// </summary>
		private IEnumerable<PRIRORA.SolraLor.DomainName> sources;

		/// <summary>
		/// Destination port.
		/// </summary>
		private IEnumerable<PRIRORA.SolraLor.DomainName> destinations;

		/// <summary>
		/// Leg description.
		/// </summary>
		private PRIRORA.SolraLor.DomainName clientName;
		/// <summary>
		/// Layers that the Leg sits on.
		/// </summary>
		private PRIRORA.SolraLor.Layers layer;

		/// <summary>
		/// <see cref="Replace"/>.
		/// </summary>
		private bool replace;
		/// <summary>
		/// Instantiates a new Leg data class.
		/// </summary>
		/// <param name="sourcePort">The source port this leg is connected to.</param>
		/// <param name="destinationPort">The destination port this leg is connected to.</param>
		public BuilderListServerLayout(IEnumerable<PRIRORA.SolraLor.DomainName> sourcePort, IEnumerable<PRIRORA.SolraLor.DomainName> destinationPort)
		{
			// The sequences are kept as given, not copied, so later changes to the caller's
			// collections show through.
			this.Sources = sourcePort;
			this.Destinations = destinationPort;
			// New legs start on layer L2 until Layer is set.
			this.Layer = PRIRORA.SolraLor.Layers.L2;
		}

		/// <summary>
		/// Gets/sets the source port this Leg is connected to.
		/// </summary>
		public IEnumerable<PRIRORA.SolraLor.DomainName> Sources
		{
			get
			{
				return this.sources;
			}

			private set
			{
				this.sources = value;
			}
		}
		/// <summary>
		/// Gets/sets the destination port this Leg is connected to.
		/// </summary>
		public IEnumerable<PRIRORA.SolraLor.DomainName> Destinations
		{
			get
			{
				return this.destinations;
			}

			private set
			{
				this.destinations = value;
			}
		}
		/// <summary>
		/// Gets/sets the leg description.
		/// </summary>
		public PRIRORA.SolraLor.DomainName ClientName
		{
			get
			{
				return this.clientName;
			}

			set
			{
				this.clientName = value;
			}
		}
		/// <summary>
		/// Gets/sets the layer this leg is on.
		/// </summary>
		public PRIRORA.SolraLor.Layers Layer
		{
			get
			{
				return this.layer;
			}

			set
			{
				this.layer = value;
			}
		}
		/// <summary>
		/// Gets/sets whether linkspeed is modifyable.
		/// </summary>
		public bool Replace
		{
			get
			{
				return this.replace;
			}

			set
			{
				this.replace = value;
			}
		}
	}
}
