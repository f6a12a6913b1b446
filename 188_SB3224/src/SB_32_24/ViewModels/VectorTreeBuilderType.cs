/*
 * Sealed attribute pairing a control name with a CompensatedDeviceParameterId, handed unchanged to
 * the AssignableControlAttribute base constructor.
 */
namespace SB_32_24.ViewModels
{
    sealed class VectorTreeBuilderType : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        #region Constructors

        public VectorTreeBuilderType(string name, PRIRORA.SB_32_24.CompensatedDeviceParameterId parameterId)
            : base(name, parameterId)
        {
        }

        #endregion
    }
}
