/*
 * Narrows AssignableControlAttribute to a string plus an AnalogueInputWithLineGainParameterId,
 * handing both to the base constructor and always passing null as its third argument.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;
namespace MixedFormatStageBox.ViewModels
{
    internal class ComponentContextConditionSet :AssignableControlAttribute
    {
        public ComponentContextConditionSet(string wrapperLength, AnalogueInputWithLineGainParameterId wrapperAvailable):base(wrapperLength, wrapperAvailable, null)
        {

        }
    }
}
