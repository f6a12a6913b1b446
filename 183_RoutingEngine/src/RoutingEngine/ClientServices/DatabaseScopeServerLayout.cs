/*
 * Runs routing operations for a session against the domains held in SubjectDomainMap, and reports
 * their failures back to the owning PaneListServerLayout. Each public operation takes syncRoot to
 * check the owner and domain map, validate its input and copy out the domain addresses and the
 * owner's package. It then releases the lock and hands that copy to a ComponentTypeServerLayout
 * router. The router's results go to ReportFailures, which traces one error per distinct result
 * and raises it on the owner as an ErrorMsgEventArgs. DisposeMenuItem sets the domain map and
 * TestDomain clears it. Disposal nulls the owner, after which every operation returns early.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using Routing.Remote;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    public sealed class DatabaseScopeServerLayout : ActionScopeServerLayout
    {
        /// <summary>
        /// Prefixes for every trace and error message: BuildDatabase uses the make prefix and the
        /// other three operations use the unmake prefix.
        /// </summary>
        private const string MakeRoutesFailed = "Failed to make route(s)";
        private const string UnmakeRoutesFailed = "Failed to unmake route(s)";

        /// <summary>
        /// Guards owner and SubjectDomainMap while they are checked and copied; it is not held
        /// while routers run, except for the query step in GenerateLine.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Set to null by ConnectProject on dispose; CanRoute, ValidateAddresses and ReportFailures
        /// then do nothing.
        /// </summary>
        private PaneListServerLayout owner;

        internal DatabaseScopeServerLayout(
            PaneListServerLayout owner,
            AssemblyAttributeServerLayout domainMapper
        ) : base(owner, domainMapper)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Returns false when a check fails, and true only when every router result equals
        /// Result.Success, which includes the case of no results at all.
        /// </summary>
        public bool BuildDatabase(Address[] addresses, bool replace = false)
        {
            // The matching Stop trace sits in the finally block, so Start and Stop stay paired on
            // early returns and on exceptions.
            CleanAssistant.TraceEvent(TraceEventType.Start, 0, "RoutingSession.MakeRoutes(replace: {0})", replace);
            try
            {
                Address[] domainAddresses;
                TemplateListServerLayout package;
                // The snapshot is taken under the lock so that a concurrent TestDomain or dispose
                // cannot change the domains or package halfway through; the router then works only
                // on the copies.
                lock (syncRoot)
                {
                    if (!CanRoute(MakeRoutesFailed)) return false;
                    if (!ValidateAddresses(addresses, MakeRoutesFailed)) return false;

                    domainAddresses = SubjectDomainMap.QuoteReference
                        .Select(domain => domain.Address)
                        .ToArray();

                    package = owner.AddPackage;
                }

                // The using block disposes the router even when BuildDatabase or ReportFailures
                // throws.
                using (var router = new ComponentTypeServerLayout(addresses, package, CleanAssistant))
                {
                    var results = router.BuildDatabase(domainAddresses, replace);
                    ReportFailures(MakeRoutesFailed, results);
                    return results.All(result => result == Result.Success);
                }
            }
            finally
            {
                CleanAssistant.TraceEvent(TraceEventType.Stop, 0, "RoutingSession.MakeRoutes(replace: {0})", replace);
            }
        }

        /// <summary>
        /// Calls the router's OrderControl without domain addresses; the failures are only
        /// reported, and nothing is returned to the caller.
        /// </summary>
        public void IncreaseServer(Address[] addresses)
        {
            TemplateListServerLayout package;
            lock (syncRoot)
            {
                if (!CanRoute(UnmakeRoutesFailed)) return;
                if (!ValidateAddresses(addresses, UnmakeRoutesFailed)) return;
                package = owner.AddPackage;
            }

            using (var router = new ComponentTypeServerLayout(addresses, package, CleanAssistant))
            {
                // ToArray materialises the outer sequence of result batches before the router is
                // disposed at the end of the using block.
                var results = router.OrderControl().ToArray();
                ReportFailures(
                    UnmakeRoutesFailed,
                    results.SelectMany(batch => batch)
                );
            }
        }

        /// <summary>
        /// Same checks and snapshot as BuildDatabase, but it passes the domain addresses to the
        /// router's IncreaseServer and reports batched failures instead of returning a result.
        /// </summary>
        public void SplitClient(Address[] addresses)
        {
            Address[] domainAddresses;
            TemplateListServerLayout package;
            lock (syncRoot)
            {
                if (!CanRoute(UnmakeRoutesFailed)) return;
                if (!ValidateAddresses(addresses, UnmakeRoutesFailed)) return;

                domainAddresses = SubjectDomainMap.QuoteReference
                    .Select(domain => domain.Address)
                    .ToArray();

                package = owner.AddPackage;
            }

            using (var router = new ComponentTypeServerLayout(addresses, package, CleanAssistant))
            {
                var results = router.IncreaseServer(domainAddresses).ToArray();
                ReportFailures(
                    UnmakeRoutesFailed,
                    results.SelectMany(batch => batch)
                );
            }
        }

        /// <summary>
        /// Takes no addresses: it queries the current domains, keeps only results whose
        /// SubjectIsRouted is true, and builds the router from those results through PrintStub.
        /// Unlike the other operations it runs the query inside the lock and skips
        /// ValidateAddresses.
        /// </summary>
        public void GenerateLine()
        {
            Address[] domainAddresses;
            RoutingQueryResult[] queryResults;
            TemplateListServerLayout package;
            Domain[] domains;
            lock (syncRoot)
            {
                if (!CanRoute(UnmakeRoutesFailed)) return;

                package = owner.AddPackage;

                domains = SubjectDomainMap.QuoteReference;

                // Both the query and the reader are disposed before filtering, because ToArray has
                // already read every result.
                using (var query = StreamEventArgsServerLayout.CloseActivity(domains, package))
                using (var reader = new FormStreamServerLayout(query))
                {
                    queryResults = reader.NavigateClient().ToArray();
                }

                queryResults = queryResults
                    .DeployIcon()
                    .Where(queryResult => queryResult.SubjectIsRouted)
                    .ToArray();

                // When nothing is routed, the method returns silently, releasing the lock and
                // reporting no error.
                if (queryResults.Length == 0) return;

                domainAddresses = domains
                    .Select(domain => domain.Address)
                    .ToArray();
            }

            using (var router = new ComponentTypeServerLayout(
                queryResults.PrintStub(),
                package,
                CleanAssistant
            ))
            {
                var results = router.IncreaseServer(domainAddresses).ToArray();
                ReportFailures(
                    UnmakeRoutesFailed,
                    results.SelectMany(batch => batch)
                );
            }
        }

        /// <summary>
        /// Returns false silently when the owner is gone. When the domain map is missing, it traces
        /// an error and raises it on the owner first, for example "Failed to unmake route(s):
        /// session is not currently configured for routing".
        /// </summary>
        private bool CanRoute(string operation)
        {
            Contract.Assert(operation != null);

            if (owner == null)
                return false;

            if (SubjectDomainMap == null)
            {
                var message = string.Format(
                    "{0}: session is not currently configured for routing",
                    operation);

                CleanAssistant.TraceEvent(TraceEventType.Error, 0, message);
                owner.FormatSymbol(
                    new ErrorMsgEventArgs(message, 15)
                );

                return false;
            }

            return true;
        }

        /// <summary>
        /// A null or empty array is traced and raised on the owner; an array containing
        /// Address.FullyMasked returns false with no message. For example, [a, FullyMasked] gives
        /// false.
        /// </summary>
        private bool ValidateAddresses(Address[] addresses, string operation)
        {
            Contract.Assert(operation != null);

            if (owner == null)
                return false;

            if (null == addresses)
            {
                var invalidMessage = string.Format(
                    "{0}: provided domains are invalid",
                    operation
                );

                CleanAssistant.TraceEvent(TraceEventType.Error, 0, invalidMessage);
                owner.FormatSymbol(
                    new ErrorMsgEventArgs(invalidMessage, 15)
                );

                return false;
            }

            if (addresses.Length == 0)
            {
                var emptyMessage = string.Format(
                    "{0}: no domains provided for routing",
                    operation);

                CleanAssistant.TraceEvent(TraceEventType.Error, 0, emptyMessage);
                owner.FormatSymbol(
                    new ErrorMsgEventArgs(emptyMessage, 15)
                );
                return false;
            }

            return addresses.All(address => !address.Equals(Address.FullyMasked));
        }

        /// <summary>
        /// After the base call, clearing the map makes every later CanRoute fail with the "not
        /// currently configured" message until DisposeMenuItem sets a new map.
        /// </summary>
        public override void TestDomain()
        {
            base.TestDomain();
            lock (syncRoot)
            {
                SubjectDomainMap = null;
            }
        }

        /// <summary>
        /// Requires InputSubjects to be set. When OrderCondition returns null, the previous
        /// SubjectDomainMap is kept and the method returns false.
        /// </summary>
        protected override bool DisposeMenuItem()
        {
            Contract.Assert(InputSubjects != null);

            DeviceEventArgsServerLayout domainMap;
            lock (syncRoot)
            {
                domainMap = OrderCondition(InputSubjects);
                if (domainMap == null) return false;

                SubjectDomainMap = domainMap;

                return true;
            }
        }

        private void ReportFailures(string operation, IEnumerable<Result> results)
        {
            Contract.Assert(operation != null);

            // Copies the field once, so a dispose that nulls owner between the null check and the
            // FormatSymbol calls cannot cause a null dereference.
            var currentOwner = owner;
            if (currentOwner == null) return;

            results = ActionSiteServerLayout.LoadPage(results);

            // Groups equal results into one message each with its count. For example, results [X,
            // X, Y] give "...: X (count 2)" and "...: Y (count 1)".
            var diagnostics = results
                 .GroupBy(result => result)
                .Select(group => string.Format(
                    "{0}: {1} (count {2})",
                    operation,
                    group.Key,
                    group.Count()))
                .ToArray();

            foreach (var diagnostic in diagnostics)
            {
                CleanAssistant.TraceEvent(TraceEventType.Error, 0, diagnostic);
                currentOwner.FormatSymbol(
                    new ErrorMsgEventArgs(diagnostic, 15)
                );
            }
        }

        /// <summary>
        /// Clears the owner under the lock only when disposing; the finally block makes sure the
        /// base cleanup runs even if that step throws.
        /// </summary>
        protected override void ConnectProject(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    lock (syncRoot)
                    {
                        owner = null;
                    }
                }
            }
            finally
            {
                base.ConnectProject(disposing);
            }
        }
    }
}
