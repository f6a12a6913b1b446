/*
 * Subclass of AssignableControlAttribute that adds no behaviour and only forwards a parent URI and
 * an AnalogueOutputParameterId to the base constructor.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    internal class ConditionCollectionEditorSerializer : AssignableControlAttribute
    {
        public ConditionCollectionEditorSerializer(string parentUri, AnalogueOutputParameterId cancelAvailable) : base(parentUri, cancelAvailable)
        {
        }
    }
}
