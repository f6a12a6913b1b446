/*
 * Reports whether a candidate domain should be filtered from a routing query where SDP-related
 * domains would be paired with devices lacking active RTP. ShouldFilterDomain compares the query's
 * direction and subject domains against the candidate using two static, read-only helpers that
 * consult the NetManager and DanteDevicesHost singletons.
 */
using System;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    class SdpRoutingQueryFilter : IProvidesQueryFilter
    {
		public bool ShouldFilterDomain(QueryFilters queryFilters, Domain domain)
        {
	        // The two cases mirror each other: for an Input query with an SDP-related subject, a
	        // candidate on a device without RTP is filtered; for an Output query with a subject on
	        // such a device, an SDP-related candidate is filtered; any other direction returns
	        // false.
	        return (queryFilters.QuerySubjects.IOStyle == PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input &&
		        queryFilters.QuerySubjects.Domains.Any(IsSdpRelatedDomain) && IsOnDeviceWithoutRtp(domain)) ||
	               (queryFilters.QuerySubjects.IOStyle == PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output &&
	                queryFilters.QuerySubjects.Domains.Any(IsOnDeviceWithoutRtp) && IsSdpRelatedDomain(domain));
        }

        private static bool IsSdpRelatedDomain(Domain domain)
        {
	        // An aliased domain is replaced by its alias target before both redirector lookups.
	        Domain resolvedDomain = domain;
	        if (domain.Aliasing != AliasingConfiguration.NoAlias)
	        {
		        resolvedDomain = NetManager.Instance.Domains.GetDomain(domain.Aliasing);
	        }
	        // ReSharper disable once PossibleNullReferenceException
	        Domain originalDomain = NetManager.Instance.Domains.Redirector.GetOriginalDomain(resolvedDomain.Address);
	        Host originalHost = NetManager.Instance.Hosts.GetHostById(originalDomain.Address.HostID);
            
	        // A domain counts as SDP-related if the host of either its original or its redirected
	        // domain has the SdpDevice classification.
	        if (originalHost != null && originalHost.Classification.Equals(SdpDevice.Classification))
	        {
		        return true;
	        }

	        Domain redirectedDomain = NetManager.Instance.Domains.Redirector.GetRedirectedDomain(resolvedDomain.Address);
	        Host redirectedHost = NetManager.Instance.Hosts.GetHostById(redirectedDomain.Address.HostID);
            
	        if (redirectedHost != null && redirectedHost.Classification.Equals(SdpDevice.Classification))
	        {
		        return true;
	        }

	        return false;
        }

        private static bool IsOnDeviceWithoutRtp(Domain domain)
        {
            // An unknown host, or no hosted DanteDeviceDriver on it, yields false, so such a
            // domain is not treated as lacking RTP.
            var host = NetManager.Instance.Hosts.GetHostById(domain.Address.HostID);

            if (host == null)
            {
                return false;
            }

            // ReSharper disable once PossibleNullReferenceException
            var routingDevice = (DanteDevicesHost.Instance.HostedDevices.FirstOrDefault(device => device.NetHost != null && device.NetHost.Equals(host)) as
                DanteDeviceDriver)?.DanteRoutingDeviceHost.RoutingDevice;

            if (routingDevice == null)
            {
                return false;
            }

            // True when RTP is unsupported or disabled; for example, SupportsRtp true with
            // RtpIsEnabled false gives true.
            return !routingDevice.SupportsRtp || !routingDevice.RtpIsEnabled;
        }
    }
}
