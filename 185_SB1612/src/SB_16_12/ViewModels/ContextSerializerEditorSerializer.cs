/*
 * Subclasses AssignableControlAttribute, adding no members; its constructor passes the parentUri
 * string and a DanteModuleParameterId straight to the base constructor.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal class ContextSerializerEditorSerializer : AssignableControlAttribute
    {
        public ContextSerializerEditorSerializer(string parentUri, DanteModuleParameterId cancelAvailable)
            : base(parentUri, cancelAvailable)
        {
        }
    }
}
