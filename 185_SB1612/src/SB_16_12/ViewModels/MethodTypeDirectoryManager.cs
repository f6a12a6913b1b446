/*
 * Adds no members to AssignableControlAttribute; its constructor only forwards a caption ID and a
 * DigitalInputParameterId first address to the base constructor.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{

    internal class MethodTypeDirectoryManager : AssignableControlAttribute
    {
        public MethodTypeDirectoryManager(string captionID, DigitalInputParameterId firstAddress) : base(captionID, firstAddress)
        {
        }
    }
}
