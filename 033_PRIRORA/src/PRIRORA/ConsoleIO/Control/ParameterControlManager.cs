/*
 * Attaches, detaches and refreshes the parameter mappings between a controller address and a
 * controllable, one DomainParametersMapper per domain of the controllable. Attach and Detach find
 * the controller's parameter provider and instance id in a static lookup, then record the
 * controller against the controllable in a static ControlRegistry shared by all instances. Events
 * are raised when the first local controller is attached and when the last one is detached.
 * Refresh works on the controller's monitors and leaves the registry alone.
 */
using System;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;


namespace PRIRORA.ConsoleIO.Control
{
  public enum ParameterControlResult
  {
    Ok,
    UnknownAddress,
    AttachFailed,
    DetachFailed,
    RefreshFailed
  }

  public sealed class ParameterControlManager : IReportsLocalControllerAttachment
  {
    /// <summary>
    /// Each new instance replaces the globally registered attachment reporter with itself, while
    /// the lookup and registry below are static and shared.
    /// </summary>
    public ParameterControlManager()
    {
      ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment = this;
    }

    public ParameterControlResult Attach(Address addressOfController, AuthenticatedAddress addressOfControllable)
    {
      var domains = ControllableDomainsLookup.GetControllableDomains(addressOfControllable.Address).ToArray();
      // With no controllable domains the call succeeds before the controller lookup, so even an
      // unknown controller address gives Ok.
      if(domains.Length == 0)
      {
        return ParameterControlResult.Ok;
      }

      int instanceId;
      var parameterController = _controllers.GetParameterControlProvider(addressOfController, out instanceId);
      if(parameterController == null)
      {
        return ParameterControlResult.UnknownAddress;
      }

      var isFirstAttach = false;
      // Registration and the first-attach event come before any mapping, so they remain in place
      // even when AttachFailed is returned.
      _localControllerManager.RegisterControl(addressOfController, addressOfControllable.Address, out isFirstAttach);
      
      if(isFirstAttach)
      {
        InvokeAttachingFirstLocalController(new IdEventArgs<Address>(addressOfControllable.Address));
      }

      // Any stops at the first domain whose mapping fails: with domains A, B and C where B fails,
      // C is never mapped. Each mapper is disposed after its domain.
      if(domains.Any(domain =>
        {
          using(var parameterMapper = new DomainParametersMapper(domain))
          {
            return !parameterMapper.MapParameters(parameterController, instanceId, addressOfControllable);
          }
        }))
      {
        return ParameterControlResult.AttachFailed;
      }

      return ParameterControlResult.Ok;
    }

    public ParameterControlResult Detach(Address addressOfController, AuthenticatedAddress addressOfControllable)
    {
      var domains = ControllableDomainsLookup.GetControllableDomains(addressOfControllable.Address).ToArray();
      if (domains.Length == 0)
      {
        return ParameterControlResult.Ok;
      }

      int instanceId;
      var parameterController = _controllers.GetParameterControlProvider(addressOfController, out instanceId);
      if (parameterController == null)
      {
        return ParameterControlResult.UnknownAddress;
      }

      // Every domain is unmapped and the results are not checked, so once the controller is found
      // Detach returns Ok.
      foreach(var domain in domains)
      {
        using(var parameterMapper = new DomainParametersMapper(domain))
        {
          parameterMapper.UnmapParameters(parameterController, instanceId, addressOfControllable);
        }
      }

      var lastDetach = false;
      // Deregistration happens after unmapping, and the last-detach event fires only when the
      // registry reports that this was the last controller.
      _localControllerManager.DeregisterControl(addressOfController, addressOfControllable.Address, out lastDetach);

      if(lastDetach)
      {
        InvokeDetachingLastLocalController(new IdEventArgs<Address>(addressOfControllable.Address));
      }

      return ParameterControlResult.Ok;
    }

    public ParameterControlResult Refresh(Address addressOfController, AuthenticatedAddress addressOfControllable)
    {
      IMapsToParameter[] parameterMonitors;
      if(!_controllers.GetMonitorsAndControllers(addressOfController, out parameterMonitors))
      {
        return ParameterControlResult.UnknownAddress;
      }

      // The && short-circuits, so domains are looked up only when at least one monitor exists; a
      // null or empty monitor array gives Ok.
      if (parameterMonitors != null
        && parameterMonitors.Length > 0
        && ControllableDomainsLookup.GetControllableDomains(addressOfControllable.Address).Any(domain =>
          {
            using (var parameterMapper = new DomainParametersMapper(domain))
            {
              return !parameterMapper.RefreshParameterMappings(parameterMonitors, addressOfControllable);
            }
          }))
      {
        return ParameterControlResult.RefreshFailed;
      }
      return ParameterControlResult.Ok;
    }

    public event EventHandler<IdEventArgs<Address>> AttachingFirstLocalController;

    private void InvokeAttachingFirstLocalController(IdEventArgs<Address> e)
    {
      // Copying the delegate first stops an unsubscribe between the null check and the call from
      // invoking null.
      var handler = AttachingFirstLocalController;
      if(handler != null)
      {
        handler(this, e);
      }
    }

    public event EventHandler<IdEventArgs<Address>> DetachingLastLocalController;

    private void InvokeDetachingLastLocalController(IdEventArgs<Address> e)
    {
      var handler = DetachingLastLocalController;
      if(handler != null)
      {
        handler(this, e);
      }
    }

    private static readonly DspAudioParameterControllersLookup _controllers = new DspAudioParameterControllersLookup();
    private static readonly ControlRegistry _localControllerManager = new ControlRegistry();
  }
}
