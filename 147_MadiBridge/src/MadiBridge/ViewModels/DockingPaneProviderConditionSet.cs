/*
 * An AssignableControlAttribute subclass that takes a string and a DeviceParameterId, always
 * passing null as the base constructor's third argument.
 */
namespace MadiBridge.ViewModels {
using PRIRORA.MadiBridge;

  using PRIRORA.UIFramework.Assigner.Annotations;

  internal class DockingPaneProviderConditionSet : AssignableControlAttribute {
    public DockingPaneProviderConditionSet(string wrapperLength, DeviceParameterId wrapperAvailable)
      : base(wrapperLength, wrapperAvailable, null) {
    }
  }
}
