using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Base for updaters that collect the streams of a route into a table and report the outcome through <see cref="State"/>.
    /// </summary>
    abstract class ServerEditorPaneSite
    {
        /// <summary>
        /// The inert state, which is also the state set again after any failure or reset.
        /// </summary>
        protected const SymbolFactoryPaneSite childHandler = SymbolFactoryPaneSite.syncObjectCount;

        private readonly TeltanexAttributePaneSite owner;
        private readonly MemoryTablePaneSite table;
        private readonly PRIRORA.RoutingEngine.Route.PackageFactoryPaneSite trigger;
        private SymbolFactoryPaneSite state; // start out inert

        protected ServerEditorPaneSite(TeltanexAttributePaneSite owner, PRIRORA.RoutingEngine.Route.PackageFactoryPaneSite trigger)
        {
            this.owner = owner;
            this.trigger = trigger;
            // The table is given the owner instance.
            table = new MemoryTablePaneSite(DisconnectServer);
            State = SymbolFactoryPaneSite.syncObjectCount;
        }

        /// <summary>
        /// Provides the current status of <see langword="this"/> updater.
        /// </summary>
        public SymbolFactoryPaneSite State
        {
            get { return state; }
            protected set { state = value; }
        }

        /// <summary>
        /// Provides the object this updater works for.
        /// </summary>
        public TeltanexAttributePaneSite DisconnectServer
        {
            get { return owner; }
        }

        /// <summary>
        /// Provides details of what triggered this update to take place.
        /// </summary>
        protected PRIRORA.RoutingEngine.Route.PackageFactoryPaneSite AttachContext
        {
            get { return trigger; }
        }

        /// <summary>
        /// The table the streams are collected in.
        /// </summary>
        protected MemoryTablePaneSite CloseConfig
        {
            get { return table; }
        }

        protected XmlFileTablePaneSite DisableNode(HostID hostId)
        {
            return DisconnectServer.NavigateNode.SearchServer.RebuildStore(hostId);
        }

        protected void ChangeMethod()
        {
            // actually do the work, starting with things which are required, irrespective of configuration
            foreach (var s in Utils.PaneTokenPaneSite.RebuildNode<Stream>(AttachContext.EnableBookmark))
                CloseConfig.RebuildStore(s);
            // If the required streams alone are enough, the updater is finished, and the optional
            // facilities and the check that follows them are skipped.
            if (CloseConfig.OrderDisk)
            {
                State = SymbolFactoryPaneSite.currentOptions;
                return;
            }

            // add additional update facilities following required facilities
            if (AttachAssistant() && CloseConfig.DisconnectServer(AttachContext))
            { // success; configuration can be considered done
                DisconnectServer.dataMap.TraceEvent(TraceEventType.Verbose, 0, "{0} FinishInit(): succeeded", this);
                State = SymbolFactoryPaneSite.currentOptions;
            }
            else
            {
                DisconnectServer.dataMap.TraceEvent(TraceEventType.Warning, 0, "{0} FinishInit(): failed", this);
                CloseConfig.CloseConfig();
                State = SymbolFactoryPaneSite.syncObjectCount;
            }
        }

        public void FindDockingPane()
        {
            CloseConfig.AttachContext(AttachContext);
            CloseConfig.CloseConfig();
            State = SymbolFactoryPaneSite.syncObjectCount;
        }

        protected abstract bool AttachAssistant();

        public static class ToolbarSerializerPaneSite
        {
            public static ServerEditorPaneSite LoadMenuItem(TeltanexAttributePaneSite owner, PRIRORA.RoutingEngine.Route.PackageFactoryPaneSite trigger)
            {
                // CheckTreeNode selects which concrete updater is built for the trigger.
                return trigger.CheckTreeNode ? (ServerEditorPaneSite) new MethodSerializerPaneSite(owner, trigger) : new DockingPaneStreamPaneSite(owner, trigger);
            }
        }
    }
}
