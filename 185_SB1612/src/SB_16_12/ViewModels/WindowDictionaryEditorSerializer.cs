/*
 * Sealed subclass of AssignableControlAttribute that adds no members and passes parentUri and a
 * CompensatedAnalogueInputParameterId straight to the base constructor, so nothing can derive from
 * it.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal sealed class WindowDictionaryEditorSerializer : AssignableControlAttribute
    {
        public WindowDictionaryEditorSerializer(string parentUri, CompensatedAnalogueInputParameterId cancelAvailable)
            : base(parentUri, cancelAvailable)
        {
        }
    }
}
