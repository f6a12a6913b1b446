/*
 * Reconciles the router with a list of requested patch routes. Each destination's current route is
 * compared with the requested source, routes that must go are collected and unmade first, and the
 * remaining new routes are then made together in one request that aborts rather than overwrites on
 * a clash. A fully masked source asks only for the destination to be disconnected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PatchRouting
{
    /// <summary>
    ///     Applies patching logic utilizing the <see cref="RoutingEngine.Router" />.
    /// </summary>
    internal class QueueMethodTree
    {
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("PatchRoutingRouter", SourceLevels.Warning);

        /// <summary>
        /// Be assertive, but abort instead of overwriting existing clashing routes.
        /// </summary>
        private static readonly RoutingBehaviour AbortOnClashBehaviour =
            new RoutingBehaviour(FailurePolicy.Abort, alterAffectedRoutes: false, force: false);

        /// <summary>
        ///     Updates the <see cref="RoutingEngine.Router" /> to connect/disconnect routes according to patch
        ///     logic.
        /// </summary>
        /// <param name="patchRoutes"> New patch control <see cref="MemoryListMethodTree" />s. </param>
        public void RebuildServer(List<MemoryListMethodTree> patchRoutes)
        {
            // Existing routes to unmake, stored as source and destination pairs copied from the
            // router's current routes.
            var routersWithOtherRoutes = new List<MemoryListMethodTree>();
            // Requested routes still to make, kept at one per destination because clashes below
            // replace the earlier entry.
            var newPatchedInputs = new List<MemoryListMethodTree>();

            foreach (var patchRoute in patchRoutes)
            {
                var localPatchRoute = patchRoute;

                // Only the first route touching the destination is considered: if D is fed from S1
                // and the request is S2 to D, S1 to D goes into the removal list and S2 to D is
                // queued to be made.
                var existingRoute =
                    Router.Instance.Routes.GetRoutesToOrFrom(localPatchRoute.DestAddress)
                          .FirstOrDefault();

                // A fully masked source removes the existing route and queues nothing; when the
                // existing route already uses the requested source the request is skipped, so
                // repeating an unchanged patch causes no unmake or make.
                if (existingRoute != null)
                {
                    if (localPatchRoute.SourceAddress.IsFullyMasked)
                    {
                        routersWithOtherRoutes.Add(new MemoryListMethodTree(existingRoute.Source.Address, existingRoute.Destination.Address));
                        continue;
                    }
                    else
                        if (!existingRoute.UsesAddress(localPatchRoute.SourceAddress))
                            routersWithOtherRoutes.Add(new MemoryListMethodTree(existingRoute.Source.Address, existingRoute.Destination.Address));
                        else
                            continue;
                }

                // When two requests name the same destination the later one wins: with A to D then
                // B to D, A to D is dropped with a warning and B to D is kept.
                var clashingRoute = newPatchedInputs.FirstOrDefault(e => e.DestAddress.Equals(localPatchRoute.DestAddress));

                if (clashingRoute != null)
                {
                    newPatchedInputs.Remove(clashingRoute);

                    Log.TraceEvent(TraceEventType.Warning, 0,
                                   "Not making route from {0} to {1} because it clashes with another new route.",
                                   clashingRoute.SourceAddress, clashingRoute.DestAddress);
                }

                newPatchedInputs.Add(localPatchRoute);
            }

            // Removal runs before adding, so destinations freed here are no longer occupied when
            // the new routes are made under the abort-on-clash behaviour.
            RemoveRoutes(routersWithOtherRoutes);

            AddRoutes(newPatchedInputs);
        }

        private static void RemoveRoutes(List<MemoryListMethodTree> routes)
        {
            foreach (var patchRoute in routes)
                Router.Instance.RoutingServer.UnmakeRoutes(patchRoute.SourceAddress, patchRoute.DestAddress);
        }

        private static void AddRoutes(List<MemoryListMethodTree> routes)
        {
            // Both sequences are projected from the same list in the same order, so sources and
            // destinations stay aligned by position.
            var specifier = new AddressedRoutesSpecifier(routes.Select(route => route.SourceAddress),
                                                         routes.Select(route => route.DestAddress))
            {
                Behaviour = QueueMethodTree.AbortOnClashBehaviour,
                ClientId = NetManager.Instance.LocalId
            };

            Router.Instance.RoutingServer.MakeRoutes(specifier);
        }
    }
}
