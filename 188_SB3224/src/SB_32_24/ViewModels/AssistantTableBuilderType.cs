/*
 * Attribute pairing a control name with a DanteModuleParameterId; both go straight to the
 * AssignableControlAttribute base constructor.
 */
namespace SB_32_24.ViewModels
{
    class AssistantTableBuilderType : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        #region Constructors

        public AssistantTableBuilderType(string name, PRIRORA.SB_32_24.DanteModuleParameterId parameterId)
            : base(name, parameterId)
        {
        }

        #endregion
    }
}
