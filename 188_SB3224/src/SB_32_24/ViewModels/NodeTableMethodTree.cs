/*
 * Pairs a control name with a DigitalInputParameterId by handing both to
 * AssignableControlAttribute, with null as the base constructor's third argument.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class NodeTableMethodTree : AssignableControlAttribute
    {
        public NodeTableMethodTree(string controlName, DigitalInputParameterId parameterId)
              : base(controlName, parameterId, null)
        { }
    }
}
