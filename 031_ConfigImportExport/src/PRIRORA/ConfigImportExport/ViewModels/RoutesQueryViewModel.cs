using PRIRORA.Routing.ViewModels;
using PRIRORA.Severity;
using RoutingQueryResult = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingQueryResult;
using SubjectStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.SubjectStyle;
using System.Collections.Generic;
using QueryResult = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingQueryResult;
using AssignStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;
using System;
using System.Diagnostics;
using PRIRORA.Routing.Remote.Querying;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using System.Linq;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.ConfigImportExport.ViewModels
{
    public sealed class RoutesQueryViewModel : QueryViewModel<IRoutesQueryService>
    {
        #region Consts, statics, members

        /// <summary>
        /// Milliseconds to wait for BuildResults to signal, which is 5 seconds.
        /// </summary>
        private const int s_queryTimeout = 5000;

        private List<RoutingQueryResult> m_queryResults;

        /// <summary>
        /// Auto-reset, so each signal from BuildResults releases exactly one wait in
        /// BuildAndRunQuery.
        /// </summary>
        private readonly AutoResetEvent m_syncQueryResults = new AutoResetEvent(false);

        private static readonly SeverityTraceSource m_trace = new SeverityTraceSource("RoutesQueryViewModel", SourceLevels.Warning);

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for RouteQueryViewModel
        /// </summary>
        public RoutesQueryViewModel()
            : base(PRIRORA.Routing.ViewModels.QueryServiceClientProvider.Instance.RoutedServiceClient)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Replaced with an empty list at the start of each query. BuildResults then appends one
        /// entry per addressed subject.
        /// </summary>
        public List<RoutingQueryResult> QueryResults
        {
            get { return m_queryResults; }
            private set { m_queryResults = value; }
        }

        #endregion

        #region Public Methods

        // Once you build the subject, then run the query with the system that is requested and parse the results.
        public bool BuildAndRunQuery(List<AddressedSubject> pathLegAddressedSubjects)
        {
            bool success = false;
            bool legAddressesComplete = false;

            try
            {
                QueryResults = new List<QueryResult>();
                m_syncQueryResults.Reset();
                
                // our routing queries are going to always use AddressedSubject objects.
                if (pathLegAddressedSubjects != null && pathLegAddressedSubjects.Count == 0)
                        throw new ArgumentException("Invalid query parameter", "pathLegAddressedSubjects");

                // build the query
                Run(new SubjectCollection(pathLegAddressedSubjects, AssignStyle.None, SubjectStyle.Selection, 0));

                // Runs after Run returns, so a null subject list throws here and the catch handles
                // it.
                m_trace.TraceEvent(TraceEventType.Information, 0, $"BuildAndRunQuery called with {pathLegAddressedSubjects.Count} subject count");
                // Blocks the caller until BuildResults signals or the timeout expires. The result
                // list is only complete after the signal.
                success = m_syncQueryResults.WaitOne(s_queryTimeout);

                // confirm that we've got all of the routes needed to fill the InputRouteInfos
                legAddressesComplete = QueryResults.Count == pathLegAddressedSubjects.Count;

                if (!success)
                    m_trace.TraceEvent(TraceEventType.Error, 0, "BuildAndRunQuery: did not receive a query result in time!");
                // more sanity...
                else if (!legAddressesComplete)
                    m_trace.TraceEvent(TraceEventType.Error, 0, "BuildAndRunQuery: returned result count does not match the query subject count.");
            }
            catch (Exception e)
            {
                m_trace.TraceEvent(TraceEventType.Error, 0, "BuildAndRunQuery threw {0}", e);
            }
            finally
            {
                // we're done with this query.
                Stop();
            }

            // True only if results arrived in time and there is exactly one per subject. The
            // finally block has stopped the query either way.
            return success && legAddressesComplete;
        }

        #endregion

        #region QueryableViewModel

        /// <summary>
        /// Build results by setting ViewModel properties.
        /// </summary>
        /// <param name="subjects">The SubjectCollection.</param>
        /// <param name="subjectAndQueryResults">An array of SubjectAndQueryResults for the view models to convert into ViewModels.</param>
        public override void BuildResults(SubjectCollection subjects, SubjectAndQueryResults[] subjectAndQueryResults)
        {
            // A non-empty list means results were already built for this run, so a second delivery
            // is ignored rather than appended. The event is still signalled below.
            if (m_queryResults.Any())//results have not been cleared
            {
                m_trace.TraceEvent(TraceEventType.Error, 0, "BuildResults: QueryResults was not cleared.");
            }
            else if (subjectAndQueryResults != null)
            {
                foreach (SubjectAndQueryResults container in subjectAndQueryResults)
                {
                    if (!(container.Subject is AddressedSubject))
                    {
                        m_trace.TraceEvent(TraceEventType.Error, 0, "BuildResults: Subject must be castable to AddressedSubject");
                        continue;
                    }

                    // Takes only the first result per subject and may add null. Any skipped
                    // subject makes the count check in BuildAndRunQuery fail.
                    QueryResults.Add(container.QueryResults.FirstOrDefault());
                }
            }
            else
            {
                m_trace.TraceEvent(TraceEventType.Error, 0,"BuildResults: subjectAndQueryResults was null");
            }
            
            // Signals on every path, including errors, so the waiting caller never blocks for the
            // full timeout when a reply has arrived.
            m_syncQueryResults.Set();
        }

        /// <summary>
        /// Refresh changes in results by updating ViewModel properties.
        /// </summary>
        /// <param name="refreshedResults">An array of QueryResults containing refreshed  values.</param>
        public override void RefreshInResults(SubjectAndQueryResults[] refreshedResults)
        {
        }

        /// <summary>
        /// Remove results from associated collections by updating ViewModel properties.
        /// </summary>
        /// <param name="removedResults">An array of QueryResults containing results of removed objects.</param>
        public override void RemoveFromResults(SubjectAndQueryResults[] removedResults)
        {
        }

        /// <summary>
        /// Refresh what the query was for by updating ViewModel properties.
        /// </summary>
        /// <param name="subjects">New subjects identifying what the query was for.</param>
        public override void RefreshSubjects(SubjectCollection subjects)
        {
        }

        public override void RefreshIsSessionBusy(bool isSessionBusy)
        {
        }

        #endregion

    }
}
