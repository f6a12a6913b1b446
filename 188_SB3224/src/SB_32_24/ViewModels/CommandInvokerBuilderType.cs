/*
 * Attribute pairing a control name with a DeviceParameterId, handed unchanged to the
 * AssignableControlAttribute base constructor.
 */
namespace SB_32_24.ViewModels
{
    class CommandInvokerBuilderType : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        #region Constructors

        public CommandInvokerBuilderType(string name, PRIRORA.SB_32_24.DeviceParameterId parameterId)
            : base(name, parameterId)
        {
        }

        #endregion
    }
}
