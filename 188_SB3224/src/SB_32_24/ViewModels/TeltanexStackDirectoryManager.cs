/*
 * Subclass of AssignableControlAttribute whose constructor takes only an AnalogueOutputParameterId
 * as its first address.
 */
namespace SB_32_24.ViewModels
{
    using PRIRORA.SB_32_24;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class TeltanexStackDirectoryManager : AssignableControlAttribute
    {
        /// <summary>
        /// Keeps nothing itself: it forwards the caption ID and address to the base, with null as
        /// the third argument.
        /// </summary>
        public TeltanexStackDirectoryManager(string captionID, AnalogueOutputParameterId firstAddress) 
            : base(captionID, firstAddress, null)
        {
        }

    }
}
