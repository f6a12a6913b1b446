using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;


namespace PRIRORA.ConsoleIO.Control
{
  /// <summary>
  /// Maps the controllers and monitors of a routing point to the parameters of one controllable
  /// domain: a controller maps to the domain's parameter named by its mapping key, with the control
  /// level of the permission held on the controllable. Controllers whose key names no parameter of
  /// the domain are left as they are.
  /// </summary>
  public sealed class DomainParametersMapper : IDisposable
  {
    private Domain _domain;

    public DomainParametersMapper(Domain domain)
    {
      _domain = domain;
    }

    /// <summary>
    /// False when the provider has no controllers for the instance.
    /// </summary>
    public bool MapParameters(IProvidesParameterControl parameterController, int instanceId, AuthenticatedAddress addressOfControllable)
    {
      var controllers = parameterController.GetControllersAndMonitors(instanceId);
      if(controllers == null)
      {
        return false;
      }

      var controlLevel = addressOfControllable.Permission != null ? addressOfControllable.Permission.ControlLevel : ControlLevel.None;
      foreach(var mapping in Mappings(controllers))
      {
        mapping.Value.Attach(mapping.Key, controlLevel);
      }
      return true;
    }

    /// <summary>
    /// False when the provider has no controllers for the instance.
    /// </summary>
    public bool UnmapParameters(IProvidesParameterControl parameterController, int instanceId, AuthenticatedAddress addressOfControllable)
    {
      var controllers = parameterController.GetControllersAndMonitors(instanceId);
      if(controllers == null)
      {
        return false;
      }

      foreach(var mapping in Mappings(controllers))
      {
        mapping.Value.Detach(mapping.Key);
      }
      return true;
    }

    /// <summary>
    /// Maps the monitors again to the domain's parameters as they are now.
    /// </summary>
    public bool RefreshParameterMappings(IMapsToParameter[] parameterMonitors, AuthenticatedAddress addressOfControllable)
    {
      var controlLevel = addressOfControllable.Permission != null ? addressOfControllable.Permission.ControlLevel : ControlLevel.None;
      foreach(var mapping in Mappings(parameterMonitors))
      {
        mapping.Value.Attach(mapping.Key, controlLevel);
      }
      return true;
    }

    private IEnumerable<KeyValuePair<IMapsToParameter, Parameter>> Mappings(IEnumerable<IMapsToParameter> controllers)
    {
      var parameters = _domain.Parameters;
      foreach(var controller in controllers.Where(controller => controller != null && controller.MappingKey != null))
      {
        var parameter = parameters.FirstOrDefault(p => p.Name == controller.MappingKey.Name);
        if(parameter != null)
        {
          yield return new KeyValuePair<IMapsToParameter, Parameter>(controller, parameter);
        }
      }
    }

    public void Dispose()
    {
      _domain = null;
    }
  }
}
