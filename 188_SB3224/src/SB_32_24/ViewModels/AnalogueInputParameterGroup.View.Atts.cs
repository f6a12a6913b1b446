using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    /// <summary>
    /// Задает привязку <see cref="AnalogueInputParameterViewModel"/> к элементам UI определенным в xaml.
    /// </summary>
    class AnalogueInputAssignableControlAttribute
        : AssignableControlAttribute
    {
        /// <summary>
        /// Only an analogue input id compiles here; both arguments pass unchanged to the base.
        /// </summary>
        public AnalogueInputAssignableControlAttribute(string controlName, AnalogueInputParameterId parameterId)
            : base(controlName, parameterId) { }
    }
}
