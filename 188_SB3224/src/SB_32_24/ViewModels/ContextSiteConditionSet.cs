/*
 * Pairs a string with a CompensatedAnalogueInputParameterId; the sealed class passes both
 * unchanged to the AssignableControlAttribute constructor.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    sealed class ContextSiteConditionSet : AssignableControlAttribute
    {
        public ContextSiteConditionSet(string wrapperLength,
            CompensatedAnalogueInputParameterId wrapperAvailable)
            : base(wrapperLength, wrapperAvailable)
        { }
    }
}
