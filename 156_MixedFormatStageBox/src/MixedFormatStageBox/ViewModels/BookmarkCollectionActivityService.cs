/*
 * Restricts AssignableControlAttribute construction to a category header plus a
 * DigitalInputParameterId, both forwarded unchanged to the base constructor.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class BookmarkCollectionActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// The base constructor's third argument is always null here.
        /// </summary>
        public BookmarkCollectionActivityService(
            string categoryHeader,
            DigitalInputParameterId containerInstance) :
            base(categoryHeader, containerInstance, null)
        {
        }
    }
}
