/*
 * Pairs an output ID with a DigitalInputParameterId and passes both unchanged to the
 * AssignableControlAttribute base; it adds no members of its own.
 */
namespace MixedFormatStageBox.ViewModels
{
    using PRIRORA.MixedFormatStageBox;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class PluginTypeDatabaseEditor : AssignableControlAttribute
    {
        public PluginTypeDatabaseEditor(string outputID, DigitalInputParameterId parameterId) : base(outputID, parameterId)
        {
        }
    }
}
