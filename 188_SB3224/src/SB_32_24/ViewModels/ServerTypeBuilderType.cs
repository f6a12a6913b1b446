/*
 * Attribute pairing a control name with a ChannelSwitchInputParameterId; both go straight to the
 * AssignableControlAttribute base constructor.
 */
namespace SB_32_24.ViewModels
{
    class ServerTypeBuilderType : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        #region Constructors

        public ServerTypeBuilderType(string name, PRIRORA.SB_32_24.ChannelSwitchInputParameterId parameterId)
            : base(name, parameterId)
        {
        }

        #endregion
    }
}
