using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Specifies a route through the network.
    /// </summary>
    public class NamedRoutesSpecifier
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NamedRoutesSpecifier"/> class.
        /// Uses default values for Layer.
        /// </summary>
        /// <param name="sourceDomainName">Domain name of the source of the route.</param>
        /// <param name="destDomainName">Domain name of the destination of the route.</param>
        public NamedRoutesSpecifier(DomainName sourceDomainName, DomainName destDomainName)
            : this(new[] { sourceDomainName }, new[] { destDomainName })
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedRoutesSpecifier"/> class.
        /// Initializes Layer to Application.
        /// </summary>
        /// <param name="sourceDomainNames">Domain names of the sources of the routes.</param>
        /// <param name="destDomainNames">Domain names of the destinations of the routes.</param>
        public NamedRoutesSpecifier(System.Collections.Generic.IEnumerable<DomainName> sourceDomainNames, System.Collections.Generic.IEnumerable<DomainName> destDomainNames)
        {
            // The sequences are stored as given, not copied, so a lazy sequence is enumerated
            // again on every read.
            Sources = sourceDomainNames;
            Destinations = destDomainNames;

            // Both constructors end here, so every new specifier starts on the Application layer;
            // ClientName and ReplaceMode keep their defaults until set.
            Layer = Layers.Application;
        }

        /// <summary>
        /// Gets the Domain names of the sources of the specified routes.
        /// </summary>
        public System.Collections.Generic.IEnumerable<DomainName> Sources { get; private set; }

        /// <summary>
        /// Gets the Domain names of the destinations of the specified routes.
        /// </summary>
        public System.Collections.Generic.IEnumerable<DomainName> Destinations { get; private set; }

        /// <summary>
        /// Gets or sets the domain name of the client of this route.
        /// </summary>
        public DomainName ClientName { get; set; }

        /// <summary>
        /// Gets or sets the Layer of the specified route.
        /// Can be multiple Layers combined with the OR operator.
        /// </summary>
        public Layers Layer { get; set; }

        /// <summary>
        /// Gets or sets the ReplaceMode to use when replacing the route.
        /// </summary>
        public ReplaceMode ReplaceMode { get; set; }
    }
}
