/*
 * Sealed attribute pairing a control name with a CompensatedAnalogueInputParameterId, handed
 * unchanged to the AssignableControlAttribute base constructor.
 */
namespace SB_32_24.ViewModels
{
    sealed class FileCollectionBuilderType : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        #region Constructors

        public FileCollectionBuilderType(string name, PRIRORA.SB_32_24.CompensatedAnalogueInputParameterId parameterId)
            : base(name, parameterId)
        {
        }

        #endregion
    }
}
