/*
 * Marks a fan view model property as an assignable control, passing the control name and a
 * FanParameterId to the base attribute.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace TempestDante.IODevice.ViewModels
{ 
  internal sealed class FanAssignableControlAttribute : AssignableControlAttribute
  {
    public FanAssignableControlAttribute(string name, FanParameterId parameterId)
      : base(name, parameterId)
    {
    }
  }
}
