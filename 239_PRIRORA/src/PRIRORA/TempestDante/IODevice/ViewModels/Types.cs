/*
 * Declares an interface for view models that expose a lock-out LED switch control, and three
 * sealed attribute types that each forward a name and a typed parameter id to
 * AssignableControlAttribute.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  public interface IHasLock
  {
    /// <summary>
    /// Read-only, so implementers decide how the control is created.
    /// </summary>
    LedSwitchAssignerControlViewModel LockOut { get; }
  }
}

namespace TempestDante.IODevice.ViewModels
{
  // ---- Internal control types ---- //
  internal sealed class DeploymentInfoBuilderType : AssignableControlAttribute
  {
    /// <summary>
    /// Accepts only FanParameterId values; both arguments pass unchanged to the base.
    /// </summary>
    public DeploymentInfoBuilderType(string name, FanParameterId parameterId)
    : base(name, parameterId)
    {
    }
  }

  internal sealed class CommandDictionaryBuilderType : AssignableControlAttribute
  {
    /// <summary>
    /// Same forwarding, limited to PsuParameterId.
    /// </summary>
    public CommandDictionaryBuilderType(string name, PsuParameterId parameterId)
    : base(name, parameterId)
    {
    }
  }

  internal sealed class AspectAttributeBuilderType : AssignableControlAttribute
  {
    /// <summary>
    /// Same forwarding, limited to TemperatureSensorParameterId.
    /// </summary>
    public AspectAttributeBuilderType(string name, TemperatureSensorParameterId parameterId)
    : base(name, parameterId)
    {
    }
  }
}
