/*
 * Binds AssignableControlAttribute to DeviceParameterId with one forwarding constructor and no
 * added state or behaviour.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class OutlineEventArgsActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// Both values go straight to the base constructor, and its third argument is fixed at
        /// null.
        /// </summary>
        public OutlineEventArgsActivityService(string categoryHeader, DeviceParameterId containerInstance)
            : base(categoryHeader, containerInstance, null)
        {
        }
    }
}
