/*
 * Decides whether a domain is hidden from a routing query, based on the query's IO style. A
 * Sources query hides Dante domains lacking active RTP when any subject domain is SDP. A Dests
 * query hides SDP domains when any subject is a Dante domain lacking active RTP. Queries of any
 * other style are never filtered.
 */
using PRIRORA.SolraLor;
using System.Linq;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    internal class RtpDomainQueryFilter : IProvidesQueryFilter
    {
        public bool ShouldFilterDomain(QueryFilters queryFilters, PRIRORA.SolraLor.Domains.Domain domain)
        {
            if (queryFilters.QuerySubjects.IOStyle == RoutingAssignerArgs.IoStyle.Sources)
                return queryFilters.QuerySubjects.Domains.Any(IsSdpDomain) && IsDanteDomainWithoutRtp(domain);
            // Example: a dest query whose subject sits on a Dante device with RtpIsEnabled false,
            // checked against a domain on an SDP-classified host, returns true.
            if (queryFilters.QuerySubjects.IOStyle == RoutingAssignerArgs.IoStyle.Dests)
                return queryFilters.QuerySubjects.Domains.Any(IsDanteDomainWithoutRtp) && IsSdpDomain(domain);
            return false;
        }

        private static bool IsSdpDomain(PRIRORA.SolraLor.Domains.Domain domain)
        {
            var resolved = domain;
            // An aliased domain is first replaced by the domain its alias points to.
            if (domain.Aliasing != PRIRORA.SolraLor.Domains.AliasingConfiguration.NoAlias)
                resolved = NetManager.Instance.Domains.GetDomain(domain.Aliasing);

            // Both the original and the redirected end are checked, so either one belonging to an
            // SDP host counts; a missing host yields false rather than throwing.
            var original = NetManager.Instance.Domains.Redirector.GetOriginalDomain(resolved.Address);
            var host = NetManager.Instance.Hosts.GetHostById(original.Address.HostID);
            if (host?.Classification.Equals(SdpDevice.Classification) == true)
                return true;

            var redirected = NetManager.Instance.Domains.Redirector.GetRedirectedDomain(resolved.Address);
            var redirectedHost = NetManager.Instance.Hosts.GetHostById(redirected.Address.HostID);
            if (redirectedHost?.Classification.Equals(SdpDevice.Classification) == true)
                return true;

            return false;
        }

        private static bool IsDanteDomainWithoutRtp(PRIRORA.SolraLor.Domains.Domain domain)
        {
            var hostMatcher = new HostMatcher();
            // The host is captured so it can be matched by the FirstOrDefault predicate below.
            hostMatcher.host = NetManager.Instance.Hosts.GetHostById(domain.Address.HostID);
            if (hostMatcher.host == null)
                return false;

            // The first hosted device on that host is used; if it is not a DanteDeviceDriver, the
            // as-cast gives null and the method returns false.
            var danteDeviceDriver =
                DanteDevicesHost.Instance.HostedDevices.FirstOrDefault(
                    hostMatcher.IsDriverOnHost) as PRIRORA.TempestDante.IODevice.DanteDeviceDriver;
            var routingDevice = danteDeviceDriver?.DanteRoutingDeviceHost.RoutingDevice;
            if (routingDevice == null)
                return false;
            // A device counts if it either does not support RTP or has RTP disabled.
            return !routingDevice.SupportsRtp || !routingDevice.RtpIsEnabled;
        }

        private sealed class HostMatcher
        {
            public PRIRORA.SolraLor.Domains.Host host;

            internal bool IsDriverOnHost(PRIRORA.IODevice.DeviceDriverBase deviceDriver)
            {
                // A driver with no NetHost never matches, even when the captured host is null.
                return deviceDriver.NetHost != null && deviceDriver.NetHost.Equals(this.host);
            }
        }
    }
}
