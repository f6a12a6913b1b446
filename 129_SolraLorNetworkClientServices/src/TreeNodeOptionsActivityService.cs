/*
 * Exposes a per-session WCF service for managing domains. It deletes a single host that is not
 * online, purges every host that is not online, and renames a domain. Any NetStatus other than
 * Online counts as offline. Deletions go through Domains.Deregister, and the results reported to
 * the caller come from the domains it returns. The domains and hosts managers are read from the
 * shared ActionStreamActivityService singleton on each access.
 */
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Hosts;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using ExportAttribute = System.ComponentModel.Composition.ExportAttribute;

namespace PRIRORA.SolraLor.NetworkClientServices
{
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
  internal sealed class TreeNodeOptionsActivityService
    : KeepAliveService, IDomainsManagementService
  {
    [Export(typeof(IDescribesService))]
    private class Descriptor
      : ServiceDescriptor<TreeNodeOptionsActivityService,
        IDomainsManagementService> { }

    public const int fontPosition = 1;

#region IDomainsManagementService spec

    private static readonly SeverityTraceSource trace =
      new SeverityTraceSource("DomainsManagementService", SourceLevels.Information);

    private static DomainsManager Domains
    {
      get{
        return ActionStreamActivityService.Instance.ReduceRegistryAndClonePane.Domains;
      }
    }

    private static HostsManager Hosts
    {
      get{
        return ActionStreamActivityService.Instance.ReduceRegistryAndClonePane.Hosts;
      }
    }

    int IDomainsManagementService.DomainsManagementServiceVersion()
    {
      return 1;
    }

    /// <summary>
    /// The host id is turned into an Address to find its domain. The call returns true only when
    /// Deregister hands back at least one domain.
    /// </summary>
    bool IDomainsManagementService.DeleteOfflineHost(HostID hostId)
    {
      var domain = Domains.GetDomain(new Address(hostId));
      // An online host is refused, and no log entry is written for a refused or missing host.
      if (domain == null || domain.NetStatus == NetworkStatus.Online) {
        return false;
      }
      trace.TraceEvent
        (TraceEventType.Information, 0, "Deleting offline host \"{0}\".", domain.Name);
      return
        Domains.Deregister(new[]{ domain.Address }).Any();
    }

    /// <summary>
    /// The returned addresses come from what Deregister returns, not from the list of offline hosts
    /// found.
    /// </summary>
    Address[] IDomainsManagementService.PurgeOfflineHosts()
    {
      var offlineHosts = Hosts.AllHosts.Where
        (host => host.NetStatus != NetworkStatus.Online).ToArray();
      // With no offline hosts, an empty array comes back with no log entry and no Deregister call.
      if (offlineHosts.Length == 0) {
        return new Address[0];
      }
      trace.TraceEvent
        (TraceEventType.Information, 0, "Deleting offline hosts {0}.",
          offlineHosts.Select(host => host.Name).AsString(false, true, " "));
      var addresses = offlineHosts.Select(host => host.Address).ToArray();
      return Domains.Deregister(addresses).Select
        (domain => domain.Address).ToArray();
    }

    /// <summary>
    /// Returns false when there is no domain at the address. Otherwise it assigns the name and
    /// reads it back. The result is false whenever the stored Name does not equal the requested
    /// string after assignment.
    /// </summary>
    bool IDomainsManagementService.SetDomainName(Address address, string name)
    {
      var domain = Domains.GetDomain(address);
      if (domain == null) {
        return false;
      }
      // Resolved before the assignment and used only for the log message.
      var domainName = Domains.Lookup(domain.Address);
      trace.TraceEvent
        (TraceEventType.Information, 0,
          "Setting domain {0} name to \"{1}\".", domainName, name);
      domain.Name = name;
      return domain.Name == name;
    }

#endregion
  }
}
