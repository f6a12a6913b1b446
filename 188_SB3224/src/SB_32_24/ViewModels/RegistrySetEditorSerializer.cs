/*
 * Subclass of AssignableControlAttribute that adds no members and only passes a parent URI and a
 * DanteModuleWithSrcParameterId to the base.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    internal class RegistrySetEditorSerializer: AssignableControlAttribute
    {
        public RegistrySetEditorSerializer(string parentUri, DanteModuleWithSrcParameterId cancelAvailable): base(parentUri,  cancelAvailable)
        {
        }
    }
}
