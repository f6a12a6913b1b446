/*
 * An AssignableControlAttribute subclass that takes a string and a GpiInputParameterId, always
 * passing null as the base constructor's third argument.
 */
namespace MadiBridge.ViewModels {
using PRIRORA.MadiBridge;

  using PRIRORA.UIFramework.Assigner.Annotations;

  internal class ToolboxOptionsConditionSet : AssignableControlAttribute {
    public ToolboxOptionsConditionSet(string wrapperLength, GpiInputParameterId wrapperAvailable)
      : base(wrapperLength, wrapperAvailable, null) {
    }
  }
}
