using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    /// <summary>
    /// Задает привязку <see cref="ChannelSwitchInputParameterViewModel"/> к элементам UI определенным в xaml.
    /// </summary>
    class ChannelSwitchInputAssignableControlAttribute
        : AssignableControlAttribute
    {
        /// <summary>
        /// Attribute arguments must be constants, so each channel switch binding is fixed at
        /// compile time.
        /// </summary>
        public ChannelSwitchInputAssignableControlAttribute(string controlName, ChannelSwitchInputParameterId parameterId)
            : base(controlName, parameterId) { }
    }
}
