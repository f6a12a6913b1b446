/*
 * Specialises AssignableControlAttribute for DeviceParameterId values, forwarding the string and
 * id to the base constructor untouched.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    internal class ClientContextGroupAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Holds no fields, so everything it carries lives in the base.
        /// </summary>
        public ClientContextGroupAttribute(string handlerCount, DeviceParameterId generatorList)
        : base(handlerCount, generatorList) {}
    }
}
