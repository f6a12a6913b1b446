/*
 * Subclass of AssignableControlAttribute whose constructor only forwards a parent URI and a
 * DeviceParameterId to the base, adding no members.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    internal class StoreFactoryEditorSerializer : AssignableControlAttribute
    {
        public StoreFactoryEditorSerializer(string parentUri, DeviceParameterId cancelAvailable) : base(parentUri, cancelAvailable)
        {
        }
    }
}
