/*
 * Binds AssignableControlAttribute to DigitalOutputParameterId values, passing the string and id
 * unchanged to the base constructor.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    internal class MethodTypeGroupAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Nothing is stored here; the base keeps both values.
        /// </summary>
        public MethodTypeGroupAttribute(string handlerCount, DigitalOutputParameterId generatorList)
        : base(handlerCount, generatorList) {}
    }
}
