/*
 * Restricts AssignableControlAttribute construction to a category header plus an
 * AnalogueInputWithMicParameterId, both passed unchanged to the base.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class TemplateSiteActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// The base constructor's third argument is always null here.
        /// </summary>
        public TemplateSiteActivityService(
            string categoryHeader,
            AnalogueInputWithMicParameterId containerInstance) :
            base(categoryHeader, containerInstance, null)
        {
        }
    }
}
