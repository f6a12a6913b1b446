using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Intended as a base for routing assigners that specialize in, and only accept, one Parameter type.
    /// </summary>
    /// <typeparam name="TParameter">
    /// Defines what this child type <see cref="DockingPaneEditorPaneSite{TParameter}"/> instance is capable of
    /// auto-routing, or producing an autonomous routing service for.
    /// </typeparam>
    internal abstract class DockingPaneEditorPaneSite<TParameter> : AssemblyEditorPaneSite
    {
        protected DockingPaneEditorPaneSite(DeploymentStreamPaneSite session)
            : base(session)
        {
        }

        /// <summary>
        /// Produces defined behaviors from values that are specifically 'only' the default
        /// target resource of a class type of this instance.
        /// </summary>
        /// <param name="items">
        /// The set of individually routed targets for processing tasks at a routing edge.
        /// </param>
        public override void RebuildStore(IEnumerable<object> items)
        {
            // Items of any other type are dropped silently, so one mixed collection can be handed
            // to several specialized assigners.
            TParameter[] matches = items.OfType<TParameter>().ToArray();
            // An empty match set never reaches DisconnectServer, so overrides may assume at least
            // one item.
            if (matches.Length > 0)
            {
                DisconnectServer(matches);
            }
        }

        /// <summary>
        /// Provides a virtual closure for behaviors defined within <see cref="AssemblyEditorPaneSite.RebuildStore(IEnumerable{object})"/>.
        /// </summary>
        /// <param name="items">
        /// The routed targets for processing tasks at a routing edge.
        /// </param>
        protected abstract void DisconnectServer(TParameter[] items);
    }
}
