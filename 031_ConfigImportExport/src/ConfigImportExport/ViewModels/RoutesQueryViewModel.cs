using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Severity;

namespace ConfigImportExport.ViewModels
{
    /// <summary>
    /// Query Routes service and get the results
    /// </summary>
    public class RoutesQueryViewModel : QueryViewModel<IRoutesQueryService>
    {
        // Used to make the UI thread wait until a result has been obtained
        private readonly AutoResetEvent _resultReceived = new AutoResetEvent(false);
        // Guards _awaitingResult and the results list between the caller and BuildResults
        private readonly object _resultLock = new object();
        // True only while BuildAndRunQuery is waiting for the result of its own query
        private bool _awaitingResult;
        /// <summary>
        /// Upper bound on how long BuildAndRunQuery blocks the calling thread waiting for
        /// BuildResults; after this the call reports failure.
        /// </summary>
        private const int MaxWaitForResultMs = 5000;

        /// <summary>
        /// Filled only by BuildResults, one entry per returned subject, and replaced with an empty
        /// list at the start of every query.
        /// </summary>
        private List<RoutingQueryResult> _queryResults;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoutesQueryViewModel"/> class.
        /// </summary>
        /// <param name="contextProvider"></param>
        public RoutesQueryViewModel(IServiceClientContextProvider contextProvider) : base(contextProvider)
        {
        }

        private static readonly SeverityTraceSource QueryTrace = new SeverityTraceSource("RoutesQueryViewModel", SourceLevels.Warning);

        protected override TraceSource Trace
        {
            get { return QueryTrace; }
        }

        public List<RoutingQueryResult> QueryResults { get { return _queryResults; } private set { _queryResults = value; } }

        /// <summary>
        /// Build and send a query for the given addressed subjects.
        /// Return after the result comes back, or after timeout.
        /// </summary>
        /// <param name="pathLegAddressedSubjects"></param>
        /// <returns>true if we have a result</returns>
        public bool BuildAndRunQuery(List<AddressedSubject> pathLegAddressedSubjects)
        {
            var resultValid = false;
            var resultCountCorrect = false;

            try
            {
                // Cleared before Run so results from an earlier query are never counted;
                // BuildResults logs an error and adds nothing if this list is not empty.
                lock (_resultLock)
                {
                    QueryResults = new List<RoutingQueryResult>();
                    _resultReceived.Reset();
                    _awaitingResult = true;
                }

                // Running an empty query breaks things, so don't allow it
                if (pathLegAddressedSubjects != null && pathLegAddressedSubjects.Count == 0)
                {
                    throw new ArgumentException("Invalid query parameter", "pathLegAddressedSubjects");
                }

                // A null list reaches Run unchanged, and the Count read in the trace below then
                // throws; the catch logs it and the method returns false.
                base.Run(new SubjectCollection(pathLegAddressedSubjects));
                Trace.TraceEvent(TraceEventType.Information, 0,
                            "BuildAndRunQuery called with {0} subject count",
                            pathLegAddressedSubjects.Count);

                // wait until the results have been received
                resultValid = _resultReceived.WaitOne(MaxWaitForResultMs);
                // Read even after a timeout; on timeout resultValid is already false, so the
                // return value is false whatever the count is.
                resultCountCorrect = QueryResults.Count == pathLegAddressedSubjects.Count;

                // Validate results
                if (!resultValid)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "BuildAndRunQuery: did not receive a query result in time!");
                }
                else if (!resultCountCorrect)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "BuildAndRunQuery: returned result count does not match the query subject count.");
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "BuildAndRunQuery threw {0}", ex);
            }
            finally
            {
                // The session is stopped on every path, including timeout and exceptions, so each
                // call starts and ends its own session.
                lock (_resultLock)
                {
                    _awaitingResult = false;
                }
                AccessService(proxy => proxy.StopSession());
            }
            return resultValid && resultCountCorrect;
        }

        /// <summary>
        /// Build routing query results from the underlying service query results
        /// </summary>
        /// <param name="subjects">queried subjects</param>
        /// <param name="subjectAndQueryResults">query results used to build the result</param>
        protected override void BuildResults(SubjectCollection subjects, SubjectAndQueryResults[] subjectAndQueryResults)
        {
            lock (_resultLock)
            {
                // A result that arrives when no query is waiting belongs to an earlier query.
                if (!_awaitingResult)
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "BuildResults: ignored a result that arrived after its query ended.");
                    return;
                }

                // A non-empty list means a result arrived that BuildAndRunQuery did not clear, so it
                // is not appended to the current results.
                if (QueryResults.Any())
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "BuildResults: QueryResults was not cleared.");
                }
                else if (subjectAndQueryResults != null)
                {
                    foreach (var subjectAndQueryResult in subjectAndQueryResults)
                    {
                        // Subjects that are not AddressedSubject are skipped, which makes the result
                        // count fall short and BuildAndRunQuery return false.
                        if (!(subjectAndQueryResult.Subject is AddressedSubject))
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0, "BuildResults: Subject must be castable to AddressedSubject");
                            continue;
                        }

                        // Only the first result per subject is kept; a subject with no results adds a
                        // null entry and still counts toward the expected total.
                        QueryResults.Add(subjectAndQueryResult.QueryResults.FirstOrDefault());
                    }
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "BuildResults: subjectAndQueryResults was null");
                }
                // Set on every branch below the waiting check, including errors, so the waiting
                // caller is released at once and does not sit out the full timeout.
                _resultReceived.Set();
            }
        }

        protected override void OnConnectedToService()
        {
            base.OnConnectedToService();

            // No grouping, so results come back per subject and line up one-for-one with the
            // queried subjects.
            base.SetResultsGroupingMode(GroupingMode.None);
        }

        #region unused interface methods
        protected override void RefreshInResults(SubjectAndQueryResults[] refreshedResults)
        {
        }
        protected override void RemoveFromResults(SubjectAndQueryResults[] removedResults)
        {
        }
        protected override void RefreshSubjects(SubjectCollection subjects)
        {
        }
        protected override void RefreshIsSessionBusy(bool isSessionBusy)
        {
        }
        #endregion
    }
}
