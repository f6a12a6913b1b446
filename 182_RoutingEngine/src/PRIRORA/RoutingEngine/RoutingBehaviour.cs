using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Determines the behaviour of the routing logic when making or unmaking a route
    /// requested by a RoutingClient. 
    /// </summary>
    public sealed class RoutingBehaviour
    {
        /// <summary>
        /// Default: abort on activation failure, never replace existing routes, and allow routes to
        /// restricted destinations.
        /// </summary>
        public static readonly RoutingBehaviour DefaultBehaviour =
            new RoutingBehaviour( FailurePolicy.Abort, ReplaceMode.None, true);
        private readonly FailurePolicy failurePolicy;
        private readonly ReplaceMode replaceMode;
        private readonly bool allowRoutesToRestrictedDestinations;

        public RoutingBehaviour(FailurePolicy failurePolicy, ReplaceMode replaceMode, bool allowRoutesToRestrictedDestinations)
        {
            this.failurePolicy = failurePolicy;
            this.replaceMode = replaceMode;
            this.allowRoutesToRestrictedDestinations = allowRoutesToRestrictedDestinations;
        }

        public FailurePolicy FailurePolicy
        {
            get { return failurePolicy; }
        }

        public ReplaceMode ReplaceMode
        {
            get { return replaceMode; }
        }

        /// <summary>
        /// Indicates whether or not to loosen the access control policy to allow
        /// for routes to be made to client that are not deemed accessible to them, e.g.
        /// not registered under the same agency.
        /// </summary>
        public bool AllowRoutesToRestrictedDestinations
        {
            get { return allowRoutesToRestrictedDestinations; }
        }
        
        // Checks if the route should be replaced based on the behaviour configuration
        public bool ShouldReplace(Route route)
        {
            if (this.ReplaceMode == ReplaceMode.All)
                return true;
            
            if (this.ReplaceMode == ReplaceMode.None)
                return false;

            if (this.ReplaceMode == ReplaceMode.ExternalOnly)
                return RouteHelpers.IsExternalRoute(route);

            // Reached only for a ReplaceMode outside the three handled values; release builds then
            // do not replace.
            PriroraAssert.Fail("Invalid ReplaceMode.");
            return false;
        }

    }
}
