/*
 * Binds AssignableControlAttribute to AnalogueInputWithLineGainParameterId values only, adding no
 * state or behavior of its own.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;
using TempestDante.IODevice.Components;
using TempestDante.IODevice.ViewModels;

namespace MixedFormatStageBox.ViewModels
{
    class BitmapSettingsMemoryResolver : AssignableControlAttribute
    {
        /// <summary>
        /// Forwards both arguments unchanged to the base constructor, so the only constraint added
        /// is the parameter's compile-time type.
        /// </summary>
        public BitmapSettingsMemoryResolver(string previousKeywords, AnalogueInputWithLineGainParameterId urlInstance)
            : base(previousKeywords, urlInstance)
        {
        }
    }
}
