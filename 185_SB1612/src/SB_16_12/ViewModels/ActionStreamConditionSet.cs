/*
 * Narrows AssignableControlAttribute to CompensatedDeviceParameterId ids: the constructor passes
 * the string and id unchanged to the base, and the class is sealed.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_16_12;

namespace SB_16_12.ViewModels
{
    sealed class ActionStreamConditionSet : AssignableControlAttribute
    {
        public ActionStreamConditionSet(
            string wrapperLength,
            CompensatedDeviceParameterId wrapperAvailable) :
            base(wrapperLength, wrapperAvailable)
        { }
    }
}
