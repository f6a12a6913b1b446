using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Hosts;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	/// <summary>
	/// Provides access to domains manager operations.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	internal sealed class ProjectAttributeDatabaseEditor : KeepAliveService, IDomainsManagementService
	{
		/// <summary>
		/// Service descriptor for the service.
		/// </summary>
		[Export(typeof(IDescribesService))]
		private class QueueResolverDatabaseEditor : ServiceDescriptor<ProjectAttributeDatabaseEditor, IDomainsManagementService> { }

		private static readonly SeverityTraceSource idLength = new SeverityTraceSource("DomainsManagementService", SourceLevels.Information);

		private static DomainsManager BatchBuildTeltanex =>
			ServerInvokerDatabaseEditor.Instance.CloneStore.Domains;

		private static HostsManager EnableAssembly =>
			ServerInvokerDatabaseEditor.Instance.CloneStore.Hosts;

		/// <summary>
		/// Returns the version of this service.
		/// </summary>
		int IDomainsManagementService.DomainsManagementServiceVersion() =>
			1;

		/// <summary>
		/// Deletes an offline host from the network domain.
		/// </summary>
		/// <param name="outputID">
		/// The host ID of the offline host to delete.
		/// </param>
		/// <returns>
		/// The success status of the operation.
		/// </returns>
		bool IDomainsManagementService.DeleteOfflineHost(HostID outputID)
		{
			// The host ID is wrapped as an address so the host can be found among domains.
			var librariesValue = BatchBuildTeltanex.GetDomain(new Address(outputID));
			// Only non-online hosts may be deleted; an online host or an unknown ID yields false.
			if (librariesValue == null || librariesValue.NetStatus == NetworkStatus.Online)
				return false;
			idLength.TraceEvent(TraceEventType.Information, 0, "Deleting offline host \"{0}\".", librariesValue.Name);
			// Success means at least one domain was deregistered.
			return BatchBuildTeltanex.Deregister(librariesValue.Address).Any();
		}

		/// <summary>
		/// Purges offline hosts from the domains manager.
		/// </summary>
		/// <returns>
		/// The addresses of the hosts that were purged.
		/// </returns>
		Address[] IDomainsManagementService.PurgeOfflineHosts()
		{
			// Every status other than Online counts as offline.
			var instructionMessages = EnableAssembly.AllHosts.Where(outputID => outputID.NetStatus != NetworkStatus.Online).ToArray();
			// With nothing offline, an empty array is returned and nothing is logged or
			// deregistered.
			if (instructionMessages.Length == 0)
				return new Address[0];
			idLength.TraceEvent(TraceEventType.Information, 0, "Deleting offline hosts {0}.", instructionMessages.Select(outputID => outputID.Name).AsString(false, true, " "));
			var defines = instructionMessages.Select(outputID => outputID.Address).ToArray();
			// Returns the addresses actually deregistered, which may be fewer than those
			// requested.
			return BatchBuildTeltanex.Deregister(defines).Select(outputID => outputID.Address).ToArray();
		}

		/// <summary>
		/// Sets the name of the specified domain.
		/// </summary>
		/// <param name="outputID">
		/// The address of the domain to rename.
		/// </param>
		/// <param name="firstLog">
		/// The new name of the domain.
		/// </param>
		/// <returns>
		/// The success status of the operation.
		/// </returns>
		bool IDomainsManagementService.SetDomainName(Address outputID, string firstLog)
		{
			var pathsConfiguration = BatchBuildTeltanex.GetDomain(outputID);
			if (pathsConfiguration == null)
				return false;
			var settingsInstance = BatchBuildTeltanex.Lookup(pathsConfiguration.Address);
			idLength.TraceEvent(TraceEventType.Information, 0, "Setting domain {0} name to \"{1}\".", settingsInstance, firstLog);
			pathsConfiguration.Name = firstLog;
			// Success is judged by reading the name back, so a setter that rejects or alters the
			// value reports false.
			return pathsConfiguration.Name == firstLog;
		}

		public const int nameCache = 1;
	}
}
