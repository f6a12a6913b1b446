/*
 * Marks a power supply view model property as an assignable control, passing the control name and
 * a PsuParameterId to the base attribute.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace TempestDante.IODevice.ViewModels
{ 
  internal sealed class PsuAssignableControlAttribute : AssignableControlAttribute
  {
    public PsuAssignableControlAttribute(string name, PsuParameterId parameterId)
      : base(name, parameterId)
    {
    }
  }
}
