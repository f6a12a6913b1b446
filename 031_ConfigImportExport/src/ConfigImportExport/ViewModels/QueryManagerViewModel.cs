/*
 * Coordinates the two-stage lookup that attaches a routing query result to every route leg of a
 * set of path export data. GetRoutingInfoForExportData flattens all route infos into
 * ResultContainers and asks the domain address child for one address per leg. It turns those
 * addresses into addressed subjects and runs the routes query child on them. It then writes the
 * i-th route result into the i-th container and hands the containers to the reader. Each stage
 * matches items only by position, so the order fixed when the containers are built must hold
 * through every step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Severity;
using PRIRORA.UIFramework;

namespace ConfigImportExport.ViewModels
{
    public class QueryManagerViewModel : ViewModel
    {
        private static readonly SeverityTraceSource severityTraceSource =
            new SeverityTraceSource("QueryManagerViewModel", SourceLevels.Warning);

        /// <summary>
        /// Rebuilt by each GetRoutingInfoForExportData call and shared by the helper methods; its
        /// order defines the index against which every later result is matched.
        /// </summary>
        private List<ResultContainer> resultContainers;
        private readonly RoutesQueryViewModel routingQueryViewModel;
        private readonly DomainAddressQueryViewModel domainAddressQueryViewModel;
        private readonly RoutesQueryResultReader reader;

        /// <summary>
        /// Both child view models get a context provider keyed by this class's type name and are
        /// registered through AddChildren.
        /// </summary>
        public QueryManagerViewModel()
        {
            reader = new RoutesQueryResultReader(severityTraceSource);
            AddChildren(new ViewModel[]
            {
                routingQueryViewModel = new RoutesQueryViewModel(new ServiceClientContextProvider(GetType().ToString())),
                domainAddressQueryViewModel = new DomainAddressQueryViewModel(new ServiceClientContextProvider(GetType().ToString())),
            });
        }

        public RoutesQueryViewModel RoutingQuery
        {
            get { return this.routingQueryViewModel; }
        }

        public DomainAddressQueryViewModel DomainAddressQuery
        {
            get { return this.domainAddressQueryViewModel; }
        }

        private RoutesQueryResultReader Reader
        {
            get { return this.reader; }
        }

        /// <summary>
        /// Returns true only when both BuildAndRunQuery calls return true, the route result count
        /// equals the leg count, and the reader has parsed the filled containers. For example, two
        /// paths with 2 and 3 legs give 5 containers, and the call succeeds only if 5 route results
        /// come back. Failures are traced with the result and leg counts and leave gotPaths false.
        /// </summary>
        public bool GetRoutingInfoForExportData(List<PathExportData> pathDataList)
        {
            bool gotPaths = false;
            ExtractInputRouteInfosFromPathExportData(pathDataList);

            var routingSubjectList =
                QueryBuilderUtils.MakeRoutingSubjectForPathInputIdentifiers(resultContainers.Select(container => container.RouteInfo)).ToList();
            // Blocks for up to the child's timeout; on false, no route query is attempted.
            bool domainQueryResult = DomainAddressQuery.BuildAndRunQuery(routingSubjectList);
            if (domainQueryResult)
            {
                // Domain results and route infos are passed in the same leg order, so the i-th
                // address pairs with the i-th leg.
                List<AddressedSubject> subjects =
                    QueryBuilderUtils.MakeAddressedSubjectsForAllPathInputIdentifiers(
                        DomainAddressQuery.QueryResults.ToArray(),
                        resultContainers.Select(container => container.RouteInfo).ToArray()).ToList();
                severityTraceSource.TraceEvent(TraceEventType.Information, 0,
                                               $"GetRoutingInfoForExportData: number of AddressedSubjects = {subjects?.Count}");
                bool routeQueryResult = RoutingQuery.BuildAndRunQuery(subjects);
                
                if (routeQueryResult)
                {
                    // A count mismatch leaves the containers without route results and skips
                    // parsing.
                    if (FillInResults(RoutingQuery.QueryResults.ToArray()))
                    {
                        Reader.ParseLegRoutingQueryResults(resultContainers);
                        gotPaths = true;
                    }
                }
                else
                {
                    severityTraceSource.TraceEvent(TraceEventType.Error, 0,
                                                   "GetRoutingInfoForExportData: Route query failed: (generated {0} results from {1} path legs)",
                                                   RoutingQuery.QueryResults.Count, resultContainers.Count);
                }
            }
            else
            {
                severityTraceSource.TraceEvent(TraceEventType.Error, 0,
                                               "GetRoutingInfoForExportData: Address query failed: (generated {0} results from {1} path legs)",
                                               DomainAddressQuery.QueryResults.Count, resultContainers.Count);
            }
            return gotPaths;
        }

        /// <summary>
        /// Assigns results by position. For example, 3 containers and 3 results give container k
        /// the k-th result, while 3 against 2 traces an error and returns false without assigning
        /// any.
        /// </summary>
        private bool FillInResults(IReadOnlyList<RoutingQueryResult> routingQueryResults)
        {
            if (resultContainers.Count == routingQueryResults.Count)
            {
                var index = 0;
                foreach (var resultContainer in resultContainers)
                {
                    resultContainer.RouteQueryResult = routingQueryResults[index++];
                }
                return true;
            }
            severityTraceSource.TraceEvent(TraceEventType.Error, 0,
                                           "FillInResults: the query results don't match the initial path input count!");
            return false;
        }

        /// <summary>
        /// Discards any previous containers and creates one per route info, in path order and then
        /// route order.
        /// </summary>
        private void ExtractInputRouteInfosFromPathExportData(List<PathExportData> pathDataList)
        {
            resultContainers = new List<ResultContainer>();
            foreach (var container in GetInputRouteInfosFromPathExportData(pathDataList).ToList())
            {
                resultContainers.Add(new ResultContainer(container));
            }
        }

        /// <summary>
        /// Concatenates route infos path by path in input order, which fixes the leg indexing that
        /// every later stage uses.
        /// </summary>
        private IEnumerable<InputRouteInfo> GetInputRouteInfosFromPathExportData(
            IEnumerable<PathExportData> pathDataList)
        {
            var inputRouteInfos = new List<InputRouteInfo>();
            foreach (var pathData in pathDataList)
            {
                inputRouteInfos.AddRange(pathData.GetAllRouteInfos());
            }
            return inputRouteInfos;
        }
    }
}
