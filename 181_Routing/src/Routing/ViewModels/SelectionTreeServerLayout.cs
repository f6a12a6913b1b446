/*
 * Connects a query client to the server through the assigner channel. Session calls are packed
 * into RoutingValueEventArgs and passed to Send. Values arriving in Display are routed by request
 * kind to the IHandlesQueryServiceOutput handler. Grouping mode and tag filters are only stored
 * when they are set, and they go out with the next StartSession or RestartSession. Keep-alive
 * calls are delegated to an owned KeepAliveService.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkUtils;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using System;
using System.Diagnostics;
using static PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace Routing.ViewModels
{
    internal class SelectionTreeServerLayout
        : AssignerControl
        , IQueryService
        , Remote.XmlFileAttributeServerLayout
        , IService
        , IKeepAlive
    {
        private readonly TraceSource trace;
        private readonly IHandlesQueryServiceOutput output;
        private readonly KeepAliveService keepAliveService = new KeepAliveService();

        /// <summary>
        /// Last values given through IQueryService. They are read only when a start or restart
        /// request is built, so setting them on their own sends nothing.
        /// </summary>
        private GroupingMode groupingMode;
        private string[] tagFilters;

        public SelectionTreeServerLayout(string name, IHandlesQueryServiceOutput queryOutput, TraceSource traceSource)
            : base(name, AssignerRegularity.Timely, AssignerRegularity.Timely.Min(), 0)
        {
            output = queryOutput;
            trace = traceSource;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            var routingArgs = e as RoutingValueEventArgs;
            // Values of any other argument type are ignored without logging.
            if (routingArgs == null) return;

            // A message without results is logged as a warning and dropped before the request kind
            // is checked, so no handler ever receives null results.
            if (routingArgs.QueryResults == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Display: No results.");
                return;
            }

            switch (routingArgs.Request)
            {
                case RoutingRequest.StartSession:
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Display: Got new results.");
                    output.HandleQueryResults(routingArgs.Subjects, routingArgs.QueryResults);
                    break;

                case RoutingRequest.Refresh:
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Display: Got items to refresh in current results.");
                    output.HandleRefreshedResults(routingArgs.QueryResults);
                    break;

                case RoutingRequest.Remove:
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Display: Got items to remove from current results.");
                    output.HandleRemovedResults(routingArgs.QueryResults);
                    break;

                // A MakeRoutes reply is not expected on this channel, so it is logged as a warning
                // and otherwise ignored.
                case RoutingRequest.MakeRoutes:
                    trace.TraceEvent(TraceEventType.Warning, 0, "Display: received unexpected request {0} from server.", routingArgs.Request);
                    break;

                // Any request kind not handled above, such as StopSession, throws
                // ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        bool IService.StartSession(SubjectCollection subjects)
        {
            Send(new RoutingValueEventArgs
            {
                Request = RoutingRequest.StartSession,
                Subjects = subjects,
                GroupingMode = groupingMode,
                Tags = tagFilters
            });

            // Success is reported as soon as the request is sent; no reply is awaited.
            return true;
        }

        void IService.StopSession()
        {
            Send(new RoutingValueEventArgs
            {
                Request = RoutingRequest.StopSession
            });
        }

        /// <summary>
        /// A restart is sent as a Refresh request carrying the current grouping mode and tag
        /// filters but no subjects, and it always reports true.
        /// </summary>
        bool IService.RestartSession()
        {
            Send(new RoutingValueEventArgs
            {
                Request = RoutingRequest.Refresh,
                GroupingMode = groupingMode,
                Tags = tagFilters
            });

            return true;
        }

        void IQueryService.SetResultsGroupingMode(GroupingMode mode)
        {
            groupingMode = mode;
        }

        void IQueryService.SetTagFilters(string[] tags)
        {
            tagFilters = tags;
        }

        int IKeepAlive.KeepAliveVersion()
        {
            return keepAliveService.KeepAliveVersion();
        }

        string IKeepAlive.KeepAlive(string ipAddress)
        {
            return keepAliveService.KeepAlive(ipAddress);
        }

        void IKeepAlive.OneWayKeepAlive(string ipAddress)
        {
            keepAliveService.OneWayKeepAlive(ipAddress);
        }
    }
}
