using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// An encapsulation of a send + return path.
    /// </summary>
    public sealed class PairedIOPathRouter : IDisposable
    {
        /// <summary>
        /// Local addresses of the path.
        /// </summary>
        private Address[] sourceAddresses;

        /// <summary>
        /// Remote addresses of the path.
        /// </summary>
        private Address[] destAddresses;

        /// <summary>
        /// The routing layer of the path.
        /// </summary>
        private Layers layer;

        /// <summary>
        /// The routing behaviour of the path.
        /// </summary>
        private readonly RoutingBehaviour routingBehaviour;

        /// <summary>
        /// SeverityTraceSource to trace using.
        /// </summary>
        private readonly SeverityTraceSource errorStream;

        /// <summary>
        /// Initializes a new instance of the PairedIOPathRouter class.
        /// </summary>
        /// <param name="firstPair">The PairedIO object for one of the PairedIO objects.</param>
        /// <param name="secondPair">The PairedIO object for the other PairedIO object.</param>
        /// <param name="routingLayer">The routing layer to use.</param>
        /// <param name="routingBehaviour">The routing behaviour to use.</param>
        /// <param name="trace">Severity trace to use.</param>
        public PairedIOPathRouter(PairedIO firstPair, PairedIO secondPair, Layers routingLayer, RoutingBehaviour routingBehaviour, SeverityTraceSource trace)
        {
            PriroraAssert.Assert(routingLayer != Layers.None, "routingLayer is none.");
            PriroraAssert.Assert(routingBehaviour != null, "routingBehaviour is null.");
            PriroraAssert.Assert(trace != null, "trace is null.");

            List<Address> localAddresses = new List<Address>();
            List<Address> remoteAddresses = new List<Address>();
            if (secondPair != null)
            {
                // Sources and destinations are paired by index: the second pair's output sends to
                // the first pair's output, and the first pair's input takes the second pair's
                // input as its far end.
                localAddresses.Add(secondPair.Output);
            }

            if (firstPair != null)
            {
                localAddresses.Add(firstPair.Input);
            }

            // With one pair null, both lists hold a single address, so only one route is made.
            if (firstPair != null)
            {
                remoteAddresses.Add(firstPair.Output);
            }

            if (secondPair != null)
            {
                remoteAddresses.Add(secondPair.Input);
            }

            // Index pairing in GetResultReport depends on these counts being equal; two null pairs
            // would leave both lists empty.
            PriroraAssert.Assert(localAddresses.Count > 0 && localAddresses.Count == remoteAddresses.Count, "sourceAddresses and destAddresses Count should match and not be 0.");

            sourceAddresses = localAddresses.ToArray();
            destAddresses = remoteAddresses.ToArray();
            layer = routingLayer;
            this.routingBehaviour = routingBehaviour;
            errorStream = trace;
        }

        /// <summary>
        /// Tries to make all of the routes of the PairedIOPathRouter.
        /// </summary>
        /// <returns>Always returns true.</returns>
        public bool MakeRoutes()
        {
            try
            {
                AddressedRoutesSpecifier addressedRoutesSpecifier = new AddressedRoutesSpecifier(sourceAddresses, destAddresses) { Layer = layer, Behaviour = routingBehaviour };
                // Results are expected in the same order as the address pairs, which lets the
                // report match each result to its pair.
                Result[] results = Router.Instance.RoutingServer.MakeRoutes(addressedRoutesSpecifier);
                if (results.Any(result => result != Result.Ok))
                {
                    errorStream.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        "Encountered errors making send and return routes: {0}", 
                        GetResultReport(results));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only traced, never rethrown, so callers cannot tell a failed make
                // from a successful one by the return value.
                errorStream.TraceEvent(TraceEventType.Error, 0, "Encountered error: {0}", ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Tries to unmake all the routes to destination.
        /// </summary>
        /// <returns>Always returns true.</returns>
        public bool ClearDestinations()
        {
            try
            {
                // Each destination address can expand to several component domains, and every one
                // of them is cleared within its own IO style.
                foreach (Address scopeAddress in destAddresses.SelectMany(address => global::PRIRORA.RoutingEngine.PaneLoaderDriveConverter.CleanAspect(NetManager.Instance, address)).Select(domain => domain.Address))
                {
                    // The failure report walks these results using the source and destination
                    // address indexes, so the lines only match when there is one result per
                    // address pair.
                    Result[] results = Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(scopeAddress, scopeAddress.IOStyle, "PairedIOPathRouter").Values.ToArray();
                    if (results.Any(result => result != Result.Ok))
                    {
                        errorStream.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "Encountered errors unmaking return routes: {0}",
                            GetResultReport(results));
                    }
                }
            }
            catch (Exception ex)
            {
                errorStream.TraceEvent(TraceEventType.Error, 0, "Encountered error: {0}", ex.Message);
            }

            // Errors are traced instead of returned, so this method never reports failure.
            return true;
        }

        /// <summary>
        /// Tries to clear out destination routes and source routes.
        /// </summary>
        /// <remarks>
        /// If destination clearing fails, the sources are not cleared.
        /// </remarks>
        /// <returns>False if clearing destinations failed, otherwise true.</returns>
        public bool ClearAll()
        {
            // ClearDestinations always returns true, so this early return does not happen with the
            // code as shown.
            if (!ClearDestinations())
            {
                errorStream.TraceEvent(TraceEventType.Error, 0, "UnmakeAllRoutes: Failed to clear destinations, not attempting clearing sources.");
                return false;
            }

            try
            {
                // Sources are cleared only after destinations, so return paths are unmade before
                // send paths.
                foreach (Address scopeAddress in sourceAddresses.SelectMany(address => global::PRIRORA.RoutingEngine.PaneLoaderDriveConverter.CleanAspect(NetManager.Instance, address)).Select(domain => domain.Address))
                {
                    Result[] results = Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(scopeAddress, scopeAddress.IOStyle, "PairedIOPathRouter").Values.ToArray();
                    if (results.Any(result => result != Result.Ok))
                    {
                        errorStream.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "Encountered errors unmaking send routes: {0}",
                            GetResultReport(results));
                    }
                }
            }
            catch (Exception ex)
            {
                errorStream.TraceEvent(TraceEventType.Error, 0, "Encountered error: {0}", ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Gets a string detailing the specified results.
        /// </summary>
        /// <param name="results">The results to report on.</param>
        /// <returns>A string containing the report.</returns>
        private object GetResultReport(Result[] results)
        {
            PriroraAssert.Assert(results != null, "results is null.");

            StringBuilder report = new StringBuilder();
            for (int i = 0; i < results.Length; i++)
            {
                // Each result line is labelled with the source and destination at the same index;
                // results beyond the address arrays are listed without a label.
                report.AppendLine(i < sourceAddresses.Length && i < destAddresses.Length
                    ? string.Format("{0} -> {1}: {2}", NetManager.Instance.Domains.Lookup(sourceAddresses[i]), NetManager.Instance.Domains.Lookup(destAddresses[i]), results[i])
                    : string.Format("{0}", results[i]));
            }

            // The builder is returned as an object; the trace formatter turns it into text through
            // ToString.
            return report;
        }

        /// <summary>
        /// Nullifies this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes of the resources used by this object.
        /// </summary>
        /// <param name="disposing">True if disposing.</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the arrays makes any later Make or Clear call throw, and those methods
                // catch and trace that exception.
                sourceAddresses = null;
                destAddresses = null;
            }
        }
    }
}
