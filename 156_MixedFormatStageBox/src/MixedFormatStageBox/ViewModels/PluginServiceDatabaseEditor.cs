/*
 * Pairs an output ID with a DeviceParameterId and passes both unchanged to the
 * AssignableControlAttribute base; it adds no members of its own.
 */
namespace MixedFormatStageBox.ViewModels
{
    using PRIRORA.MixedFormatStageBox;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class PluginServiceDatabaseEditor : AssignableControlAttribute
    {
        public PluginServiceDatabaseEditor(string outputID, DeviceParameterId parameterId) : base(outputID, parameterId)
        {
        }
    }
}
