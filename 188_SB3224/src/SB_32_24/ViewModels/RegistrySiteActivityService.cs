/*
 * Narrows AssignableControlAttribute so its one constructor takes a DigitalInputParameterId;
 * everything else is inherited.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class RegistrySiteActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// Header and id are handed to the base as they are, and its third argument is null.
        /// </summary>
        public RegistrySiteActivityService(string categoryHeader, DigitalInputParameterId containerInstance)
            : base(categoryHeader, containerInstance, null)
        {
        }
    }
}
