/*
 * A sealed subclass of AssignableControlAttribute with no members of its own; its constructor
 * hands a caption ID and a CompensatedAnalogueInputParameterId first address straight to the base.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal sealed class NetworkOptionsDirectoryManager : AssignableControlAttribute
    {
        public NetworkOptionsDirectoryManager(string captionID, CompensatedAnalogueInputParameterId firstAddress) : base(captionID, firstAddress)
        {
        }
    }
}
