/*
 * Subclass of AssignableControlAttribute whose constructor accepts a DanteModuleParameterId as its
 * first address.
 */
namespace SB_32_24.ViewModels
{
    using PRIRORA.SB_32_24;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class StubOptionsDirectoryManager : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments are forwarded to the base unchanged, and the third base argument is
        /// always null.
        /// </summary>
        public StubOptionsDirectoryManager(string captionID, DanteModuleParameterId firstAddress)
            : base(captionID, firstAddress, null)
        {
        }

    }
}
