/*
 * Marks a temperature sensor view model property as an assignable control, passing the control
 * name and a TemperatureSensorParameterId to the base attribute.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace TempestDante.IODevice.ViewModels
{
  internal sealed class TemperatureSensorAssignableControlAttribute : AssignableControlAttribute
  {
    public TemperatureSensorAssignableControlAttribute(string name, TemperatureSensorParameterId parameterId)
      : base(name, parameterId)
    {
    }
  }
}
