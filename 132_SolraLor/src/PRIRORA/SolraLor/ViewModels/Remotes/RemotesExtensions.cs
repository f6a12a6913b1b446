/*
 * Finds remote devices by treating them as the hosts in the "Network IO" group. INetQueryService
 * supplies the group membership and DomainsCache supplies the domain objects. Host IDs are wrapped
 * as Addresses, which the cache resolves to domains that are then treated as Host. The two public
 * Host lookups catch exceptions, log them to the given TraceSource, and return an empty sequence
 * or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RemotingFramework;

namespace PRIRORA.SolraLor.ViewModels.Remotes
{
    public static class RemotesExtensions
    {
        private const string GroupName = "Network IO";

		public static IEnumerable<Host> GetAllRemoteDeviceHostDomains(this Imports imports, TraceSource traceSource)
		{
            // The start time is logged here and the finally block logs the end time and the
            // elapsed span, so timing is traced on success and on failure alike.
            var t = DateTime.Now;
			traceSource.TraceEvent(TraceEventType.Information, 0, "GetAllRemoteDeviceHostDomains {0}", t);
            try {
                return imports.UseComponent((DomainsCache cache) => cache.GetDomains(imports.GetRemoteDeviceAddresses()).Values.Cast<Host>());
            }
            catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "GetAllRemoteDeviceHostDomains failed: {0}", e.Message);
                return Enumerable.Empty<Host>();
            }
			finally
            {
                var t2 = DateTime.Now;
                traceSource.TraceEvent(TraceEventType.Information, 0,
                    "GetAllRemoteDeviceHostDomains {0} ({1} elapsed)", t2, t2 - t);
            }
        }

        public static Host GetRemoteDeviceHostDomain(this Imports imports, HostID hostId, TraceSource traceSource)
        {
            try {
                // Only a host whose grouping ID belongs to the Network IO group is fetched; any
                // other host yields null, as does any exception.
                if (imports.AccessService((INetQueryService queryService) => queryService.GetHostGroupingId(hostId))
                    .RepresentsRemoteDevice()) {
                    return imports.GetHostDomain(hostId);
                }
                return null;
            }
            catch (Exception e) {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetRemoteDeviceHostDomain failed: {0}", e.Message);
                return null;
            }
        }

        public static Domain GetRemoteDomain(this Imports imports, Address address)
        {
            return imports.UseComponent((DomainsCache cache) => cache.GetDomain(address));
        }

        private static Host GetHostDomain(this Imports imports, HostID hostId)
        {
            // The as-cast yields null when the cached domain at that address is not a Host.
            return imports.GetRemoteDomain(new Address(hostId)) as Host;
        }

        private static IEnumerable<Address> GetRemoteDeviceAddresses(this Imports imports) {
            return imports.GetRemoteDeviceHostIds().Select(hostId => new Address(hostId));
        }

        private static IEnumerable<HostID> GetRemoteDeviceHostIds(this Imports imports)
        {
            // A null answer from the service becomes an empty sequence, so callers can enumerate
            // without a null check.
            return imports.AccessService((INetQueryService queryService) => queryService.GetHostIdsInGroup(GroupName)) ??
                   Enumerable.Empty<HostID>();
        }

        public static bool RepresentsRemoteDevice(this GroupingID groupingId)
        {
            // A null grouping ID means the host is not a remote device; the name comparison is
            // ordinal and case-sensitive.
            return groupingId != null && groupingId.GroupName == GroupName;
        }
    }
}
