/*
 * Pairs a string with a CompensatedDeviceParameterId by passing both unchanged to the
 * AssignableControlAttribute constructor; it adds nothing else.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    sealed class BitmapSettingsConditionSet : AssignableControlAttribute
    {
        public BitmapSettingsConditionSet(string wrapperLength,
            CompensatedDeviceParameterId wrapperAvailable)
            : base(wrapperLength, wrapperAvailable)
        { }
    }
}
