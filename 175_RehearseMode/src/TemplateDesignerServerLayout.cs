/*
 * Makes and unmakes routes between two clients as two address pairs, second's output with first's
 * output and first's input with second's input. DisconnectAspect submits a single deploy-layer
 * route that covers both pairs, while QuoteReference unmakes each pair separately and merges their
 * results into one array. Any result other than NOT_REDUNDANT causes the whole result set to be
 * traced with its pair labels, and exceptions are traced by their message only. Both methods
 * return true on every path, so the outcome is visible only in the trace.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using System.Collections.Generic;

namespace RehearseMode
{
    internal sealed class TemplateDesignerServerLayout : IDisposable
    {
        /// <summary>
        /// Entry i of sources pairs with entry i of destinations, both when building the route and
        /// when unmaking it.
        /// </summary>
        Address[] sources;
        Address[] destinations;

        public TemplateDesignerServerLayout(ClientFactoryServerLayout first, ClientFactoryServerLayout second)
        {
            sources = new[]
                          {
                              second.Output,
                              first.Input
                          };

            destinations = new[]
                               {
                                   first.Output,
                                   second.Input
                               };
        }

        public bool DisconnectAspect()
        {
            try
            {
                // One route carries both pairs, placed on the deploy layer.
                LineLayoutServerLayout route = new LineLayoutServerLayout(sources, destinations)
                                               {
                                                   Layer = Layers.DEPLOY
                                               };
                var results = EmulatorHelperServerLayout.QuoteReference.QuoteReference(route);
                // Any single result that is not NOT_REDUNDANT makes the whole set get logged.
                if (results.Any(IsMakeError))
                {
                    EmulatorHelperServerLayout.syncObjectCache.TraceEvent(TraceEventType.Error, 0,
                        "Encountered errors making send and return routes: {0}",
                        DescribeResults(results));
                }
            }
            catch (Exception e)
            {
                EmulatorHelperServerLayout.syncObjectCache.TraceEvent(TraceEventType.Error, 0,
                    "Encountered error: {0}",
                        e.Message);
            }

            return true;
        }

        public bool QuoteReference()
        {
            try
            {
                // Zip stops at the shorter array; with two entries each, Unmake runs twice, and
                // result arrays [a, b] and [c] flatten to [a, b, c].
                var resultSets = sources.Zip(destinations, Unmake);
                var results = resultSets.SelectMany(Flatten).ToArray();
                if (results.Any(IsUnmakeError))
                {
                    EmulatorHelperServerLayout.syncObjectCache.TraceEvent(TraceEventType.Error, 0,
                        "Encountered errors unmaking send and return routes: {0}",
                        DescribeResults(results));
                }
            }
            catch (Exception e)
            {
                EmulatorHelperServerLayout.syncObjectCache.TraceEvent(TraceEventType.Error, 0,
                            "Encountered error: {0}",
                                e.Message);
            }

            return true;
        }

        object DescribeResults(Result[] results)
        {
            var m = new StringBuilder();
            // Pairs result i with the source and destination at index i; results beyond the
            // address arrays are listed without a label.
            for (int i = 0; i < results.Length; i++)
                m.AppendLine(i < sources.Length && i < destinations.Length
                    ? string.Format("{0} -> {1}: {2}", EmulatorHelperServerLayout.UncheckMethod.Lookup(sources[i]),
                                                       EmulatorHelperServerLayout.UncheckMethod.Lookup(destinations[i]),
                                                       results[i])
                    : string.Format("{0}", results[i]));
            // The StringBuilder itself is returned; string formatting of the trace message calls
            // its ToString.
            return m;
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only ever called with true; nulling the arrays is all the cleanup there is.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            sources = null;
            destinations = null;
        }

        #endregion

        static bool IsMakeError(Result result)
        {
            // NOT_REDUNDANT is the only result counted as success, for making and unmaking alike.
            return result != Result.NOT_REDUNDANT;
        }

        static Result[] Unmake(Address source, Address destination)
        {
            // Unmakes a single source and destination pair and returns every result reported for
            // it.
            return EmulatorHelperServerLayout.QuoteReference.CleanAddin(source, destination);
        }

        /// <summary>
        /// An identity selector, so SelectMany just concatenates the per-pair arrays.
        /// </summary>
        static IEnumerable<Result> Flatten(Result[] results)
        {
            return results;
        }

        static bool IsUnmakeError(Result result)
        {
            return result != Result.NOT_REDUNDANT;
        }
    }
}
