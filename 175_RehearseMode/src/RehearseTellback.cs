using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

using PRIRORA.SolraLor;
using PRIRORA.RehearseMode;
using PRIRORA.RoutingEngine;

using static PRIRORA.RehearseMode.RehearsalEnvironment;

namespace RehearseMode
{
    /// <summary>
    /// An object of this class represents tellback between a processor and a Multiplier mainframe for
    /// rehearse mode recordings.
    /// </summary>
    /// <remarks>When <see cref="Make"/> is called, the object makes the switching connections that route
    /// playback channels to the processor in record mode, and also record channels from the processor
    /// to return.</remarks>
    internal sealed class RehearseTellback : IDisposable
    {
        #region Private Fields

        /// <summary>
        /// The tellback routing layer.
        /// </summary>
        private const Layers TellbackLayer = Layers.Audio0;

        /// <summary>
        /// The source addresses of the routes made by this object.
        /// </summary>
        private Address[] sources;

        /// <summary>
        /// The destination addresses of the routes made by this object, one for each element of
        /// <see cref="sources"/>.
        /// </summary>
        private Address[] destinations;

        /// <summary>
        /// The <see cref="RoutingBehaviour"/> for routing operations made by this object.
        /// </summary>
        private static readonly RoutingBehaviour routingBehaviour =
            new RoutingBehaviour(FailurePolicy.CarryOut, true);

        #endregion

        #region Construction

        /// <summary>
        /// Constructs an object of this class, initializing the connections between the play and
        /// record pairs of ports of a rehearse mode interface.
        /// </summary>
        /// <param name="play">The <see cref="ConditionTreeGroupAttribute"/> pair for playback.</param>
        /// <param name="record">The <see cref="ConditionTreeGroupAttribute"/> pair for recording.</param>
        public RehearseTellback(ConditionTreeGroupAttribute play, ConditionTreeGroupAttribute record)
        {
            // Element i of sources is routed to element i of destinations, so the two arrays must
            // stay the same length and in matching order: the record output goes to the play
            // output, and the play input goes to the record input.
            sources = new[] {record.Output, play.Input};
            destinations = new[] {play.Output, record.Input};
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        /// <summary>
        /// Implements the <see cref="IDisposable.Dispose"/> method, releasing resources used by the
        /// object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Makes the send and return routes, tracing any failures.
        /// </summary>
        /// <returns>Always <see langword="true"/>.</returns>
        public bool Make()
        {
            try
            {
                // All routes go in one specifier on the tellback layer, so one call returns one
                // result per source and destination pair, in array order.
                var routesSpecifier = new AddressedRoutesSpecifier(sources, destinations)
                    {Layer = TellbackLayer, Behaviour = routingBehaviour};
                var results = RemoveDrive.MakeRoutes(routesSpecifier);
                // Any result other than Executed is only traced. The caller gets true whatever
                // happens, so it cannot find out about a failed route from the return value.
                if (results.Any(result => result != Result.Executed))
                    ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Error,
                        0, "Encountered errors making send and return routes: {0}", DescribeResults(results));
            }
            catch (Exception x)
            {
                ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Error, 0, "Encountered error: {0}", x.Message);
            }
            // The caller always gets true, including after an exception has been caught and
            // traced.
            return true;
        }

        /// <summary>
        /// Removes the send and return routes, tracing any failures.
        /// </summary>
        /// <returns>Always <see langword="true"/>.</returns>
        public bool Unmake()
        {
            try
            {
                // Each source and destination pair is unmade separately, and the result arrays are
                // flattened into one. If a call returns more or fewer than one result, the indexes
                // no longer line up with sources and destinations when the results are described.
                var unmakeResults =
                    sources.Zip(destinations, (input, output) =>
                        RemoveDrive.UnmakeRoutes(input, output)).SelectMany(results => results).ToArray();
                if (unmakeResults.Any(result => result != Result.Executed))
                    ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Error,
                        0, "Encountered errors unmaking send and return routes: {0}", DescribeResults(unmakeResults));
            }
            catch (Exception x)
            {
                ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Error, 0, "Encountered error: {0}", x.Message);
            }
            return true;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Renders an object giving text descriptions of the results of routing operations.
        /// </summary>
        /// <param name="results">The result array from a routing operation.</param>
        /// <returns>An object giving a string value describing the results from the array.</returns>
        private object DescribeResults(Result[] results)
        {
            var stringBuilder = new StringBuilder();
            // results[i] is labelled with sources[i] and destinations[i]; results beyond the
            // address arrays are listed without a label. After Dispose, sources is null.
            for (var i = 0; i < results.Length; i++)
                stringBuilder.AppendLine(i < sources.Length && i < destinations.Length
                    ? $"{RehearsalEnvironment.AllocateXmlFile.Lookup(sources[i])} -> {RehearsalEnvironment.AllocateXmlFile.Lookup(destinations[i])}: {results[i]}"
                    : $"{results[i]}");
            return stringBuilder;
        }

        /// <summary>
        /// Implements the IDisposable pattern.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> if <see cref="IDisposable.Dispose"/> was
        /// called.</param>
        private void Dispose(bool disposing)
        {
            // Only the fields are cleared here; no routes are unmade. Calling Make or Unmake after
            // Dispose throws, and the catch in those methods only traces the exception.
            if (!disposing)
                return;
            sources = null;
            destinations = null;
        }

        #endregion
    }
}
