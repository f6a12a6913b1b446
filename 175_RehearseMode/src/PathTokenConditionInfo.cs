/*
 * Makes and unmakes two send/return routes between a pair of endpoints: second's output to first's
 * output, and first's input to second's input. FormatLine makes both routes in one control-layer
 * request, and CheckMenu unmakes them pair by pair. Both trace failures instead of throwing and
 * always return true. Dispose clears the address arrays, so later calls fail inside their try
 * blocks and are only traced.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.RehearseMode;
using PRIRORA.RoutingEngine;

namespace RehearseMode
{
    internal sealed class PathTokenConditionInfo : IDisposable
    {
        private const Layers routingLayer = Layers.Control;

        /// <summary>
        /// CancelIfAnyFail means that when one route cannot be made, the whole request is
        /// cancelled.
        /// </summary>
        private static readonly RoutingBehaviour routingBehaviour =
          new RoutingBehaviour
            (FailurePolicy.CancelIfAnyFail, true, false);

        private Address[] sources;
        private Address[] destinations;

        public PathTokenConditionInfo
          (AspectAttributeConditionInfo first, AspectAttributeConditionInfo second)
        {
            // Index i of sources pairs with index i of destinations. CheckMenu's Zip and
            // DescribeResults both rely on this order.
            sources = new Address[]{second.Output, first.Input};
            destinations = new Address[]{first.Output, second.Input};
        }

        public bool FormatLine()
        {
            try
            {
                AddressedRoutesSpecifier s =
                  new AddressedRoutesSpecifier(sources, destinations)
                    {
                      Layer    = routingLayer,
                      Behaviour = routingBehaviour
                    };

                Result[] rr = RehearsalEnvironment.NavigateLine.MakeRoutes(s);
                // Any result other than OKAYSEND counts as an error and is traced.
                if (rr.Any(r => r != Result.OKAYSEND))
                    RehearsalEnvironment.Trace.TraceEvent
                      (TraceEventType.Error, 0,
                       "Encountered errors making send and return routes: {0}", DescribeResults(rr));
            }
            catch (Exception x)
            {
                RehearsalEnvironment.Trace.TraceEvent
                  (TraceEventType.Error, 0, "Encountered error: {0}", x.Message);
            }

            // Returns true whether routing succeeded, partly failed or threw.
            return true;
        }

        public bool CheckMenu()
        {
            try
            {
                // Each pair is unmade by its own call and all results are flattened, so result
                // labels match pairs only when each call returns exactly one result.
                Result[] rr = sources.Zip(destinations,
                                          (source, destination) => RehearsalEnvironment.NavigateLine.UnmakeRoutes(source, destination))
                                     .SelectMany(results => results).ToArray();

                if (rr.Any(r => r != Result.OKAYSEND))
                    RehearsalEnvironment.Trace.TraceEvent
                      (TraceEventType.Error, 0,
                       "Encountered errors unmaking send and return routes: {0}",
                       DescribeResults(rr));
            }
            catch (Exception x)
            {
                RehearsalEnvironment.Trace.TraceEvent
                  (TraceEventType.Error, 0, "Encountered error: {0}", x.Message);
            }

            return true;
        }

        private Object DescribeResults(Result[] results)
        {
            StringBuilder sb = new StringBuilder();
            // Labels result i with sources[i] and destinations[i]; results beyond the address
            // arrays are listed without a label.
            for (int i = 0; i < results.Length; ++i)
                sb.AppendLine(i < sources.Length && i < destinations.Length ? String.Format(
                                 "{0} -> {1}: {2}",
                                 RehearsalEnvironment.CheckSelection.Lookup(sources[i]),
                                 RehearsalEnvironment.CheckSelection.Lookup(destinations[i]), results[i])
                              : String.Format("{0}", results[i]));

            // Returned as an Object so the trace formatter calls the builder's ToString.
            return sb;
        }

        // Implementation of IDisposable

        public void Dispose() { Dispose(true); }

        /// <summary>
        /// Clearing the two arrays is all disposal does; no routes are unmade here.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                sources   = null;
                destinations = null;
            }
        }
    }
}
