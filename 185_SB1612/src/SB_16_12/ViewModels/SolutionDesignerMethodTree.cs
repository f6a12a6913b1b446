/*
 * Sealed subclass of AssignableControlAttribute that accepts only a
 * CompensatedAnalogueInputParameterId, forwarding it and the name to the base constructor.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal sealed class SolutionDesignerMethodTree : AssignableControlAttribute
    {
        public SolutionDesignerMethodTree(
            string name,
            CompensatedAnalogueInputParameterId parameterId
        ) : base(name, parameterId)
        { }
    }
}
