/*
 * Pairs a control name with a CompensatedDeviceParameterId by handing both to
 * AssignableControlAttribute, with null as its third argument; sealed against further subclassing.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal sealed class DeploymentOptionsMethodTree : AssignableControlAttribute
    {
        public DeploymentOptionsMethodTree(string controlName, CompensatedDeviceParameterId parameterId)
              : base(controlName, parameterId, null)
        { }
    }
}
