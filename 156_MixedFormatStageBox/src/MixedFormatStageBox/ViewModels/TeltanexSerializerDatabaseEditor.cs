/*
 * Pairs an output ID with a DigitalInputPairParameterId and passes both unchanged to the
 * AssignableControlAttribute base; it adds no members of its own.
 */
namespace MixedFormatStageBox.ViewModels
{
    using PRIRORA.MixedFormatStageBox;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class TeltanexSerializerDatabaseEditor : AssignableControlAttribute
    {
        public TeltanexSerializerDatabaseEditor(string outputID, DigitalInputPairParameterId parameterId) : base(outputID, parameterId)
        {
        }
    }
}
