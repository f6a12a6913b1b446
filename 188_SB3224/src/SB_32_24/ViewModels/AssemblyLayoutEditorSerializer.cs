/*
 * Subclass of AssignableControlAttribute that adds no members of its own and only passes a parent
 * URI and a ChannelSwitchInputParameterId to the base constructor.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    internal class AssemblyLayoutEditorSerializer : AssignableControlAttribute
    {
        public AssemblyLayoutEditorSerializer(string parentUri, ChannelSwitchInputParameterId cancelAvailable): base(parentUri, cancelAvailable)
        {
        }
    }
}
