/*
 * Routing query results are taken once as a snapshot and then looked up by address, with domain
 * redirections and aliases resolved through the router's network. DeploymentManagerRegistryTree
 * copies the results of the query it is given when it is built, then answers address lookups and
 * route lookups against that copy until it is disposed. DatabaseSettingsRegistryTree builds those
 * results by walking scopes and domains recursively and pruning branches that filters reject or
 * that end up empty. The extension methods pick which end of a route matters from the IoStyle, and
 * AddinContextRegistryTree is a per-session WCF service that creates one plugin per query.
 */
namespace RoutingEngine.ClientServices
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.ServiceModel;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.NetworkUtils;
    using PRIRORA.RemotingFramework;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.Severity;
    using Utils;

    /// <summary>
    /// Holds a fixed snapshot of one query's results, with an id that is unique within the process.
    /// </summary>
    internal sealed class DeploymentManagerRegistryTree : OutlineContextStubLoader, IEnumerable<RoutingQueryResult>
    {
        /// <summary>
        /// Starts at zero, so the first tree built gets id 0.
        /// </summary>
        private static ulong nextId;
        private static readonly object nextIdLock = new object();
        private readonly RoutingQueryResult[] results;
        private readonly ulong id;

        public DeploymentManagerRegistryTree(AssistantEditorRegistryTree query)
        {
            // Ids come from a static counter guarded by a lock, so trees built at the same
            // time on different threads get distinct ids.
            lock (nextIdLock)
            {
                id = nextId;
                nextId++;
            }
            Query = query;
            // The query's results are enumerated once here, so later lookups filter this array and
            // do not see any later change in the query.
            results = query.DeleteToolboxAndTestStream().ToArray();
        }

        private static NetManager Net
        {
            get { return Router.QuoteSymbol.NavigateSolution; }
        }

        public ulong SortStreamAndTestStream
        {
            get { return id; }
        }

        private AssistantEditorRegistryTree Query { get; set; }

        /// <summary>
        /// The Where is deferred, so each enumeration filters the snapshot again; matching uses
        /// Address equality after nested results are expanded with SafeEnumerableOfNested.
        /// </summary>
        public IEnumerable<RoutingQueryResult> UncheckServerAndTestStream(Address address)
        {
            return ProcessEventArgsStubLoader.InsertPane(results, result => result.SafeEnumerableOfNested)
                .Where(result => result.Address == address);
        }

        /// <summary>
        /// Falls back to the given address when the redirector reports no original domain.
        /// </summary>
        private static Address GetOriginalAddress(Address address)
        {
            var original = Net.Domains.Redirector.GetOriginalDomain(address);
            if (original == null)
                return address;

            return original.Address;
        }

        /// <summary>
        /// A non-host address is never looked up itself; its nester is used instead. If that domain
        /// has no results and is not a host ID, the method recurses on it and climbs one level per
        /// call. It stops at the first domain with results, at a host-ID domain, or returns null
        /// when any level has no domain.
        /// </summary>
        public Domain ExitDatabaseAndTestStream(Address address)
        {
            var domains = Net.Domains;
            var lookup = address.IsHostID ? address : address.CreateNester();
            var domain = domains.GetDomain(lookup);
            if (domain == null)
                return null;

            if (!UncheckServerAndTestStream(domain.Address).Any())
            {
                if (lookup.IsHostID)
                    return domain;

                domain = ExitDatabaseAndTestStream(lookup);
            }

            return domain;
        }

        /// <summary>
        /// Returns nothing once the tree is disposed, because Dispose clears Query.
        /// </summary>
        public IEnumerable<RoutingQueryResult> AllocateCommandAndTestStream(Route route)
        {
            var query = Query;
            if (query == null)
                return Enumerable.Empty<RoutingQueryResult>();

            return query.AllocateCommandAndTestStream(route, GetRelatedResults(route));
        }

        public IEnumerable<RoutingQueryResult> PublishDockingPaneAndTestStream(Route route)
        {
            var query = Query;
            if (query == null)
                return Enumerable.Empty<RoutingQueryResult>();

            return query.PublishDockingPaneAndTestStream(route, GetRelatedResults(route));
        }

        /// <summary>
        /// A lazy iterator that yields results for the route end chosen by ConnectWindow. It yields
        /// them in this order: results for the original (unredirected) domain, then those for the
        /// domain it is aliased by, then those for the domain it aliases.
        /// </summary>
        private IEnumerable<RoutingQueryResult> GetRelatedResults(Route route)
        {
            var query = Query;
            if (query == null)
                yield break;

            var address = route.ConnectWindow(query);
            // FullyMasked comes back when the query's IoStyle is None, which means there is
            // nothing related to find.
            if (address == Address.FullyMasked)
                yield break;

            var original = GetOriginalAddress(address);
            var domain = Net.Domains.GetDomain(original);
            if (domain == null)
                yield break;

            foreach (var result in UncheckServerAndTestStream(original))
                yield return result;

            // The 'as Component' cast passes null for a domain that is not a Component; whatever
            // comes back replaces the domain before the alias checks.
            domain = AssistantSettingsRegistryTree.QuoteSymbol(Router.QuoteSymbol, domain as Component);
            if (domain == null)
                yield break;

            var aliasedBy = domain.AliasedBy;
            if (aliasedBy != Domain.NoAlias)
            {
                foreach (var result in UncheckServerAndTestStream(aliasedBy))
                    yield return result;
            }

            var aliasing = domain.Aliasing;
            if (aliasing != Domain.NoAlias)
            {
                foreach (var result in UncheckServerAndTestStream(aliasing))
                    yield return result;
            }
        }

        /// <summary>
        /// Yields only the top-level snapshot entries, without expanding nested results.
        /// </summary>
        public IEnumerator<RoutingQueryResult> GetEnumerator()
        {
            foreach (var result in results)
                yield return result;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The finally block makes sure the base Dispose runs even if clearing Query throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    Query = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    public class DatabaseSettingsRegistryTree : AssistantEditorRegistryTree
    {
        public DatabaseSettingsRegistryTree(DomainInvokerRegistryTree invoker)
            : base(invoker)
        {}

        public override IEnumerable<RoutingQueryResult> DeleteToolboxAndTestStream()
        {
            return ProcessEventArgsStubLoader.TestStream(
                AssistantSettingsRegistryTree.SplitStore(RoutingContext, GroupingMode, Filters).Select(CreateResult));
        }

        /// <summary>
        /// Scopes are checked before domains; any other item maps to null.
        /// </summary>
        private RoutingQueryResult CreateResult(object item)
        {
            var scope = item as SymbolSetRegistryTree;
            if (scope != null)
                return CreateResult(scope);

            var domain = item as Domain;
            if (domain != null)
                return CreateResult(domain);

            return null;
        }

        private RoutingQueryResult CreateResult(SymbolSetRegistryTree scope)
        {
            if (scope == null)
                return null;

            var results = ProcessEventArgsStubLoader.TestStream(scope.JoinAspect.Select(CreateResult)).ToList();
            // A scope whose children all map to null gives null, so empty scopes are pruned.
            return results.Count == 0 ? null : PaneSettingsRegistryTree.DetachBookmark(scope, results);
        }

        /// <summary>
        /// Checks run in this order, and the first failure gives null: the domain filter, then
        /// hidden signals, then the carrier filter, then the deployment filter, then the
        /// redirection check. A domain that does not implement ICarriesSignals reaches
        /// AttachComponentAndTestStream with a null carrier.
        /// </summary>
        private RoutingQueryResult CreateResult(Domain domain)
        {
            if (!Filters.ReplaceToolbarAndTestStream(domain))
                return null;

            var carrier = domain as ICarriesSignals;
            if (carrier != null && carrier.CarriedSignals == Signals.Hidden)
                return null;

            if (!Filters.AttachComponentAndTestStream(carrier))
                return null;

            if (!Filters.CheckDeploymentAndTestStream(domain))
                return null;

            // Only the original domain of a redirection produces a result, so a redirected domain
            // is not listed again under its new address.
            if (ConnectImageAndTestStream.GetOriginalDomain(domain.Address) != domain)
                return null;

            var descendants = DomainsManager.GetSubDomains(
                domain.Address, Filters.DisconnectGroupAndTestStream, Signals.None);
            
            var subdomains = ProcessEventArgsStubLoader.TestStream(descendants.Select(CreateResult)).ToList();
            // A component address is kept even with no subdomain results; any other domain without
            // them is pruned.
            if (subdomains.Count == 0 && !domain.Address.IsComponent)
                return null;

            var result = PaneSettingsRegistryTree.DetachBookmark(domain, subdomains);
            LoadProcessAndTestStream(result, domain);
            return result;
        }
    }

    public class StreamSettingsRegistryTree : AssistantEditorRegistryTree
    {
        public StreamSettingsRegistryTree(DomainInvokerRegistryTree invoker)
            : base(invoker)
        {}

        /// <summary>
        /// Recurses up through nesters to the host ID, whose sibling list is roots, and finds or
        /// creates a node at each level. For example, for domain D two levels below host H through
        /// M, it ensures nodes H in roots, M in H.Nested and D in M.Nested, then returns D.Nested.
        /// </summary>
        private List<RoutingQueryResult> GetNestedResults(Domain domain, List<RoutingQueryResult> roots)
        {
            var address = domain.Address;
            var siblings = address.IsHostID ? roots : GetNestedResults(DomainsManager.GetDomain(address.CreateNester()), roots);
            
            var key = address.ToString();
            // Addresses are matched by their string form, not by Address equality.
            var result = siblings.FirstOrDefault(a => Equals(key, a.Address.ToString()));
            if (result == null)
            {
                result = PaneSettingsRegistryTree.DetachBookmark(domain, new List<RoutingQueryResult>());
                LoadProcessAndTestStream(result, domain);
                // Adds the new node to the caller's list, so roots and the Nested lists grow in
                // place.
                siblings.Add(result);
            }

            return result.Nested;
        }
    }

    internal static class DirectoryTreeRegistryTree
    {
        /// <summary>
        /// For incoming queries this returns the route's destination, for outgoing queries its
        /// source, and for None the FullyMasked sentinel. Any other value throws.
        /// </summary>
        public static Address ConnectWindow(this Route route, AssistantEditorRegistryTree query)
        {
            switch (query.Subjects.DisconnectGroupAndTestStream)
            {
                case IoStyle.None:
                    return Address.FullyMasked;

                case IoStyle.Incoming:
                    return route.Destination.Address;

                case IoStyle.Outgoing:
                    return route.Source.Address;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Uses the aliased address when there is one, and compares it with the opposite end of the
        /// route: the source for an incoming domain, the destination for an outgoing one. The
        /// result is true when that address equals or nests the route address, and always false for
        /// IoStyle None.
        /// </summary>
        public static bool TestStream(this Route route, Domain domain)
        {
            var aliasing = domain.Aliasing;
            var address = aliasing != Domain.NoAlias ? aliasing : domain.Address;
            Address other;
            switch (address.IOStyle)
            {
                case IoStyle.None:
                    return false;

                case IoStyle.Incoming:
                    other = route.Source.Address;
                    break;

                case IoStyle.Outgoing:
                    other = route.Destination.Address;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return address.EqualsOrNests(other);
        }
    }

    /// <summary>
    /// WCF keeps one instance of this service per client session.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public sealed class AddinContextRegistryTree
        : ClientTableRegistryTree<ContextTableRegistryTree>, IRoutesQueryService
    {
        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("RoutesQueryService", true);

        public AddinContextRegistryTree()
            : base("RoutesQueryService", TraceSource)
        {}

        /// <summary>
        /// Creates a fresh plugin for each query and passes it this service along with the value
        /// BuilderServiceRegistryTree derives from the query.
        /// </summary>
        protected override ContextTableRegistryTree FindPlugin(SubjectStyle query)
        {
            return new ContextTableRegistryTree(this, BuilderServiceRegistryTree.ConnectWindow(query, this));
        }

        /// <summary>
        /// Exports the registration to MEF under the ControlStreamRegistryTree contract, which ties
        /// this service to IRoutesQueryService.
        /// </summary>
        [Export(typeof(ControlStreamRegistryTree))]
        private class ServiceRegistration
            : StreamCollectionRegistryTree<AddinContextRegistryTree, IRoutesQueryService>
        {}
    }
}
