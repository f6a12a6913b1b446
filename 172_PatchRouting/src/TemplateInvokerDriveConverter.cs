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
    /// Class to make routes in Router from patching presets.
    /// </summary>
    class TemplateInvokerDriveConverter
        {
        /// <summary>
        /// The trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("PatchRoutingRouter", SourceLevels.Warning);

        /// <summary>
        /// Failed routes are ignored and new routes are added without replacing others; existing
        /// clashes are removed by hand beforehand.
        /// </summary>
        private static readonly RoutingBehaviour routingBehaviour = new RoutingBehaviour(FailurePolicy.PersistData, ReplaceMode.None, true);

        #region Make routes

        /// <summary>
        /// Manages the list of preset addresses.
        /// </summary>
        /// <param name="pairedAddresses"><see cref="WindowQueueDriveConverter"/> containing list of addresses to make routes for in Router.</param>
        public void CheckComponent(List<WindowQueueDriveConverter> pairedAddresses)
            {
            List<WindowQueueDriveConverter> removedRoutes = new List<WindowQueueDriveConverter>();
            List<WindowQueueDriveConverter> uniqueNewRoutes = new List<WindowQueueDriveConverter>();

            foreach (WindowQueueDriveConverter routeAddress in pairedAddresses)
                {
                var existingRoute = RouteDatabase.Instance.GetRoutesToOrFrom(routeAddress.DestAddress).FirstOrDefault();

                if (existingRoute != null)
                    {
                    // A fully masked source means "unpatch": the old route is removed and no new
                    // route is made.
                    if (routeAddress.SourceAddress.IsFullyMasked)
                        {
                        removedRoutes.Add(new WindowQueueDriveConverter(existingRoute.Source.Address, existingRoute.Destination.Address));
                        uniqueNewRoutes.RemoveAll(route => route.DestAddress.Equals(routeAddress.DestAddress));
                        continue;
                        }
                    else if (existingRoute.UsesAddress(routeAddress.SourceAddress))
                        {
                        // Route to same Destination, same Source so don't change it; it wins over earlier entries.
                        uniqueNewRoutes.RemoveAll(route => route.DestAddress.Equals(routeAddress.DestAddress));
                        removedRoutes.RemoveAll(route => route.SourceAddress.Equals(existingRoute.Source.Address) && route.DestAddress.Equals(existingRoute.Destination.Address));
                        continue;
                        }
                    else
                        removedRoutes.Add(new WindowQueueDriveConverter(existingRoute.Source.Address, existingRoute.Destination.Address));
                    }
                else if (routeAddress.SourceAddress.IsFullyMasked)
                    {
                    uniqueNewRoutes.RemoveAll(route => route.DestAddress.Equals(routeAddress.DestAddress));
                    continue; // Nothing to unpatch and no new route to make.
                    }

                // Later entries for the same destination win; the earlier new route is dropped
                // with a warning.
                var destClash = uniqueNewRoutes.FirstOrDefault(route => route.DestAddress.Equals(routeAddress.DestAddress));
                if (destClash != null)
                    {
                    uniqueNewRoutes.Remove(destClash);
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "Not making route from {0} to {1} because it clashes with another new route.", destClash.SourceAddress, destClash.DestAddress);
                    }
                uniqueNewRoutes.Add(routeAddress);
                }

            // Removing comes first so that the new routes are not made while the old routes still
            // hold the destination.
            RemoveRoutes(removedRoutes);
            MakeRoutes(uniqueNewRoutes);
            }
        #endregion Make routes

        #region Remove current routes

        /// <summary>
        /// Removes routes for list of addresses
        /// </summary>
        /// <param name="nonRecallRoutes"><see cref="List"/> to which <see cref="Route"/> to be removed, is added.</param>
        private static void RemoveRoutes(List<WindowQueueDriveConverter> nonRecallRoutes)
            {
            foreach (var address in nonRecallRoutes)
                Router.Instance.RoutingServer.UnmakeRoutes(address.SourceAddress, address.DestAddress, "patch routing");
            }
        #endregion Remove current routes

        #region Make new routes

        /// <summary>
        /// Make routes for list of addresses
        /// </summary>
        /// <param name="newRoutes">New <see cref="List"/> to which <see cref="Route"/> to be made, is added.</param>
        private static void MakeRoutes(List<WindowQueueDriveConverter> newRoutes)
            {
            // The two address sequences come from the same list, so sources and destinations pair
            // up by position.
            var spec = new AddressedRoutesSpecifier(newRoutes.Select(route => route.SourceAddress), newRoutes.Select(route => route.DestAddress))
                           {
                               Behaviour = routingBehaviour,
                               ClientId = NetManager.Instance.LocalId
                           };

            Router.Instance.RoutingServer.MakeRoutes(spec);
            }
        #endregion Make new routes
        }
    }
