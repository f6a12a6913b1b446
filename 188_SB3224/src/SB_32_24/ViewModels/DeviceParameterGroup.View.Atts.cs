using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    /// <summary>
    /// Задает привязку <see cref="DeviceParameterViewModel"/> к элементам UI определенным в xaml.
    /// </summary>
    class DeviceAssignableControlAttribute
        : AssignableControlAttribute
    {
        /// <summary>
        /// The typed id keeps device-wide parameters separate from the per-channel parameter
        /// attributes.
        /// </summary>
        public DeviceAssignableControlAttribute(string controlName, DeviceParameterId parameterId)
            : base(controlName, parameterId) { }
    }
}
