/*
 * Specialises AssignableControlAttribute for DigitalInputParameterId values; both constructor
 * arguments pass unchanged to the base constructor.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    internal class TextFileAttributeGroupAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Holds no fields of its own.
        /// </summary>
        public TextFileAttributeGroupAttribute(string handlerCount, DigitalInputParameterId generatorList)
        : base(handlerCount, generatorList) {}
    }
}
