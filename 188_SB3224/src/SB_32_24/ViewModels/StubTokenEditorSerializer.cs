/*
 * Subclass of AssignableControlAttribute that adds no members and only passes a parent URI and an
 * AnalogueInputParameterId to the base constructor.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    internal class StubTokenEditorSerializer: AssignableControlAttribute
    {
        public StubTokenEditorSerializer(string parentUri, AnalogueInputParameterId cancelAvailable): base(parentUri, cancelAvailable)
        {
        }
    }
}
