using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    /// <summary>
    /// Задает привязку <see cref="CompensatedAnalogueInputParameterViewModel"/> к элементам UI определенным в xaml.
    /// </summary>
    internal sealed class CompensatedAnalogueInputAssignableControlAttribute
        : AssignableControlAttribute
    {
        /// <summary>
        /// Sealed and internal, so this is the only way to bind compensated analogue input ids.
        /// </summary>
        public CompensatedAnalogueInputAssignableControlAttribute(string controlName, CompensatedAnalogueInputParameterId parameterId)
            : base(controlName, parameterId) { }
    }
}
