/*
 * Narrows AssignableControlAttribute to AnalogueOutputParameterId ids; the constructor adds no
 * logic and hands both arguments unchanged to the base constructor.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_16_12;

namespace SB_16_12.ViewModels
{
    class OptionsSetConditionSet : AssignableControlAttribute
    {
        public OptionsSetConditionSet(
            string wrapperLength,
            AnalogueOutputParameterId wrapperAvailable) :
            base(wrapperLength, wrapperAvailable)
        {
        }
    }
}
