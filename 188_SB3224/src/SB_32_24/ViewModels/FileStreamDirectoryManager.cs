/*
 * Sealed subclass of AssignableControlAttribute, so it cannot be derived further, typed to a
 * CompensatedAnalogueInputParameterId first address.
 */
namespace SB_32_24.ViewModels
{
    using PRIRORA.SB_32_24;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal sealed class FileStreamDirectoryManager : AssignableControlAttribute
    {
        /// <summary>
        /// Stores nothing itself; both arguments go to the base along with a null third argument.
        /// </summary>
        public FileStreamDirectoryManager(string captionID, CompensatedAnalogueInputParameterId firstAddress)
            : base(captionID, firstAddress, null)
        {
        }
    }
}
