/*
 * Narrows AssignableControlAttribute to a string plus an AnalogueInputParameterId, passing both to
 * the base constructor with its third argument always null.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;
namespace MixedFormatStageBox.ViewModels
{
    internal class OutlineInvokerConditionSet :AssignableControlAttribute
    {
        public OutlineInvokerConditionSet(string wrapperLength, AnalogueInputParameterId wrapperAvailable):base(wrapperLength, wrapperAvailable, null)
        {

        }
    }
}
