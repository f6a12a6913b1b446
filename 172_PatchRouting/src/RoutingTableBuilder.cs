using System.Collections.Generic;
using PRIRORA.SolraLor;

namespace PatchRouting
{
	/// <summary>
	/// Class for building Routing Tables. This allows building of routes using Builder pattern.
	/// </summary>
	class RoutingTableBuilder
    {
        private readonly List<RouteSpecification> routes;

        /// <summary>
        /// Starts empty. AddRoute calls chain, and the list is exposed live, not copied.
        /// </summary>
        public RoutingTableBuilder() => routes = new List<RouteSpecification>();

        public RoutingTableBuilder AddRoute(Address source, Address destination)
        {
            RouteSpecifications.Add(new RouteSpecification(source, destination));
            return this;
        }

        public List<RouteSpecification> RouteSpecifications => routes;
    }
}
