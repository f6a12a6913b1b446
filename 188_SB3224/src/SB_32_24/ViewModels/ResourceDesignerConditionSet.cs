/*
 * Narrows AssignableControlAttribute to a DanteModuleWithSrcParameterId; the constructor passes
 * its string and id unchanged to the base.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    class ResourceDesignerConditionSet : AssignableControlAttribute
    {
        public ResourceDesignerConditionSet(string wrapperLength,
            DanteModuleWithSrcParameterId wrapperAvailable)
            : base(wrapperLength, wrapperAvailable)
        { }

    }
}
