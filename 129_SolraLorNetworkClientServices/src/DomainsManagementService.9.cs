/*
 * Exposes domain management to remote WCF clients, one service instance per session: deleting a
 * single host that is not online, purging every host that is not online, and renaming a domain. No
 * state is kept per instance, because each call reaches the domain and host managers through
 * static properties that read the shared SolutionQueueGroupAttribute.Instance object on every
 * access. The nested Descriptor is exported through MEF as IDescribesService. Failures come back
 * as false or an empty array, not as exceptions.
 */
using System;
using System.Linq;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Hosts;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;
using System.ServiceModel;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	/// <inheritdoc cref="IDomainsManagementService" />
	/// <remarks>
	/// Instances of this class only get initialized by WCF.
	/// </remarks>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	sealed class DomainsManagementService : KeepAliveService, IDomainsManagementService
	{
		public const int Version = 1;

		[Export(typeof(IDescribesService))]
		class Descriptor : ServiceDescriptor<DomainsManagementService, IDomainsManagementService>
		{
		}

		private static readonly SeverityTraceSource Log = new SeverityTraceSource("DomainsManagementService", SourceLevels.Information);

		/// <summary>
		/// The <see cref="DomainsManager" /> of the current <see cref="NetManager" />.
		/// </summary>
		static DomainsManager Domains
		{
			// Nothing is cached, so each access returns whichever manager the shared instance
			// holds at call time.
			get { return SolutionQueueGroupAttribute.Instance.ExtractPathAndClearServer.Domains; }
		}

		/// <summary>
		/// The <see cref="HostsManager" /> of the current <see cref="NetManager" />.
		/// </summary>
		static HostsManager Hosts
		{
			get { return SolutionQueueGroupAttribute.Instance.ExtractPathAndClearServer.Hosts; }
		}

		/// <inheritdoc cref="IDomainsManagementService.DomainsManagementServiceVersion" />
		public int DomainsManagementServiceVersion()
		{
			return Version;
		}

		/// <inheritdoc cref="IDomainsManagementService.DeleteOfflineHost" />
		public bool DeleteOfflineHost(HostID hostId)
		{
			var domain = Domains.GetDomain(new Address(hostId));
			// A missing host and an online host both give false, so the caller cannot tell them
			// apart. Any status other than Online counts as offline.
			if (domain == null || domain.NetStatus == NetworkStatus.Online)
			{
				return false;
			}
			Log.TraceEvent(TraceEventType.Information, 0, "Deleting offline host \"{0}\".", domain.Name);
			// Deregister yields the domains it actually removed, and Any() turns that into true
			// when at least one was removed.
			return Domains.Deregister(new[] {domain.Address}).Any();
		}

		/// <inheritdoc cref="IDomainsManagementService.PurgeOfflineHosts" />
		public Address[] PurgeOfflineHosts()
		{
			// ToArray takes a snapshot, so the logged list and the deregistered list come from the
			// same single evaluation of host states.
			var offlineHosts = Hosts.AllHosts.Where(host => host.NetStatus != NetworkStatus.Online).ToArray();
			if (offlineHosts.Length == 0)
			{
				// Returns early so that neither the log entry nor a Deregister call is made when
				// nothing is offline.
				return new Address[0];
			}
			Log.TraceEvent(TraceEventType.Information, 0, "Deleting offline hosts {0}.", offlineHosts.Select(host => host.Name).AsString(false, true, " "));
			var addresses = offlineHosts.Select(host => host.Address).ToArray();
			// Returns the addresses Deregister reports as removed, which can be fewer than the
			// addresses requested.
			return Domains.Deregister(addresses).Select(domain => domain.Address).ToArray();
		}

		/// <inheritdoc cref="IDomainsManagementService.SetDomainName" />
		public bool SetDomainName(Address address, string name)
		{
			var domain = Domains.GetDomain(address);
			if (domain == null)
			{
				return false;
			}
			// The name is looked up before the assignment, so the log shows the domain's old name.
			var domainName = Domains.Lookup(domain.Address);
			Log.TraceEvent(TraceEventType.Information, 0, "Setting domain {0} name to \"{1}\".", domainName, name);
			domain.Name = name;
			// Reading the property back makes the result false if the setter kept or changed the
			// value instead of storing the given name.
			return domain.Name == name;
		}
	}
}
