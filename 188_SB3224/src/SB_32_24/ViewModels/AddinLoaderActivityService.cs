/*
 * Specializes AssignableControlAttribute so its only constructor takes a DanteModuleParameterId;
 * it adds no members of its own.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class AddinLoaderActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments pass straight to the base, with null as its third argument.
        /// </summary>
        public AddinLoaderActivityService(string categoryHeader, DanteModuleParameterId containerInstance)
            : base(categoryHeader, containerInstance, null)
        {
        }
    }
}
