/*
 * Makes or removes a pair of routes on the LAN layer between two path components, the send and
 * return legs linking their inputs and outputs. The constructor fixes the addresses.
 * DisconnectBitmap makes the routes and DisposeFunction unmakes them, and each traces any
 * non-success result or exception and returns true in every case. Dispose drops the address
 * arrays, so it belongs after the routes have been unmade.
 */
namespace RehearseMode
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    using PRIRORA.SolraLor;

    using PRIRORA.RehearseMode;

    using PRIRORA.RoutingEngine;

    /// <summary>
    /// Makes the send and return routes between two path components,
    /// or unmakes them.
    /// </summary> 
    internal sealed class PartitionSerializerSymbolSite : IDisposable
    {
        private const Layers RouteLayer = Layers.Lan;
        private Address[] sources;
        private Address[] destinations;
        /// <summary>
        /// Collects the source and destination addresses of the routes.
        /// </summary>
        public PartitionSerializerSymbolSite(StreamHelperSymbolSite first, StreamHelperSymbolSite second)
        {
            // Index-matched with destinations: pair 0 runs from the second component's output to
            // the first's output, and pair 1 runs from the first's input to the second's input.
            this.sources = new[] { second.Output, first.Input };
            this.destinations = new[] { first.Output, second.Input };
        }

        /// <summary>
        /// Routes are marked as not reroutable on failure and never replacing existing routes.
        /// </summary>
        private static readonly RoutingBehaviour RouteBehaviour =
            new RoutingBehaviour(FailurePolicy.CannotReroute, ReplaceMode.Never, false);

        public bool DisconnectBitmap()
        {
            try
            {
                var routesSpecifier =
                    new AddressedRoutesSpecifier(sources, destinations)
                    {
                        Layer = RouteLayer,
                        Behaviour = RouteBehaviour
                    };

                // A failure of any route is only traced. The caller still gets true, so the return
                // value does not report whether routing succeeded.
                Result[] results = RehearsalEnvironment.ConnectNode.MakeRoutes(routesSpecifier);

                if (results.Any(result => result != Result.Success))
                {
                    RehearsalEnvironment.Trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Encountered errors making send and return routes: {0}",
                        this.FormatResults(results));
                }
            }
            catch (Exception exc)
            {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Encountered error: {0}",
                    exc.Message);
            }

            return true;
        }

        public bool DisposeFunction()
        {
            try
            {
                // Each source is unmade against its matching destination under the tag PathRouter.
                // The per-pair result arrays are flattened into one list, which may hold more
                // entries than there are pairs.
                Result[] results =
                    this.sources.Zip(
                            this.destinations,
                            (source, destination) =>
                                RehearsalEnvironment.ConnectNode.UnmakeRoutes(source, destination, "PathRouter"))
                        .SelectMany(routeResults => routeResults)
                        .ToArray();

                if (results.Any(result => result != Result.Success))
                {
                    RehearsalEnvironment.Trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Encountered errors unmaking send and return routes: {0}",
                        this.FormatResults(results));
                }

            }
            catch (Exception exc)
            {
                // After Dispose the arrays are null, so Zip throws ArgumentNullException, which
                // lands here and is traced.
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Encountered error: {0}",
                    exc.Message);
            }

            return true;
        }

        /// <summary>
        /// Uses results[index] against sources[index] and destinations[index]. Results beyond the
        /// pairs are listed without a label.
        /// </summary>
        private object FormatResults(Result[] results)
        {
            var result = new StringBuilder();
            for (var index = 0;
                 index < results.Length;
                 index++)
            {
                result.AppendLine(
                    index < this.sources.Length && index < this.destinations.Length
                    ? string.Format(
                        CultureInfo.CurrentCulture,
                        "{0} -> {1}: {2}",
                        RehearsalEnvironment.ChangeCommand.Lookup(this.sources[index]),
                        RehearsalEnvironment.ChangeCommand.Lookup(this.destinations[index]),
                        results[index])
                    : string.Format(CultureInfo.CurrentCulture, "{0}", results[index]));
            }

            // Returned as the StringBuilder itself, and the trace formatting turns it into text
            // through ToString.
            return result;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Only managed references are released and there is no finalizer, so disposing is always
        /// true here.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.sources = null;
                this.destinations = null;
            }
        }
    }
}
