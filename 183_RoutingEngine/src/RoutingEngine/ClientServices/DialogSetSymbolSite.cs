/*
 * Keeps the results of one routing query and answers lookups on them. UncheckAssembly runs the
 * query, stores the top-level results and starts a background build. That build flattens those
 * results, and all nested results, into a dictionary keyed by Address. A ManualResetEvent tells
 * IncreaseDeployment when the dictionary is ready, and a version counter lets only the newest
 * build signal it. The route-based methods use FormatAssistant to gather candidate results for a
 * route's subject and its aliases, then pass them, with the query's subjects or a domain, to
 * MethodOptionsSymbolSite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices {
    /// <summary>
    /// Implements the set of Messages that can be returned from a RoutingQuery-result
    /// or RoutingModel-set. Each one is a RoutingQueryResult object, and
    /// each one may have nested results.
    /// </summary>
    internal sealed class DialogSetSymbolSite
        : IEnumerable<RoutingQueryResult>
    {
        /// <summary>
        ///     Used to generate the id 
        /// </summary>
        private static ulong activeSession;
        /// <summary>
        /// Top-level results, null until UncheckAssembly assigns them. The array is replaced rather
        /// than changed in place, so an enumeration already running keeps reading the array it
        /// started on.
        /// </summary>
        private RoutingQueryResult[] parentLock;
        /// <summary>
        /// Address-to-result map over every level of parentLock, built by ChangeBuilder. It is null
        /// before the first build and after a build that threw.
        /// </summary>
        private Dictionary<Address, RoutingQueryResult> optionsCache = null;
        /// <summary>
        /// Starts unset, and IncreaseDeployment waits on it, so a lookup made before any build
        /// completes blocks.
        /// </summary>
        private readonly ManualResetEvent managerCollection = new ManualResetEvent(false);
        /// <summary>
        /// buildLock keeps two background builds from filling optionsCache at once. stateLock
        /// guards buildVersion together with the event's reset and set.
        /// </summary>
        private readonly object buildLock = new object();
        private readonly object stateLock = new object();
        /// <summary>
        /// Incremented by each ProcessDrive call; a build whose captured number no longer matches
        /// has been superseded.
        /// </summary>
        private int buildVersion;

        private readonly ulong valuesPosition;
        private readonly int firstPath;
        private readonly Query timerDisposed;

        public DialogSetSymbolSite(
            Query activeSession, int parentLock = 0)
        {
            PriroraAssert.Assert(activeSession != null, "query != null");

            // Each instance takes the current value of the shared static counter and advances it,
            // so the first instance gets 0 and the next gets 1.
            var id = DialogSetSymbolSite.activeSession++;
            valuesPosition = id;
            // The int argument is only stored and exposed as SessionId.
            firstPath = parentLock;
            timerDisposed = activeSession;
        }

        public void UncheckAssembly()
        {
            // Reset before parentLock is replaced, so a lookup arriving now waits for the new
            // build instead of reading the dictionary of the previous result set.
            managerCollection.Reset();
            parentLock = NetworkInfoSymbolSite.DisposeFunction(Query.Run());
            ProcessDrive();
        }

        public void IncreaseSolution(IEnumerable<RoutingQueryResult> activeSession) {
            // Appended results show up in enumeration at once but not in IncreaseDeployment,
            // because only UncheckAssembly rebuilds optionsCache.
            List<RoutingQueryResult> r = new List<RoutingQueryResult>(this.parentLock);
            r.AddRange(activeSession);
            this.parentLock = r.ToArray();
        }

        public void ConnectPane(IEnumerable<RoutingQueryResult> activeSession) {
            List<RoutingQueryResult> r = new(this.parentLock);
            
            foreach (RoutingQueryResult q in activeSession) {
                // List.Remove drops only the first equal entry and ignores results that are
                // absent, so a result held twice in the array keeps one copy unless it is passed
                // twice.
                r.Remove(q);
            }

            this.parentLock = r.ToArray();
        }

        private async void ProcessDrive() {
            int version;
            // Example: two quick UncheckAssembly calls give versions 1 and 2. Build 1 then finds
            // buildVersion is 2 and returns, or, if it has already run, its Set below is skipped.
            lock (stateLock) { version = ++buildVersion; managerCollection.Reset(); }
            await Task.Run(() => {
                lock (buildLock) {
                    // A build that a later UncheckAssembly superseded is skipped, so it cannot
                    // refill optionsCache after the latest build has set the event.
                    lock (stateLock) { if (version != buildVersion) return; }
                    // A failed build leaves optionsCache null, so once the event is set, lookups
                    // hit the assertion in IncreaseDeployment and return null.
                    try { ChangeBuilder(); } catch (Exception) { optionsCache = null; }
                }
            }).ConfigureAwait(false);
            // Set only after ChangeBuilder returns, and only by the latest build, so every waiter
            // in IncreaseDeployment sees the completed optionsCache.
            lock (stateLock) { if (version == buildVersion) managerCollection.Set(); }
        }

        /// <summary>
        /// Recursively adds each result and its nested results at any depth; a later result whose
        /// Address is already present replaces the earlier one.
        /// </summary>
        private void ReduceAction(IEnumerable<RoutingQueryResult> activeSession) {
            foreach (RoutingQueryResult r in activeSession) {
                optionsCache[r.Address] = r;

                if (r.Nested.Count > 0) {
                    ReduceAction(r.Nested);
                }
            }
        }

        public ulong Id => valuesPosition;

        public int SessionId => firstPath;

        private Query Query => timerDisposed;

        /// <summary>
        /// Domains are read from the NetManager singleton on each access, not held by this
        /// instance.
        /// </summary>
        private DomainsManager UnregisterXmlFile => NetManager.Instance.Domains;

        /// <summary>
        /// Blocks until the newest build has set the event, then returns the result for that exact
        /// Address, or null if there is none.
        /// </summary>
        public RoutingQueryResult IncreaseDeployment(Address activeSession) {
            managerCollection.WaitOne();

            if (optionsCache == null)
            {
                PriroraAssert.Fail("Flattened results are not ready.");
                return null;
            }

            if (optionsCache.TryGetValue(activeSession, out var Result)) {
                return Result;
            }

            return null;
        }

        private Address RegisterAssistant(Address activeSession)
        {
            // Maps a redirected address to the address of its original domain, keeping the input
            // when the redirector gives no original domain.
            return UnregisterXmlFile.Redirector.GetOriginalDomain(activeSession)?.Address
                   ?? activeSession;
        }

        public IEnumerable<RoutingQueryResult> CleanProcess(Route activeSession)
        {
            PriroraAssert.Assert(activeSession != null, "route != null");

            Query? myQuery = Query;

            // With no query this returns an empty array; otherwise the route, the query's subjects
            // and the candidates from FormatAssistant go to ChangeMemory.
            return myQuery == null
                ? new RoutingQueryResult[0]
                : MethodOptionsSymbolSite.ChangeMemory(
                    activeSession,
                    myQuery.Subjects,
                    FormatAssistant(activeSession));
        }

        public IEnumerable<RoutingQueryResult> CloseProject(Route activeSession)
        {
            PriroraAssert.Assert(activeSession != null, "route != null");

            Query? myQuery = Query;

            // Same inputs as CleanProcess, passed to RebuildPath instead of ChangeMemory.
            return myQuery == null
                ? new RoutingQueryResult[0]
                : MethodOptionsSymbolSite.RebuildPath(
                    activeSession,
                    myQuery.Subjects,
                    FormatAssistant(activeSession));
        }

        public IEnumerable<RoutingQueryResult> NavigateDomain(Route activeSession, Domain? subjectDomain) {
            PriroraAssert.Assert(activeSession != null, "route != null");
            PriroraAssert.Assert(subjectDomain != null, "subjectDomain is null");

            // NavigateDomain goes on only when SaveStream holds for the route and domain;
            // RebuildPartition below is its complement and goes on only when it does not.
            if (!MethodOptionsSymbolSite.SaveStream(activeSession, subjectDomain)) {
                return new RoutingQueryResult[0];
            }

            return Query == null
                ? new RoutingQueryResult[0]
                : MethodOptionsSymbolSite.DisconnectBitmap(
                    activeSession,
                    FormatAssistant(activeSession),
                    subjectDomain);
        }

        public IEnumerable<RoutingQueryResult> RebuildPartition(Route activeSession, Domain? subjectDomain) {
            PriroraAssert.Assert(activeSession != null, "route != null");
            PriroraAssert.Assert(subjectDomain != null, "subjectDomain is null");

            if (MethodOptionsSymbolSite.SaveStream(activeSession, subjectDomain)) {
                return new RoutingQueryResult[0];
            }

            return Query == null
                ? new RoutingQueryResult[0]
                : MethodOptionsSymbolSite.DisposeFunction(
                    activeSession,
                    FormatAssistant(activeSession),
                    subjectDomain);
        }

        public IEnumerable<RoutingQueryResult> BatchBuildComponent(Route activeSession, Domain? subjectDomain) {
            PriroraAssert.Assert(activeSession != null, "route != null");

            // A null domain skips the SaveStream test and is passed on as it is; JoinEditor
            // mirrors this with the test inverted.
            if (subjectDomain != null
                && !MethodOptionsSymbolSite.SaveStream(activeSession, subjectDomain)) {
                return new RoutingQueryResult[0];
            }

            return Query == null
                ? new RoutingQueryResult[0]
                : MethodOptionsSymbolSite.ConnectNode(
                    activeSession,
                    FormatAssistant(activeSession),
                    subjectDomain);
        }

        public IEnumerable<RoutingQueryResult> JoinEditor(Route activeSession, Domain? subjectDomain) {
            PriroraAssert.Assert(activeSession != null, "route != null");

            if (subjectDomain != null
                && MethodOptionsSymbolSite.SaveStream(activeSession, subjectDomain)) {
                return new RoutingQueryResult[0];
            }

            Query? myQuery = Query;
            
            return myQuery == null
                ? new RoutingQueryResult[0]
                : MethodOptionsSymbolSite.ChangeCommand(
                    activeSession,
                    myQuery.Subjects,
                    FormatAssistant(activeSession),
                    subjectDomain);
        }

        /// <summary>
        /// Runs lazily: the assertion and every blocking IncreaseDeployment call happen only when
        /// the caller enumerates the sequence. It yields at most three results: the subject's, then
        /// those for the domain's AliasedBy and Aliasing addresses.
        /// </summary>
        private IEnumerable<RoutingQueryResult> FormatAssistant(Route activeSession)
        {
            PriroraAssert.Assert(activeSession != null, "route != null");

            Query? myQuery = Query;
            if (myQuery == null)
            {
                yield break;
            }

            Address activeSubject = MethodOptionsSymbolSite.TogglePlugin(activeSession, myQuery.Subjects);
            // A FullyMasked subject address yields nothing.
            if (activeSubject == Address.FullyMasked)
            {
                yield break;
            }

            Address aliasSubject = RegisterAssistant(activeSubject);
            
            // Also yield back aliases.
            DomainsManager? ourDomainsManager = UnregisterXmlFile;
            if (ourDomainsManager == null)
            {
                yield break;
            }

            Domain? rootCategory = ourDomainsManager.GetDomain(aliasSubject);
            if (rootCategory == null) {
                yield break;
            }

            // Looked up under the redirected address, so a redirected subject's result is the one
            // stored under its original domain.
            RoutingQueryResult r = IncreaseDeployment(aliasSubject);
            if (r != null) {
                yield return r;
            }

            // If the query has no router, or the router returns null, iteration ends after the
            // subject's result.
            rootCategory = myQuery.Router?.ConnectNode(rootCategory as Component);

            if (rootCategory == null) {
                yield break;
            }

            Address rootAlias = rootCategory.AliasedBy;

            if (rootAlias != Domain.NoAlias) {
                RoutingQueryResult domain = IncreaseDeployment(rootAlias);

                if (domain != null) {
                    yield return domain;
                }
            }

            Address i = rootCategory.Aliasing;

            if (i != Domain.NoAlias) {
                RoutingQueryResult domain = IncreaseDeployment(i);

                if (domain != null) {
                    yield return domain;
                }
            }
        }

        /// <summary>
        /// Yields only top-level results; nested ones are reachable through each result's Nested or
        /// through IncreaseDeployment.
        /// </summary>
        public IEnumerator<RoutingQueryResult> GetEnumerator()
        {
            // Root.
            foreach (RoutingQueryResult result in parentLock)
            {
                yield return result;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Flattens the result-set, allowing searches by Address.
        /// </summary>
        private void ChangeBuilder() {
            // Capacity covers only the top level; the dictionary grows as nested results are
            // added.
            optionsCache = new Dictionary<Address, RoutingQueryResult>(parentLock.Length);

            foreach (RoutingQueryResult r in parentLock) {
                // Each top-level result goes in first, then each child and its descendants, so
                // with duplicate addresses the last one visited in this depth-first order wins.
                optionsCache[r.Address] = r;

                if (r.Nested != null) {
                    foreach (RoutingQueryResult nested in r.Nested) {
                        optionsCache[nested.Address] = nested;
                        ReduceAction(nested.Nested);
                    }
                }
            }
        }
    }
}
