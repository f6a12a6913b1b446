/*
 * Asks a remote routing query service for the domain address of each routing subject, and keeps
 * the answers in a shared result list. Load must run first: it connects to the service with a
 * callback that ignores every notification, so results come only from direct service calls.
 * BuildAndRunQuery locks, clears the list, queries the subjects one by one through AccessService,
 * then waits on an auto-reset event for up to five seconds. It returns true only when the wait was
 * signalled and at least one address was collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RemotingFramework;
using PRIRORA.ConfigImportExport;


namespace PRIRORA.ConfigImportExport.ViewModels
{
    /// <summary>
    /// Querying routing.
    /// </summary>
    public class DomainAddressQueryViewModel : ServiceClientViewModel<IRoutingQueryService, IQueryServiceCallback>
    {
        /// <summary>
        /// Longest time BuildAndRunQuery waits for the query action to finish before it reports
        /// failure.
        /// </summary>
        private const int queryTimeoutMs = 5000;

        private readonly IServiceClientContextProvider contextProvider;

        /// <summary>
        /// Stops two BuildAndRunQuery calls from clearing and filling the shared result list at the
        /// same time.
        /// </summary>
        private readonly object queryLock = new object();
        /// <summary>
        /// Set by the query action when every subject has been queried; as an AutoResetEvent it
        /// resets itself once WaitOne is released.
        /// </summary>
        private readonly System.Threading.AutoResetEvent queryCompleted = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// The static trace source can be passed to the base constructor because static fields are
        /// set up before any instance is built.
        /// </summary>
        public DomainAddressQueryViewModel(IServiceClientContextProvider contextProvider)
            : base(trace)
        {
            this.contextProvider = contextProvider;
        }

        private readonly List<SolraLor.Address> queryResults = new List<SolraLor.Address>();
        /// <summary>
        /// Exposes the live list, not a copy, so callers see it cleared and refilled on each
        /// BuildAndRunQuery.
        /// </summary>
        public List<SolraLor.Address> QueryResults => queryResults;

        private static readonly SeverityTraceSource trace = 
            new SeverityTraceSource("DomainAddressQueryViewModel", System.Diagnostics.SourceLevels.Warning);

        public override void Load()
        {
            base.Load();

            // The client context is looked up by this view model's full type name.
            ConnectToService(new QueryServiceCallback(), contextProvider.GetServiceClientContext(GetType().ToString()));
        }

        public bool BuildAndRunQuery(IEnumerable<RoutingSubject> pathRoutingSubjects)
        {
            // Materialised once so the count check and the later ForEach enumerate the same items.
            var subjectsList = pathRoutingSubjects.ToList();
            bool gotResults = false;
            
            try
            {
                lock (queryLock)
                {
                    // Results from the previous run are dropped even when this run has no subjects
                    // or fails.
                    ClearQueryResults();


                    if (subjectsList.Count > 0)
                    {
                        // Query all and store result in Query results.
                        AccessService(service =>
                        {
                            // Subjects are queried in order, one service call each, and each
                            // returned address is appended to QueryResults.
                            subjectsList.ForEach(subject => QuerySubjectDomainAddress(service, subject));
                            queryCompleted.Set();
                        });

                        // Returns false if timed out
                        gotResults = queryCompleted.WaitOne(queryTimeoutMs);

                        if (!gotResults)
                        {
                            trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RunQuery: did not receive a query result in time!");
                        }
                    }
                    else
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "RunQuery: no path list data supplied");
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged and not rethrown, so the caller gets false unless the wait
                // had already succeeded.
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RunQuery threw {0}", exception);
            }

            // A signalled wait with zero addresses still returns false.
            return gotResults && QueryResults.Any();
        }


        private void QuerySubjectDomainAddress(IRoutingQueryService service, RoutingSubject subject)
        {

            SolraLor.Address address = service.GetSubjectDomainAddress(subject);

            QueryResults.Add(address);

            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "GetSubjectDomainAddress: got {0} for {1}", address, subject);
        }

        private void ClearQueryResults()
        {
            QueryResults.Clear();
        }

        /// <summary>
        /// Meets the callback contract required by the duplex connection; every handler does
        /// nothing.
        /// </summary>
        private class QueryServiceCallback : ServiceCallback<IRoutingQueryService>, IQueryServiceCallback
        {
            public QueryServiceCallback() { }
            public void ProcessMessage(MsgEventArgs message)
            {
                // Do nothing with the message
            }

            public void HandleQueryResults(SubjectCollection subjects, SubjectAndQueryResults[] queryResults)
            {
                // Do nothing with the message
            }

            public void HandleRefreshedResults(SubjectAndQueryResults[] refreshedResults)
            {
                // Do nothing with the message
            }

            public void HandleRemovedResults(SubjectAndQueryResults[] removedResults)
            {
                // Do nothing with the message
            }

            public void HandleRefreshedSubjects(SubjectCollection subjects)
            {
                // Do nothing with the message
            }

            public void HandleIsSessionBusyChanged(bool isSessionBusy)
            {
                // Do nothing with the message
            }
        }
    }
}
