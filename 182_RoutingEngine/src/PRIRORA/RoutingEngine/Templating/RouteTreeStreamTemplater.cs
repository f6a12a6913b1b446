using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.Templating
{
    /// <summary>
    /// Provides extensions for specifying templated routes.
    /// </summary>
    public static class RoutingEngineTemplatingExtensions
    {
        /// <summary>
        /// Specifies templated routes between the supplied original and target domains.
        /// </summary>
        /// <param name="router">The router.</param>
        /// <param name="routingClientId">The client Id.</param>
        /// <param name="originalDomain">The original domain.</param>
        /// <param name="targetDomain">The target domain.</param>
        /// <param name="routingBehaviour">The routing behaviour.</param>
        /// <param name="clientFilter">The client filter.</param>
        /// <returns>The array of templated routes.</returns>
        public static AddressedRoutesSpecifier[] SpecifyTemplatedRoutes(this Router router, HostID routingClientId,
            Address originalDomain, Address targetDomain, RoutingBehaviour routingBehaviour = null,
            HostID? clientFilter = null)
        {
            // Every route inside the original domain is a candidate; the optional client filter
            // narrows them before grouping.
            var routes = RouteDatabase.Instance.GetRoutesWithinDomain(originalDomain);
            if (clientFilter.HasValue)
            {
                routes = routes.OfClient(clientFilter.Value);
            }

            // One specifier is produced per layer, so routes from different layers are never mixed
            // in a single specifier.
            return
                routes.GroupBy(route => route.Layer)
                    .Select(group =>
                    {
                        // The templater does its work in its constructor; Sources and Dests are
                        // copied out before disposal clears its lists.
                        using (var templater = new Templater(router, originalDomain, targetDomain, group))
                        {
                            return new AddressedRoutesSpecifier(templater.Sources, templater.Dests)
                            {
                                ClientId = routingClientId,
                                Layer = group.Key,
                                Behaviour = routingBehaviour ?? RoutingBehaviour.DefaultBehaviour
                            };
                        }
                    }).ToArray();
        }
    }

    /// <summary>
    /// Generates templated sources and destinations.
    /// </summary>
    public sealed class Templater : DisposableObject
    {
        /// <summary>
        /// The domains manager.
        /// </summary>
        private readonly SolraLor.Domains.DomainsManager _domains;

        /// <summary>
        /// The original domain.
        /// </summary>
        private readonly Address _originalDomain;

        /// <summary>
        /// The target domain.
        /// </summary>
        private readonly Address _targetDomain;

        /// <summary>
        /// The array of routes.
        /// </summary>
        private Route[] _routes;

        /// <summary>
        /// The list of sources;
        /// </summary>
        private List<Address> _sources;

        /// <summary>
        /// The list of destinations.
        /// </summary>
        private List<Address> _dests;

        /// <summary>
        /// Initializes a new instance of the <see cref="Templater" /> class.
        /// </summary>
        /// <param name="router">The router.</param>
        /// <param name="originalDomain">The original domain.</param>
        /// <param name="targetDomain">The target domain.</param>
        /// <param name="routes">The <see cref="Route"/>s.</param>
        public Templater(Router router, Address originalDomain, Address targetDomain, IEnumerable<Route> routes)
        {
            // The domain manager is captured once and used to check that each templated address
            // lands in an existing domain.
            _domains = NetManager.Instance.Domains;
            _originalDomain = originalDomain;
            _targetDomain = targetDomain;
            _routes = routes.ToArray();

            int length = _routes.Length;
            // Capacity equals the route count, the most that can be kept, since routes are only
            // ever skipped.
            _sources = new List<Address>(length);
            _dests = new List<Address>(length);

            // Templating runs eagerly, so a constructed instance already holds its results.
            Generate();
        }

        /// <summary>
        /// Gets the sources.
        /// </summary>
        /// <value>The sources.</value>
        public Address[] Sources { get { return _sources.ToArray(); } }

        /// <summary>
        /// Gets the destinations.
        /// </summary>
        /// <value>The destinations.</value>
        public Address[] Dests { get { return _dests.ToArray(); } }

        /// <summary>
        /// Generates the templated sources and destinations.
        /// </summary>
        private void Generate()
        {
            // A route is kept only when both ends template; dropping just one end would misalign
            // the parallel source and destination lists.
            foreach (var route in _routes)
            {
                Address contextSource, contextDest;
                if (!TemplateAddress(_originalDomain, _targetDomain, route.Source.Address, out contextSource))
                    continue;

                if (!TemplateAddress(_originalDomain, _targetDomain, route.Destination.Address, out contextDest))
                    continue;

                _sources.Add(contextSource);
                _dests.Add(contextDest);
            }
        }

        /// <summary>
        /// Performs address templating.
        /// </summary>
        /// <param name="originalDomain">The original domain</param>
        /// <param name="targetDomain">The target domain.</param>
        /// <param name="routeAddress">The route address to template.</param>
        /// <param name="contextTargetAddress">The context target address.</param>
        /// <returns><c>true</c> if successful, otherwise <c>false</c>.</returns>
        private bool TemplateAddress(Address originalDomain, Address targetDomain,
            Address routeAddress, out Address contextTargetAddress)
        {
            // Addresses outside the original domain are kept unchanged, so routes to or from
            // elsewhere still point at the same place.
            if (!originalDomain.EqualsOrNests(routeAddress))
            {
                contextTargetAddress = routeAddress;
                return true;
            }

            // The target domain is laid over the route address, moving an address nested in the
            // original domain into the matching place in the target domain.
            var contextAddress = targetDomain.SuperimposeOn(routeAddress);

            // If no domain exists at the moved address there is nothing to route to, so the caller
            // skips the whole route.
            if (_domains.GetDomain(contextAddress) == null)
            {
                // An out parameter must be assigned; the masked address is a placeholder the
                // caller never uses on failure.
                contextTargetAddress = Address.FullyMasked;
                return false;
            }

            contextTargetAddress = contextAddress;
            return true;
        }

        /// <summary>
        /// Releases managed resources.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            // The finally block makes sure base disposal runs even if clearing fields throws.
            try
            {
                if (canDisposeManagedResources)
                {
                    _routes = null;
                    _sources = null;
                    _dests = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
