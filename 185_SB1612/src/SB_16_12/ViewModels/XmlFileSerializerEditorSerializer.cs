/*
 * Subclasses AssignableControlAttribute, adding no members; its constructor passes the parentUri
 * string and a DigitalOutputParameterId straight to the base constructor.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal class XmlFileSerializerEditorSerializer : AssignableControlAttribute
    {
        public XmlFileSerializerEditorSerializer(string parentUri, DigitalOutputParameterId cancelAvailable)
            : base(parentUri, cancelAvailable)
        {
        }
    }
}
