/*
 * Sealed subclass of AssignableControlAttribute that adds no members and passes parentUri and a
 * CompensatedDeviceParameterId straight to the base constructor.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal sealed class SelectionSetEditorSerializer : AssignableControlAttribute
    {
        public SelectionSetEditorSerializer(string parentUri, CompensatedDeviceParameterId cancelAvailable)
            : base(parentUri, cancelAvailable)
        {
        }
    }
}
