/*
 * Pairs a control name with a DanteModuleWithSrcParameterId by handing both to
 * AssignableControlAttribute, with null as the base constructor's third argument.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class TemplateTokenMethodTree : AssignableControlAttribute
    {
        public TemplateTokenMethodTree(string controlName, DanteModuleWithSrcParameterId parameterId)
              : base(controlName, parameterId, null)
        { }
    }
}
