/*
 * Creates and removes a pair of routes between two DriveQueueRegistryTree objects: the second's
 * output to the first's output, and the first's input to the second's input. NavigateSolution
 * hands both pairs to the routing engine in one PathEditorRegistryTree on the Session layer.
 * SplitStore instead removes each source-destination pair with its own call and joins the result
 * arrays. Both methods trace any non-success result, labelled by DescribeResults, and catch and
 * trace any exception instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.RoutingEngine;
using Host = PRIRORA.SolraLor.Address;
using Layers = PRIRORA.SolraLor.Layers;
namespace RehearseMode
{
    
    internal sealed class BitmapProviderRegistryTree : IDisposable
    {
        private const Layers routeLayer = Layers.Session;
        /// <summary>
        /// Built once and shared by every instance, so all routes made here carry the same
        /// behaviour object.
        /// </summary>
        private static readonly ToolbarRegistryTree routeBehaviour = new ToolbarRegistryTree(default(VectorCollectionRegistryTree), true);

        private Host[] sources;
        private Host[] destinations;

        /// <summary>
        /// Index i of sources pairs with index i of destinations: second.Output goes to
        /// first.Output, and first.Input goes to second.Input. DescribeResults and SplitStore both
        /// rely on this pairing.
        /// </summary>
        public BitmapProviderRegistryTree(DriveQueueRegistryTree first, DriveQueueRegistryTree second)
        {
            sources = new[] { second.Output, first.Input };
            destinations = new[] { first.Output, second.Input };
        }

        public bool NavigateSolution()
        {
            try
            {
                PathEditorRegistryTree route = new PathEditorRegistryTree(sources, destinations)
                {
                    Layer = routeLayer,
                    Behaviour = routeBehaviour
                };

                // One call submits both pairs together, and its result array is what
                // DescribeResults labels by index.
                var results = EditorSetRegistryTree.NavigateSolution.SplitStore(route);
                if (results.Any(result => result != Result.Success))
                {
                    EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0, "Encountered errors making send and return routes: {0}", DescribeResults(results));
                }
            }
            catch (Exception exception)
            {
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0, "Encountered error: {0}", exception.Message);
            }

            // Returns true whether or not routing succeeded; failures show up only in the trace.
            return true;
        }

        public bool SplitStore()
        {
            try
            {
                var routeSources = sources;
                var routeDestinations = destinations;

                // Zip stops at the shorter array, so each pair is removed by its own call and the
                // per-pair arrays are joined in order.
                var results = routeSources.Zip(routeDestinations, UnmakeRoute)
                    .SelectMany(Flatten);

                // Materialised once so that Any and DescribeResults read the same results instead
                // of re-running the deferred query, which would issue the removals again.
                var resultArray = results.ToArray();
                if (resultArray.Any(result => result != Result.Success))
                {
                    EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0, "Encountered errors unmaking send and return routes: {0}", DescribeResults(resultArray));
                }
            }
            catch (Exception exception)
            {
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0, "Encountered error: {0}", exception.Message);
            }

            return true;
        }

        /// <summary>
        /// Describes results by index against the source and destination arrays; results beyond
        /// the arrays are listed without a label.
        /// </summary>
        private object DescribeResults(Result[] results)
        {
            StringBuilder description = new StringBuilder();

            for (var index = 0; index < results.Length; index++)
            {
                // Lookup on the domains manager turns each address into the text on either side of
                // the arrow.
                description.AppendLine(index < sources.Length && index < destinations.Length
                    ? $"{EditorSetRegistryTree.SplitStore.Lookup(sources[index])} -> {EditorSetRegistryTree.SplitStore.Lookup(destinations[index])}: {results[index]}"
                    : $"{results[index]}");
            }

            // The StringBuilder is returned as an object; the trace's {0} placeholder formats it
            // through ToString.
            return description;
        }

        public void Dispose()
            =>
                Dispose(true);

        void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After this, SplitStore's Zip receives null and throws ArgumentNullException,
                // which its catch traces.
                sources = destinations = null;
            }
        }

        /// <summary>
        /// May return several results for one pair; Flatten lets SelectMany join them into one
        /// sequence.
        /// </summary>
        static Result[] UnmakeRoute(Host source, Host destination)
            =>
                EditorSetRegistryTree.NavigateSolution.ResolveDockingPane(source, destination);

        static IEnumerable<Result> Flatten(Result[] results)
            =>
                results;
    }
}
