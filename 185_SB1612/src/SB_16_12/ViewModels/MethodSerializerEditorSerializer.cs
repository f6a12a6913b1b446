/*
 * Subclasses AssignableControlAttribute, adding no members; its constructor passes the parentUri
 * string and an AnalogueInputParameterId straight to the base constructor.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal class MethodSerializerEditorSerializer : AssignableControlAttribute
    {
        public MethodSerializerEditorSerializer(string parentUri, AnalogueInputParameterId cancelAvailable)
            : base(parentUri, cancelAvailable)
        {
        }
    }
}
