/*
 * Narrows AssignableControlAttribute to a DigitalInputParameterId; both constructor arguments go
 * unchanged to the base.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    class ViewDictionaryConditionSet : AssignableControlAttribute
    {
        public ViewDictionaryConditionSet(string wrapperLength, DigitalInputParameterId wrapperAvailable)
            : base(wrapperLength, wrapperAvailable)
        { }
    }
}
