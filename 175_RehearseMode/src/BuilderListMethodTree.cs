/*
 * Sets up and tears down a pair of routes on the fabric layer between two component pairs, and
 * traces any failure without throwing it. The constructor builds two parallel address arrays,
 * where entry i of sources goes with entry i of destinations. SelectDockingPane makes all the
 * routes in one request, AllocateBookmark unmakes them pair by pair, and DescribeResults turns
 * their result arrays into labelled trace text. Dispose drops the arrays that both route methods
 * read.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.RehearseMode;
using PRIRORA.RoutingEngine;

namespace RehearseMode {
    internal sealed class BuilderListMethodTree
        : IDisposable {
        private const Layers RouteLayer = Layers.Fabric;
        private Address[] sources;
        private Address[] destinations;
        public BuilderListMethodTree(ActionScopeMethodTree sendComponent, ActionScopeMethodTree returnComponent) {
            // Index 0 pairs the return component's output with the send component's output, and
            // index 1 pairs the send component's input with the return component's input, so the
            // two arrays must keep the same length and order.
            sources = new[] { returnComponent.Output, sendComponent.Input };
            destinations = new[] { sendComponent.Output, returnComponent.Input };
        }

        /// <summary>
        /// One behaviour is shared by every instance, and failures are handled with the
        /// InformAndCease policy.
        /// </summary>
        private static readonly RoutingBehaviour routingBehaviour = new RoutingBehaviour(FailurePolicy.InformAndCease, true, false);

        public bool SelectDockingPane() {
            try {
                // Make the default route both ways.
                var requirements = new AddressedRoutesSpecifier(sources, destinations) { Layer = RouteLayer, Behaviour = routingBehaviour};
                // One call covers every pair; any non-success result is traced with per-pair
                // labels, and the method still carries on.
                var results = RehearsalEnvironment.DisconnectBitmap.MakeRoutes(requirements);
                if (results.Any(r => r != Result.Success)) {
                    RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Encountered errors making send and return routes: {0}", DescribeResults(results));
                }
            }
            catch (Exception ex) {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Encountered error: {0}", ex.Message);
            }
            // True is returned in every case, even after a caught exception, so callers learn of
            // failures only from the trace.
            return true;
        }

        public bool AllocateBookmark() {
            try {
                // Bring down the default route both ways.
                var failed = sources.Zip(destinations, RehearsalEnvironment.DisconnectBitmap.UnmakeRoutes).SelectMany(x => x).ToArray();
                if (failed.Any(r => r != Result.Success)) {
                    RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Encountered errors unmaking send and return routes: {0}", DescribeResults(failed));
                }
            }
            catch (Exception ex) {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Encountered error: {0}", ex.Message);
            }
            // As in SelectDockingPane, true is returned even when routes fail or an exception is
            // caught.
            return true;
        }

        /// <summary>
        /// Labels results[i] with sources[i] and destinations[i]; results beyond the address
        /// arrays are listed without a label.
        /// </summary>
        private object DescribeResults(Result[] results) {
            var sb = new StringBuilder();
            for (var i = 0; i < results.Length; i++) {
                sb.AppendLine(i < sources.Length && i < destinations.Length
                    ? string.Format("{0} -> {1}: {2}", RehearsalEnvironment.OrderToolbar.Lookup(sources[i]), RehearsalEnvironment.OrderToolbar.Lookup(destinations[i]), results[i])
                    : string.Format("{0}", results[i]));
            }
            // The StringBuilder is returned as an object, and TraceEvent formats it through
            // ToString.
            return sb;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// This only nulls the address arrays; nothing here takes down the routes, which
        /// AllocateBookmark does.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                sources = null;
                destinations = null;
            }
        }
    }
}
