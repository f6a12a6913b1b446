/*
 * Shared wrapper around ParameterControlManager that applies each operation to both ends of a
 * route: first controllers at the destination against parameters at the source, then controllers
 * at the source against parameters at the destination. Attaching writes any non-success result to
 * the trace source at Information level instead of failing, while refreshing and detaching ignore
 * their results. InsertPane detaches in both directions first and then attaches again.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace ConsoleRouting
{
    /// <summary>
    /// Attaches parameter controllers to route destinations corresponding to parameters at route sources and vice versa.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class BitmapContext
    {
        readonly ParameterControlManager parameterControl;

        [ImportingConstructor]
        BitmapContext(ParameterControlManager parameterControl)
        {
            this.parameterControl = parameterControl;
        }

        /// <summary>
        /// One trace source is shared by all instances under the name
        /// ConsoleRouting.ParameterControl.
        /// </summary>
        static readonly SeverityTraceSource trace = new SeverityTraceSource("ConsoleRouting.ParameterControl", true);

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void DetachBookmark(Route route)
        {
            var mwcResult = parameterControl.Attach(route.Destination.Address, route.Source);
            // A failed first direction does not stop the second; both attach attempts are always
            // made.
            if(mwcResult != ParameterControlResult.Success)
                trace.TraceEvent(TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", route.Destination.Address, route.Source.Address, mwcResult);

            mwcResult = parameterControl.Attach(route.Source.Address, route.Destination);
            if(mwcResult != ParameterControlResult.Success)
                trace.TraceEvent(TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", route.Source.Address, route.Destination.Address, mwcResult);
        }

        /// <summary>
        /// Refresh control objects of all parameters at opposite route end.  This forces a callback to route monitor.
        /// </summary>
        public void JoinAspect(Route route)
        {
            parameterControl.Refresh(route.Destination.Address, route.Source);
            parameterControl.Refresh(route.Source.Address, route.Destination);
        }

        public void UnregisterEditor(Route route)
        {
            parameterControl.Detach(route.Destination.Address, route.Source);
            parameterControl.Detach(route.Source.Address, route.Destination);
        }

        public void InsertPane(Route route)
        {
            // Detach runs before attach, so a route that was already attached ends up attached
            // again in both directions.
            UnregisterEditor(route);
            DetachBookmark(route);
        }
    }
}
