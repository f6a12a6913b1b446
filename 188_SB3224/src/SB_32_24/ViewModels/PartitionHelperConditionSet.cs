/*
 * Narrows AssignableControlAttribute to a DanteModuleParameterId; the constructor passes its
 * string and id unchanged to the base.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    class PartitionHelperConditionSet : AssignableControlAttribute
    {
        public PartitionHelperConditionSet(string wrapperLength,
            DanteModuleParameterId wrapperAvailable)
            : base(wrapperLength, wrapperAvailable)
        { }

    }
}
