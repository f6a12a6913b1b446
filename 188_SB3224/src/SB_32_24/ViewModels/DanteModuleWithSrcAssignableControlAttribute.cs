/*
 * Attribute that pairs an output ID with a DanteModuleWithSrcParameterId; its only constructor
 * forwards both to AssignableControlAttribute and passes null for the third argument.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class DanteModuleWithSrcAssignableControlAttribute : AssignableControlAttribute
    {
        public DanteModuleWithSrcAssignableControlAttribute(string outputID, DanteModuleWithSrcParameterId parameterId) : base(outputID, parameterId, null)
        { }
    }
}
