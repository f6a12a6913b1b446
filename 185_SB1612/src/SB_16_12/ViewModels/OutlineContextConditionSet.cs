/*
 * Narrows AssignableControlAttribute so only a DigitalOutputParameterId id is accepted, while the
 * constructor itself adds no logic and forwards both arguments to the base unchanged.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_16_12;

namespace SB_16_12.ViewModels
{
    class OutlineContextConditionSet : AssignableControlAttribute
    {
        public OutlineContextConditionSet(
            string wrapperLength,
            DigitalOutputParameterId wrapperAvailable) :
            base(wrapperLength, wrapperAvailable)
        {
        }
    }
}
