/*
 * Pairs an output ID with an AnalogueInputWithLineGainParameterId and passes both unchanged to the
 * AssignableControlAttribute base; it adds no members of its own.
 */
namespace MixedFormatStageBox.ViewModels
{
    using PRIRORA.MixedFormatStageBox;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class TeltanexTableDatabaseEditor : AssignableControlAttribute
    {
        public TeltanexTableDatabaseEditor(string outputID, AnalogueInputWithLineGainParameterId parameterId) : base(outputID, parameterId)
        {
        }
    }
}
