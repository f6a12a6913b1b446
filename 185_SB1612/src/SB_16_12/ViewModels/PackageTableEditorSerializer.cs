/*
 * Subclasses AssignableControlAttribute with no members of its own, handing parentUri and an
 * AnalogueOutputParameterId unchanged to the base constructor.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal class PackageTableEditorSerializer : AssignableControlAttribute
    {
        public PackageTableEditorSerializer(string parentUri, AnalogueOutputParameterId cancelAvailable)
            : base(parentUri, cancelAvailable)
        {}
    }
}
