/*
 * An AssignableControlAttribute subclass that takes a string and a GpiOutputParameterId, always
 * passing null as the base constructor's third argument.
 */
namespace MadiBridge.ViewModels {
using PRIRORA.MadiBridge;

  using PRIRORA.UIFramework.Assigner.Annotations;

  internal class AssistantResolverConditionSet : AssignableControlAttribute {
    public AssistantResolverConditionSet(string wrapperLength, GpiOutputParameterId wrapperAvailable)
      : base(wrapperLength, wrapperAvailable, null) {
    }
  }
}
