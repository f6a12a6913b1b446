/*
 * Makes and unmakes routes between router domain addresses and the domains of the instance's
 * SubjectDomainMap, and can also handle affinity routes derived from the input subjects. Each
 * public method takes the managerIDAnduserDataMap lock only to check OpenViewAndReplacePage,
 * validate its input and copy the domain addresses and routing context. The AddressRouter calls
 * then run after the lock is released. Results from every router call go into one list; if any is
 * not Result.Ok, the lock is taken again and ReportFailures traces and sends one error message per
 * distinct failure. Affinity subjects come from GetAffinitySubjects, and their routable targets
 * come from GetAffinityRoutables.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;

using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Routing;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Adds route operations on top of ProcessEditorOutlineAttribute; the constructor passes the
    /// session context, identifier and mapper to the base unchanged.
    /// </summary>
    internal sealed class FormDesignerOutlineAttribute : ProcessEditorOutlineAttribute
    {
        internal FormDesignerOutlineAttribute(ISessionContext sessionContext, int identifier, SubjectsToDomainsMapper mapper) : base(sessionContext, identifier, mapper)
        {
        }

        /// <summary>
        /// <para>
        /// If no routing behaviour is specified, no affinity routes are taken into account.
        /// </para>
        /// </summary>
        public bool SplitPluginAndReplacePage(Address[] routerDomains, RoutingBehaviour routingBehaviour = null)
        {
            // Returns true only when every route made reports Result.Ok. It returns false without
            // routing if OpenViewAndReplacePage is false, the domains fail ValidateDomains, or
            // there is no subject domain map.
            Address[] domains = routerDomains;
            List<Address> subjectDomains;
            List<Address> affinityRoutables = null;
            List<Address> affinityDomains = null;
            Router context;
            List<Result> result;
            bool failed;

            // The lock covers only the reads of shared state, so the router calls below run
            // without holding it.
            lock (managerIDAnduserDataMap)
            {
                if (!OpenViewAndReplacePage)
                {
                    return false;
                }

                #region Domain validity checking

                // A null or empty array is traced and reported; an array containing
                // Address.FullyMasked also makes this return false, but with no message.
                if (!ValidateDomains(domains, MakeRoutesFailedMessage))
                {
                    return false;
                }

                SubjectDomainMap subjectDomainMap = SubjectDomainMap;
                if (subjectDomainMap == null)
                {
                    return false;
                }

                #endregion

                #region Getting domain addresses

                // The map's domain addresses are copied inside the lock, so the routing step works
                // from this snapshot.
                subjectDomains = new List<Address>(subjectDomainMap.Domains.Length);
                foreach (Domain domain in subjectDomainMap.Domains)
                {
                    subjectDomains.Add(domain.Address);
                }

                #endregion

                #region Affinity Routes

                // Without a routing behaviour, or with MakeAffinityRoute false, affinityDomains
                // stays null and only subject routes are made.
                if (routingBehaviour != null && routingBehaviour.MakeAffinityRoute)
                {
                    #region Making the subscriptions' subject routes

                    // A null from GetAffinitySubjects becomes an empty array, and
                    // GetAffinityRoutables then returns an empty array without running its query.
                    AddressedSubject[] affinitySubscriptions =
                        (GetAffinitySubjects() ?? Enumerable.Empty<AddressedSubject>()).ToArray();

                    // replaceExisting is true for every ReplaceMode except
                    // RouteOverrideMode.DoNotReplace.
                    affinityRoutables = new List<Address>(
                        GetAffinityRoutables
                        (
                            affinitySubscriptions,
                            routingBehaviour.ReplaceMode != RouteOverrideMode.DoNotReplace
                        ));
                    // affinityDomains is filled only when some routable target was found; whether
                    // it is null later decides whether the second routing pass runs.
                    if (affinityRoutables.Count > 0)
                    {
                        affinityDomains = new List<Address>(affinitySubscriptions.Length);
                        foreach (AddressedSubject subscription in affinitySubscriptions)
                        {
                            affinityDomains.Add(subscription.Address);
                        }
                    }
                    #endregion
                }

                #endregion

                // The routing context is captured under the lock and shared by both routers below.
                context = Context.RoutingContext;
            }

            result = new List<Result>();

            // Routes are made from the validated router domains to every snapshotted subject
            // domain, and these results come first in the list.
            using (AddressRouter router = new AddressRouter(domains, context))
            {
                result.AddRange(router.MakeRoutes(subjectDomains, routingBehaviour));
            }

            // routingBehaviour cannot be null here, because affinityDomains is only assigned
            // inside the MakeAffinityRoute branch.
            if (affinityDomains != null)
            {
                using (AddressRouter affinityRouter = new AddressRouter(affinityRoutables, context))
                {
                    // The affinity pass copies FailurePolicy and ReplaceMode and passes false as
                    // the third constructor argument.
                    RoutingBehaviour subscriptionRouting =
                        new RoutingBehaviour(routingBehaviour.FailurePolicy, routingBehaviour.ReplaceMode, false);

                    result.AddRange(affinityRouter.MakeRoutes
                                    (
                                        affinityDomains,
                                        subscriptionRouting
                                    ));
                }
            }

            // Example: results [Ok, Ok, X] make failed true, so X is reported and the method
            // returns false.
            failed = result.Any(x => x != Result.Ok);
            if (failed)
            {
                // OpenViewAndReplacePage is checked again because the lock was released during
                // routing and the flag may have changed meanwhile.
                lock (managerIDAnduserDataMap)
                {
                    if (OpenViewAndReplacePage)
                    {
                        ReportFailures(MakeRoutesFailedMessage, result);
                    }
                }
            }

            return !failed;
        }

        /// <summary>
        /// Unmakes the routes of the given domains.
        /// Failures are reported by sending status messages.
        /// </summary>
        public void InsertBuilderAndReplacePage(Address[] domains)
        {
            Router context;
            List<Result> result;

            // Only OpenViewAndReplacePage and ValidateDomains gate this method; unlike the others,
            // it does not read the subject domain map.
            lock (managerIDAnduserDataMap)
            {
                if (!OpenViewAndReplacePage)
                {
                    return;
                }
                if (!ValidateDomains(domains, UnmakeRoutesFailedMessage))
                {
                    return;
                }
                context = Context.RoutingContext;
            }

            result = new List<Result>();

            // UnmakeAllRoutes yields arrays of results, which are flattened into one list for the
            // failure check.
            using (AddressRouter router = new AddressRouter(domains, context))
            {
                foreach (Result[] localResults in router.UnmakeAllRoutes())
                {
                    foreach (Result localResult in localResults)
                    {
                        result.Add(localResult);
                    }
                }
            }

            if (result.Any(x => x != Result.Ok))
            {
                lock (managerIDAnduserDataMap)
                {
                    if (OpenViewAndReplacePage)
                    {
                        ReportFailures(UnmakeRoutesFailedMessage, result);
                    }
                }
            }
        }


        /// <summary>
        /// Unmakes routes from routerDomains to the subject domains and, when unmakeAffinityRoutes
        /// is true, routes from the affinity routable targets to the affinity subject addresses.
        /// Failures are reported as messages rather than returned.
        /// </summary>
        public void SearchBuilderAndReplacePage(Address[] routerDomains, bool unmakeAffinityRoutes)
        {
            Address[] domains = routerDomains;
            Address[] subjectDomains;
            Address[] affinityRoutables = null;
            Address[] affinityDomains = null;
            Router context;
            List<Result> result;


            lock (managerIDAnduserDataMap)
            {
                if (!OpenViewAndReplacePage)
                {
                    return;
                }

                #region Domain Validity Checking

                if (!ValidateDomains(domains, UnmakeRoutesFailedMessage))
                {
                    return;
                }

                SubjectDomainMap subjectDomainMap = SubjectDomainMap;
                if (subjectDomainMap == null)
                {
                    return;
                }

                #endregion

                #region Getting Domain Addresses

                // This is the same address snapshot as in SplitPluginAndReplacePage, built as an
                // array instead of a list.
                subjectDomains = new Address[subjectDomainMap.Domains.Length];
                for (int i = 0; i < subjectDomains.Length; i++)
                {
                    subjectDomains[i] = subjectDomainMap.Domains[i].Address;
                }

                #endregion

                #region Affinity Routes

                if (unmakeAffinityRoutes)
                {
                    #region Unmaking Existing Route Mirrors

                    AddressedSubject[] affinitySubscriptions = (GetAffinitySubjects() ?? Enumerable.Empty<AddressedSubject>()).ToArray();
                    // replaceExisting is always true here, whereas SplitPluginAndReplacePage
                    // derives it from ReplaceMode.
                    affinityRoutables = GetAffinityRoutables(affinitySubscriptions, true).ToArray();

                    // When no routable targets exist, affinityDomains stays null and the affinity
                    // unmake pass is skipped.
                    if (affinityRoutables.Length != 0)
                    {
                        affinityDomains = new Address[affinitySubscriptions.Length];
                        for (int i = 0; i < affinitySubscriptions.Length; i++)
                        {
                            affinityDomains[i] = affinitySubscriptions[i].Address;
                        }
                    }

                    #endregion
                }
                #endregion

                context = Context.RoutingContext;
            }

            result = new List<Result>();

            #region Unmake Regular Routes
            using (AddressRouter router = new AddressRouter(domains, context))
            {
                // Every yielded array is appended, so a non-Ok result in any of them triggers
                // reporting.
                foreach (Result[] localResult in router.UnmakeRoutes(subjectDomains, "UnmakeSubjectRoutes"))
                {
                    result.AddRange(localResult);
                }
            }
            #endregion

            #region Unmake Affinity Mirrored Routes
            if (affinityDomains != null)
            {
                // The affinity router is built from the routable targets and unmakes routes to the
                // addresses of the affinity subjects.
                using (AddressRouter affinityRouter = new AddressRouter(affinityRoutables, context))
                {
                    foreach (Result[] localResult in affinityRouter.UnmakeRoutes(affinityDomains, "unmaking affinity route"))
                    {
                        result.AddRange(localResult);
                    }
                }
            }

            #endregion

            if (result.Any(x => x != Result.Ok))
            {
                lock (managerIDAnduserDataMap)
                {
                    if (OpenViewAndReplacePage)
                    {
                        ReportFailures(UnmakeRoutesFailedMessage, result);
                    }
                }
            }
        }

        /// <summary>
        /// Unmakes routes to the subject domains, but only from the addresses of query results
        /// whose subject is routed; it returns early if there are none.
        /// </summary>
        public void AttachFunctionAndReplacePage()
        {
            Address[] domains;
            IList<RoutingQueryResult> queryResults;
            Router context;
            List<Result> result;

            lock (managerIDAnduserDataMap)
            {
                if (!OpenViewAndReplacePage)
                {
                    return;
                }

                Domain[] subjectDomainMap = SubjectDomainMap?.Domains;

                if (subjectDomainMap == null)
                {
                    return;
                }

                #region Map Domain Routes

                // Unlike the router calls, this query runs while the lock is held, and it is
                // disposed as soon as Run returns.
                using (RoutesQuery query = new RoutesQuery(QuerySubjects.BuildFromDomains(subjectDomainMap), Context.RoutingContext))
                {
                    queryResults = query.Run();
                }
                List<RoutingQueryResult> activeQueryResults = new List<RoutingQueryResult>();
                // Nested results are walked parent before child through SafeEnumerableOfNested, so
                // routed entries at any depth are kept, not only top-level ones.
                foreach (RoutingQueryResult queryResult in queryResults.DeepTraverseParentToChild(deepParent => deepParent.SafeEnumerableOfNested))
                {
                    if (queryResult.SubjectIsRouted)
                    {
                        activeQueryResults.Add(queryResult);
                    }
                }

                queryResults = activeQueryResults;

                // If no result is routed, there is nothing to unmake and no message is sent.
                if (queryResults.Count == 0)
                {
                    return;
                }

                domains = new Address[subjectDomainMap.Length];
                for (int i = 0; i < subjectDomainMap.Length; i++)
                {
                    domains[i] = subjectDomainMap[i].Address;
                }

                #endregion

                context = Context.RoutingContext;
            }

            result = new List<Result>();

            // The router addresses come from the filtered query results through GetAddresses, and
            // routes to all subject domains are unmade from them.
            using (AddressRouter router = new AddressRouter(queryResults.GetAddresses(), context))
            {
                foreach (Result[] localResult in router.UnmakeRoutes(domains, "UnmakeAllSubjectRoutes"))
                {
                    result.AddRange(localResult);
                }
            }

            if (result.Any(x => x != Result.Ok))
            {
                lock (managerIDAnduserDataMap)
                {
                    if (OpenViewAndReplacePage)
                    {
                        ReportFailures(UnmakeRoutesFailedMessage, result);
                    }
                }
            }
        }

        #region Helpers

        /// <summary>
        /// These strings prefix every error message: ValidateDomains and ReportFailures put them
        /// before a colon.
        /// </summary>
        private const string MakeRoutesFailedMessage = "Failed to make route(s)";
        private const string UnmakeRoutesFailedMessage = "Failed to unmake route(s)";

        /// <summary>
        /// Null or empty input is traced as an error, sent through Context.SendMessage, and makes
        /// this return false.
        /// </summary>
        private bool ValidateDomains(Address[] domains, string operation)
        {
            if (domains == null)
            {
                string message = $"{operation}: provided domains are invalid";
                TraceSource.TraceEvent(TraceEventType.Error, 0, message);
                Context.SendMessage(new ErrorMsgEventArgs(message));
                return false;
            }

            if (domains.Length == 0)
            {
                string message = $"{operation}: no domains provided for routing";
                TraceSource.TraceEvent(TraceEventType.Error, 0, message);
                Context.SendMessage(new ErrorMsgEventArgs(message));
                return false;
            }

            // Past the null and empty checks, the method returns false if any element equals
            // Address.FullyMasked, and that case sends no message.
            return domains.All(domain => !domain.Equals(Address.FullyMasked));
        }

        /// <summary>Formats the messages and sends the status messages.</summary>
        private void ReportFailures(string operation, IEnumerable<Result> results)
        {
            // Counts each distinct failing Result so that repeats collapse into one message.
            // Example: failures X, X, Y produce "Failed to make route(s): X (count 2)" and "Failed
            // to make route(s): Y (count 1)".
            Dictionary<Result, int> histogram = new Dictionary<Result, int>();

            // Only the results left by WhereNotOk are counted.
            IEnumerable<Result> failures = results.WhereNotOk();

            foreach (Result failure in failures)
            {
                if (histogram.ContainsKey(failure))
                {
                    histogram[failure] = histogram[failure] + 1;
                }
                else
                {
                    histogram[failure] = 1;
                }
            }

            // Each entry is both written to TraceSource as an error and sent as an
            // ErrorMsgEventArgs, in the dictionary's enumeration order.
            foreach (KeyValuePair<Result, int> entry in histogram)
            {
                string message = $"{operation}: {entry.Key} (count {entry.Value})";

                TraceSource.TraceEvent(TraceEventType.Error, 0, message);
                Context.SendMessage(new ErrorMsgEventArgs(message));
            }
        }

        /// <summary>
        /// Looks up each input subject's address in the affinity registry and wraps each found
        /// domain's address in a new AddressedSubject. It returns null when there are no input
        /// subjects. Every input subject must be an AddressedSubject, or the cast throws
        /// InvalidCastException.
        /// </summary>
        private IEnumerable<AddressedSubject> GetAffinitySubjects()
        {
            if (InputSubjects.Count > 0)
            {
                List<Domain> foundDomains = new List<Domain>(InputSubjects.Count);
                foreach (Subject subject in InputSubjects)
                {
                    // There is one lookup per input subject, so the list has the same count and
                    // order as InputSubjects.
                    foundDomains.Add(NetManager.Instance.Domains.AffinityRegistry.Lookup(((AddressedSubject)subject).Address));
                }

                if (foundDomains.Count == 0)
                {
                    return null;
                }

                AddressedSubject[] subjectsArray = new AddressedSubject[foundDomains.Count];

                for (int i = 0; i < subjectsArray.Length; i++)
                {
                    subjectsArray[i] = new AddressedSubject(foundDomains[i].Address);
                }

                if (subjectsArray.Length != 0)
                {
                    return subjectsArray;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Maps the subjects to domains with AutoRoutingSubjectsToDomainsMapper, queries which
        /// addresses can be routed to those domains, and returns each query result's Target. An
        /// empty subject array or an empty query result gives an empty array, never null.
        /// </summary>
        private IEnumerable<Address> GetAffinityRoutables(AddressedSubject[] subjects, bool replaceExisting)
        {
            if (subjects.Length != 0)
            {
                // The collection keeps the IOStyle and Style of InputSubjects.
                SubjectCollection uniqueSubjects =
                    new SubjectCollection(subjects, InputSubjects.IOStyle, InputSubjects.Style);

                SubjectDomainMap map = new AutoRoutingSubjectsToDomainsMapper(Context).MapSubjectsToDomains(uniqueSubjects);

                List<Domain> uniqueDomains = new List<Domain>(subjects.Length);
                for (int i = 0; i < subjects.Length; i++)
                {
                    // Domains are collected in subject order, one per subject.
                    uniqueDomains.Add(map.GetDomain(subjects[i]));
                }

                // replaceExisting is passed straight to the routability query.
                AutoRoutablesQuery affinityRoutabilityQuery = new AutoRoutablesQuery(QuerySubjects.BuildFromDomains(uniqueDomains), Context.RoutingContext, replaceExisting);
                Address[] routableIds = affinityRoutabilityQuery.Run().Select(route => route.Target).ToArray();

                if (routableIds.Length != 0)
                {
                    return routableIds;
                }
            }

            return new Address[]{};
        }

        #endregion
    }
}
