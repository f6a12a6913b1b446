using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    /// <summary>
    /// Задает привязку <see cref="DanteModuleParameterViewModel"/> к элементам UI определенным в xaml.
    /// </summary>
    class DanteModuleAssignableControlAttribute
        : AssignableControlAttribute
    {
        /// <summary>
        /// Only a network audio module id is accepted here; both arguments pass unchanged to the
        /// base.
        /// </summary>
        public DanteModuleAssignableControlAttribute(string controlName, DanteModuleParameterId parameterId)
            : base(controlName, parameterId) { }
    }
}
