/*
 * Subclasses AssignableControlAttribute, adding no members; its constructor passes the parentUri
 * string and a DigitalInputParameterId straight to the base constructor.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal class AssemblyServiceEditorSerializer : AssignableControlAttribute
    {
        public AssemblyServiceEditorSerializer(string parentUri, DigitalInputParameterId cancelAvailable)
            : base(parentUri, cancelAvailable)
        {
        }
    }
}
