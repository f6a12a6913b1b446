/*
 * Narrows AssignableControlAttribute to a ChannelSwitchInputParameterId; both constructor
 * arguments go unchanged to the base.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    class ResourceInfoConditionSet : AssignableControlAttribute
    {
        public ResourceInfoConditionSet(string wrapperLength, ChannelSwitchInputParameterId wrapperAvailable)
            : base(wrapperLength, wrapperAvailable)
        { }
    }
}
