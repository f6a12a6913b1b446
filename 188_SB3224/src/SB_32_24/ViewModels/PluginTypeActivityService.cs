/*
 * Pairs AssignableControlAttribute with DigitalOutputParameterId through its single constructor
 * and declares no other members.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class PluginTypeActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// Passes both arguments to the base unchanged, with null as the third.
        /// </summary>
        public PluginTypeActivityService(string categoryHeader, DigitalOutputParameterId containerInstance)
            : base(categoryHeader, containerInstance, null)
        {
        }
    }
}
