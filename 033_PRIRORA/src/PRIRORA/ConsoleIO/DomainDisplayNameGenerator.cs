/*
 * Builds display names for network addresses in three forms: a physical name, a logical name taken
 * from the domain that aliases the address, and a label name inherited from the logical device
 * holding it. Each path resolves the address through the network manager's domain table and its
 * redirector back to the original domain, then reads that domain's name; a failed lookup returns
 * null instead of throwing. The static constructor records the local host's classification, which
 * the physical path uses to decide which fields to hide.
 */
using System.Collections.Generic;

using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleIO
{
    public static class DomainDisplayNameGenerator
    {
        private static readonly SeverityTraceSource KTraceSource = new SeverityTraceSource("PRIRORA.ConsoleIO.DomainDisplayNameGenerator");

        /// <summary>
        /// Must stay declared above LogicalMetaData: static initializers run in textual order, and
        /// the metadata constructor copies this set, throwing if it is still null.
        /// </summary>
        private static readonly HashSet<DomainField> LogicalHiddenFields = new HashSet<DomainField>() { DomainField.HostName, DomainField.HostType, DomainField.SubHost, DomainField.ClassName };

        private const bool LogicalNameIsLocal = true;

        /// <summary>
        /// One instance shared by every logical name, with host name, host type, sub-host and class
        /// fields hidden and no abbreviation.
        /// </summary>
        private static readonly DomainDisplayNameMetaData LogicalMetaData = new DomainDisplayNameMetaData(LogicalHiddenFields, LogicalNameIsLocal, SubHostID.Analogue, false);

        static DomainDisplayNameGenerator()
        {
            // Requires the local address to resolve to a Host, so the network manager must already
            // know the local host when this class is first used.
            var host = Net.Domains.GetDomain(new Address(Net.LocalId)) as Host;
            PriroraAssert.Assert(host != null);
            LocalClassification = host.Classification;
        }

        private static NetManager Net { get { return NetManager.Instance; } }

        private static readonly Classification LocalClassification;

        public static DomainDisplayName BuildPhysicalDomainName(Address address, bool abbreviate = false)
        {
            Domain domain = Net.Domains.GetDomain(address);
            return BuildPhysicalDisplayName(domain, abbreviate);
        }

        public static DomainDisplayName BuildLogicalDomainName(Address address)
        {
            // Falls back to the address's nester when the address itself is not aliased.
            Domain domain = GetAliasingDomain(address) ?? GetAliasingDomain(address.CreateNester());
            return domain == null ? null : BuildLogicalDomainName(domain);
        }

        public static string BuildInheritedLabelName(Address address)
        {
            Domain domain = GetAliasingDomain(address) ?? GetAliasingDomain(address.CreateNester());
            return domain == null ? null : BuildInheritedLabelName(domain);
        }

        private static Domain GetAliasingDomain(Address address)
        {
            Domain domain = Net.Domains.GetDomain(address);
            // Unknown or unaliased domains give null; an aliased domain whose alias target is
            // missing also gives null, without a trace.
            if (domain == null || domain.AliasedBy == Domain.NoAlias)
                return null;

            Domain aliasedByDomain = Net.Domains.GetDomain(domain.AliasedBy);

            TraceAliasUsed(aliasedByDomain, address);

            return aliasedByDomain;
        }

        private static void TraceAliasUsed(Domain aliasedByDomain, Address address)
        {
            if (aliasedByDomain != null)
            {
                KTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, string.Format("Using domain AliasedBy [{0}] as logical name for address [{1}]", aliasedByDomain.Address, address));
            }
        }

        private static DomainDisplayName BuildPhysicalDisplayName(Domain domain, bool abbreviate)
        {
            if (domain == null)
                return null;

            Domain untranslatedDomain = Net.Domains.Redirector.GetOriginalDomain(domain.Address);
            if (untranslatedDomain == null)
                return null;

            // Example: a local domain hides host name and host type, a remote host with the local
            // classification hides only host type, and any other host hides nothing.
            bool isLocal = untranslatedDomain.Address.HostID == Net.LocalId;
            var hiddenFields = new HashSet<DomainField>();

            var domainName = GetDomainName(untranslatedDomain.Address);
            if (domainName == null)
                return null;

            var host = Net.Domains.GetDomain(new Address(untranslatedDomain.Address.HostID)) as Host;
            if (host == null)
                return null;

            if (LocalClassification.Equals(host.Classification))
                hiddenFields.Add(DomainField.HostType);

            if (isLocal)
            {
                PriroraAssert.Assert(!untranslatedDomain.Address.IsHostID);
                hiddenFields.Add(DomainField.HostName);
            }

            return new DomainDisplayName(domainName,
                    new DomainDisplayNameMetaData(hiddenFields, isLocal, (SubHostID)untranslatedDomain.Address.SubHost, abbreviate));
        }

        public static DomainDisplayName BuildLogicalDomainName(Domain domain)
        {
            // The domain must not be null, because its Address is read before any check.
            Domain untranslatedDomain = Net.Domains.Redirector.GetOriginalDomain(domain.Address);
            if (untranslatedDomain == null)
                return null;

            DomainName domainName = GetDomainName(untranslatedDomain.Address);
            if (domainName == null)
                return null;

            return new DomainDisplayName(domainName, LogicalMetaData);
        }

        public static string BuildInheritedLabelName(Domain domain)
        {
            Domain untranslatedDomain = Net.Domains.Redirector.GetOriginalDomain(domain.Address);
            if (untranslatedDomain == null)
                return null;

            // The label comes from the logical device slot that contains the address, not from the
            // address itself.
            Slot slot = LogicalDevicesRegistry.Instance.GetLogicalDeviceContainingAddress(untranslatedDomain.Address);
            if (slot == null)
                return null;

            LabelAssociation association;
            if (!LabellingManager.Instance.TryGetLabelAssociationByAddress(LabellingSystemId.PhysicalIO, slot.Address, out association))
                return null;

            Label label;
            if (!LabellingManager.Instance.TryGetLabel(LabellingSystemId.PhysicalIO, association.LabelId, out label))
                return null;

            if (string.IsNullOrEmpty(label?.Name))
                return null;

            return label.Name;
        }

        public static DomainName GetDomainName(Address address)
        {
            // For a component, the nester's name is used when the nester has exactly one
            // sub-domain of any style and signal; with several, the component's own name is looked
            // up.
            if (address.IsComponent)
            {
                Address nested = address.CreateNester();
                if (Net.Domains.GetSubDomains(nested, IoStyle.Any, Signals.All).Length == 1)
                    return Net.Domains.Lookup(nested);
            }

            return Net.Domains.Lookup(address);
        }
    }
}
