/*
 * Decides whether a domain is left out of a routing query, so that SDP-classified hosts and Dante
 * devices without active RTP are not offered to each other. ShouldFilterDomain picks the test from
 * the query's IO style and subject domains. It uses two static checks that read the NetManager and
 * DanteDevicesHost singletons and return false when a lookup finds nothing.
 */
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;
using DanteIoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	internal class AssistantSiteBookmarkConverter : IProvidesQueryFilter
	{
		public AssistantSiteBookmarkConverter()
		{
		}

		public bool ShouldFilterDomain(QueryFilters queryFilters, Domain domain)
		{
			// Rx queries filter the candidate when any subject is SDP and the candidate is a
			// non-RTP Dante domain. Tx queries use the mirrored test. Any other IO style filters
			// nothing.
			if (queryFilters.QuerySubjects.IOStyle == DanteIoStyle.Rx)
			{
				return queryFilters.QuerySubjects.Domains.Any(AssistantSiteBookmarkConverter.IsSdpDomain) && AssistantSiteBookmarkConverter.IsNonRtpDanteDomain(domain);
			}
			return queryFilters.QuerySubjects.IOStyle == DanteIoStyle.Tx && (queryFilters.QuerySubjects.Domains.Any(AssistantSiteBookmarkConverter.IsNonRtpDanteDomain) && AssistantSiteBookmarkConverter.IsSdpDomain(domain));
		}

		private static bool IsSdpDomain(Domain candidate)
		{
			Domain domain = candidate;
			// An aliased domain is judged by the domain it aliases, not by the alias itself.
			if (candidate.Aliasing != AliasingConfiguration.NoAlias)
			{
				domain = NetManager.Instance.Domains.GetDomain(candidate.Aliasing);
			}
			Domain originalDomain = NetManager.Instance.Domains.Redirector.GetOriginalDomain(domain.Address);
			Host hostById = NetManager.Instance.Hosts.GetHostById(originalDomain.Address.HostID);
			if (hostById != null && hostById.Classification.Equals(SdpDevice.Classification))
			{
				return true;
			}
			// The original host is missing or not SDP, so the redirect target is tried. A match on
			// either side counts.
			Domain redirectedDomain = NetManager.Instance.Domains.Redirector.GetRedirectedDomain(domain.Address);
			Host host = NetManager.Instance.Hosts.GetHostById(redirectedDomain.Address.HostID);
			return host != null && host.Classification.Equals(SdpDevice.Classification);
		}

		private static bool IsNonRtpDanteDomain(Domain candidate)
		{
			// The host is held in a small object so FirstOrDefault can compare each hosted
			// driver's NetHost against it.
			AssistantSiteBookmarkConverter.HostMatcher hostMatcher = new AssistantSiteBookmarkConverter.HostMatcher()
			{
				host = NetManager.Instance.Hosts.GetHostById(candidate.Address.HostID)
			};
			if (hostMatcher.host == null)
			{
				return false;
			}
			DeviceDriverBase deviceDriverBase = DanteDevicesHost.Instance.HostedDevices.FirstOrDefault(hostMatcher.IsHostedOn);
			if (deviceDriverBase == null)
			{
				return false;
			}
			DanteDeviceDriver danteDeviceDriver = deviceDriverBase as DanteDeviceDriver;
			if (danteDeviceDriver == null)
			{
				return false;
			}
			DanteRoutingDeviceHost danteRoutingDeviceHost = danteDeviceDriver.DanteRoutingDeviceHost;
			if (danteRoutingDeviceHost == null)
			{
				return false;
			}
			SolteRen.Routing.Device routingDevice = danteRoutingDeviceHost.RoutingDevice;
			if (routingDevice == null)
			{
				return false;
			}
			// A device counts as non-RTP when it lacks RTP support or has RTP switched off. Every
			// failed lookup above returns false, so an unresolved device never counts as non-RTP.
			return !routingDevice.SupportsRtp || !routingDevice.RtpIsEnabled;
		}

		private sealed class HostMatcher
		{
			public Host host;

			public HostMatcher()
			{
			}

			internal bool IsHostedOn(DeviceDriverBase device)
			{
				return device.NetHost.Equals(this.host);
			}
		}
	}
}
