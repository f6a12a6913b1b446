/*
 * Specializes AssignableControlAttribute for AnalogueInputParameterId values, with no fields or
 * logic beyond the constructor.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;
using TempestDante.IODevice.Components;
using TempestDante.IODevice.Components.Annotations;
using TempestDante.IODevice.ViewModels;

namespace MixedFormatStageBox.ViewModels
{
    class ComponentLoaderMemoryResolver : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments go straight to the base constructor. Callers must pass an
        /// AnalogueInputParameterId, because other id types won't compile here.
        /// </summary>
        public ComponentLoaderMemoryResolver(string previousKeywords, AnalogueInputParameterId urlInstance)
            : base(previousKeywords, urlInstance)
        {
        }
    }
}
