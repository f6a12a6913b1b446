/*
 * Restricts AssignableControlAttribute construction to a category header plus an
 * AnalogueInputWithLineGainParameterId, both passed unchanged to the base.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class DriveSiteActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// The base constructor's third argument is always null here.
        /// </summary>
        public DriveSiteActivityService(
            string categoryHeader,
            AnalogueInputWithLineGainParameterId containerInstance) :
            base(categoryHeader, containerInstance, null)
        {
        }
    }
}
