/*
 * Narrows AssignableControlAttribute to AnalogueInputParameterId, passing the keyword string and
 * id straight to the base.
 */
using DanteStageBoxGUI.ViewModels;
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    internal class BitmapQueue : AssignableControlAttribute
    {
        /// <summary>
        /// The third base argument is fixed at null.
        /// </summary>
        public BitmapQueue(string previousKeywords, AnalogueInputParameterId urlInstance) : base(previousKeywords, urlInstance, null)
        {
        }
    }
}
