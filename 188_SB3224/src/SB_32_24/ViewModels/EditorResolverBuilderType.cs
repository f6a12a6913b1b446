/*
 * Attribute pairing a control name with an AnalogueInputParameterId; both go straight to the
 * AssignableControlAttribute base constructor.
 */
namespace SB_32_24.ViewModels
{
    class EditorResolverBuilderType : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        #region Constructors

        public EditorResolverBuilderType(string name, PRIRORA.SB_32_24.AnalogueInputParameterId parameterId)
            : base(name, parameterId)
        {
        }

        #endregion
    }
}
