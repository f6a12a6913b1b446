/*
 * Subclass of AssignableControlAttribute whose constructor accepts only a DigitalOutputParameterId
 * as the first address.
 */
namespace SB_32_24.ViewModels
{
    using PRIRORA.SB_32_24;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class AddinConverterDirectoryManager : AssignableControlAttribute
    {
        /// <summary>
        /// Keeps no state of its own: both arguments go straight to the base, and the third base
        /// argument is null.
        /// </summary>
        public AddinConverterDirectoryManager(string captionID, DigitalOutputParameterId firstAddress)
            : base(captionID, firstAddress, null)
        {
        }
    }
}
