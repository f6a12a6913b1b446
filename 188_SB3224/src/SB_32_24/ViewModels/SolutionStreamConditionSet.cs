/*
 * Narrows AssignableControlAttribute to an AnalogueInputParameterId; both constructor arguments go
 * unchanged to the base.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    class SolutionStreamConditionSet : AssignableControlAttribute
    {
        public SolutionStreamConditionSet(string wrapperLength, AnalogueInputParameterId wrapperAvailable)
            : base(wrapperLength, wrapperAvailable)
        { }
    }
}
