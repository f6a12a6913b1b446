/*
 * Subclasses AssignableControlAttribute so that its one constructor accepts an
 * AnalogueInputParameterId; it declares nothing else.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class EmulatorInfoActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// Forwards the header and id unchanged and passes null for the base's third parameter.
        /// </summary>
        public EmulatorInfoActivityService(string categoryHeader, AnalogueInputParameterId containerInstance)
            : base(categoryHeader, containerInstance, null)
        {
        }
    }
}
