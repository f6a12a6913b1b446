/*
 * Attribute pairing a control name with a DigitalInputParameterId, handed unchanged to the
 * AssignableControlAttribute base constructor.
 */
namespace SB_32_24.ViewModels
{
    class PathManagerBuilderType : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        #region Constructors

        public PathManagerBuilderType(string name, PRIRORA.SB_32_24.DigitalInputParameterId parameterId)
            : base(name, parameterId)
        {
        }

        #endregion
    }
}
