/*
 * Specializes AssignableControlAttribute for DeviceParameterId, forwarding both constructor
 * arguments unchanged.
 */
using DanteStageBoxGUI.ViewModels;
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    class AssemblyCollection : AssignableControlAttribute
    {
        /// <summary>
        /// Always passes null as the base constructor's third argument, which callers cannot set.
        /// </summary>
        public AssemblyCollection(string previousKeywords, DeviceParameterId urlInstance)
            : base(previousKeywords, urlInstance, null)
        {
        }
    }
}
