using System.Diagnostics;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Processes batches of domain grouping changes.
    /// </summary>
    internal sealed class DomainGroupingBatchProcessor : ToolboxCollectionMemoryResolver<DomainGroupingEventArgs>
    {
        /// <summary>Creates a new instance of the <see cref="DomainGroupingBatchProcessor"/> class.</summary>
        /// <param name="container">Trace source.</param>
        public DomainGroupingBatchProcessor(TraceSource container) : base(container) {}

        /// <summary>
        /// Processes a batch of grouping changes.
        /// </summary>
        /// <param name="changes">Changed groupings.</param>
        /// <param name="session">The query session.</param>
        protected override void UnregisterMenuItemAndJoinDirectory(
            DomainGroupingEventArgs[] changes,
            QuerySession session)
        {
            // The Start and Stop events both log the batch size, so a trace can pair them.
            dataInstance.TraceEvent(
                TraceEventType.Start,
                0, 
                "{0}.Process(count: {1})", 
                ToolboxCollectionMemoryResolver<DomainGroupingEventArgs>.ClearMenuItemAndJoinDirectory,
                changes.Length);
            try {
                // The whole session is refreshed once for the batch, whatever the change count is,
                // so the individual changes are not looked at.
                session.PrintGroupAndJoinDirectory();
            }
            finally {
                // The finally block writes the Stop event even when the refresh throws.
                dataInstance.TraceEvent(
                    TraceEventType.Stop,
                    0, 
                    "{0}.Process(count: {1})", 
                    ToolboxCollectionMemoryResolver<DomainGroupingEventArgs>.ClearMenuItemAndJoinDirectory,
                    changes.Length);
            }
        }
    }
}
