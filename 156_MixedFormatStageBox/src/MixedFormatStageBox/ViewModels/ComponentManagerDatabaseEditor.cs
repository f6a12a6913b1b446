/*
 * Pairs an output ID with an AnalogueInputParameterId and passes both unchanged to the
 * AssignableControlAttribute base; it adds no members of its own.
 */
namespace MixedFormatStageBox.ViewModels
{
    using PRIRORA.MixedFormatStageBox;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class ComponentManagerDatabaseEditor : AssignableControlAttribute
    {
        public ComponentManagerDatabaseEditor(string outputID, AnalogueInputParameterId parameterId) : base(outputID, parameterId)
        {
        }
    }
}
