/*
 * Decides whether a candidate network domain is reported as filtered for a routable query, by
 * pairing SDP-device domains with Dante routing devices that do not run RTP. ShouldFilterDomain
 * chooses the pairing from the query's I/O style: for sources it tests the query subjects with
 * IsSdpDeviceDomain and the candidate with IsNonRtpRoutingDomain, and for destinations the two
 * tests swap sides. Both helpers read the shared NetManager and DanteDevicesHost singletons and
 * keep no state of their own.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// This class is responsible for selecting which (Dante Device) network component will be queried
    /// (for their audio channels to be assigned to routables) against routable queries that are run
    /// against Dante IO Model's I.O. registry.
    /// </summary>
    class BookmarkDesignerLineContext : IProvidesQueryFilter
    {
        /// <summary>
        /// Returns true only for Source or Dest queries where the pairing holds, so a query with no
        /// subject domains, or any other I/O style, never filters.
        /// </summary>
        public bool ShouldFilterDomain(QueryFilters queryFilters, Domain domain)
        {
            switch (queryFilters.QuerySubjects.IOStyle)
            {
                case RoutingAssignerArgs.IoStyle.Source:
                    return queryFilters.QuerySubjects.Domains.Any(IsSdpDeviceDomain) && IsNonRtpRoutingDomain(domain);

                case RoutingAssignerArgs.IoStyle.Dest:
                    return queryFilters.QuerySubjects.Domains.Any(IsNonRtpRoutingDomain) && IsSdpDeviceDomain(domain);

                default:
                    return false;
            }
        }

        /// <summary>
        /// An aliased domain is first resolved to its alias target; the domain then counts as SDP
        /// when the host of its original domain or of its redirected domain has the SDP device
        /// classification, and a match on the original skips the redirected lookup.
        /// </summary>
        private static bool IsSdpDeviceDomain(Domain domain)
        {
            Domain resolvedDomain = domain;
            if (domain.Aliasing != AliasingConfiguration.NoAlias)
            {
                resolvedDomain = NetManager.Instance.Domains.GetDomain(domain.Aliasing);
            }

            var linkedDomain = NetManager.Instance.Domains.Redirector.GetOriginalDomain(resolvedDomain.Address);
            var host = NetManager.Instance.Hosts.GetHostById(linkedDomain.Address.HostID);
            if (host != null && host.Classification.Equals(SdpDevice.Classification))
            {
                return true;
            }

            linkedDomain = NetManager.Instance.Domains.Redirector.GetRedirectedDomain(resolvedDomain.Address);
            host = NetManager.Instance.Hosts.GetHostById(linkedDomain.Address.HostID);
            if (host != null && host.Classification.Equals(SdpDevice.Classification))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A missing host, a hosted driver that is not a DanteDeviceDriver, or no routing device
        /// all give false; otherwise lacking RTP support or having RTP disabled gives true.
        /// </summary>
        private static bool IsNonRtpRoutingDomain(Domain domain)
        {
            var matcher = new HostMatcher();
            matcher.host = NetManager.Instance.Hosts.GetHostById(domain.Address.HostID);
            if (matcher.host == null)
            {
                return false;
            }

            var deviceDriver = DanteDevicesHost.Instance.HostedDevices.FirstOrDefault(matcher.IsHostOf) as DanteDeviceDriver;
            var routingDevice = deviceDriver?.DanteRoutingDeviceHost.RoutingDevice;
            if (routingDevice == null)
            {
                return false;
            }

            return !routingDevice.SupportsRtp || !routingDevice.RtpIsEnabled;
        }

        #region Nested type: HostMatcher

        /// <summary>
        /// Captures the host so IsHostOf can serve as the FirstOrDefault predicate.
        /// </summary>
        sealed class HostMatcher
        {
            public Host host;

            internal bool IsHostOf(DeviceDriverBase deviceDriver) => deviceDriver.NetHost.Equals(this.host);
        }

        #endregion
    }
}
