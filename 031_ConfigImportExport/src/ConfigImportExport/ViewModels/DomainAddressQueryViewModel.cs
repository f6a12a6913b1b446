/*
 * Looks up one domain address per routing subject through a remote routing query service and
 * collects the addresses in input order. Load connects the service with a callback whose handlers
 * all have empty bodies, so results come only from the return values of GetSubjectDomainAddress.
 * BuildAndRunQuery clears the shared result list under a lock, queues the lookups through
 * AccessService, and waits up to five seconds on an auto-reset event that the lookup delegate
 * signals. It then requests StopSession whatever the outcome. Queries go through the connection
 * that Load makes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;

namespace ConfigImportExport.ViewModels
{
    public class DomainAddressQueryViewModel : ServiceClientViewModel<IRoutingQueryService, IQueryServiceCallback>
    {
        private static readonly SeverityTraceSource severityTraceSource =
            new SeverityTraceSource("DomainAddressQueryViewModel", SourceLevels.Warning);

        /// <summary>
        /// Upper bound on how long BuildAndRunQuery blocks waiting for the lookup delegate to
        /// signal waitForResultsAre; when it expires, the call reports failure.
        /// </summary>
        private const int QUERY_TIMEOUT_MS = 5000;
        private readonly IServiceClientContextProvider serviceClientContextProvider;
        /// <summary>
        /// Serialises BuildAndRunQuery calls, so one run's Clear cannot empty the list while
        /// another run is filling it.
        /// </summary>
        private readonly object lockObj = new object();
        /// <summary>
        /// Starts unsignalled; one Set releases one WaitOne, and then the event resets itself.
        /// </summary>
        private readonly AutoResetEvent waitForResultsAre = new AutoResetEvent(false);
        /// <summary>
        /// Filled in subject order by RunQueryAndPostProcess and exposed as it is through
        /// QueryResults, so callers see the live list, which the next query clears.
        /// </summary>
        private readonly List<Address> queryResults = new List<Address>();

        public DomainAddressQueryViewModel(IServiceClientContextProvider contextProvider)
        {
            this.serviceClientContextProvider = contextProvider;
        }

        public List<Address> QueryResults
        {
            get { return this.queryResults; }
        }

        protected override TraceSource Trace
        {
            get { return severityTraceSource; }
        }

        public override void Load()
        {
            base.Load();
            ConnectToService<QueryCallback>(new QueryCallback(),
                                            serviceClientContextProvider.GetServiceClientContext(GetType().ToString()));
        }

        /// <summary>
        /// Returns true only when the lookup delegate signalled within the timeout and at least one
        /// address was collected. For example, an empty input logs a warning, never waits and
        /// returns false, while three subjects answered in time return true with three addresses.
        /// Exceptions are traced rather than rethrown, and StopSession is requested in every case.
        /// </summary>
        public bool BuildAndRunQuery(IEnumerable<RoutingSubject> pathRoutingSubjects)
        {
            List<RoutingSubject> infos = pathRoutingSubjects.ToList();
            bool receivedQueryResult = false;
            try
            {
                lock (lockObj)
                {
                    PreProcessQuery();
                    if (infos.Count > 0)
                    {
                        AccessService(
                            rqs =>
                            {
                                // Lookups run one after another in input order, and Set comes only
                                // after every subject has been handled, so an exception partway
                                // through skips the Set.
                                infos.ForEach(info => RunQueryAndPostProcess(rqs, info));
                                waitForResultsAre.Set();
                            });
                        receivedQueryResult = waitForResultsAre.WaitOne(QUERY_TIMEOUT_MS);
                        if (!receivedQueryResult)
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0,
                                             "RunQuery: did not receive a query result in time!");
                        }
                    }
                    else
                    {
                        Trace.TraceEvent(TraceEventType.Warning, 0,
                                         "RunQuery: no path list data supplied");
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "RunQuery threw {0}", e);
            }
            finally
            {
                AccessService(rqs => rqs.StopSession());
            }
            return receivedQueryResult && QueryResults.Any();
        }

        private void RunQueryAndPostProcess(IRoutingQueryService rqs, RoutingSubject info)
        {
            Address domainAddressForInput = rqs.GetSubjectDomainAddress(info);
            QueryResults.Add(domainAddressForInput);
            Trace.TraceEvent(TraceEventType.Information, 0,
                             "GetSubjectDomainAddress: got {0} for {1}", domainAddressForInput,
                             info);
        }

        private void PreProcessQuery()
        {
            queryResults.Clear();
        }

        /// <summary>
        /// Meets the callback type that ConnectToService requires; every handler has an empty body,
        /// so pushed messages and results are ignored.
        /// </summary>
        private class
            QueryCallback : ServiceCallback<IRoutingQueryService>, IQueryServiceCallback
        {
            #region IQueryServiceCallback Members

            public void ProcessMessage(MsgEventArgs message)
            {
            }

            public void HandleQueryResults(SubjectCollection subjects, SubjectAndQueryResults[] queryResults)
            {
            }

            public void HandleRefreshedResults(SubjectAndQueryResults[] refreshedResults)
            {
            }

            public void HandleRemovedResults(SubjectAndQueryResults[] removedResults)
            {
            }

            public void HandleRefreshedSubjects(SubjectCollection subjects)
            {
            }

            public void HandleIsSessionBusyChanged(bool isSessionBusy)
            {
            }

            #endregion
        }
    }
}
