using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    /// <summary>
    /// Задает привязку <see cref="AnalogueOutputParameterViewModel"/> к элементам UI определенным в xaml.
    /// </summary>
    class AnalogueOutputAssignableControlAttribute
        : AssignableControlAttribute
    {
        /// <summary>
        /// The typed id stops this attribute from being given ids from other parameter groups.
        /// </summary>
        public AnalogueOutputAssignableControlAttribute(string controlName, AnalogueOutputParameterId parameterId)
            : base(controlName, parameterId) { }
    }
}
