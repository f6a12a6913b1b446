/*
 * Sealed subclass of AssignableControlAttribute that adds no members and only forwards a parent
 * URI and a CompensatedDeviceParameterId to its base constructor.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    internal sealed class DatabaseTokenEditorSerializer : AssignableControlAttribute
    {
        public DatabaseTokenEditorSerializer(string parentUri, CompensatedDeviceParameterId cancelAvailable) : base(parentUri, cancelAvailable)
        {
        }
    }
}
