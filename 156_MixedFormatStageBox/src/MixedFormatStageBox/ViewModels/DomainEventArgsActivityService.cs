/*
 * Restricts AssignableControlAttribute construction to a category header plus a
 * DigitalInputPairParameterId, both passed unchanged to the base.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class DomainEventArgsActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// The base constructor's third argument is always null here.
        /// </summary>
        public DomainEventArgsActivityService(
            string categoryHeader,
            DigitalInputPairParameterId containerInstance) :
            base(categoryHeader, containerInstance, null)
        {
        }
    }
}
