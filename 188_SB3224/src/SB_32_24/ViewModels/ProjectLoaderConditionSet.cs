/*
 * Narrows AssignableControlAttribute to an AnalogueOutputParameterId; both constructor arguments
 * go unchanged to the base.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    class ProjectLoaderConditionSet : AssignableControlAttribute
    {
        public ProjectLoaderConditionSet(string wrapperLength, AnalogueOutputParameterId wrapperAvailable)
            : base(wrapperLength, wrapperAvailable)
        { }
    }
}
