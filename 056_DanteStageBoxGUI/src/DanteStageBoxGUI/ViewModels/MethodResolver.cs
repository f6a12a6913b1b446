/*
 * Adapts AssignableControlAttribute to CompensatedAudioInputChannelParameterId in a sealed type
 * that adds no members of its own.
 */
using DanteStageBoxGUI.ViewModels;
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    internal sealed class MethodResolver : AssignableControlAttribute
    {
        /// <summary>
        /// Forwards the keyword string and id as given, with null for the remaining base argument.
        /// </summary>
        public MethodResolver(string previousKeywords, CompensatedAudioInputChannelParameterId urlInstance) : base(previousKeywords, urlInstance, null)
        {
        }
    }
}
