/*
 * Limits AssignableControlAttribute to AnalogueInputParameterId values; the constructor hands both
 * arguments to the base and keeps no state.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    internal class ReferenceConverterGroupAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Performs no checks, so any input goes straight to the base.
        /// </summary>
        public ReferenceConverterGroupAttribute(string handlerCount, AnalogueInputParameterId generatorList)
        : base(handlerCount, generatorList) {}
    }
}
