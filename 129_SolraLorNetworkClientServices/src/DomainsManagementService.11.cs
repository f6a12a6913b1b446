/*
 * Exposes domain administration as a per-session WCF service: it reports its version, deletes one
 * offline host, purges every host that is not online, and renames a domain. Each operation reaches
 * the domain and host managers through static properties that read them from
 * SelectionInfoBuilderType.Instance.ReplaceStreamAndClearCommand on every access. Each operation
 * records the user action in a trace before calling DomainsManager. The nested Descriptor is
 * exported through MEF as an IDescribesService for this service and its contract.
 */
using System.ComponentModel.Composition;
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

namespace PRIRORA.SolraLor.NetworkClientServices
{
  /// <summary>
  /// PerSession gives each client session its own service instance.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
  internal sealed class DomainsManagementService : KeepAliveService, IDomainsManagementService, IKeepAlive
  {
    [Export(typeof(IDescribesService))]
    private class Descriptor : ServiceDescriptor<DomainsManagementService, IDomainsManagementService>
    {
    }

    public const int ServiceVersion = 1;

    private static DomainsManager Domains
    {
      get { return SelectionInfoBuilderType.Instance.ReplaceStreamAndClearCommand.Domains; }
    }

    private static HostsManager Hosts
    {
      get { return SelectionInfoBuilderType.Instance.ReplaceStreamAndClearCommand.Hosts; }
    }

    int IDomainsManagementService.DomainsManagementServiceVersion()
    {
      return ServiceVersion;
    }

    bool IDomainsManagementService.DeleteOfflineHost(HostID hostId)
    {
      Domain domain = Domains.GetDomain(new Address(hostId));
      // Returns false both when no domain exists for the host and when it is online, so only a
      // host in some other network status is removed.
      if (domain == null || domain.NetStatus == NetworkStatus.Online)
        return false;
      SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, @"Deleting offline host ""{0}"".", domain.Name);
      // True only if deregistration returned at least one domain.
      return Domains.Deregister(domain.Address).Any();
    }

    Address[] IDomainsManagementService.PurgeOfflineHosts()
    {
      // Materialized once so that the trace and the deregistration use the same set of hosts,
      // including any whose status is anything other than Online.
      var toDelete = Hosts.AllHosts.Where(host => host.NetStatus != NetworkStatus.Online).ToArray();
      // With nothing to delete, no trace is written and an empty array is returned.
      if (toDelete.Length == 0) return new Address[0];
      SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, @"Deleting offline hosts {0}.", toDelete.Select(host => host.Name).AsString(false, true, @" "));
      var addresses = toDelete.Select(host => host.Address).ToArray();
      var deregistered = Domains.Deregister(addresses);
      // Reports the addresses actually deregistered, which may be fewer than requested.
      return deregistered.Select(domain => domain.Address).ToArray();
    }

    bool IDomainsManagementService.SetDomainName(Address address, string name)
    {
      var domain = Domains.GetDomain(address);
      if (domain == null) return false;
      var domainName = Domains.Lookup(domain.Address);
      SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, @"Setting domain {0} name to ""{1}"".", domainName, name);
      domain.Name = name;
      // Reports whether the name read back after assignment equals the requested one.
      return domain.Name == name;
    }
  }
}
