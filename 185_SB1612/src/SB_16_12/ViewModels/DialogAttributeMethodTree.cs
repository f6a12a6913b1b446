/*
 * Subclass of AssignableControlAttribute whose constructor accepts only an
 * AnalogueOutputParameterId, handing it and the name straight to the base.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal class DialogAttributeMethodTree : AssignableControlAttribute
    {

        public DialogAttributeMethodTree(
            string name,
            AnalogueOutputParameterId parameterId
        ) : base(name, parameterId)
        { }

    }
}
