/*
 * Reruns the session's rebuild when address layer events arrive: the inherited RebuildStore keeps
 * only LayersEventArgs<Address> items and, when at least one is present, passes them here.
 */
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Routes routing sessions.
    /// </summary>
    internal sealed class NodeTreePaneSite : DockingPaneEditorPaneSite<LayersEventArgs<Address>>
    {
        public NodeTreePaneSite(DeploymentStreamPaneSite session) : base(session) { }

        protected override void DisconnectServer(LayersEventArgs<Address>[] layers)
        {
            // Session is set to null by Dispose, so this must run before the assigner is disposed.
            DeploymentStreamPaneSite session = Session;
            session.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Start, 0, "{0}.Process(count: {1})", AttachContext, layers.Length);
            try
            {
                session.RebuildMethod();
            }
            finally
            {
                // In finally so the Stop trace is written even when RebuildMethod throws; the
                // layer count is used only in the trace text.
                session.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Stop, 0, "{0}.Process(count: {1})", AttachContext, layers.Length);
            }
        }
    }
}
