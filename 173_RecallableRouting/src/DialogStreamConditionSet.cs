namespace RecallableRouting
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using PRIRORA.SolraLor;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Applies lists of source-to-destination routes to the central routing server, removing any
    /// existing routes that conflict first.
    /// </summary>
    internal class DialogStreamConditionSet
    {
        #region Private Fields

        /// <summary>
        /// Only warnings and worse are emitted from this source.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("RecallableRoutingRouter", SourceLevels.Warning);

        /// <summary>
        /// The 'Fail Only' Router Behaviour.
        /// </summary>
        private static readonly RoutingBehaviour FailOnlyBehaviour = new RoutingBehaviour(FailurePolicy.FAIL_ONLY, false, false);

        #endregion Private Fields

        #region Public Constructors

        /// <summary>Initializes a new instance of the <see cref="DialogStreamConditionSet" /> class.</summary>
        public DialogStreamConditionSet()
        {

        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Sets up many channel routes on RoutingServer.
        /// </summary>
        /// <param name="patchSpecifications">A list of source-destination pairs.</param>
        public void DeleteStore(List<PageTreeConditionSet> patchSpecifications)
        {
            var unroutedRoutes = new List<PageTreeConditionSet>();
            var destinationsToRoute = new List<PageTreeConditionSet>();
            foreach (var spec in patchSpecifications)
            {
                var subSpec = new DestinationMatch();
                subSpec.Spec = spec;
                // Only the first existing route touching the destination is considered; a
                // destination with several routes keeps the others.
                Route currentRoute = Router.Instance.Routes.GetRoutesToOrFrom(subSpec.Spec.DestAddress).FirstOrDefault();
                if (currentRoute != null)
                {
                    // A fully masked source means "clear this destination": the existing route is
                    // queued for removal and nothing new is made.
                    if (subSpec.Spec.SourceAddress.IsFullyMasked)
                    {
                        unroutedRoutes.Add(new PageTreeConditionSet(currentRoute.Source.Address, currentRoute.Destination.Address));
                        continue;
                    }
                    else if (!currentRoute.UsesAddress(subSpec.Spec.SourceAddress))
                    {
                        // A route from a different source is queued for removal, and the new route
                        // is then queued below.
                        unroutedRoutes.Add(new PageTreeConditionSet(currentRoute.Source.Address, currentRoute.Destination.Address));
                    }
                    else
                    {
                        // The destination is already fed by the requested source, so it is left as
                        // it is and not re-made.
                        continue;
                    }
                }

                // When two specs in one list share a destination, the later one wins. The earlier
                // one is dropped with a warning.
                PageTreeConditionSet dupSpec = destinationsToRoute.FirstOrDefault(subSpec.Matches);
                if (dupSpec != null)
                {
                    destinationsToRoute.Remove(dupSpec);
                    Log.TraceEvent(TraceEventType.Warning, 0, "Not making route from {0} to {1} because it clashes with another new route.", dupSpec.SourceAddress, dupSpec.DestAddress);
                }

                destinationsToRoute.Add(subSpec.Spec);
            }

            // Removal comes first so that the new routes do not clash with routes still held on
            // their destinations.
            UnmakeRoutes(unroutedRoutes);
            MakeRoutes(destinationsToRoute);
        }

        #endregion Public Methods
        #region Private Methods

        /// <summary>
        /// Sends a list of routes to unbuild into the central RoutingServer.
        /// </summary>
        /// <param name="sourcesAndDestsToUnroute">A list of source-destination addresses.</param>
        private static void UnmakeRoutes(List<PageTreeConditionSet> sourcesAndDestsToUnroute)
        {
            foreach (PageTreeConditionSet spec in sourcesAndDestsToUnroute)
            {
                Router.Instance.RoutingServer.UnmakeRoutes(spec.SourceAddress, spec.DestAddress);
            }
        }

        /// <summary>
        /// Sends a list of routes to build into the central RoutingServer.
        /// </summary>
        /// <param name="sourcesAndDestsToRoute">A list of source-destination addresses.</param>
        private static void MakeRoutes(List<PageTreeConditionSet> sourcesAndDestsToRoute)
        {
            // Sources and destinations are passed as two parallel sequences, so their order must
            // match pair for pair.
            var routesToMake = new AddressedRoutesSpecifier(sourcesAndDestsToRoute.Select(s => s.SourceAddress), sourcesAndDestsToRoute.Select(s => s.DestAddress))
            {
                Behaviour = DialogStreamConditionSet.FailOnlyBehaviour,
                ClientId = NetManager.Instance.LocalId
            };
            Router.Instance.RoutingServer.MakeRoutes(routesToMake);
        }
        #endregion Private Methods

        /// <summary>
        /// Matches specifications sharing a destination.
        /// </summary>
        private sealed class DestinationMatch
        {
            /// <summary>
            /// The spec.
            /// </summary>
            public PageTreeConditionSet Spec;

            /// <summary>
            /// Checks whether a specification has the same destination.
            /// </summary>
            /// <param name="other">
            /// The specification to compare.
            /// </param>
            /// <returns>
            /// The <see cref="bool"/>.
            /// </returns>
            internal bool Matches(PageTreeConditionSet other)
            {
                return other.DestAddress.Equals(this.Spec.DestAddress);
            }
        }
    }
}
