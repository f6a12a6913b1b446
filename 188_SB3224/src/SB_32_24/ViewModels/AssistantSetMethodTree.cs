/*
 * Pairs a control name with an AnalogueInputParameterId by handing both to
 * AssignableControlAttribute, with null as the base constructor's third argument.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class AssistantSetMethodTree : AssignableControlAttribute
    {
        public AssistantSetMethodTree(string controlName, AnalogueInputParameterId parameterId)
              : base(controlName, parameterId, null)
        { }
    }
}
