/*
 * Gathers routing details for a set of exported paths by running two remote queries in sequence
 * and writing the answers back onto each path leg. GetRoutingInfoForExportData first flattens
 * every path into one list of leg containers, then runs a domain address query for those legs. It
 * feeds the address results into a routing query, pairs each routing result with its leg by
 * position, and finally hands the legs to a RoutesQueryResultReader. That reader fills in each
 * leg's device name and patch info. The leg list is instance state rebuilt on every call, and each
 * later step relies on its order.
 */
using PRIRORA.Routing.ViewModels;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.UtilsLib;
using QueryBuilderUtils = PRIRORA.ConfigImportExport.ViewModels.QueryBuilderUtils;
using System.Linq;
using PRIRORA.RemotingFramework;
using PRIRORA.SolraLor.ViewModels;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Domains;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    public class QueryManagerViewModel : ViewModel
    {
        #region Members

        /// <summary>
        /// Rebuilt at the start of every GetRoutingInfoForExportData call. Its order is the order
        /// used to pair routing results with legs in FillInResults.
        /// </summary>
        private List<ResultContainer> m_initialPathLegInputs;

        private static readonly SeverityTraceSource m_trace = new SeverityTraceSource("QueryManagerViewModel", SourceLevels.Warning);

        private readonly RoutesQueryViewModel m_routingQuery;

        private readonly DomainAddressQueryViewModel m_domainAddressQuery;

        private readonly RoutesQueryResultReader m_routesQueryResultReader;

        #endregion

        #region Constructors

        public QueryManagerViewModel()
        {
            // The reader is given this class's static trace source.
            m_routesQueryResultReader = new RoutesQueryResultReader(m_trace);

            // Purpose of QueryManagerViewModel is to provide an interface with sufficient resources 
            // to query the NetworkManager for the Routing Information needed to
            // properly populate an export config file.

            AddChildren(new ViewModel[]
            {
                m_routingQuery = new RoutesQueryViewModel(),
                m_domainAddressQuery = new DomainAddressQueryViewModel(new ServiceClientContextProvider(GetType().ToString()))
            });
        }

        #endregion

        #region Properties

        public RoutesQueryViewModel RoutingQuery
        {
            get { return m_routingQuery; }
        }

        public DomainAddressQueryViewModel DomainAddressQuery
        {
            get { return m_domainAddressQuery; }
        }

        private RoutesQueryResultReader Reader
        {
            get { return m_routesQueryResultReader; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true only when the address query, the routing query, the count check in
        /// FillInResults and the final parse step all complete; any earlier failure is traced and
        /// leaves success false.
        /// </summary>
        public bool GetRoutingInfoForExportData(List<PathExportData> pathDataList)
        {
            bool success = false;

            // For each PathExportData, create a flat list of InputRouteInfo for each leg
            BuildInitialPathLegInputs(pathDataList);

            // Make a special list of routingSubjects so we can query the domains
            var routingSubjects = QueryBuilderUtils.MakeRoutingSubjectForPathInputIdentifiers(m_initialPathLegInputs.Select((container) => container.RouteInfo)).ToList();

            // Query the domains, so we can fill in more specific address for each.
            if (DomainAddressQuery.BuildAndRunQuery(routingSubjects))
            {
                // Combines the domain address results with the leg route infos to build one
                // addressed subject per input for the routing query.
                var addressedSubjectForRoutingQuery = QueryBuilderUtils.MakeAddressedSubjectsForAllPathInputIdentifiers(DomainAddressQuery.QueryResults.ToArray(), m_initialPathLegInputs.Select((container) => container.RouteInfo).ToArray()).ToList();

                m_trace.TraceEvent(TraceEventType.Information, 0, $"GetRoutingInfoForExportData: number of AddressedSubjects = {addressedSubjectForRoutingQuery?.Count}");

                // This call is reached only after the address query succeeded.
                if (RoutingQuery.BuildAndRunQuery(addressedSubjectForRoutingQuery))
                {
                    // A count mismatch here stops the pipeline before any leg's device name or
                    // patch info is written.
                    if (FillInResults(RoutingQuery.QueryResults.ToArray()))
                    {
                        // Fill in the device name and override for each leg's InputRouteInfo
                        m_routesQueryResultReader.ParseLegRoutingQueryResults(m_initialPathLegInputs);

                        success = true;
                    }
                }
                else
                    m_trace.TraceEvent(TraceEventType.Error, 0, "GetRoutingInfoForExportData: Route query failed: (generated {0} results from {1} path legs)", RoutingQuery.QueryResults.Count, m_initialPathLegInputs.Count);
            }
            else
            {
                // The routing query is skipped entirely when the address query fails.
                m_trace.TraceEvent(TraceEventType.Error, 0, "GetRoutingInfoForExportData: Address query failed: (generated {0} results from {1} path legs)", DomainAddressQuery.QueryResults.Count, m_initialPathLegInputs.Count);
            }

            return success;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Assigns results purely by index, so leg i receives queryResults[i]; with 3 legs and 3
        /// results each leg gets the result at its own position. When the counts differ, nothing is
        /// assigned and false is returned.
        /// </summary>
        private bool FillInResults(IReadOnlyList<RoutingQueryResult> queryResults)
        {
            if (m_initialPathLegInputs.Count == queryResults.Count)
            {
                int subject_number = 0;
                foreach (ResultContainer initialInput in m_initialPathLegInputs)
                {
                    initialInput.RouteQueryResult = queryResults[subject_number++];
                }
                return true;
            }
            m_trace.TraceEvent(TraceEventType.Error, 0, $"FillInResults: the query results don't match the initial path input count!");
            return false;
        }

        // Make our list of InputRouteInfos out of the PathExportData
        private void BuildInitialPathLegInputs(List<PathExportData> pathDataList)
        {
            // Replaces any list from a previous call, so results from an earlier export never
            // carry over.
            m_initialPathLegInputs = new List<ResultContainer>();

            foreach (InputRouteInfo inputRouteInfo in GetAllRouteInfos(pathDataList).ToList())
            {
                m_initialPathLegInputs.Add(new ResultContainer(inputRouteInfo));
            }
        }

        /// <summary>
        /// Concatenates each path's legs in path order; an empty path list yields no legs.
        /// </summary>
        private IEnumerable<InputRouteInfo> GetAllRouteInfos(IEnumerable<PathExportData> pathDataList)
        {
            var returnList = new List<InputRouteInfo>();
            foreach (PathExportData pathExportData in pathDataList)
            {
                returnList.AddRange(pathExportData.GetAllRouteInfos());
            }

            return returnList;
        }


        #endregion

    }
}
