/*
 * Subclass of AssignableControlAttribute restricted to DeviceParameterId; the constructor forwards
 * name and id to the base and adds nothing.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal class FunctionEventArgsMethodTree : AssignableControlAttribute
    {
        public FunctionEventArgsMethodTree(
            string name,
            DeviceParameterId parameterId
        ) : base(name, parameterId)
        { }
    }
}
