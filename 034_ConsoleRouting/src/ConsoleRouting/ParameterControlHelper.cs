using System.Diagnostics;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    /// <summary>
    /// Provides utility methods that attach the controllers at each end of a route to the parameters
    /// at the other end.
    /// </summary>
    internal static class ParameterControlHelper
    {
        #region Private Fields
        
        private static readonly SeverityTraceSource traceSource;
        private static readonly ParameterControlManager controlManager;
        
        #endregion Private Fields

        #region Constructors 
        
        /// <summary>
        /// One manager is shared by every caller, so an attach made through one route is visible to
        /// a detach made through any other.
        /// </summary>
        static ParameterControlHelper()
        {
            ParameterControlHelper.traceSource = new SeverityTraceSource("ConsoleRouting.ParameterControl");
            ParameterControlHelper.controlManager = new ParameterControlManager();
        }
        
        #endregion Constructors 

        #region Public Methods
        
        /// <summary>
        /// Attaches the controllers at each end of a route to the parameters at the other end.
        /// </summary>
        public static void AttachControllers(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");
            // A failed attach at the destination end is only traced, so the source end is still
            // attempted and one end can stay attached while the other is not.
            ParameterControlResult
                e = ParameterControlHelper.controlManager.Attach(route.Destination.Address, route.Source);
            if (e != ParameterControlResult.Ok)
                ParameterControlHelper.traceSource.TraceEvent(TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", (object) route.Destination.Address, (object) route.Source.Address, (object) e);
            // The second direction mirrors the first: controllers at the source address take their
            // parameters from the destination.
            e = ParameterControlHelper.controlManager.Attach(route.Source.Address, route.Destination);
            if (e == ParameterControlResult.Ok)
                return;
            ParameterControlHelper.traceSource.TraceEvent(TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", (object) route.Source.Address, (object) route.Destination.Address, (object) e);
        }
        /// <summary>
        /// Refreshes the controllers at each end of a route.
        /// </summary>
        public static void RefreshControllers(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");
            // Both directions are refreshed; unlike attach, the results are not checked or traced.
            ParameterControlHelper.controlManager.Refresh(route.Destination.Address, route.Source);
            ParameterControlHelper.controlManager.Refresh(route.Source.Address, route.Destination);
        }
        /// <summary>
        /// Detaches the controllers at each end of a route.
        /// </summary>
        public static void DetachControllers(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");
            ParameterControlHelper.controlManager.Detach(route.Destination.Address, route.Source);
            ParameterControlHelper.controlManager.Detach(route.Source.Address, route.Destination);
        }
        
        /// <summary>
        /// Detaches and then re-attaches the controllers at each end of a route.
        /// </summary>
        public static void ReattachControllers(Route route)
        {
            PriroraAssert.Assert(route != null, "route != null");
            // Detaching first keeps a re-attach from stacking a second attachment on the ends that
            // are already attached.
            ParameterControlHelper.DetachControllers(route);
            ParameterControlHelper.AttachControllers(route);
        }
        
        #endregion Public Methods
    }
}
