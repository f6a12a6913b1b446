/*
 * Holds a non-empty set of addresses that all share one I/O style, and uses them to make or unmake
 * routes through the routing server reached via the routing context. The constructor copies the
 * addresses into an array and rejects empty or mixed-style input, fixing the style that MakeRoutes
 * later uses to decide which side of the route the stored addresses fill. UnmakeAllRoutes walks
 * the addresses lazily, redirecting each to its domain and asking the server to unmake the local
 * client's routes there. Dispose clears the context, and the server and net manager are both read
 * through it, so routing calls belong before disposal.
 */
namespace RoutingEngine.ClientServices
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
    using PRIRORA.RoutingEngine.ClientServices.Routing;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Composition;

    #endregion

    /// <summary>
    /// Convenience structure used to store data needed for assessing conditions
    /// related to making and unmaking routes.
    /// </summary>
    class AddressRoutingOperations : EphemeralObject
    {
        /// <summary>
        /// Shared fallback for MakeRoutes when the caller passes no behaviour, built from the
        /// default FailurePolicy value and two false flags.
        /// </summary>
        private static readonly RoutingBehaviour defaultBehaviour = new RoutingBehaviour(default(FailurePolicy), false, false);
        private readonly SeverityTraceSource traceSource;
        private IRoutingContext context;
        private readonly Address[] addresses;
        private readonly IoStyle ioStyle;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AddressRoutingOperations"/> class.
        /// </summary>
        public AddressRoutingOperations(
            IEnumerable<Address> addresses, IRoutingContext context,
            SeverityTraceSource traceSource)
        {
            PriroraAssert.Assert(addresses != null);
            PriroraAssert.Assert(context != null);
            PriroraAssert.Assert(traceSource != null);
            this.traceSource      = traceSource;
            this.context = context;
            // ToArray enumerates the input once, so the emptiness and style checks below and every
            // later call see the same fixed set of addresses.
            this.addresses = addresses.ToArray();

            if (this.addresses.Length == 0)
            {
                throw new ArgumentException("At least one Address is required", "addresses");
            }

            // Two Source addresses yield one distinct style and pass, while one Source and one
            // Destination address yield two styles and throw.
            var ioStyles =
                this.addresses.Select(address => address.IOStyle).Distinct().ToArray();

            if (ioStyles.Length != 1)
            {
                throw new ArgumentException(
                    "Provided addresses are of mixed I/O style", "addresses");
            }

            this.ioStyle = ioStyles.First();
        }

        #endregion

        #region Properties

        private RoutingServer RoutingServer
        {
            get {
                return this.context.RoutingServer;
            }
        }

        private NetManager NetManager
        {
            get {
                return this.context.NetManager;
            }
        }

        #endregion

        /// <summary>
        /// Resolves the address to its redirected domain, hands back that domain's decorated name
        /// through the out parameter, and returns the address the context chooses for routing the
        /// domain's address.
        /// </summary>
        private Address MapAddress(Address address, out string domainName)
        {
            Domain redirectedDomain = this.NetManager.Domains.Redirector.GetRedirectedDomain(
                address);
            domainName = redirectedDomain.ToDecoratedString(this.NetManager);

            this.traceSource.TraceEvent(
                TraceEventType.Verbose, 0, "UnmakeRoutes: mapped \"{0}\" to \"{1}\"",
                address, domainName);

            return this.context.GetAddressForRouting(redirectedDomain.Address);
        }

        /// <summary>
        /// Same mapping as the overload above but without the domain name, so the trace shows the
        /// resulting hop address instead.
        /// </summary>
        private Address MapAddress(Address address)
        {
            Domain redirectedDomain = this.NetManager.Domains.Redirector.GetRedirectedDomain(
                address);

            Address hopAddress  = this.context.GetAddressForRouting(redirectedDomain.Address);
            this.traceSource.TraceEvent(
                TraceEventType.Verbose, 0, "UnmakeRoutes: mapped \"{0}\" to \"{1}\"",
                address, hopAddress);

            return hopAddress;
        }

        /// <summary>
        /// Processes a set of <see cref="Address"/> instances, each of which represents a paths' 
        /// subject or destination, depending on whether this class has been created with source or
        /// target paths, respectively. 
        /// </summary>
        public Result[] MakeRoutes(
            IEnumerable<Address> subjectsAddresses, RoutingBehaviour behaviour)
        {
            PriroraAssert.Assert(subjectsAddresses != null);

            AddressedRoutesSpecifier sRouteSpec;

            // For Source the stored addresses go in the first constructor argument and the
            // subjects in the second, and Destination swaps them; any other style throws here even
            // though the constructor accepted it.
            switch (this.ioStyle)
            {
                case IoStyle.Source:
                    sRouteSpec = new AddressedRoutesSpecifier(
                        this.addresses, subjectsAddresses);
                    break;

                case IoStyle.Destination:
                    sRouteSpec = new AddressedRoutesSpecifier(
                        subjectsAddresses, this.addresses);
                    break;

                default:
                    throw new ArgumentException(
                        "Provided addresses are of invalid I/O style", "subjectsAddresses");
            }

            // A null behaviour falls back to the shared default; the choice is set on the
            // specifier, not on the caller's object.
            sRouteSpec.Behaviour = behaviour ?? AddressRoutingOperations.defaultBehaviour;
            string asString = sRouteSpec.ToDecoratedString(this.context.NetManager, DecoratedStringFlags.IncludeBehaviour);
            // Traced before the server call, so the request is logged even when MakeRoutes throws.
            this.traceSource.TraceEventAlways(TraceEventType.Information, 0, "Making routes: {0}", asString);
            return this.RoutingServer.MakeRoutes(sRouteSpec);
        }

        /// <summary>
        /// Unmakes all routes of the local client within the domain each address is redirected to,
        /// yielding the results for one address at a time.
        /// </summary>
        public IEnumerable<Result[]> UnmakeAllRoutes()
        {
            // Being an iterator, nothing runs until enumeration: each address is processed only
            // when the caller advances, stopping early skips the rest, and enumerating again
            // repeats the unmake calls.
            foreach (var address in this.addresses)
            {
                this.traceSource.TraceEvent(
                    TraceEventType.Information, 0, "UnmakeRoutes: processing routed domain \"{0}\"", address);

                var domain = this.NetManager.Domains.Redirector.GetRedirectedDomain(
                    address);

                string domainName    = domain.ToDecoratedString(this.NetManager);
                string attemptString = string.Format(
                    "Attempting to unmake routes within {0} (redirected from {1}).",
                    domainName, address);
                this.traceSource.TraceEventAlways(TraceEventType.Information, 0, attemptString);

                // Uses the redirected domain's address directly, without passing it through
                // GetAddressForRouting, and scopes the unmake to this node's local ID.
                var results = this.RoutingServer.UnmakeAllRoutesOfClientWithinDomain(
                    this.NetManager.LocalID, domain.Address, "UnmakeAllRoutes");


                yield return results;
            }
        }

        /// <summary>
        /// The context is cleared only on explicit disposal, and the finally block makes sure the
        /// base Dispose still runs if that step throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.context = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
