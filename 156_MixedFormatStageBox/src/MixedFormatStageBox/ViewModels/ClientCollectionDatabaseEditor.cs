/*
 * Pairs an output ID with an AnalogueInputWithMicParameterId and passes both unchanged to the
 * AssignableControlAttribute base; it adds no members of its own.
 */
namespace MixedFormatStageBox.ViewModels
{
    using PRIRORA.MixedFormatStageBox;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class ClientCollectionDatabaseEditor : AssignableControlAttribute
    {
        public ClientCollectionDatabaseEditor(string outputID, AnalogueInputWithMicParameterId parameterId) : base(outputID, parameterId)
        {
        }
    }
}
