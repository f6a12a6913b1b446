/*
 * Restricts AssignableControlAttribute construction to a category header plus a DeviceParameterId,
 * both passed unchanged to the base.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class ConfigAttributeActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// The base constructor's third argument is always null here.
        /// </summary>
        public ConfigAttributeActivityService(
            string categoryHeader,
            DeviceParameterId containerInstance) :
            base(categoryHeader, containerInstance, null)
        {
        }
    }
}
