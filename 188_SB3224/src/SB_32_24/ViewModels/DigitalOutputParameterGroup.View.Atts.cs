using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    /// <summary>
    /// Задает привязку <see cref="DigitalOutputParameterViewModel"/> к элементам UI определенным в xaml.
    /// </summary>
    class DigitalOutputAssignableControlAttribute
        : AssignableControlAttribute
    {
        /// <summary>
        /// Only a digital output id compiles here; both arguments pass unchanged to the base.
        /// </summary>
        public DigitalOutputAssignableControlAttribute(string controlName, DigitalOutputParameterId parameterId)
            : base(controlName, parameterId) { }
    }
}
