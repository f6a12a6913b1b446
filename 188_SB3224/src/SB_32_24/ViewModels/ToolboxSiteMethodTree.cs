/*
 * Pairs a control name with an AnalogueOutputParameterId by handing both to
 * AssignableControlAttribute, with null as the base constructor's third argument.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class ToolboxSiteMethodTree : AssignableControlAttribute
    {
        public ToolboxSiteMethodTree(string controlName, AnalogueOutputParameterId parameterId)
              : base(controlName, parameterId, null)
        { }
    }
}
