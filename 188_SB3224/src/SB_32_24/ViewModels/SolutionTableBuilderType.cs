/*
 * Attribute pairing a control name with a DigitalOutputParameterId; both go straight to the
 * AssignableControlAttribute base constructor.
 */
namespace SB_32_24.ViewModels
{
    class SolutionTableBuilderType : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        #region Constructors

        public SolutionTableBuilderType(string name, PRIRORA.SB_32_24.DigitalOutputParameterId parameterId)
            : base(name, parameterId)
        {
        }

        #endregion
    }
}
