/*
 * Restricts AssignableControlAttribute to AnalogueInputWithMicParameterId values; both constructor
 * arguments go straight to the base without validation.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    internal class EmulatorQueueGroupAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Holds no fields of its own.
        /// </summary>
        public EmulatorQueueGroupAttribute(string handlerCount, AnalogueInputWithMicParameterId generatorList)
        : base(handlerCount, generatorList) {}
    }
}
