/*
 * Subclass of AssignableControlAttribute whose constructor only hands a parent URI and a
 * DanteModuleParameterId on to the base, adding no members.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    internal class ConnectionLoaderEditorSerializer : AssignableControlAttribute
    {
        public ConnectionLoaderEditorSerializer(string parentUri, DanteModuleParameterId cancelAvailable) : base(parentUri, cancelAvailable)
        {
        }
    }
}
