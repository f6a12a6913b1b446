using System.ComponentModel.Composition;

namespace PRIRORA.RoutingEngine {
    /// <summary>
    /// Internal interface for the <see cref="Router"/> to influence route availability.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class XmlFileFactoryRegistryTree {
        /// <summary>
        /// Shared MEF part, so one instance serves every importer of it.
        /// </summary>
        private readonly DomainFactoryRegistryTree domainFactory;
        private readonly ActionStreamRegistryTree resolver;

        [ImportingConstructor]
        XmlFileFactoryRegistryTree(DomainFactoryRegistryTree domainFactory, ActionStreamRegistryTree resolver) {
            this.domainFactory = domainFactory;
            this.resolver = resolver;
        }

        static readonly System.Diagnostics.TraceSource trace = DriveLayoutRegistryTree.urlList;

        /// <summary>
        /// Read through on each access, with nothing cached, so it always reflects the current
        /// domain factory state.
        /// </summary>
        private PluginProviderRegistryTree RouterData {
            get {
                return domainFactory.InsertPane.SortForm;
            }
        }

        /// <summary>
        /// Gets the resolver used to resolve protocol adapters.
        /// </summary>
        public ActionStreamRegistryTree UnregisterEditor {
            get {
                return resolver;
            }
        }

        /// <summary>
        /// Gets a value indicating whether internal data has changed since last snapshot.
        /// </summary>
        public bool InsertPane {
            // Each query writes a Verbose trace, which shows up when polled often.
            get {
                bool changed = RouterData.DataChanged;
                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                    changed ? "Router detected unsaved data." : "Router detects no unsaved data.");
                return changed;
            }
        }

        /// <summary>
        /// Resets the router's change count.
        /// </summary>
        public void LoadControl() {
            // Callers should pair this with taking a snapshot. Otherwise the change flag is
            // cleared without the data being captured.
            RouterData.ResetDataChanged();
        }

        /// <summary>
        /// Takes a new snapshot of the router's data.
        /// </summary>
        public PRIRORA.RoutingEngine.Router.Snapshot QuoteOptions {
            // A property getter that builds a new snapshot object on every read. Reading it twice
            // takes two snapshots.
            get {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Router taking new snapshot of data.");

                return new PRIRORA.RoutingEngine.Router.Snapshot(domainFactory.InsertPane.NavigateSolution, RouterData);
            }
        }
    }
}
