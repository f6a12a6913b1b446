using System.Diagnostics;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    /// <summary>
    /// Static holder of one shared ParameterControlManager, so every route's attach, refresh and
    /// detach go through the same manager instance.
    /// </summary>
    internal static class ParameterControl
    {
        private static readonly TraceSource traceSource = new SeverityTraceSource(typeof(ParameterControl).FullName);
        private static readonly ParameterControlManager controlManager = new ParameterControlManager();

        #region Methods

        /// <summary>
        /// Attaches controllers to the source and dest of the given route.
        /// </summary>
        public static void Attach(Route route)
        {
            // Don't send any messages to logs or user interfaces here because this suffers from connection dependencies, i.e., connections that are made after this method
            // is passed this particular route, will not be counted.  The messages will (at least) appear inaccurate to maintenance programmers.  In fact, code flows in
            // ways that makes it more subtle than this:  Parameter monitors logging events into TraceSource objects are guaranteed to be connected and can safely log
            // messages in this sort of method, but in general, this sort of connection dependency is not guaranteed, particularly in respect to messages directed to user
            // interfaces.  The solution is to make them consistently true.
            PriroraAssert.Assert(route != null, $"{nameof(route)} != null");

            // The destination end gets controllers linked to the source, then the source end gets
            // controllers linked to the destination; both directions are attempted for every
            // route.
            var destControlResult = controlManager.Attach(route.Destination.Address, route.Source);
            if (destControlResult != ParameterControlResult.Success)
            {
                // A non-success result is only traced at Information level and never thrown, so a
                // route still counts as made when control attachment fails.
                traceSource.TraceEvent(TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", route.Destination.Address, route.Source.Address, destControlResult);

                // Intentionally fall through:  Failure to connect destination->source control doesn't mean source->destination control will fail.
            }

            var sourceControlResult = controlManager.Attach(route.Source.Address, route.Destination);
            if (sourceControlResult != ParameterControlResult.Success)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", route.Source.Address, route.Destination.Address, sourceControlResult);
            }
        }

        /// <summary>
        /// Refreshes the peer control for the given route.
        /// </summary>
        public static void Refresh(Route route)
        {
            PriroraAssert.Assert(route != null, $"{nameof(route)} != null");

            // Refresh covers the same two directions as Attach, destination then source, with no
            // result checked.
            controlManager.Refresh(route.Destination.Address, route.Source);
            controlManager.Refresh(route.Source.Address, route.Destination);
        }

        /// <summary>
        /// Detaches controllers from the source and dest of the given route.
        /// </summary>
        public static void Detach(Route route)
        {
            PriroraAssert.Assert(route != null, $"{nameof(route)} != null");

            // Detach mirrors Attach pair for pair so each direction attached earlier is undone.
            controlManager.Detach(route.Destination.Address, route.Source);
            controlManager.Detach(route.Source.Address, route.Destination);
        }

        /// <summary>
        /// Refrehses control of the given route.
        /// </summary>
        public static void Reattach(Route route)
        {
            PriroraAssert.Assert(route != null, $"{nameof(route)} != null");

            // Detach must come first so Attach starts from a clean pair rather than stacking a
            // second set of controllers on the same route.
            Detach(route);
            Attach(route);
        }

        #endregion Methods
    }
}
