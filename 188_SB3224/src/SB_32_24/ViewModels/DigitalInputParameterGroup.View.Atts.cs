using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    /// <summary>
    /// Задает привязку <see cref="DigitalInputParameterViewModel"/> к элементам UI определенным в xaml.
    /// </summary>
    class DigitalInputAssignableControlAttribute
        : AssignableControlAttribute
    {
        /// <summary>
        /// Attribute arguments must be constants, so each digital input binding is fixed at compile
        /// time.
        /// </summary>
        public DigitalInputAssignableControlAttribute(string controlName, DigitalInputParameterId parameterId)
            : base(controlName, parameterId) { }
    }
}
