/*
 * Makes and breaks routes between caller-supplied domains and the domains mapped from the
 * session's subjects, and can run a second pass for replace subjects found through the affinities
 * of the input subjects. Each public method first takes rootSyncObjectAndcontainerDisposed, checks
 * ClearRegistryAndReplaceBuilder, validates any domains it was given, and copies the addresses and
 * routing context it needs. It then releases the lock, runs one or two AddressRouter passes and
 * gathers every Result into one list. If any result is not Ok, it takes the lock again, rechecks
 * the flag and reports each failure kind once through ReportFailures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    // Makes and breaks routes for the domains of the mapped subjects
    internal sealed class DialogSiteEditorSerializer : EmulatorDictionaryEditorSerializer
    {
        private const String MakeRoutesFailedMsg = "Failed to make route(s)";
        private const String UnmakeRoutesFailedMsg = "Failed to unmake route(s)";



        internal DialogSiteEditorSerializer(ISessionContext sessionContext, int apiCallDurationMs, SubjectsToDomainsMapper mapper) : base(sessionContext, apiCallDurationMs, mapper)
        {
        }

        // Makes routes for the given domains
        public bool ReplaceAspectAndReplaceBuilder(Address[] domains, RoutingBehaviour behaviour = null)
        {
            Address[] domainAddrs = domains;

            List<Address> nonRoutableSubjectsToRoute;
            List<Address> replaceSubjectsToRoute = null;
            List<Address> replaceAffinitiesForRouting = null;

            Router routingContext;

            // The lock covers only the flag check, validation and the copying of addresses and
            // routing context; both AddressRouter passes below run after it is released.
            lock (rootSyncObjectAndcontainerDisposed)
            {
                // With the flag false the method returns false at once, with no routing and no
                // message.
                if (!ClearRegistryAndReplaceBuilder)
                {
                    return false;
                }

                // For null or empty domains, ValidateDomains has already traced the reason and
                // sent it as an error message.
                if (!ValidateDomains(domainAddrs, MakeRoutesFailedMsg))
                {
                    return false;
                }

                // By default we route non-replace routes
                nonRoutableSubjectsToRoute = new List<Address>(SubjectDomainMap.Domains.Length);
                // Every mapped domain address is a routing target regardless of behaviour,
                // including when behaviour is null.
                foreach (Domain domain in SubjectDomainMap.Domains)
                {
                    nonRoutableSubjectsToRoute.Add(domain.Address);
                }

                // Are we replacing routes?
                if (behaviour != null && behaviour.MakeAffinityRoute)
                {
                    // GetInputAffinities gives an empty sequence when there are no input
                    // subjects, so GenerateAssembly turns that into an empty array.
                    AddressedSubject[] autoRoutableSubjects = TreeNodeConverterEditorSerializer.GenerateAssembly<AddressedSubject>(GetInputAffinities());
                    // Any ReplaceMode other than Normal is passed as the replacing flag of the
                    // auto-routables query inside GetReplaceSubjects.
                    replaceSubjectsToRoute = new List<Address>(GetReplaceSubjects(autoRoutableSubjects, behaviour.ReplaceMode != ReplaceMode.Normal));
                    // Affinity addresses are gathered only when replace subjects were found;
                    // leaving replaceAffinitiesForRouting null is what skips the second pass
                    // below.
                    if (replaceSubjectsToRoute.Count > 0)
                    {
                        replaceAffinitiesForRouting = new List<Address>(autoRoutableSubjects.Length);
                        foreach (AddressedSubject autoRoutableSubj in autoRoutableSubjects)
                        {
                            replaceAffinitiesForRouting.Add(autoRoutableSubj.Address);
                        }
                    }
                }

                routingContext = Context.RoutingContext;
            }

            var results = new List<Result>();
            // First pass: a router over the requested domains makes routes for the mapped domain
            // addresses with the caller's behaviour, which may be null.
            using (var addressRouter = new AddressRouter(domainAddrs, routingContext))
            {
                results.AddRange(addressRouter.MakeRoutes(nonRoutableSubjectsToRoute, behaviour));
            }

            // Non-null only when behaviour was non-null with MakeAffinityRoute set, so behaviour
            // cannot be null on the lines below.
            if (replaceAffinitiesForRouting != null)
            {
                // Second pass: the replace subjects become the router's side, and the input
                // affinities' addresses are the ones routed.
                using (var addressRouter = new AddressRouter(replaceSubjectsToRoute, routingContext))
                {
                    var newRoutingBehavior = new RoutingBehaviour(behaviour.FailurePolicy, behaviour.ReplaceMode, false);
                    // Results of both passes share one list, so a failure in either pass makes the
                    // method return false.
                    results.AddRange(addressRouter.MakeRoutes(replaceAffinitiesForRouting, newRoutingBehavior));
                }
            }

            bool failed = TreeNodeConverterEditorSerializer.ChangeProcess<Result>(results, r => r != Result.Ok);

            if (failed)
            {
                // The flag is checked again under the lock because routing ran unlocked; if it is
                // now false, the failures are not reported, yet the method still returns false.
                lock (rootSyncObjectAndcontainerDisposed)
                {
                    if (ClearRegistryAndReplaceBuilder)
                    {
                        ReportFailures(MakeRoutesFailedMsg, results);
                    }
                }
            }

            return !failed;
        }

        // Uses domains to determine what routes to break
        public void EnableDialogAndReplaceBuilder(Address[] domains)
        {
            Router routingContext;

            lock (rootSyncObjectAndcontainerDisposed)
            {
                // The method has no return value, so a false flag or invalid domains end the call
                // with nothing unmade.
                if (!ClearRegistryAndReplaceBuilder)
                {
                    return;
                }

                if (!ValidateDomains(domains, UnmakeRoutesFailedMsg))
                {
                    return;
                }

                routingContext = Context.RoutingContext;
            }

            var results = new List<Result>();
            // UnmakeAllRoutes yields arrays of results; they are flattened so that ReportFailures
            // counts each failure kind across all of them.
            using (var addressRouter = new AddressRouter(domains, routingContext))
            {
                foreach (Result[] currResults in addressRouter.UnmakeAllRoutes())
                {
                    foreach (Result result in currResults)
                    {
                        results.Add(result);
                    }
                }
            }

            if (TreeNodeConverterEditorSerializer.ChangeProcess<Result>(results, r => r != Result.Ok))
            {
                // Same recheck under the lock as when making routes; failures are reported only
                // while the flag holds.
                lock (rootSyncObjectAndcontainerDisposed)
                {
                    if (ClearRegistryAndReplaceBuilder)
                    {
                        ReportFailures(UnmakeRoutesFailedMsg, results);
                    }
                }
            }
        }

        // Unroutes subjects based on replace routes
        public void AllocateToolboxAndReplaceBuilder(Address[] domains, bool replacing)
        {
            Address[] targetDomains = domains;

            Address[] nonReplaceAddrs;
            Address[] replaceAddrs = null;
            Address[] replaceAffinityAddrs = null;

            Router routingContext;

            lock (rootSyncObjectAndcontainerDisposed)
            {
                if (!ClearRegistryAndReplaceBuilder)
                {
                    return;
                }

                if (!ValidateDomains(targetDomains, UnmakeRoutesFailedMsg))
                {
                    return;
                }

                // Collects every mapped domain address, the same set the making method routes,
                // here into an array.
                nonReplaceAddrs = new Address[SubjectDomainMap.Domains.Length];
                for (int i = 0; i < nonReplaceAddrs.Length; ++i)
                {
                    nonReplaceAddrs[i] = SubjectDomainMap.Domains[i].Address;
                }

                // The replace lookup runs only when the caller asks for it, and it always passes
                // true as the replacing flag.
                if (replacing)
                {
                    AddressedSubject[] autoRoutableSubj = TreeNodeConverterEditorSerializer.GenerateAssembly<AddressedSubject>(GetInputAffinities());
                    replaceAddrs = TreeNodeConverterEditorSerializer.GenerateAssembly<Address>(GetReplaceSubjects(autoRoutableSubj, true));

                    // With no replace subjects, replaceAffinityAddrs stays null, which skips the
                    // second unmake pass.
                    if (replaceAddrs.Length > 0)
                    {
                        replaceAffinityAddrs = new Address[autoRoutableSubj.Length];
                        for (int i = 0; i < autoRoutableSubj.Length; ++i)
                        {
                            replaceAffinityAddrs[i] = autoRoutableSubj[i].Address;
                        }
                    }
                }

                routingContext = Context.RoutingContext;
            }

            var results = new List<Result>();
            // First pass unmakes the target domains' routes for every mapped domain address; every
            // yielded result array is appended.
            using (var addressRouter = new AddressRouter(targetDomains, routingContext))
            {
                foreach (Result[] currResults in addressRouter.UnmakeRoutes(nonReplaceAddrs))
                {
                    results.AddRange(currResults);
                }
            }

            if (replaceAffinityAddrs != null)
            {
                // Second pass mirrors the making method: the replace subjects drive the router and
                // the input affinity addresses are unmade.
                using (var addressRouter = new AddressRouter(replaceAddrs, routingContext))
                {
                    foreach (Result[] currResults in addressRouter.UnmakeRoutes(replaceAffinityAddrs))
                    {
                        results.AddRange(currResults);
                    }
                }
            }

            if (TreeNodeConverterEditorSerializer.ChangeProcess<Result>(results, r => r != Result.Ok))
            {
                lock (rootSyncObjectAndcontainerDisposed)
                {
                    if (ClearRegistryAndReplaceBuilder)
                    {
                        ReportFailures(UnmakeRoutesFailedMsg, results);
                    }
                }
            }
        }

        // Breaks all known routes for subjects within input domains
        public void ExitDeviceAndReplaceBuilder()
        {
            Address[] domainAddrs;
            IList<RoutingQueryResult> subjectsToBreak;
            Router routingContext;

            lock (rootSyncObjectAndcontainerDisposed)
            {
                if (!ClearRegistryAndReplaceBuilder)
                {
                    return;
                }

                // Takes no argument: both the query and the unmake targets come from the current
                // SubjectDomainMap.
                Domain[] domains = SubjectDomainMap.Domains;
                // The routes query runs while the lock is held and is disposed as soon as Run
                // returns.
                using (var routeQuery = new RoutesQuery(QuerySubjects.BuildFromDomains(domains), Context.RoutingContext))
                {
                    subjectsToBreak = routeQuery.Run();
                }

                // Only subjects that are currently routed are kept
                var updatedQueriedSubjects = new List<RoutingQueryResult>();
                // SafeEnumerableOfNested is the child selector for the traversal, and the routed
                // test is applied to each element the traversal yields.
                foreach (var autoRoutableQuery in subjectsToBreak.DeepTraverseParentToChild(e => e.SafeEnumerableOfNested))
                {
                    if (autoRoutableQuery.SubjectIsRouted)
                    {
                        updatedQueriedSubjects.Add(autoRoutableQuery);
                    }
                }
                subjectsToBreak = updatedQueriedSubjects;

                // When nothing is routed, the method returns while still locked, before any router
                // is built, so no messages are sent.
                if (subjectsToBreak.Count == 0)
                {
                    return;
                }

                domainAddrs = new Address[domains.Length];
                for (int i = 0; i < domains.Length; ++i)
                {
                    domainAddrs[i] = domains[i].Address;
                }

                routingContext = Context.RoutingContext;
            }

            var results = new List<Result>();
            // The router is built over the addresses of the routed query results rather than over
            // caller-supplied domains, and the mapped domain addresses are unmade.
            using (var addressRouter = new AddressRouter(subjectsToBreak.GetAddresses(), routingContext))
            {
                foreach (Result[] currResults in addressRouter.UnmakeRoutes(domainAddrs))
                {
                    results.AddRange(currResults);
                }
            }

            if (TreeNodeConverterEditorSerializer.ChangeProcess<Result>(results, r => r != Result.Ok))
            {
                lock (rootSyncObjectAndcontainerDisposed)
                {
                    if (ClearRegistryAndReplaceBuilder)
                    {
                        ReportFailures(UnmakeRoutesFailedMsg, results);
                    }
                }
            }
        }



        /// <summary>
        /// Null is tested before Length, since reading Length of a null array would throw. Null
        /// input and empty input each trace an error and send a medium-duration status message with
        /// the caller's prefix. Otherwise the answer comes from ReplaceBuilder with a predicate
        /// that is true for each address not equal to Address.FullyMasked, and no message is sent
        /// here for that case.
        /// </summary>
        private bool ValidateDomains(Address[] domains, String errorPrefix)
                {
            if (domains == null)
            {
                string msg = errorPrefix + ": provided domains are invalid";
                ((System.Diagnostics.TraceSource)TraceSource).TraceEvent(TraceEventType.Error, 0, msg);
                Context.SendMessage(new ErrorMsgEventArgs(msg, MsgAssignerArgs.StatusMessageDuration.Medium));
                return false;
            }

            if (domains.Length == 0)
            {
                string msg = errorPrefix + ": no domains provided for routing";
                ((System.Diagnostics.TraceSource)TraceSource).TraceEvent(TraceEventType.Error, 0, msg);
                Context.SendMessage(new ErrorMsgEventArgs(msg, MsgAssignerArgs.StatusMessageDuration.Medium));
                return false;
            }

            return TreeNodeConverterEditorSerializer.ReplaceBuilder<Address>(domains, uri => !uri.Equals(Address.FullyMasked));
        }

        /// <summary>
        /// WhereNotOk drops Ok results before counting, so the full result list can be passed in.
        /// </summary>
        private void ReportFailures(String errorPrefix, IEnumerable<Result> results)
                {
            var failCountDict = new Dictionary<Result, int>();
            // Failures are counted per kind, and each kind gets one message with its total. For
            // example, three Timeout results produce one message with count 3.
            foreach (var fail in results.WhereNotOk())
            {
                if (failCountDict.ContainsKey(fail))
                {
                    failCountDict[fail]++;
                }
                else
                {
                    failCountDict[fail] = 1;
                }
            }

            // Each distinct failure kind is both traced and sent to the context, in the order the
            // dictionary enumerates its keys.
            foreach (var fail in failCountDict.Keys)
            {
                string errorMsg = $"{errorPrefix}: {fail} (count {failCountDict[fail]})";
                ((System.Diagnostics.TraceSource)TraceSource).TraceEvent(TraceEventType.Error, 0, errorMsg);
                Context.SendMessage(new ErrorMsgEventArgs(errorMsg, MsgAssignerArgs.StatusMessageDuration.Medium));
            }
        }

        private IEnumerable<AddressedSubject> GetInputAffinities()
        {
            if (InputSubjects.Count > 0)
            {
                List<Domain> inputAffinities = new List<Domain>(InputSubjects.Count);
                foreach (Subject subj in InputSubjects)
                {
                    // Every input subject is cast to AddressedSubject, so any other subject kind
                    // throws InvalidCastException here.
                    inputAffinities.Add(NetManager.Instance.Domains.AffinityRegistry.Lookup(((AddressedSubject)subj).Address));
                }

                if (inputAffinities.Count == 0)
                {
                    return null;
                }

                AddressedSubject[] inputSubjects = new AddressedSubject[inputAffinities.Count];
                for (int i = 0; i < inputSubjects.Length; ++i)
                {
                    // Only each looked-up domain's address is kept, in InputSubjects order,
                    // wrapped in a new AddressedSubject.
                    inputSubjects[i] = new AddressedSubject(inputAffinities[i].Address);
                }

                return inputSubjects.Length == 0
                    ? null
                    : inputSubjects;
            }

            // No input subjects yields an empty array, so callers get an empty affinity set rather
            // than null.
            return new AddressedSubject[0];
        }

        /// <summary>
        /// For a non-empty affinity array, maps the affinities to domains through a grouped subject
        /// collection that carries the input subjects' IO style and style. It then queries
        /// auto-routable subjects in those domains with the replacing flag and returns the
        /// addresses of the results. An empty affinity array or an empty query result gives an
        /// empty array.
        /// </summary>
        private IEnumerable<Address> GetReplaceSubjects(AddressedSubject[] affinities, bool replacing)
                {
            if (affinities.Length > 0)
            {
                SubjectDomainMap subjectsToDomainsMap = new AutoRoutingSubjectsToDomainsMapper(Context).MapSubjectsToDomains(
                    new SubjectCollection(affinities, InputSubjects.IOStyle, InputSubjects.Style, (ushort)0, false, GroupingMode.Grouped));

                var queryDomains = new List<Domain>(affinities.Length);
                for (int i = 0; i < affinities.Length; ++i)
                {
                    // One domain per affinity, in affinity order; the list keeps duplicates when
                    // two affinities map to the same domain.
                    queryDomains.Add(subjectsToDomainsMap.GetDomain(affinities[i]));
                }

                RoutingQueryResult[] existingSubjects = TreeNodeConverterEditorSerializer.GenerateAssembly<RoutingQueryResult>(
                    new AutoRoutablesQuery(QuerySubjects.BuildFromDomains(queryDomains), Context.RoutingContext, replacing).Run());

                if (existingSubjects.Length != 0)
                {
                    Address[] nonRANDRdomainsAddrs = new Address[existingSubjects.Length];
                    for (int i = 0; i < existingSubjects.Length; ++i)
                    {
                        nonRANDRdomainsAddrs[i] = existingSubjects[i].Address;
                    }

                    return nonRANDRdomainsAddrs;
                }
            }

            return new Address[0];
        }
    }
}
