using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

// ReSharper disable once CheckNamespace
namespace DanteStageBoxGUI.ViewModels
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once ClassNamingConventionViolation.Global
    internal class ViewStack : AssignableControlAttribute
    {
        /// <summary>
        /// Binds a category heading to an analogue output parameter; the parameter type alone
        /// separates this tag from its siblings.
        /// </summary>
        public ViewStack(string categoryHeader, AnalogueOutputParameterId containerInstance) : base(categoryHeader, containerInstance)
        {
        }
    }
}
