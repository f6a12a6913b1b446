/*
 * Narrows AssignableControlAttribute to DeviceParameterId ids; the constructor adds no logic and
 * hands both arguments unchanged to the base constructor.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_16_12;

namespace SB_16_12.ViewModels
{
    class ControlTreeConditionSet : AssignableControlAttribute
    {
        public ControlTreeConditionSet(
            string wrapperLength,
            DeviceParameterId wrapperAvailable) :
            base(wrapperLength, wrapperAvailable)
        {
        }
    }
}
