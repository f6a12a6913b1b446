/*
 * Narrows AssignableControlAttribute to CompensatedAnalogueInputParameterId ids: the constructor
 * passes the string and id unchanged to the base, and the class is sealed.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_16_12;

namespace SB_16_12.ViewModels
{
    sealed class IconStackConditionSet : AssignableControlAttribute
    {
        public IconStackConditionSet(
            string wrapperLength,
            CompensatedAnalogueInputParameterId wrapperAvailable) :
            base(wrapperLength, wrapperAvailable)
        {
        }
    }
}
