/*
 * Pairs a control name with a DigitalOutputParameterId by handing both to
 * AssignableControlAttribute, with null as the base constructor's third argument.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class ProjectListMethodTree : AssignableControlAttribute
    {
        public ProjectListMethodTree(string controlName, DigitalOutputParameterId parameterId)
              : base(controlName, parameterId, null)
        { }
    }
}
