using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace PRIRORA.RoutingEngine.ClientServices
{
    /// <summary>
    /// The quering processor for wrapped routes.
    /// </summary>
    sealed class ViewTokenDatabaseEditor : OutlineDesignerDatabaseEditor
    {
        /// <inheritdoc />
        public override bool RegisterTreeNode { get { return false; } }

        /// <inheritdoc />
        public override bool ExtractControl(Type type)
        {
            // Accepts only wrapped routes of this nested type, not bare routes.
            return type == typeof(TreeNodeSiteDatabaseEditor);
        }

        /// <inheritdoc />
        public override bool EnableQueue(IEnumerable<object> collection, QuerySession session)
        {
            // Items of other types are silently dropped by the type filter, so a mixed collection
            // is allowed.
            IEnumerable<Route>
                routes = collection.OfType<TreeNodeSiteDatabaseEditor>().Select(r => r.Route);

            // The route sequence is deferred; the session enumerates the collection when it reads
            // the routes.
            session.DisconnectStoreAndExtractControl(routes);
            return false;
        }

        /// <summary>
        /// Wraps routes.
        /// </summary>
        public class TreeNodeSiteDatabaseEditor
        {
            private readonly Route _route;

            /// <summary>
            /// Initializes a new instance of the <see cref="TreeNodeSiteDatabaseEditor"/> class.
            /// </summary>
            /// <param name="route">The route.</param>
            public TreeNodeSiteDatabaseEditor(Route route)
            {
                _route = route;
            }

            /// <summary>
            /// Gets the route.
            /// </summary>
            public Route Route { get { return _route; } }
        }
    }
}
