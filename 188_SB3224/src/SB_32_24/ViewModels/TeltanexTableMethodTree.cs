/*
 * Pairs a control name with a DanteModuleParameterId by handing both to
 * AssignableControlAttribute, with null as the base constructor's third argument.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class TeltanexTableMethodTree : AssignableControlAttribute
    {
        public TeltanexTableMethodTree(string controlName, DanteModuleParameterId parameterId)
              : base(controlName, parameterId, null)
        { }
    }
}
