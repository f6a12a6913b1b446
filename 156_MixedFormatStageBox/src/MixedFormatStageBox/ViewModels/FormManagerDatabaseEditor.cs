/*
 * Pairs an output ID with a DigitalOutputParameterId and passes both unchanged to the
 * AssignableControlAttribute base; it adds no members of its own.
 */
namespace MixedFormatStageBox.ViewModels
{
    using PRIRORA.MixedFormatStageBox;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class FormManagerDatabaseEditor : AssignableControlAttribute
    {
        public FormManagerDatabaseEditor(string outputID, DigitalOutputParameterId parameterId) : base(outputID, parameterId)
        {
        }
    }
}
