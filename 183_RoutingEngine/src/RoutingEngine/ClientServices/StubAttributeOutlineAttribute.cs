/*
 * Provides a per-session routes query service and a set of Router extension helpers that read the
 * global network manager's domain, logical-device and tag registries. QueryDomains dispatches on
 * the grouping mode. One path flattens the group table into a deduplicated, scope-filtered array
 * ordered local domain first and then by the domain comparer. The other lazily yields the local
 * domain followed by one DomainGroup per top-level tag. The sponsor helpers collapse an address to
 * a nester domain or to a single sub-domain when exactly one exists.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.Comparers;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Collections;
using SolraLorManager = PRIRORA.SolraLor.NetManager;
using Address = PRIRORA.SolraLor.Address;
using Domain = PRIRORA.SolraLor.Domains.Domain;
using Component = PRIRORA.SolraLor.Domains.Component;
using DomainsManager = PRIRORA.SolraLor.Domains.DomainsManager;
using DomainGroup = PRIRORA.RoutingEngine.ClientServices.DomainGroup;
using GlobalTag = PRIRORA.SolraLor.Tagging.GlobalTag;
using Router = PRIRORA.RoutingEngine.Router;
using PriroraAssert = PRIRORA.UtilsLib.PriroraAssert;
using ThreadManager = PRIRORA.UtilsLib.ThreadManager;
using InstanceContextMode = System.ServiceModel.InstanceContextMode;
using ServiceBehavior = System.ServiceModel.ServiceBehaviorAttribute;
using HashSet = System.Collections.Generic.HashSet<string>;

namespace RoutingEngine.ClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class RoutesQueryService : ViewConverterOutlineAttribute<SelectionHelperOutlineAttribute>, IRoutesQueryService
    {
        private static readonly SeverityTraceSource log = new SeverityTraceSource("RoutesQueryService");

        public RoutesQueryService()
            : base("RoutesQueryService", log)
        {
        }

        #region Overrides of ViewConverterOutlineAttribute<SelectionHelperOutlineAttribute>

        /// <summary>
        /// Unlike the routing query service, the per-request object here is built without a
        /// group-names specifier.
        /// </summary>
        protected override SelectionHelperOutlineAttribute ExtractDeployment(SubjectStyle style, int id)
        {
            return new SelectionHelperOutlineAttribute(this, id, BuilderFactoryOutlineAttribute.SearchActivity(style, this));
        }

        #endregion

        #region Exported Type Descriptors

        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<RoutesQueryService, IRoutesQueryService>
        {
        }

        #endregion
    }

    internal static class RouterQueryExtensions
    {
        public static Address GetLocalAddress()
        {
            return new Address(SolraLorManager.Instance.LocalId);
        }

        public static Domain GetLocalDomain(this Router router)
        {
            PriroraAssert.Assert(router != null);

            // The router argument is only asserted; the result comes from the manager's domain
            // table keyed by the local id, so every router yields the same local domain.
            return SolraLorManager.Instance.Domains.GetDomain(GetLocalAddress());
        }

        public static IEnumerable<object> QueryDomains(this Router router, GroupingMode groupingMode, QueryFilters filters)
        {
            PriroraAssert.Assert(router != null);

            // Default is served by the group-table path and ByGroupName by the tag path; any other
            // value throws ArgumentOutOfRangeException.
            switch (groupingMode)
            {
                case GroupingMode.Default:
                    return GetDomainsByGroupName(router, filters);
                case GroupingMode.ByGroupName:
                    return GetDomainsByTag(router, filters);
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        private static Domain[] GetDomainsByGroupName(this Router router, QueryFilters filters)
        {
            var allDomains = SolraLorManager.Instance.Domains.AllGroups;

            var tmp = new Dictionary<string, Dictionary<PRIRORA.SolraLor.Groups.Index, Domain>>();

            var groupNames = filters.GroupNames;
            // A null or empty name list means no group filtering; requested names not present in
            // the table are simply ignored.
            if (groupNames != null && groupNames.Count > 0)
            {
                foreach (var pair in allDomains)
                    if (groupNames.Contains(pair.Key))
                        tmp[pair.Key] = pair.Value;
            }
            else
            {
                // Here tmp refers to the manager's own table, which the loop below only reads.
                tmp = allDomains;
            }

            // The set drops domains reached through more than one group; the capacity is the group
            // count, used only as a sizing hint.
            var domains = new HashSet<Domain>(tmp.Count);
            foreach (var outerPair in tmp)
                foreach (var innerPair in outerPair.Value.Values)
                    domains.Add(innerPair);

            var scope = filters.AddressingScope;
            // A null scope keeps every domain; otherwise only domains that AddressIsInScope
            // accepts survive into a new set.
            if (scope != null)
            {
                var trimmed = new HashSet<Domain>();
                foreach (var domain in domains)
                    if (scope.AddressIsInScope(domain))
                        trimmed.Add(domain);
                domains = trimmed;
            }

            var sequence = OrderWithLocalFirst(domains);
            // Sizing from domains.Count matches the yield count, because OrderWithLocalFirst
            // returns each element of the set exactly once.
            var array = new Domain[domains.Count];
            var ix = 0;
            foreach (var domain in sequence)
                array[ix++] = domain;
            return array;
        }

        private static IEnumerable<object> GetDomainsByTag(this Router router, QueryFilters filters)
        {
            // As this is an iterator, the assert and the registry reads run only when enumeration
            // starts, and they reflect the registries at that moment.
            PriroraAssert.Assert(router != null);

            // The local domain always comes first and is never subject to the tag filters.
            yield return router.GetLocalDomain();

            var tmp = SolraLorManager.Instance.LogicalDevicesRegistry.AllLogicalDeviceDomains;

            IList<PRIRORA.SolraLor.Domains.Slot> allLogicalDeviceDomains;

            var tagFilters = filters.TagFilters;
            // Filtering once here means each per-tag pass below scans only the matching slots;
            // with no tag filters, every slot is copied.
            if (tagFilters?.Length > 0)
            {
                //~take the hit to do this expensive min-work one time
                var filteredLogicalDeviceDomains = new List<PRIRORA.SolraLor.Domains.Slot>(tmp.Length);
                foreach (var lds in tmp)
                    if (filters.FilterByTags(lds))
                        filteredLogicalDeviceDomains.Add(lds);
                allLogicalDeviceDomains = filteredLogicalDeviceDomains;
            }
            else
            {
                allLogicalDeviceDomains = new List<PRIRORA.SolraLor.Domains.Slot>(tmp);
            }

            var allTags = SolraLorManager.Instance.GlobalTagsRegistry.AllTags;
            for (var index = 0; index < allTags.Length; index++)
            {
                GlobalTag globalTag = allTags[index];
                // Only top-level tags produce groups; a slot carrying several such tags appears in
                // each matching group, and a tag with no matching slots still yields an empty
                // group.
                if (!globalTag.IsTopLevel)
                    continue;
                var domains = new List<Domain>(allLogicalDeviceDomains.Count);
                foreach (var ldd in allLogicalDeviceDomains)
                    if (ldd.HasTag(globalTag.Name))
                        domains.Add(ldd);
                yield return new DomainGroup(globalTag.Name, domains.ToArray());
            }
        }

        private static IEnumerable<Domain> OrderWithLocalFirst(this IEnumerable<Domain> source)
        {
            PriroraAssert.Assert(source != null);

            var comparer = PRIRORA.UtilsLib.Singleton<DomainNameComparer>.Instance;

            // The source is copied so the removal and sort below do not touch the caller's
            // collection; being lazy, the copy is made on first enumeration.
            var many = new List<Domain>(source);
            var selfAddress = GetLocalAddress();
            Domain serverDomain = null;
            // Only the first domain whose address equals the local address is lifted out; with no
            // match, every domain is simply sorted. For example, with domains B, local, A the
            // output is local followed by A and B in comparer order.
            foreach (var domain in many)
            {
                var address = domain.Address;
                if (address.Equals(selfAddress))
                {
                    serverDomain = domain;
                    break;
                }
            }

            if (serverDomain != null)
            {
                yield return serverDomain;
                many.Remove(serverDomain);
            }

            many.Sort(comparer);
            foreach (var domain in many)
                yield return domain;
        }

        public static Domain GetSponsorDomain(this Router router, Component sponsor)
        {
            PriroraAssert.Assert(router != null);

            if (sponsor == null)
                return null;
            //~If the sponsor's nester holds a single sub-domain, pass the nester's domain
            var manager = SolraLorManager.Instance.Domains;
            var nester = sponsor.Address.CreateNester();
            // If the nester has exactly one sub-domain of any IO style, the nester's own domain is
            // returned in place of the sponsor; with zero or several, the sponsor itself is
            // returned.
            return manager.GetSubDomains(nester, RoutingAssignerArgs.IoStyle.Any).Length == 1 ? manager.GetDomain(nester) : sponsor;
        }

        public static Address ResolveSponsorAddress(Address sponsor)
        {
            //~If the sponsor is a Component or IO, pass the address
            if (sponsor.IsComponent)
                return sponsor;
            if (sponsor.IsIO)
            {
                var subDomains = SolraLorManager.Instance.Domains.GetSubDomains(sponsor, RoutingAssignerArgs.IoStyle.Any);
                // Exactly one sub-domain means its address replaces the IO address; zero or
                // several keep the IO address unchanged.
                if (subDomains.Length == 1)
                    return subDomains[0].Address;
                return sponsor;
            }

            //~Otherwise pass the fully masked address
            return Address.FullyMasked;
        }
    }
}
