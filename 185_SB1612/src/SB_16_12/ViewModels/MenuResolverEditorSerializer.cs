/*
 * Subclasses AssignableControlAttribute with no members of its own, handing parentUri and a
 * DeviceParameterId unchanged to the base constructor.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal class MenuResolverEditorSerializer : AssignableControlAttribute
    {
        public MenuResolverEditorSerializer(string parentUri, DeviceParameterId cancelAvailable)
            : base(parentUri,cancelAvailable)
        {
        }
    }
}
