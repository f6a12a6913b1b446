/*
 * Sealed subclass of AssignableControlAttribute that adds no members and only forwards a parent
 * URI and a CompensatedAnalogueInputParameterId to its base constructor.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    internal sealed class MethodEventArgsEditorSerializer : AssignableControlAttribute
    {
        public MethodEventArgsEditorSerializer(string parentUri, CompensatedAnalogueInputParameterId cancelAvailable) : base(parentUri, cancelAvailable)
        {
        }
    }
}
