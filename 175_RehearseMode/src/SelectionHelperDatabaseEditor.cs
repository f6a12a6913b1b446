/*
 * Builds and tears down send and return routes between two paired IOs at the link layer through
 * RehearsalEnvironment.SortStream. The constructor pairs addresses by position, routing
 * second.Output to first.Output and first.Input to second.Input. BatchBuildMemory requests both
 * routes in one specifier. JoinCondition instead unmakes each source and destination pair
 * separately and flattens the results. Both methods log any non-Ok result or caught exception to
 * the rehearsal trace rather than throwing, and Dispose drops the address arrays.
 */
using System;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RehearseMode;


namespace RehearseMode {
    sealed internal class SelectionHelperDatabaseEditor: IDisposable {
        /// <summary>
        /// Shared by every instance and applied to each route request that BatchBuildMemory makes.
        /// </summary>
        private static readonly RoutingBehaviour RouteBehaviour = new RoutingBehaviour(FailurePolicy.Retry, true, false);
        private const Layers RouteLayer = Layers.Link;
        private Address[]
               sources,
               destinations;



        public SelectionHelperDatabaseEditor(
               PairedIO first, PairedIO second
        ) {
            // sources[i] and destinations[i] form route i, so both arrays must keep the same order
            // and length.
            this.sources      = new[] { second.Output, first.Input };
            this.destinations = new[] { first.Output, second.Input };
        }



        public bool BatchBuildMemory() {
            try {
                var specifier =
                       new AddressedRoutesSpecifier(this.sources, this.destinations) {
                            Layer    = RouteLayer,
                            Behaviour = RouteBehaviour,
                       };

                var results = RehearsalEnvironment.SortStream.MakeRoutes(specifier);

                // A single non-Ok result is enough to log the whole result list, with each entry
                // labelled by DescribeResults.
                if (results.Any(result => result != Result.Ok))
                    RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                                          "Encountered errors making send and return "
                                                        + "routes: {0}",
                                                          DescribeResults(results));
            } catch (Exception ex) {
                RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                                      "Encountered error: {0}", ex.Message);
            }
            // Returns true in every case, including after logged errors or a caught exception.
            return true;
        }



        public bool JoinCondition() {
            try {
                // Zip stops at the shorter array, and each pair's results are concatenated in pair
                // order.
                var results =
                       sources.Zip(
                           destinations, (source, destination)
                                          => RehearsalEnvironment.SortStream.UnmakeRoutes(source, destination)
                       ).SelectMany(routeResults => routeResults).ToArray();

                if (results.Any(result => result != Result.Ok))
                    RehearsalEnvironment.Trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Error, 0,
                        "Encountered errors unmaking send and return routes: {0}",
                        DescribeResults(results)
                    );
            } catch (Exception ex) {
                RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                                      "Encountered error: {0}", ex.Message);
            }
            // As with building, true is returned whatever the outcome.
            return true;
        }



        /// <summary>
        /// Labels result i with sources[i] and destinations[i]; results beyond the address arrays
        /// are listed without a label.
        /// </summary>
        private object DescribeResults(Result[] results) {
            var sb = new StringBuilder();
            for (var i = 0; i < results.Length; i++) {
                sb.AppendLine(i < this.sources.Length && i < this.destinations.Length ? string.Format(
                                  "{0} -> {1}: {2}",
                                  RehearsalEnvironment.DisconnectStub.Lookup(this.sources[i]),
                                  RehearsalEnvironment.DisconnectStub.Lookup(this.destinations[i]), results[i]
                              ) : string.Format("{0}", results[i]));
            }

            // The builder is returned as object, so the trace's {0} placeholder renders its text
            // through ToString, with one line per result.
            return sb;
        }



        public void Dispose() => Dispose(true);



        private void Dispose(bool disposing) {
            // Only the explicit Dispose call clears state, and a false argument does nothing.
            if (!disposing)
                return;

            this.sources      = null;
            this.destinations = null;
        }
    }
}
