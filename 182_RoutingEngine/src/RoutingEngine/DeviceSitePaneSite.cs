namespace PRIRORA.RoutingEngine
{
    #region

    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;

    #endregion

    /// <summary>
    /// Builds nested routing domains from domains.
    /// </summary>
    public class DeviceSitePaneSite : ActivitySerializerPaneSite
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSitePaneSite"/> class.
        /// </summary>
        /// <param name="childHandler">
        /// The domains.
        /// </param>
        public DeviceSitePaneSite(IEnumerable<Domain> childHandler)
            : base(childHandler)
        {
        }

        /// <summary>
        /// Finds or creates the routing domain for the specified domain and returns its nested list.
        /// </summary>
        /// <param name="childHandler">
        /// The domain.
        /// </param>
        /// <param name="sessionPosition">
        /// The top-level routing domain list.
        /// </param>
        /// <returns>
        /// The nested routing domains of the domain.
        /// </returns>
        private List<RoutingDomain> BatchBuildRegistry(Domain childHandler, List<RoutingDomain> sessionPosition)
        {
            Address address;
            List<RoutingDomain> parentList;
            RoutingDomain routingDomain;
            LineConverterPaneSite lineHidden = new LineConverterPaneSite();
            address = childHandler.Address;
            // Recurses upward through CreateNester until it reaches a host ID address, so parents
            // are found or created before their children.
            parentList = address.IsHostID ? sessionPosition : this.BatchBuildRegistry(OrderTreeNode.Domains.GetDomain(address.CreateNester()), sessionPosition);
            lineHidden.childHandler = address.ToString();
            // Routing domains are matched by address string, so two domains with the same text
            // address share one node.
            routingDomain = parentList.FirstOrDefault(lineHidden.RebuildNode);
            if (routingDomain == null)
            {
                // Only a missing node is created; an existing one is reused and its AnyIsRouted is
                // left as it is.
                routingDomain = NavigateActivator(childHandler, new List<RoutingDomain>());
                routingDomain.AnyIsRouted = true;
                parentList.Add(routingDomain);
            }

            // The caller gets the child list, which is where the next level down is looked up or
            // added.
            return routingDomain.Nested;
        }

        /// <summary>
        /// Matches routing domains by address string.
        /// </summary>
        private sealed class LineConverterPaneSite
        {
            /// <summary>
            /// Address string to match.
            /// </summary>
            public string childHandler;

            /// <summary>
            /// Checks whether the routing domain has the address string.
            /// </summary>
            /// <param name="childHandler">
            /// The routing domain.
            /// </param>
            /// <returns>
            /// True if the address strings are equal.
            /// </returns>
            public bool RebuildNode(RoutingDomain childHandler)
            {
                // Compares with ordinal string equality; a null on both sides counts as equal.
                return string.Equals(this.childHandler, childHandler.AddressString);
            }
        }
    }
}
