/*
 * Sealed subclass of AssignableControlAttribute whose only constructor takes a
 * CompensatedAnalogueInputParameterId; it declares nothing more.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal sealed class TemplateHelperActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// Forwards the header and id to the base and fixes the third base argument at null.
        /// </summary>
        public TemplateHelperActivityService(string categoryHeader, CompensatedAnalogueInputParameterId containerInstance)
            : base(categoryHeader, containerInstance, null)
        {
        }
    }
}
