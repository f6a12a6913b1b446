/*
 * Processes a batch of DomainGroupingEventArgs by asking the query session to run
 * EnableTreeNodeAndDisconnectNetwork. Start and stop traces surround the call, and the stop trace
 * sits in a finally block, so it is logged even when the call throws.
 */
using System.Diagnostics;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
    internal sealed class ProcessInvokerConditionInfo : TreeNodeEventArgsConditionInfo<DomainGroupingEventArgs>
    {
        public ProcessInvokerConditionInfo(TraceSource activeManager) : base(activeManager)
        {
        }

        /// <summary>
        /// The individual grouping events are not inspected. Only their count is traced, so a null
        /// array fails on Length before any work starts.
        /// </summary>
        protected override void NavigateMethodAndDisconnectNetwork(DomainGroupingEventArgs[] activeManager, QuerySession wrapperSet)
        {
            urlInitialized.TraceEvent(TraceEventType.Start, 0, "{0}.Process(count: {1})", ProcessActionAndDisconnectNetwork, activeManager.Length);

            try
            {
                wrapperSet.EnableTreeNodeAndDisconnectNetwork();
            }
            finally
            {
                urlInitialized.TraceEvent(TraceEventType.Stop, 0, "{0}.Process(count: {1})", ProcessActionAndDisconnectNetwork, activeManager.Length);
            }
        }
    }
}
