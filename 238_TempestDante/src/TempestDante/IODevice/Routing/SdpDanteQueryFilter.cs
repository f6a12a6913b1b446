/*
 * Decides whether a domain should be filtered when a query would pair SDP and routable Dante
 * domains across directions. For receiver queries it flags a routable Dante domain when any
 * queried domain is SDP, and for transmitter queries it flags an SDP domain when any queried
 * domain is routable Dante. A domain counts as SDP if the host behind it, before or after
 * redirection, is classified as an SDP device. It counts as routable Dante if a hosted Dante
 * driver runs on its host and RTP is not switched off.
 */
using System;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    class SdpDanteQueryFilter : IProvidesQueryFilter
    {
       public bool ShouldFilterDomain(QueryFilters queryFilters, Domain domain)
        {
            if (queryFilters.QuerySubjects.IOStyle == PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Receivers)
            {
                return queryFilters.QuerySubjects.Domains.Any(IsSdpDomain) && IsRoutableDanteDomain(domain);
            }
            else
            {
                // Any IO style other than receivers or transmitters is never filtered.
                return queryFilters.QuerySubjects.IOStyle == PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Transmitters
                    && (queryFilters.QuerySubjects.Domains.Any(IsRoutableDanteDomain) && IsSdpDomain(domain));               
            }
        }

        private static bool IsSdpDomain(Domain domain)
        {
            Domain d = domain;
            // An aliased domain is swapped for the domain it aliases before any host lookup.
            if (domain.Aliasing != AliasingConfiguration.NoAlias)
                d = NetManager.Instance.Domains.GetDomain(domain.Aliasing);

            // Both the original and the redirected end are checked, so a domain redirected to or
            // from an SDP host counts as SDP.
            Domain original = NetManager.Instance.Domains.Redirector.GetOriginalDomain(d.Address);
            Host origHost = NetManager.Instance.Hosts.GetHostById(original.Address.HostID);

            if (origHost != null && origHost.Classification.Equals(SdpDevice.Classification))
                return true;

            Domain real = NetManager.Instance.Domains.Redirector.GetRedirectedDomain(d.Address);
            Host realHost = NetManager.Instance.Hosts.GetHostById(real.Address.HostID);

            if (realHost != null && realHost.Classification.Equals(SdpDevice.Classification))
                return true;

            return false;
        }

        private static bool IsRoutableDanteDomain(Domain domain)
        {
            var hostMatcher = new HostMatcher
            {
                host = NetManager.Instance.Hosts.GetHostById(domain.Address.HostID)
            };

            if (hostMatcher.host == null)
                return false;

            // Only the first hosted driver on the host is considered. If it is not a
            // DanteDeviceDriver or has no routing device, the domain is not routable.
            RoutingDevice rDevice = (DanteDevicesHost.Instance.HostedDevices.FirstOrDefault(hostMatcher.IsOnHost) as DanteDeviceDriver)?.DanteRoutingDeviceHost.RoutingDevice;
            if (rDevice == null)
                return false;

            // Devices without RTP support pass; RTP-capable devices pass only with RTP enabled.
            if (rDevice.SupportsRtp && !rDevice.RtpIsEnabled)
                return false;

            return true;
        }

        /// <summary>
        /// Holds the host to match so that IsOnHost can serve as the FirstOrDefault predicate.
        /// </summary>
        private sealed class HostMatcher
        {
            public Host host;

            internal bool IsOnHost(DeviceDriverBase driver)
            {
                return driver.NetHost != null && driver.NetHost.Equals(this.host);
            }
        }
    }
}
