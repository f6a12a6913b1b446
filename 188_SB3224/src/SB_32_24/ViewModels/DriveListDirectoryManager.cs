/*
 * Subclass of AssignableControlAttribute whose constructor only accepts a DigitalInputParameterId
 * as the first address.
 */
namespace SB_32_24.ViewModels
{
    using PRIRORA.SB_32_24;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class DriveListDirectoryManager : AssignableControlAttribute
    {
        /// <summary>
        /// Forwards the caption ID and address to the base unchanged, with null as the third
        /// argument.
        /// </summary>
        public DriveListDirectoryManager(string captionID, DigitalInputParameterId firstAddress) 
            : base(captionID, firstAddress, null)
        {
        }

    }
}
