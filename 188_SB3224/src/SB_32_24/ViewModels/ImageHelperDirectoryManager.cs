/*
 * Sealed subclass of AssignableControlAttribute whose constructor takes a
 * CompensatedDeviceParameterId as its first address.
 */
namespace SB_32_24.ViewModels
{
    using PRIRORA.SB_32_24;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal sealed class ImageHelperDirectoryManager : AssignableControlAttribute
    {
        /// <summary>
        /// Passes the caption ID and address directly to the base, and the third base argument is
        /// null.
        /// </summary>
        public ImageHelperDirectoryManager(string captionID, CompensatedDeviceParameterId firstAddress)
            : base(captionID, firstAddress, null)
        {
        }
    }
}
