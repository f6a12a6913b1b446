/*
 * Narrows AssignableControlAttribute to a string plus an AnalogueOutputParameterId, handing both
 * to the base constructor and always passing null as its third argument.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;
namespace MixedFormatStageBox.ViewModels
{
    internal class ConditionSiteConditionSet : AssignableControlAttribute
    {
        public ConditionSiteConditionSet(string wrapperLength, AnalogueOutputParameterId wrapperAvailable) : base(wrapperLength, wrapperAvailable, null)
        {

        }
    }
}
