using System.Linq;
using PRIRORA.SolraLor.Connections;
using PRIRORA.Severity;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine {
    /// <summary>
    /// A container class for all nodes and connections.
    /// </summary>
    /// <seealso cref="XmlFileTablePaneSite"/>
    /// <seealso cref="Connection"/>
    public sealed class DiskSettingsPaneSite {
        private readonly TeltanexAttributePaneSite childHandler;
        private readonly ImageLayoutPaneSite<HostID, XmlFileTablePaneSite> sessionPosition = new ImageLayoutPaneSite<HostID, XmlFileTablePaneSite>();

        /// <summary>
        /// Create a new <see cref="DiskSettingsPaneSite"/> for the root <paramref name="childHandler"/>.
        /// </summary>
        public DiskSettingsPaneSite(TeltanexAttributePaneSite childHandler) {
            this.childHandler = childHandler;
            }

        #region Specialized

        /// <summary>
        /// Get network's net node tree.
        /// </summary>
        internal ImageLayoutPaneSite<HostID, XmlFileTablePaneSite> SearchServer {
            get {
                return sessionPosition;
                }
            }

        #endregion

        #region Network_Nodes

        /// <summary>
        /// Register a <see cref="XmlFileTablePaneSite">node</see> with the <see cref="SearchServer">node tree</see>.
        /// </summary>
        public bool OrderDisk(XmlFileTablePaneSite childHandler) {
            return SearchServer.RebuildNode(childHandler.ChangeMethod, childHandler);
            }

        #endregion

        #region Network_Paths

        /// <summary>
        /// Configure the <paramref name="childHandler"/> <see cref="PRIRORA.RoutingEngine.Route">path</see> in the network.
        /// </summary>
        internal SymbolFactoryPaneSite RebuildStore(PRIRORA.RoutingEngine.Route childHandler) {
            var paths = childHandler.PublishMethod.ToArray();
            var servers = from path in paths 
                          select DisconnectServer(path);
            // Paths are configured in order until the first one whose State is not currentOptions.
            // The loop below then undoes those that were started, including the failing one.
            var results = servers.TakeWhile(AttachContext).ToList();

            bool allSuccess = (results.Count == paths.Length);
            if (allSuccess == true)
                return SymbolFactoryPaneSite.currentOptions;

            foreach (var server in results) {
                server.FindDockingPane();
                }

            // Any partial failure reports previousUserData, whichever path failed.
            return SymbolFactoryPaneSite.previousUserData;
            }

        /// <summary>
        /// Activate all paths in the network manager, which will activate all streams initiating from its nodes (if they have a source node).
        /// </summary>
        /// <remarks>
        /// <para>Some paths may fail to activate, and the <paramref name="childHandler"/> route may contain paths that do not have streams in the manager.</para>
        /// </remarks>
        internal SymbolFactoryPaneSite AttachAssistant(PRIRORA.RoutingEngine.Route childHandler) {
            foreach (var path in childHandler.PublishMethod) {
                // Only paths that have entries in EnableBookmark are activated, and this method
                // always reports success.
                if (path.EnableBookmark.Any()) {
                    ServerEditorPaneSite.ToolbarSerializerPaneSite.LoadMenuItem(this.childHandler, path).FindDockingPane();
                    }
                }
            return SymbolFactoryPaneSite.currentOptions;
            }

        ServerEditorPaneSite DisconnectServer(PRIRORA.RoutingEngine.Route.PackageFactoryPaneSite childHandler) {
            return ServerEditorPaneSite.ToolbarSerializerPaneSite.LoadMenuItem(this.childHandler, childHandler);
            }

        static bool AttachContext(ServerEditorPaneSite childHandler) {
            return childHandler.State == SymbolFactoryPaneSite.currentOptions;
            }

        #endregion

        }
    }
