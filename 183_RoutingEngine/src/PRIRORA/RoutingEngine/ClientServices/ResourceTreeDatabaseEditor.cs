using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace PRIRORA.RoutingEngine.ClientServices
{
    /// <summary>
    /// The quering processor for wrapped routes.
    /// </summary>
    sealed class ResourceTreeDatabaseEditor : OutlineDesignerDatabaseEditor
    {
        /// <inheritdoc />
        public override bool RegisterTreeNode { get { return false; } }

        /// <inheritdoc />
        public override bool ExtractControl(Type type)
        {
            // Accepts only wrapped routes of this nested type, so it does not claim the other
            // route wrapper.
            return type == typeof(AssemblyEditorDatabaseEditor);
        }

        /// <inheritdoc />
        public override bool EnableQueue(IEnumerable<object> collection, QuerySession session)
        {
            // Items of other types are dropped by the type filter instead of raising an error.
            IEnumerable<Route>
                routes = collection.OfType<AssemblyEditorDatabaseEditor>().Select(r => r.Route);

            // Passes a deferred sequence; the collection is read when the session enumerates the
            // routes.
            session.QuoteMethodAndExtractControl(routes);
            return false;
        }

        /// <summary>
        /// Wraps routes.
        /// </summary>
        public class AssemblyEditorDatabaseEditor
        {
            private readonly Route _route;

            /// <summary>
            /// Initializes a new instance of the <see cref="AssemblyEditorDatabaseEditor"/> class.
            /// </summary>
            /// <param name="route">The route.</param>
            public AssemblyEditorDatabaseEditor(Route route)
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
