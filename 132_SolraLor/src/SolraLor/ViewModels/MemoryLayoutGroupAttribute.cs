/*
 * Turns a tag-filtered remote query into slot domains and builds view-model trees for those slots.
 * CloseActivator asks the remote query service for logical addresses, then resolves each address
 * to a slot through the domains cache. PublishGroup wraps a slot with one child per Io sub-domain,
 * and each of those children gets one component child per sub-domain of that Io. AllocateXmlFile
 * resolves a component's alias address through the same cache.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.ViewModels;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.SolraLor.ViewModels.Logicals;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;
using Domains = PRIRORA.SolraLor.Domains;
using Tagging = PRIRORA.SolraLor.ViewModels.Tagging;
using Imports = PRIRORA.SolraLor.ViewModels.Imports;

namespace SolraLor.ViewModels
{
    internal static class MemoryLayoutGroupAttribute
    {
        public static Domains.Slot[] CloseActivator(this Imports imports, Tagging.FilterArguments items, RoutingAssignerArgs.IoStyle invoker = default(RoutingAssignerArgs.IoStyle))
        {
            // The remote query runs inside the UseComponent callback, and AttachConnection builds
            // the array there, so every GetDomain lookup happens before the callback returns.
            return imports.UseComponent((DomainsCache proximity) => proximity.AttachConnection(imports.ClearServer(items, invoker)));
        }

        private static IEnumerable<Address> ClearServer(this Imports imports, Tagging.FilterArguments items, RoutingAssignerArgs.IoStyle invoker)
            => imports.AccessService((INetQueryService remoting) => remoting.GetLogicals(items.Tags?.Select((tag) => tag.Value).ToArray(), !items.Matching, invoker)) ??
                Enumerable.Empty<Address>();

        private static Domains.Slot[] AttachConnection(this DomainsCache proximity, IEnumerable<Address> logicals)
            => logicals
            .Select(proximity.GetDomain).Cast<Domains.Slot>()
            .ToArray();

        public static LogicalDeviceViewModel PublishGroup(this Imports imports, Domains.Slot slot)
        {
            return new LogicalDeviceViewModel(slot, imports.AddSelection(slot));
        }

        private static IEnumerable<LogicalDeviceIoViewModel> AddSelection(this Imports imports, Domains.Slot slot)
        {
            // The sequence is lazy, so Io view models are created only when it is enumerated, and
            // a sub-domain that is not an Io throws at that point.
            return slot.SubDomains.Cast<Domains.Io>()
                .Select(io => new IoManagementDomainViewModel(io, default(ushort?)))
                .Select(io => new LogicalDeviceIoViewModel(io, imports.ShowTreeNode(io)));
        }

        private static IEnumerable<LogicalDeviceComponentViewModel> ShowTreeNode(this Imports imports, DomainViewModel io)
        {
            // Each child component is paired with its parent Io's domain.
            return io.SubDomains.Select(subIo => imports.RemoveDrive(io.Domain, subIo));
        }

        private static LogicalDeviceComponentViewModel RemoveDrive(this Imports imports, Domains.Domain logicalIo, Domains.Domain logicalComponent)
        {
            PriroraAssert.Assert(imports != null, "imports != null");
            PriroraAssert.Assert(logicalIo != null, "logicalIo != null");
            PriroraAssert.Assert(logicalComponent != null, "logicalComponent != null");

            return new LogicalDeviceComponentViewModel(logicalIo, logicalComponent);
        }

        public static Domains.Domain AllocateXmlFile(this Imports imports, Domains.Domain component)
        {
            var address = component.Aliasing;

            // A component without an alias yields null and causes no cache lookup.
            if (address == Domains.Domain.NoAlias)
            {
                return null;
            }

            return imports.UseComponent((DomainsCache proximity) => proximity.GetDomain(address));
        }
    }
}
