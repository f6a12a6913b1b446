/*
 * Narrows AssignableControlAttribute to a plain DeviceParameterId; the string and the id go
 * unchanged to the base.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    class ImageLoaderConditionSet : AssignableControlAttribute
    {
        public ImageLoaderConditionSet(string wrapperLength, DeviceParameterId wrapperAvailable)
            : base(wrapperLength, wrapperAvailable)
        { }
    }
}
