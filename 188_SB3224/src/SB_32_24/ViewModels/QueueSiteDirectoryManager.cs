/*
 * Subclass of AssignableControlAttribute whose constructor restricts the first address to a
 * DanteModuleWithSrcParameterId.
 */
namespace SB_32_24.ViewModels
{
    using PRIRORA.SB_32_24;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class QueueSiteDirectoryManager : AssignableControlAttribute
    {
        /// <summary>
        /// Adds no state of its own; it hands both arguments to the base and passes null as the
        /// third.
        /// </summary>
        public QueueSiteDirectoryManager(string captionID, DanteModuleWithSrcParameterId firstAddress)
            : base(captionID, firstAddress, null)
        {
        }
    }
}
