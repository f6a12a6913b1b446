/*
 * Extension methods let callers make or clear DSP routes by Address instead of by already resolved
 * legs. Each overload first turns its addresses into RoutableLeg values through the router's
 * source or dest registry. If an address cannot be resolved, it returns UnknownSource or
 * UnknownDestination at once. Otherwise it hands the resolved legs to the router's own MakeRoute
 * or ClearRoute. The private resolvers trace the failure themselves, so the overloads return
 * without logging again.
 */
namespace DspIO
{
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.DspIO;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.IO;
    using Tracing = PRIRORA.DspIO.Tracing;

    internal static class DspSignalRouterRoutingExtensions
    {
        /// <summary>
        /// The source address is resolved here, while the dest is already a resolved leg; only an
        /// unknown source can fail before the router is called.
        /// </summary>
        internal static Result MakeRoute(this DspSignalRouter router, Address sourceAddress, RoutableLeg<IDspDest> dest)
        {
            var localSource = router.ResolveSource(sourceAddress);
            if (localSource == null)
            {
                // Error has already been printed by conversion function
                return Result.UnknownSource;
            }

            return router.MakeRoute(localSource, dest);
        }

        /// <summary>
        /// This mirrors the overload above: only the destination address needs resolving, and an
        /// unknown one ends the call with UnknownDestination.
        /// </summary>
        internal static Result MakeRoute(this DspSignalRouter router, RoutableLeg<IDspSource> source, Address destAddress)
        {
            var localDest = router.ResolveDest(destAddress);
            if (localDest == null)
            {
                // Error has already been printed by conversion function
                return Result.UnknownDestination;
            }

            return router.MakeRoute(source, localDest);
        }

        /// <summary>
        /// The source is resolved before the dest, so when both addresses are bad only the source
        /// failure is traced and UnknownSource is returned.
        /// </summary>
        internal static Result MakeRoute(this DspSignalRouter router, Address sourceAddress, Address destAddress)
        {
            var localSource = router.ResolveSource(sourceAddress);
            if (localSource == null)
            {
                // Error has already been printed by conversion function
                return Result.UnknownSource;
            }

            var localDest = router.ResolveDest(destAddress);
            if (localDest == null)
            {
                // Error has already been printed by conversion function
                return Result.UnknownDestination;
            }

            return router.MakeRoute(localSource, localDest);
        }

        /// <summary>
        /// Only the destination is needed to clear a route, because the router finds the feeding
        /// source from its own index.
        /// </summary>
        internal static Result ClearRoute(this DspSignalRouter router, Address destAddress)
        {
            var localDest = router.ResolveDest(destAddress);
            if (localDest == null)
            {
                // Error has already been printed by conversion function
                return Result.UnknownDestination;
            }

            return router.ClearRoute(localDest);
        }

        private static RoutableLeg<IDspSource> ResolveSource(this DspSignalRouter router, Address address)
        {
            int leg;
            // GetByAddress also yields the leg number within the found source, and that leg is
            // packaged with it so the router acts on a single leg rather than the whole device.
            var source = router.Registries.Sources.GetByAddress(address, out leg);
            if (source != null)
            {
                return new RoutableLeg<IDspSource>(source, leg);
            }

            Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP source from '{0}'.", address);
            // Null is the failure signal that every public overload tests for.
            return null;
        }

        private static RoutableLeg<IDspDest> ResolveDest(this DspSignalRouter router, Address address)
        {
            int leg;
            var dest = router.Registries.Dests.GetByAddress(address, out leg);
            if (dest != null)
            {
                return new RoutableLeg<IDspDest>(dest, leg);
            }

            Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP dest from '{0}'.", address);
            return null;
        }
    }
}
