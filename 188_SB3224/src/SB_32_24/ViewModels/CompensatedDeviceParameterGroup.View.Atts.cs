using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;
    
namespace SB_32_24.ViewModels
{
    /// <summary>
    /// Задает привязку <see cref="CompensatedDeviceParameterViewModel"/> к элементам UI определенным в xaml.
    /// </summary>
    internal sealed class CompensatedDeviceAssignableControlAttribute
        : AssignableControlAttribute
    {
        /// <summary>
        /// Sealed and internal; the control name and compensated device id reach the base
        /// unchanged.
        /// </summary>
        public CompensatedDeviceAssignableControlAttribute(string controlName, CompensatedDeviceParameterId parameterId)
            : base(controlName, parameterId) { }
    }
}
