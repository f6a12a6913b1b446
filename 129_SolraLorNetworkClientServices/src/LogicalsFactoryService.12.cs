using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.Logicals;
using PRIRORA.NetworkUtils;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;

using TraceEvents = PRIRORA.Severity.SeverityTraces;
using PRIRORA.RemotingFramework;


namespace PRIRORA.SolraLor.NetworkClientServices
{
  /// <summary>
  /// Service that creates and deletes logical devices.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
  internal sealed class LogicalsFactoryService : KeepAliveService, ILogicalsFactoryService
  {
    /// <summary>
    /// This service implementation version.
    /// </summary>
    public const int Version = 1;

    /// <summary>
    /// This service exported as an implemented <see cref="ControlStreamRegistryTree"/>. See class overview.
    /// </summary>
    [Export(typeof(ControlStreamRegistryTree))]
    class ServiceExport : StreamCollectionRegistryTree<LogicalsFactoryService, ILogicalsFactoryService> 
    {
    }

    /// <summary>
    /// Resolved on every access through the app singleton, so it requires NetworkClientApp to have
    /// been composed first.
    /// </summary>
    LogicalDevicesRegistry LogicalDevices
      => NetworkClientApp.Instance.NetManager.LogicalDevicesRegistry;

    /// <summary>
    /// Service implementation version.
    /// <para>Indicates the implementation provides the <see cref="ILogicalsFactoryService"/> version 1.</para>
    /// </summary>
    int ILogicalsFactoryService.LogicalsFactoryServiceVersion()
      => Version;

    bool ILogicalsFactoryService.CreateLogical(LogicalDevice device)
    {
      //Create the logical device.
      TraceEvents.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "Creating {0}.", device);
      // A null slot is the only failure signal from registration; no exception is expected here.
      var slot = LogicalDevices.RegisterLogicalDevice(device);

      //The creation is not successfull if the registration failed.
      if (slot == null)
      {
        // Registration failures go to the system trace while the attempt itself goes to the user
        // action trace.
        TraceEvents.SystemEventTrace.TraceEvent(TraceEventType.Error, 0, "Failed to register {0}.", device);
        return false;
      }

      // The domain name is looked up after registration so the log shows the name bound to the new
      // slot's address.
      TraceEvents.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Registered {0} for {1}.",
        Domains.Lookup(slot.Address), device);

      return true;
    }

    /// <summary>
    /// Static because it depends only on the app singleton, not on the per-session instance.
    /// </summary>
    static DomainsManager Domains
      => NetworkClientApp.Instance.NetManager.Domains;

    /// <summary>
    /// Returns false without logging when the address is unknown or the domain has no name.
    /// </summary>
    bool ILogicalsFactoryService.DestroyLogical(Address address)
    {
      //Get the domain to destroy.
      var domain = Domains.GetDomain(address);

      //Check it exists.
      if (domain == null)
        return false;

      //Look up domain name.
      var name = Domains.Lookup(domain.Address);

      //Check is not anonymous.
      if (ReferenceEquals(name, DomainName.Blank))
        return false;

      // Reached only for named domains, so the log always carries a real name.
      TraceEvents.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "Deleting {0} as a logical device.", name);

      //Attempt destroying the logical device.
      if (!LogicalDevices.DeregisterLogicalDevice(address))
      {
        // Deregistration failure is logged as a warning, unlike a failed creation, which is logged
        // as an error.
        TraceEvents.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "Failed to delete {0} as a logical device.", name);
        return false;
      }

      return true;
    }
  }
}
