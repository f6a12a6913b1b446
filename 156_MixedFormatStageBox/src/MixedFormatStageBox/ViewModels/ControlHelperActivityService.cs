/*
 * Restricts AssignableControlAttribute construction to a category header plus an
 * AnalogueOutputParameterId, both passed unchanged to the base.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class ControlHelperActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// The base constructor's third argument is always null here.
        /// </summary>
        public ControlHelperActivityService(
            string categoryHeader,
            AnalogueOutputParameterId containerInstance) :
            base(categoryHeader, containerInstance, null)
        {
        }
    }
}
