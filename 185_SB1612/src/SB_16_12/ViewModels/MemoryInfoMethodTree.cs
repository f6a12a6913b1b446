/*
 * Sealed subclass of AssignableControlAttribute that takes only a CompensatedDeviceParameterId,
 * forwarding it and the name to the base.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal sealed class MemoryInfoMethodTree : AssignableControlAttribute
    {
        public MemoryInfoMethodTree(
            string name,
            CompensatedDeviceParameterId parameterId
        ) : base(name, parameterId) { }
    }
}
