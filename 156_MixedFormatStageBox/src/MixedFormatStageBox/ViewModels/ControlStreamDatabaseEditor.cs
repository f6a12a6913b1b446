/*
 * Pairs an output ID with an AnalogueOutputParameterId and passes both unchanged to the
 * AssignableControlAttribute base; it adds no members of its own.
 */
namespace MixedFormatStageBox.ViewModels
{
    using PRIRORA.MixedFormatStageBox;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class ControlStreamDatabaseEditor : AssignableControlAttribute
    {
        public ControlStreamDatabaseEditor(string outputID, AnalogueOutputParameterId parameterId) : base(outputID, parameterId)
        {
        }
    }
}
