/*
 * Narrows AssignableControlAttribute to a string plus a DigitalInputPairParameterId, passing both
 * to the base constructor with its third argument always null.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;
namespace MixedFormatStageBox.ViewModels
{
    internal class PartitionTreeConditionSet:AssignableControlAttribute
    {
        public PartitionTreeConditionSet(string wrapperLength, DigitalInputPairParameterId wrapperAvailable):base(wrapperLength, wrapperAvailable, null)
        {

        }
    }
}
