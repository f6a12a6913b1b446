/*
 * Subclass of AssignableControlAttribute restricted to ChannelSwitchInputParameterId; name and id
 * go unchanged to the base constructor, with nothing added.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal class FormDictionaryMethodTree : AssignableControlAttribute
    {

        public FormDictionaryMethodTree(
            string name,
            ChannelSwitchInputParameterId parameterId
        ) : base(name, parameterId)
        { }

    }
}
