using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Processes batches of layer changes.
    /// </summary>
    internal sealed class LayersChangeBatchProcessor : ToolboxCollectionMemoryResolver<LayersEventArgs<Address>>
    {
        /// <summary>Creates a new instance of the <see cref="LayersChangeBatchProcessor"/> class.</summary>
        /// <param name="container">Trace source.</param>
        public LayersChangeBatchProcessor(TraceSource container) : base(container) {}

        /// <summary>
        /// Processes a batch of layer changes.
        /// </summary>
        /// <param name="changes">Changed layers.</param>
        /// <param name="session">The query session.</param>
        protected override void UnregisterMenuItemAndJoinDirectory(
            LayersEventArgs<Address>[] changes,
            QuerySession session)
        {
            // Start and Stop carry the same batch size so a trace can pair them.
            dataInstance.TraceEvent(
                TraceEventType.Start,
                0, 
                "{0}.Process(count: {1})", 
                ClearMenuItemAndJoinDirectory,
                changes.Length);
            try {
                // One refresh of the whole session covers the entire batch, and the individual
                // changes are not inspected.
                session.PrintGroupAndJoinDirectory();
            }
            finally {
                // Stop is traced in finally, so it is written even if the refresh throws.
                dataInstance.TraceEvent(
                    TraceEventType.Stop,
                    0, 
                    "{0}.Process(count: {1})", 
                    ClearMenuItemAndJoinDirectory,
                    changes.Length);
            }
        }
    }
}
