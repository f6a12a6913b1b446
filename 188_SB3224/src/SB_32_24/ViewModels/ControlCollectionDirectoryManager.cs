/*
 * Subclass of AssignableControlAttribute whose constructor restricts the first address to a
 * ChannelSwitchInputParameterId.
 */
namespace SB_32_24.ViewModels
{
    using PRIRORA.SB_32_24;
    using PRIRORA.UIFramework.Assigner.Annotations;
    
    internal class ControlCollectionDirectoryManager : AssignableControlAttribute
    {
        /// <summary>
        /// Caption ID and address are forwarded unchanged to the base, and the third base argument
        /// is always null.
        /// </summary>
        public ControlCollectionDirectoryManager(string captionID, ChannelSwitchInputParameterId firstAddress)
            : base(captionID, firstAddress, null)
        {
        }
    }
}
