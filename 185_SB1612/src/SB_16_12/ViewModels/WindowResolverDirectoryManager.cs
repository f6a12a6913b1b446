/*
 * Adds no members to AssignableControlAttribute; its constructor passes a caption ID and an
 * AnalogueInputParameterId first address straight to the base constructor.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{

    internal class WindowResolverDirectoryManager : AssignableControlAttribute
    {
        public WindowResolverDirectoryManager(string captionID, AnalogueInputParameterId firstAddress) : base(captionID, firstAddress)
        {
        }
    }
}
