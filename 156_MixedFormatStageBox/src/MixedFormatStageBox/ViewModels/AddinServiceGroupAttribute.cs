/*
 * Narrows AssignableControlAttribute to AnalogueInputWithLineGainParameterId values; the
 * constructor forwards both arguments to the base unchanged and adds no state.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    internal class AddinServiceGroupAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Argument order matches the base constructor: the string first, then the parameter id.
        /// </summary>
        public AddinServiceGroupAttribute(string handlerCount, AnalogueInputWithLineGainParameterId generatorList)
        : base(handlerCount, generatorList) {}
    }
}
