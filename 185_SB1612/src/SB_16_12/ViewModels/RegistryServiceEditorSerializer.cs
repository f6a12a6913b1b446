/*
 * Subclasses AssignableControlAttribute, adding no members; its constructor passes the parentUri
 * string and a DanteModuleWithSrcParameterId straight to the base constructor.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal class RegistryServiceEditorSerializer : AssignableControlAttribute
    {
        public RegistryServiceEditorSerializer(string parentUri, DanteModuleWithSrcParameterId cancelAvailable)
            : base(parentUri, cancelAvailable)
        {
        }
    }
}
