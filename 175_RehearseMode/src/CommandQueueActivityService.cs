using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.RehearseMode;
using PRIRORA.RoutingEngine;

namespace RehearseMode
{
    /// <summary>
    /// Defines a send route to a channel and a return route from the channel.
    /// </summary>
    internal sealed class CommandQueueActivityService : IDisposable
    {
        /// <summary>
        /// The layer for send and return routes.
        /// </summary>
        private const Layers RouteLayer = Layers.SecondLayer;

        /// <summary>
        /// The channel send addresses.
        /// </summary>
        private Address[] sendAddresses;

        /// <summary>
        /// The return addresses.
        /// </summary>
        private Address[] returnAddresses;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandQueueActivityService"/> class.
        /// </summary>
        public CommandQueueActivityService(ConnectionCollectionActivityService channelIO, ConnectionCollectionActivityService pathIO)
        {
            // Element i of the send array pairs with element i of the return array, so these two
            // arrays must keep the same length and order; unmaking and result formatting both rely
            // on it.
            this.sendAddresses = new[] { pathIO.Output, channelIO.Input };
            // The return route runs the other way: from the channel output back into the path
            // input.
            this.returnAddresses = new[] { channelIO.Output, pathIO.Input };
        }

        /// <summary>
        /// The route behavior for the send and return routes.
        /// </summary>
        private static readonly RoutingBehaviour RouteBehaviour = new RoutingBehaviour(FailurePolicy.RoutedToAlternateOutput, true, false);

        /// <summary>
        /// Makes the channel send and return routes.
        /// </summary>
        /// <returns><c>true</c> to continue making routes.  <c>false</c> to terminate the attempt and return in failure.</returns>
        public bool IncreaseAction()
        {
            try
            {
                // One specifier carries both routes, each on the second layer, with the shared
                // behaviour.
                var sendReturnRoutesSpecifier = new AddressedRoutesSpecifier(this.sendAddresses, this.returnAddresses) { Layer = RouteLayer, Behaviour = RouteBehaviour };

                var resultArray = RehearsalEnvironment.QuoteOptions.MakeRoutes(sendReturnRoutesSpecifier);

                // Failures are only traced. The method still returns true, so one bad route never
                // stops the caller from making further routes.
                if (resultArray.Any(_r => _r != Result.Success))
                    RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Encountered errors making send and return routes: {0}", this.FormatResults(resultArray));
            }
            catch (Exception _e)
            {
                // Exceptions are swallowed for the same reason: making routes is best effort and
                // the caller always gets true.
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Encountered error: {0}", _e.Message);
            }
            return true;
        }

        /// <summary>
        /// Unmakes the channel send and return routes.
        /// </summary>
        /// <returns><c>true</c> to continue making routes.  <c>false</c> to terminate the attempt and return in failure.</returns>
        public bool CloseStub()
        {
            try
            {
                // Zip pairs each send address with its return address and unmakes that one route.
                // SelectMany flattens the per-route results into one array, in route order.
                var resultArray =
                    this.sendAddresses.Zip(this.returnAddresses, (_s, _r)
                        => RehearsalEnvironment.QuoteOptions.UnmakeRoutes(_s, _r))
                        .SelectMany(_rs => _rs)
                        .ToArray();

                if (resultArray.Any(_r => _r != Result.Success))
                    RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Encountered errors unmaking send and return routes: {0}", this.FormatResults(resultArray));
            }
            catch (Exception _e)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Encountered error: {0}", _e.Message);
            }
            // As with making, failures are only traced and the caller is always told to continue.
            return true;
        }

        /// <summary>
        /// Describes the given results, one line per route.
        /// </summary>
        private object FormatResults(Result[] resultArray)
        {
            var sb = new StringBuilder();
            // Result i is labelled with send i and return i; results beyond the address arrays are
            // listed without a label.
            for (var i = 0; i < resultArray.Length; ++i)
                sb.AppendLine(i < this.sendAddresses.Length && i < this.returnAddresses.Length
                    ? string.Format("{0} -> {1}: {2}", RehearsalEnvironment.DeployDockingPane.Lookup(this.sendAddresses[i]), RehearsalEnvironment.DeployDockingPane.Lookup(this.returnAddresses[i]), resultArray[i])
                    : string.Format("{0}", resultArray[i]));
            return sb;
        }

        /// <summary>
        /// Releases resources owned by this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(disposing: true);
        }

        /// <summary>
        /// Releases resources owned by this object.
        /// </summary>
        /// <param name="disposing">Indicates whether to release managed resources.  <c>true</c> for full release.  <c>false</c> to release unmanaged resources only.</param>
        private void Dispose(bool disposing)
        {
            // After this the address arrays are null, so making or unmaking routes on a disposed
            // instance throws. That exception would be caught and traced rather than passed on.
            if (disposing)
            {
                // Releases what should probably not be released but this object is being disposed anyway.
                this.sendAddresses = null;
                this.returnAddresses = null;
            }
        }
    }
}
