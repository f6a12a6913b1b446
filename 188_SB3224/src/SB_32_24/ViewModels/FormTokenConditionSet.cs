/*
 * Narrows AssignableControlAttribute to a DigitalOutputParameterId; both constructor arguments go
 * unchanged to the base.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    class FormTokenConditionSet : AssignableControlAttribute
    {
        public FormTokenConditionSet(string wrapperLength, DigitalOutputParameterId wrapperAvailable)
            : base(wrapperLength, wrapperAvailable)
        { }
    }
}
