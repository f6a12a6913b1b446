/*
 * Attribute pairing a control name with an AnalogueOutputParameterId; both go straight to the
 * AssignableControlAttribute base constructor.
 */
namespace SB_32_24.ViewModels
{
    class FunctionResolverBuilderType : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        #region Constructors

        public FunctionResolverBuilderType(string name, PRIRORA.SB_32_24.AnalogueOutputParameterId parameterId)
            : base(name, parameterId)
        {
        }

        #endregion
    }
}
