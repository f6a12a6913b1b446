/*
 * Carries out one client session's route requests by handing address lists to an AddressRouter
 * that works against the session's Router. Each operation holds m_dataLock only while it checks
 * the session, validates the input and copies what it needs: the subject's domain addresses and
 * the routing context. The router then runs outside the lock. Non-Ok results are reported
 * afterwards, under the lock again, grouped by result kind, both as trace errors and as error
 * messages sent through the context. MakeRoutes returns whether every result was Ok; the unmake
 * methods return nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Linq;

using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.SolraLor.Querying;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Per-session handler for the <see cref="ManualRoutingService"/> class, this one focuses down on more specific support functions.
    /// </summary>
    internal sealed class RoutingSession : Session
    {
        /// <summary>
        /// Prefixes shared by the validation and result messages, so each message shows which kind
        /// of request failed.
        /// </summary>
        private const string makeRoutesFailed = "Failed to make route(s)";
        private const string unmakeRoutesFailed = "Failed to unmake route(s)";

        internal RoutingSession(ISessionContext sessionContext, int sessionId, SubjectsToDomainsMapper subjectsMapper)
            :base(sessionContext, subjectsMapper)
        {
            
        }

        public bool MakeRoutes(Address[] addresses, RoutingBehaviour routingBehaviour)
        {
            var addressesCopy = addresses;
            List<Address> domains;
            Router routingContext;

            lock (m_dataLock)
            {
                // CanGetData is checked first, so a session that cannot supply data makes no
                // routes and sends no messages.
                if (!CanGetData)
                {
                    return false;
                }

                // A null, empty or masked address list stops the request here, before anything
                // else in the session is read.
                if (!ValidateAddresses(addressesCopy, makeRoutesFailed))
                {
                    return false;
                }

                // Without a subject map there are no domains to route from, so false is returned
                // and no message is sent.
                var subject = SubjectDomainMap;
                if (subject == null)
                {
                    return false;
                }

                // Only the domain addresses are copied out, so the router never reads the subject
                // map after the lock is released.
                domains = new List<Address>(subject.Domains.Length);
                foreach (var d in subject.Domains)
                {
                    domains.Add(d.Address);
                }

                // The routing context is captured inside the lock along with the domains, and both
                // are used after the lock is released.
                routingContext = (Router)Context.RoutingContext;
            } // lock (syncObjectMap)

            var results = new List<PRIRORA.RoutingEngine.Result>();

            // The router is disposed as soon as its results are gathered, before any reporting
            // takes the lock again.
            using (var router = new AddressRouter(addressesCopy, routingContext))
            {
                results.AddRange(router.MakeRoutes(domains, routingBehaviour));
            }

            // Results [Ok, Ok, K] give anyErrors true, one message for K and a false return. An
            // empty results list counts as success.
            bool anyErrors = results.Any(r => r != Result.Ok);

            if (anyErrors)
            {
                lock (m_dataLock)
                {
                    // CanGetData is checked again because the session state can change while the
                    // lock is released during routing.
                    if (CanGetData)
                        ReportErrors(makeRoutesFailed, results);
                }
            }
            return !anyErrors;
        }

        /// <summary>
        /// Needs no subject map: the router is built over the given addresses and asked through
        /// UnmakeAllRoutes, with no domain list.
        /// </summary>
        public void UnmakeRoutes(Address[] addresses)
        {
            Router routingContext;

            lock (m_dataLock)
            {
                if (!CanGetData)
                {
                    return;
                }

                if (!ValidateAddresses(addresses, unmakeRoutesFailed))
                {
                    return;
                }

                routingContext = (Router)Context.RoutingContext;
            }

            var results = new List<Result>();

            using (var router = new AddressRouter(addresses, routingContext))
            {
                // The router yields lists of results, and they are flattened so that ReportErrors
                // counts each kind across all of them.
                foreach (var resultList in router.UnmakeAllRoutes())
                {
                    foreach (var r in resultList)
                    {
                        results.Add(r);
                    }
                }
            }

            // True when any result is not Ok, which is the case that triggers reporting.
            bool isSuccess = results.Any(r => r != Result.Ok);

            if (isSuccess)
            {
                lock (m_dataLock)
                {
                    if (CanGetData)
                        ReportErrors(unmakeRoutesFailed, results);
                }
            }
        }

        public void UnmakeSubjectRoutes(Address[] addresses)
        {
            var addressesCopy = addresses;
            Address[] domains;
            Router routingContext;

            lock (m_dataLock)
            {
                if (!CanGetData)
                {
                    return;
                }

                if (!ValidateAddresses(addressesCopy, unmakeRoutesFailed))
                {
                    return;
                }

                var subject = SubjectDomainMap;
                if (subject == null)
                {
                    return;
                }

                // The subject's domain addresses are copied inside the lock, the same way
                // MakeRoutes copies them, because the router uses them outside the lock.
                domains = new Address[subject.Domains.Length];

                for (int i = 0; i < domains.Length; i++)
                {
                    domains[i] = subject.Domains[i].Address;
                }

                routingContext = (Router)Context.RoutingContext;
            }

            var results = new List<Result>();
            using (var router = new AddressRouter(addressesCopy, routingContext))
            {
                foreach (var resultList in router.UnmakeRoutes(domains, "UnmakeSubjectRoutes"))
                    results.AddRange(resultList);
            }

            bool isSuccess = results.Any(r => r != Result.Ok);

            if (isSuccess)
            {
                lock (m_dataLock)
                {
                    if (CanGetData)
                        ReportErrors(unmakeRoutesFailed, results);
                }
            }
        }
    
        /// <summary>
        /// Checks which of the subject's routes exist before unrouting, so the router is never run
        /// when nothing is routed.
        /// </summary>
        public void UnmakeAllSubjectRoutes()
        {
            Address[] addrs;
            IList<RoutingQueryResult> querieResult;
            Router routingContext;

            lock (m_dataLock)
            {
                if (!CanGetData)
                {
                    return;
                }

                var domainsResult = SubjectDomainMap?.Domains;
                if (domainsResult == null)
                {
                    return;
                }

                // Unlike the routing steps, this query runs while m_dataLock is held; the using
                // block disposes it once Run returns.
                using (var query = new RoutesQuery(QuerySubjects.BuildFromDomains(domainsResult, Context.RoutingContext), Context.RoutingContext))
                {
                    querieResult = query.Run();
                }

                var routedQueryResults = new List<RoutingQueryResult>();
                // The results form a tree through Nested. Walking it from parent to child keeps
                // routed entries at every depth, not only the top-level ones.
                foreach (var item in querieResult.DeepTraverseParentToChild(r => r.Nested))
                {
                    if (item.SubjectIsRouted)
                    {
                        routedQueryResults.Add(item);
                    }
                }

                querieResult = routedQueryResults;

                // If there are no subjects that can be unrouted, then nothing else to do. Ie, don't throw a warning in this case.
                if (querieResult.Count == 0)
                {
                    // Returning here sends no message, because having nothing routed is not
                    // treated as a failure.
                    return;
                }

                addrs = new Address[domainsResult.Length];
                for (int i = 0; i < domainsResult.Length; i++)
                {
                    addrs[i] = domainsResult[i].Address;
                }
                routingContext = (Router)Context.RoutingContext;
            }

            var results = new List<Result>();
            // The router is built over the addresses of the routed query results only, and is
            // given the subject's domain addresses to unmake against.
            using (var router = new AddressRouter(querieResult.GetAddresses(), routingContext))
            {
                foreach (var resultList in router.UnmakeRoutes(addrs, "UnmakeAllSubjectRoutes"))
                    results.AddRange(resultList);
            }

            bool isSuccess = results.Any(r => r != Result.Ok);

            if (isSuccess)
            {
                lock (m_dataLock)
                {
                    if (CanGetData)
                    {
                        ReportErrors(unmakeRoutesFailed, results);
                    }
                }
            }
        }

        #region Private Methods
        /// <summary>
        /// Null input and empty input each log an error and send an error message. An array that
        /// holds Address.FullyMasked is rejected with no message at all. GetAddressForRouting
        /// returns FullyMasked when an address has no domain, so one such address makes the whole
        /// request fail silently.
        /// </summary>
        private bool ValidateAddresses(Address[] addresses, string errorPrefix)
        {
            if (addresses == null)
            {
                string error = errorPrefix + ": provided domains are invalid";
                ((TraceSource)TraceSource).TraceEvent(TraceEventType.Error, 0, error);
                Context.SendMessage(new ErrorMsgEventArgs(error, MsgAssignerArgs.StatusMessageDuration.Long));

                return false;
            }

            if (addresses.Length == 0)
            {
                string warning = errorPrefix + ": no domains provided for routing";
                ((TraceSource)TraceSource).TraceEvent(TraceEventType.Error, 0, warning);
                Context.SendMessage(new ErrorMsgEventArgs(warning, MsgAssignerArgs.StatusMessageDuration.Long));

                return false;
            }

            return addresses.All(signalAddress => !signalAddress.Equals(Address.FullyMasked));
        }

        /// <summary>
        /// One message is sent per kind of failing result, with that kind's total. For example,
        /// three Timeout results produce one message with count 3.
        /// </summary>
        private void ReportErrors(string errorPrefix, IEnumerable<Result> results)
        {
            // One entry per result kind, so repeated results of the same kind add to its count
            // instead of producing more messages.
            Dictionary<Result, int> resultCount = new Dictionary<Result, int>();

            foreach (var result in results.WhereNotOk())
            {
                if (resultCount.ContainsKey(result))
                {
                    ++resultCount[result];
                }
                else
                {
                    resultCount[result] = 1;
                }
            }

            foreach (var count in resultCount)
            {
                // A prefix of "Failed to make route(s)" with two results of kind K gives "Failed
                // to make route(s): K (count 2)".
                string error = $"{errorPrefix}: {count.Key} (count {count.Value})";
                ((TraceSource)TraceSource).TraceEvent(TraceEventType.Error, 0, error);
                Context.SendMessage(new ErrorMsgEventArgs(error, MsgAssignerArgs.StatusMessageDuration.Long));
            } // for each kind of result that was not Ok.
        }

        #endregion
    }
}
