/*
 * Subclass of AssignableControlAttribute whose constructor restricts the first address to an
 * AnalogueInputParameterId.
 */
namespace SB_32_24.ViewModels
{
    using PRIRORA.SB_32_24;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class VectorTreeDirectoryManager : AssignableControlAttribute
    {
        /// <summary>
        /// Hands both arguments to the base unchanged, passing null as the third base argument.
        /// </summary>
        public VectorTreeDirectoryManager(string captionID, AnalogueInputParameterId firstAddress) 
            : base(captionID, firstAddress, null)
        {
        }
      
    }
}
