/*
 * Exposes a per-session WCF service that creates and destroys logical devices. Creating registers
 * the device in the logical devices registry and returns the new slot's address. Destroying checks
 * that the address maps to a domain with a non-blank name before it deregisters the device. The
 * registry and the domains manager are read from
 * ActionStreamActivityService.Instance.ReduceRegistryAndClonePane each time they are accessed, so
 * every call sees that singleton's current state.
 */
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using ExportAttribute = System.ComponentModel.Composition.ExportAttribute;

namespace PRIRORA.SolraLor.NetworkClientServices
{
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
  internal sealed class ResourceDictionaryActivityService
    : KeepAliveService, ILogicalsFactoryService
  {
    [Export(typeof (IDescribesService))]
    private class Descriptor
      : ServiceDescriptor<ResourceDictionaryActivityService, ILogicalsFactoryService> {}

    public const int userDataCollection = 1;

#region ILogicalsFactoryService spec

    private static readonly SeverityTraceSource trace =
      new SeverityTraceSource("LogicalsFactoryService", SourceLevels.Information);

    /// <summary>
    /// Not cached: each access goes through the singleton again.
    /// </summary>
    private LogicalDevicesRegistry LogicalDevices
    {
      get{
        return ActionStreamActivityService.Instance.ReduceRegistryAndClonePane.LogicalDevicesRegistry;
      }
    }

    private static DomainsManager Domains
    {
      get{
        return ActionStreamActivityService.Instance.ReduceRegistryAndClonePane.Domains;
      }
    }

    int ILogicalsFactoryService.LogicalsFactoryServiceVersion()
    {
      return 1;
    }

    /// <summary>
    /// Failure is reported by returning Address.FullyMasked rather than by throwing, so callers
    /// must compare the result against that value.
    /// </summary>
    Address ILogicalsFactoryService.CreateLogical(LogicalDevice device)
    {
      trace.TraceEvent
        (TraceEventType.Information, 0, "Creating {0}.", device);
      var slot = LogicalDevices.RegisterLogicalDevice(device);
      if (slot == null) {
        trace.TraceEvent
          (TraceEventType.Error, 0, "Failed to register {0}.", device);
        return Address.FullyMasked;
      }
      trace.TraceEvent
        (TraceEventType.Information, 0, "Registered {0} for {1}.",
          Domains.Lookup(slot.Address), device);
      return slot.Address;
    }

    /// <summary>
    /// Returns false when no domain exists at the address, when its name is the blank one, or when
    /// deregistration fails. Only the last case is logged as a warning.
    /// </summary>
    bool ILogicalsFactoryService.DestroyLogical(Address address)
    {
      var domain = Domains.GetDomain(address);
      if (domain == null) {
        return false;
      }
      var domainName = Domains.Lookup(domain.Address);
      // ReferenceEquals tests identity with the DomainName.Blank instance, so only that exact
      // object stops the call.
      if (ReferenceEquals(domainName, DomainName.Blank)) {
        return false;
      }
      trace.TraceEvent
        (TraceEventType.Information, 0, "Deleting {0} as a logical device.", domainName);
      // Deregistration uses the caller's address, not the domain's own Address property.
      if (LogicalDevices.DeregisterLogicalDevice(address)) {
        return true;
      }
      trace.TraceEvent
        (TraceEventType.Warning, 0,
          "Failed to delete {0} as a logical device.", domainName);
      return false;
    }

#endregion
  }
}
