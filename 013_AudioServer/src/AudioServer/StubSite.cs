using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// A settings block for LSrc function children. Can house as many children as you like but
    /// only allow one PathLive system.
    /// </summary>
    class StubSite
    {
        /// <summary>
        /// String presets for this setting block
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("PathLiveSettings");
        /// <summary>
        /// Settings block tokens
        /// </summary>
        private static readonly string[] InhibitLabels = { "Rte-", "InhibitRoute", "Inhibit Input Route" };

        /// <summary>
        /// Set once by DisposeStream; while null, QuoteActivity is false and every child reads as
        /// inactive.
        /// </summary>
        private StreamSet pathLiveSystem;
        /// <summary>
        /// Only holds children until registration; set to null afterwards because the PathLive
        /// system then owns them.
        /// </summary>
        private List<GenericFunction> children = new List<GenericFunction>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public StubSite(AssignerRegularity regularity, int regularityInstance, AutoSection autoSection = AutoSection.PathLive)
        { 
            AutoSection = autoSection; 
            // The inhibit function is always child zero, created before any registration so it can
            // be handed over in DisposeStream.
            children.Add(InputRoutingInhibitFunction = new ProcessSerializer("PathLiveSourceInputRouteInhibit", regularity, regularityInstance,
                                            0, InhibitLabels, BoolValueEventArgs.False, this));
        }

        #region Properties

        public ProcessSerializer InputRoutingInhibitFunction { get; private set; }

        public AutoSection AutoSection { get; private set; }

        /// <summary>
        /// true if the hardware should do path lives.
        /// </summary>
        public bool QuoteActivity => pathLiveSystem != null && pathLiveSystem.AddNetwork;

        #endregion

        #region Public

        /// <summary>
        /// Registers this setting block with the PathLive system, or does nothing if this
        /// is already done. This function registers the children so they are ready as soon as the setting
        /// block is allocated.
        /// </summary>
        public void DisposeStream(StreamSet system)
        {
            // A second registration is refused and traced, so children are never handed to two
            // systems.
            if (pathLiveSystem == null)
            {
                // Send already set up to pathLive system
                foreach (GenericFunction child in children)
                    system.StoreFunction(child);
                // Children must be stored before this line, since the list is dropped here and
                // cannot be iterated again.
                children = null;
                pathLiveSystem = system;
                // Subscribed only after pathLiveSystem is assigned, so the handler never sees a
                // half-registered block.
                pathLiveSystem.nodeDisposed += OnPathLiveSystemChanged;
            }
            else
                Trace.TraceEvent(TraceEventType.Error, 0,
                                "Attempt to register PathLiveBlock object but one is already registered.");
        }

        private void OnPathLiveSystemChanged(object sender, EventArgs e)
        {
            // Asks every ViewTable function of the system to refresh, as each one's effective
            // value depends on liveness.
            if (pathLiveSystem != null)
                foreach (ViewTable child in pathLiveSystem.AllGenericFunctions.OfType<ViewTable>())
                    child.PublishActivator();
        }

        #endregion
    }
}
