/*
 * Subclass of AssignableControlAttribute whose constructor takes a DeviceParameterId as its first
 * address.
 */
namespace SB_32_24.ViewModels
{
    using PRIRORA.SB_32_24;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class ControlTokenDirectoryManager : AssignableControlAttribute
    {
        /// <summary>
        /// Adds no fields or logic: it passes both values to the base, and the third base argument
        /// is null.
        /// </summary>
        public ControlTokenDirectoryManager(string captionID, DeviceParameterId firstAddress)
            : base(captionID, firstAddress, null)
        {
        }
    }
}
