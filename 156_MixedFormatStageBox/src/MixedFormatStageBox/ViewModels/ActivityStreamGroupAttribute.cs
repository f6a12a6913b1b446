/*
 * An attribute subclass of AssignableControlAttribute that only takes a
 * DigitalInputPairParameterId, then passes it and the string straight to the base.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    internal class ActivityStreamGroupAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Does no checks of its own, so null or empty strings reach the base constructor
        /// unchanged.
        /// </summary>
        public ActivityStreamGroupAttribute(string handlerCount, DigitalInputPairParameterId generatorList)
        : base(handlerCount, generatorList) {}
    }
}
