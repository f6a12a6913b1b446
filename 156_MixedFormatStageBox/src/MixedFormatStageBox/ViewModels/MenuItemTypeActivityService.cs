/*
 * Restricts AssignableControlAttribute construction to a category header plus an
 * AnalogueInputParameterId, both passed unchanged to the base.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class MenuItemTypeActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// The base constructor's third argument is always null here.
        /// </summary>
        public MenuItemTypeActivityService(
            string categoryHeader,
            AnalogueInputParameterId containerInstance) :
            base(categoryHeader, containerInstance, null)
        {
        }
    }
}
