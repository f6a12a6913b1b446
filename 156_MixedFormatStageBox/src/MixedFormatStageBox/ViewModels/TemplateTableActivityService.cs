/*
 * Restricts AssignableControlAttribute construction to a category header plus a
 * DigitalOutputParameterId, both passed unchanged to the base.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class TemplateTableActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// The base constructor's third argument is always null here.
        /// </summary>
        public TemplateTableActivityService(
            string categoryHeader,
            DigitalOutputParameterId containerInstance) :
            base(categoryHeader, containerInstance, null)
        {
        }
    }
}
