/*
 * Binds AssignableControlAttribute to CompensatedDeviceParameterId in a sealed type, so this
 * pairing cannot be extended further.
 */
using DanteStageBoxGUI.ViewModels;
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    internal sealed class ComponentLayout : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments pass through unchanged, and the base's third argument is always null.
        /// </summary>
        public ComponentLayout(string previousKeywords, CompensatedDeviceParameterId urlInstance) : base(previousKeywords, urlInstance, null)
        {
        }
    }
}
